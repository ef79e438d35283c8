/*
 * Turns a GridSplitter into a two-pane switcher for a parent Grid whose rows 0 and 2 each hold a
 * PaneView. OnApplyTemplate must run first: it fetches the template's toggle CheckBox and radio
 * buttons, wires their events and finds both pane hosts. Checking the toggle zeroes row 2 and
 * moves the bottom pane into row 0, collapsed, so the radio buttons switch which pane fills the
 * top row; unchecking puts it back. Size and mouse events on the panes keep the toggle and radio
 * buttons in step with what the user drags or clicks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;




namespace ZendeTia
{
    /// <summary>
    /// This class represents a super grid splitter to be used in the grid layout.
    /// </summary>

    public class PaneSplitter : GridSplitter
    {

        #region Fields
        private CheckBox toggleButton;
        /// <summary>
        /// Row 2's height saved before it is zeroed; null until the first collapse.
        /// </summary>
        private GridLength? consolePaneRowHeight;

        private RadioButton topPaneView;

        private RadioButton bottomPaneView;

        private RadioButton bottomAndTopPaneView;

        private PaneView topPaneHost;
        private PaneView bottomPaneHost;
        private bool sizeIsSettable = false;

        #endregion

        #region Dependency properties

        /// <summary>
        /// <see cref="DependencyProperty"/> registration for <see cref="Orientation"/> property
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(
                "Orientation", typeof(Orientation), typeof(GridSplitter), new PropertyMetadata(Orientation.Vertical, OnOrientationChanged));

        /// <summary>
        /// Gets or sets the splitter orientation.
        /// </summary>
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The static callback only forwards the new value to the instance method.
            var gs = (PaneSplitter)d;
            gs.OnOrientationChanged((Orientation)e.NewValue);
        }

        public void OnOrientationChanged(Orientation newOrientation)
        {
        }

        #endregion


        /// <summary>
        /// Occurs when a call is made to <see cref="M:System.Windows.FrameworkElement.OnApplyTemplate"/>.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Attach click event on the CheckBox control.
            this.toggleButton = (CheckBox)this.GetTemplateChild("ToggleButton");
            // The template must contain parts with these names and types, or the cast or the event
            // hookup throws.
            this.toggleButton.Click += this.OnOpenCloseConsoleButtonClick;

            this.topPaneView = (RadioButton)this.GetTemplateChild("TopPaneView");
            this.topPaneView.Click += new RoutedEventHandler(this.OnTopPaneViewClick);

            this.bottomPaneView = (RadioButton)this.GetTemplateChild("BottomPaneView");

            this.bottomAndTopPaneView = (RadioButton)this.GetTemplateChild("BottomAndTopPaneView");
            this.bottomAndTopPaneView.Click += new RoutedEventHandler(this.OnBottomPaneViewClick);
            this.toggleButton.Checked += new RoutedEventHandler(this.toggleButton_Checked);
            this.toggleButton.Unchecked += new RoutedEventHandler(this.toggleButton_Unchecked);
            // Setting IsChecked in code does not raise Click, so OnTopPaneViewClick does not run
            // here.
            this.topPaneView.IsChecked = true;
            foreach (var child in ParentGrid.Children)
            {
                // The hard cast assumes every child of the grid is a FrameworkElement; only
                // PaneView children are kept.
                FrameworkElement feChild = (FrameworkElement)child;
                PaneView studioView = feChild as PaneView;
                if (studioView == null)
                {
                    continue;
                }

                // Only rows 0 and 2 are matched; if several PaneViews share a row, the last one
                // found wins.
                int row = Grid.GetRow(feChild);
                if (row == 0)
                {
                    topPaneHost = studioView;
                    feChild.MouseLeftButtonDown += this.topPaneView_MouseLeftButtonDown;
                    topPaneHost.SizeChanged += new SizeChangedEventHandler(topPaneHost_SizeChanged);
                }
                else if (row == 2)
                {
                    bottomPaneHost = studioView;
                    bottomPaneHost.SizeChanged += new SizeChangedEventHandler(feChild_SizeChanged);
                    feChild.MouseLeftButtonDown += this.bottomPaneView_MouseLeftButtonDown;
                }
            }
        }

        /// <summary>
        /// Null when the splitter is not placed directly in a Grid, so OnApplyTemplate and the
        /// console toggle require a Grid parent.
        /// </summary>
        private Grid ParentGrid { get { return Parent as Grid; } }

        private void topPaneHost_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A size change in the top pane while collapsed, such as a splitter drag, expands the
            // bottom pane again.
            if (this.toggleButton.IsChecked == true)
            {
                this.toggleButton.IsChecked = false;
            }
        }

        private void feChild_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // When the flag is set, one size change is skipped and the flag is cleared.
            if (sizeIsSettable)
            {
                sizeIsSettable = false;
                return;
            }

            // Fires when the bottom pane is shrunk to zero by other means, for example a splitter
            // drag from 80 to 0, and switches to the collapsed layout.
            if (e.NewSize.Height == 0d && e.PreviousSize.Height > 0 && this.toggleButton.IsChecked == false)
            {
                this.toggleButton.IsChecked = true;
            }
        }

        private void toggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            this.topPaneHost.Visibility = Visibility.Visible;
            Grid.SetRow(this.bottomPaneHost, 2);
            this.bottomPaneHost.Visibility = Visibility.Visible;
            this.bottomAndTopPaneView.Visibility = Visibility.Collapsed;
            // Carries the combined-view selection over to the bottom radio, so a bottom pane
            // chosen while collapsed stays selected.
            this.bottomPaneView.IsChecked = this.bottomAndTopPaneView.IsChecked;
            this.bottomPaneView.Visibility = Visibility.Visible;
        }

        private void toggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // The bottom pane shares row 0 with the top pane but starts collapsed, so the top pane
            // shows first.
            Grid.SetRow(this.bottomPaneHost, 0);
            this.bottomPaneHost.Visibility = Visibility.Collapsed;
            this.bottomAndTopPaneView.Visibility = Visibility.Visible;
            this.topPaneView.IsChecked = true;
            this.bottomPaneView.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Attached to the BottomAndTopPaneView radio, so choosing it shows the bottom pane in
        /// place of the top one.
        /// </summary>
        private void OnBottomPaneViewClick(object sender, RoutedEventArgs e)
        {
            this.topPaneHost.Visibility = Visibility.Collapsed;
            this.bottomPaneHost.Visibility = Visibility.Visible;
        }

        private void OnTopPaneViewClick(object sender, RoutedEventArgs e)
        {
            // Only acts in the collapsed layout; otherwise both panes are already visible.
            if (this.toggleButton.IsChecked == true)
            {
                this.topPaneHost.Visibility = Visibility.Visible;
                this.bottomPaneHost.Visibility = Visibility.Collapsed;
            }
        }

        private void OnOpenCloseConsoleButtonClick(object sender, RoutedEventArgs e)
        {
            RowDefinition row = this.ParentGrid.RowDefinitions[2];
            // Click is raised after the toggle, so IsChecked already holds the new state here.
            if (this.toggleButton.IsChecked == true)
            {
                consolePaneRowHeight = row.Height;
                var heightZeroed = new GridLength(0);
                row.Height = heightZeroed;
            }
            else
            {
                // A missing or zero saved height would leave the row invisible, so 100 pixels is
                // used; a saved 250 is restored as 250.
                if (consolePaneRowHeight == null || consolePaneRowHeight.Value.Value == 0)
                {
                    consolePaneRowHeight = new GridLength(100);
                }
                row.Height = consolePaneRowHeight.Value;
            }
        }

        private void topPaneView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Leaves the event unhandled so it keeps routing to the pane's own handlers.
            e.Handled = false;
            this.topPaneView.IsChecked = true;
        }

        private void bottomPaneView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
            this.bottomPaneView.IsChecked = true;

        }

    }
}
