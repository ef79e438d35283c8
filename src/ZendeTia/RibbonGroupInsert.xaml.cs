/*
 * Handles the Insert ribbon group. Text boxes go straight to the main content, and the image and
 * media buttons each open a two-item menu just below the button. A symbol picker popup is offered
 * only while a RichTextBox is selected. The selected element is passed to the InsertSymbolCommand
 * resource, which the popup's SymbolsControl also uses, so symbol insertion targets the current
 * selection.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
namespace ZendeTia
{
    public partial class RibbonGroupInsert : UserControl
    {
        /// <summary>
        /// Built once in the constructor and reused; only its IsOpen flag and offsets change to
        /// show or place the symbol picker.
        /// </summary>
        private Popup _symbolContainer;

        #region"Public"

        public RibbonGroupInsert()
        {
            InitializeComponent();
            // The SymbolsControl gets the same command instance stored in Resources, so the
            // Element set later in OnSelectedElementChanged is seen by the picker too.
            _symbolContainer = new Popup { Child = new SymbolsControl { Command = (InsertSymbolCommand)Resources["InsertSymbolCommand"] } };
        }
        
        public void OnSelectedElementChanged(FrameworkElement element)
        {
            ((InsertSymbolCommand)Resources["InsertSymbolCommand"]).Element = element;
            // Any element that is not a RichTextBox, including null, hides the symbol button and
            // closes a picker that may still be open.
            if (!(element is RichTextBox))
            {
                BtnInsertSymbol.Visibility = System.Windows.Visibility.Collapsed;
                _symbolContainer.IsOpen = false;
            }
            else
                BtnInsertSymbol.Visibility = System.Windows.Visibility.Visible;
        }
        
        #endregion

        #region"Handlers"

        private void BtnInsertTextBox_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.MainContent.OnInsertTextBox();
        }

        private void BtnInsertImage_Click(object sender, RoutedEventArgs e)
        {
            ShowInsertImageMenu();
        }

        private void ShowInsertImageMenu()
        {
            // This is the button's top-left corner in MainContent coordinates. Adding ActualHeight
            // places the menu just under the button: a button at (120, 10) that is 40 high opens
            // the menu at (120, 50).
            Point location = this.BtnInsertImage.TransformToVisual(App.Instance.MainContent).Transform(new Point(.0, .0));
            var menu = new Menu();
            menu.ItemsSource = new string[] { "Insert image from file ...", "Insert image from URL (advanced) ..." };
            menu.Closed += (o, x) =>
            {
                var selectedItem = o as Menu;
                if (selectedItem == null)
                    return;
                var index = selectedItem.SelectedIndex;
                // Indexes follow the ItemsSource order, with 0 for from file and 1 for from URL;
                // any other index does nothing.
                switch (index)
                {
                    case 0:
                        App.Instance.MainContent.OnInsertImageFromFile();
                        break;
                    case 1:
                        App.Instance.MainContent.OnInsertImageFromUrl();
                        break;
                    default:
                        return;
                }
            };
            menu.Show(new Point(location.X, location.Y + this.BtnInsertImage.ActualHeight));
        }

        private void BtnInsertMedia_Click(object sender, RoutedEventArgs e)
        {
            ShowInsertMediaMenu();
        }

        private void ShowInsertMediaMenu()
        {
            Point location = this.BtnInsertMedia.TransformToVisual(App.Instance.MainContent).Transform(new Point(.0, .0));
            var menu = new Menu();
            menu.ItemsSource = new string[] { "Insert media from file ...", "Insert media from URL (advanced) ..." };
            // Same dispatch as the image menu, routed to the media handlers instead.
            menu.Closed += (o, x) =>
            {
                var selectedItem = o as Menu;
                if (selectedItem == null)
                    return;
                var index = selectedItem.SelectedIndex;
                switch (index)
                {
                    case 0:
                        App.Instance.MainContent.OnInsertMediaFromFile();
                        break;
                    case 1:
                        App.Instance.MainContent.OnInsertMediaFromUrl();
                        break;
                    default:
                        return;
                }
            };
            menu.Show(new Point(location.X, location.Y + this.BtnInsertMedia.ActualHeight));
        }

        private void BtnInsertSymbol_Click(object sender, RoutedEventArgs e)
        {
            OnInsertSymbol();
        }

        public void OnInsertSymbol()
        {
            UIElement designer = App.Instance.MainContent.CardFaceDesigner;
            var p = designer.TransformToVisual(App.Instance.MainContent).Transform(new Point(.0, .0));
            // Offsets the picker 80 pixels right and down from the designer's top-left, so a
            // designer at (200, 150) opens it at (280, 230).
            p.X += 80.0;
            p.Y += 80.0;
            _symbolContainer.HorizontalOffset = p.X;
            _symbolContainer.VerticalOffset = p.Y;
            _symbolContainer.IsOpen = true;
        }

        #endregion
    }
}
