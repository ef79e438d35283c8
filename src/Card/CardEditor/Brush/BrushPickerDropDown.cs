using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ZendeTia
{
    /// <summary>
    /// Picks a brush from the stock solid brushes, plus at most one custom brush from the color
    /// picker at the end of the list.
    /// </summary>
    public class BrushPickerDropDown : Control
    {
        public delegate void SelectedBrushChangedHandler(object sender, SelectedBrushEventArgs e);
        public event SelectedBrushChangedHandler SelectedBrushChanged;
        public event EventHandler DropDownOpened;
        public event EventHandler DropDownClosed;

        /// <summary>
        /// Every change goes through UpdateSelectedBrush, which raises SelectedBrushChanged even
        /// before the template is applied.
        /// </summary>
        public static readonly DependencyProperty SelectedBrushProperty =
            DependencyProperty.Register("SelectedBrush", typeof(Brush), typeof(BrushPickerDropDown),
            new PropertyMetadata(null, OnSelectedBrushChanged));

        private ComboBoxEx comboBox;
        private Brush customColor;
        private ObservableCollection<Brush> colors;

        public BrushPickerDropDown()
        {
            DefaultStyleKey = typeof(BrushPickerDropDown);
        }

        /// <summary>
        /// Gets or sets the selected brush.
        /// </summary>
        public Brush SelectedBrush
        {
            get { return GetValue(SelectedBrushProperty) as Brush; }
            set { this.SetValue(SelectedBrushProperty, value); }
        }

        /// <summary>
        /// Dependency property callback for when the selected brush changes.
        /// </summary>
        private static void OnSelectedBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BrushPickerDropDown picker = d as BrushPickerDropDown;
            Brush nv = e.NewValue as Brush;
            picker.UpdateSelectedBrush(nv);
        }

        // Determines if the editor is open or not.
        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(BrushPickerDropDown),
            new PropertyMetadata(false, OnIsDropDownOpenPropertyChanged));

        /// <summary>
        /// Gets or sets whether or not the drop down portion of the combo box is open or not.
        /// </summary>
        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { this.SetValue(IsDropDownOpenProperty, value); }
        }

        /// <summary>
        /// Dependency property callback for when IsDropDownOpen changes.
        /// </summary>
        private static void OnIsDropDownOpenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BrushPickerDropDown picker = d as BrushPickerDropDown;
            bool nv = (bool)e.NewValue;
            // Before the template is applied there is no combo box; OnApplyTemplate pushes the
            // stored value across afterwards.
            if (picker.comboBox != null)
                picker.comboBox.IsDropDownOpen = nv;
        }

        /// <summary>
        /// Wires up values in the template after it's been applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            comboBox = this.GetTemplateChild("comboBox") as ComboBoxEx;
            // Each template application builds a fresh list, so an earlier custom brush is no
            // longer in it.
            colors = new ObservableCollection<Brush>();
            foreach (var brush in StockSolidBrushes.Brushes)
            {
                colors.Add(brush);
            }

            comboBox.ItemsSource = colors;

            // Reapplies a brush set before the template existed. It runs before SelectionChanged
            // is hooked up, so selecting it here does not call back into
            // OnComboBoxSelectionChanged.
            if (SelectedBrush != null)
                UpdateSelectedBrush(SelectedBrush);

            comboBox.SelectionChanged +=
                new System.Windows.Controls.SelectionChangedEventHandler(OnComboBoxSelectionChanged);

            ButtonBase moreColorsButton =
                (ButtonBase)GetTemplateChild("moreColorsButton");
            moreColorsButton.Click +=
                new RoutedEventHandler(OnMoreColorsButtonClick);

            comboBox.DropDownOpened += new EventHandler(OnComboBoxDropDownOpened);
            comboBox.DropDownClosed += new EventHandler(OnComboBoxDropDownClosed);
            // Carries over an IsDropDownOpen value set before the template was applied.
            comboBox.IsDropDownOpen = IsDropDownOpen;
        }

        /// <summary>
        /// When the dropdown on the combobox closes.
        /// </summary>
        void OnComboBoxDropDownClosed(object sender, EventArgs e)
        {
            RaiseDropDownClosed();
        }

        /// <summary>
        /// When the dropdown on the combobox opens.
        /// </summary>
        void OnComboBoxDropDownOpened(object sender, EventArgs e)
        {
            RaiseDropDownOpened();
        }

        /// <summary>
        /// When the selection changes in the drop down.
        /// </summary>
        void OnComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection is cleared; SelectedBrush is then kept.
            if (e.AddedItems.Count > 0)
                SelectedBrush = (Brush)e.AddedItems[0];
        }

        /// <summary>
        /// Invokes the DropDownOpened event.
        /// </summary>
        private void RaiseDropDownOpened()
        {
            if (DropDownOpened != null)
                DropDownOpened(this, new EventArgs());
        }

        /// <summary>
        /// Invokes the DropDownClosed event.
        /// </summary>
        private void RaiseDropDownClosed()
        {
            if (DropDownClosed != null)
                DropDownClosed(this, new EventArgs());
        }

        /// <summary>
        /// Shows the color picker when the user clicks
        /// on the "More colors" text.
        /// </summary>
        private void OnMoreColorsButtonClick(object sender, RoutedEventArgs e)
        {
            ShowColorPicker();
        }

        /// <summary>
        /// Shows the color picker.
        /// </summary>
        private void ShowColorPicker()
        {
            ChildWindow cw = new ChildWindow();

            ColorPicker cp = new ColorPicker();
            cw.Content = cp;

            // A brush that isn't a SolidColorBrush leaves the picker's own starting color. Only a
            // null brush starts at gray.
            if (SelectedBrush != null)
            {
                SolidColorBrush b = SelectedBrush as SolidColorBrush;
                if (b != null)
                    cp.SelectedColor = b.Color;
            }
            else
                cp.SelectedColor = Colors.Gray;

            // The color is applied whenever the window closes, however it was closed.
            cw.Closed += new EventHandler(OnCWClosed);
            cw.Show();
        }

        /// <summary>
        /// Applies color selected by the color picker.
        /// </summary>
        private void OnCWClosed(object sender, EventArgs e)
        {
            Color newColor =
                ((sender as ChildWindow).Content as ColorPicker).SelectedColor;
            // When this changes the combo box selection, OnComboBoxSelectionChanged then sets
            // SelectedBrush to the new item.
            UpdateSelectedBrush(new SolidColorBrush(newColor));
        }

        /// <summary>
        /// Selects the brush in the drop down and raises an event for listeners.
        /// If the brush is custom (not found in the list of colors), 
        /// it's added to the list in place of the previous custom color.
        /// </summary>
        private void UpdateSelectedBrush(Brush value)
        {
            // With no list yet, only the event is raised.
            if (colors != null)
            {
                Brush brush = null;
                SolidColorBrush solidBrush = value as SolidColorBrush;

                // Find the brush in the list of colors.
                if (solidBrush != null)
                    brush = colors.Cast<Brush>()
                        .Where(ci => ci is SolidColorBrush && ((SolidColorBrush)ci).Color == solidBrush.Color)
                        .FirstOrDefault();

                // If the selected brush isn't in the list, 
                // it must be a custom brush.
                if (brush == null)
                {
                    // Remove the custom color if there is one.
                    if (customColor != null)
                        colors.Remove(customColor);

                    colors.Add(value);
                    customColor = value;
                    brush = value;
                }

                // Select the brush in the list.
                comboBox.SelectedItem = brush;
            }

            RaiseSelectedBrushChanged(value);
        }

        /// <summary>
        /// Raises the event to notify the subscriber that the
        /// selected brush has changed.
        /// </summary>
        private void RaiseSelectedBrushChanged(Brush value)
        {
            if (SelectedBrushChanged != null)
                SelectedBrushChanged(this, new SelectedBrushEventArgs(value));
        }
    }
}
