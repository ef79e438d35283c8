/*
 * A TextBox that overlays placeholder text using the PlaceHolderTextBlock part of its template.
 * The block is hidden while the box has focus, and otherwise is shown only when Text is null or
 * empty. The isFocused flag lets TextChanged skip updates during editing, leaving OnGotFocus and
 * OnLostFocus to decide visibility then. OnApplyTemplate has to run before focus or text changes,
 * because every handler uses the template block.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace ZendeTia
{
    public class SearchTextBox : TextBox
    {
        private TextBlock textBlock;
        private bool isFocused;

        #region "Public"

        public static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.Register("PlaceholderText", typeof(string),
            typeof(SearchTextBox), new PropertyMetadata(string.Empty, PlaceholderTextChanged));

        public string PlaceholderText
        {
            get { return GetValue(PlaceholderTextProperty) as string; }
            set { SetValue(PlaceholderTextProperty, value); }
        }

        private static void PlaceholderTextChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
        }

        private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Only changes made while unfocused update the block; during focus it stays collapsed.
            if (this.isFocused)
                return;
            if (!string.IsNullOrEmpty(this.Text))
                this.textBlock.Visibility = System.Windows.Visibility.Collapsed;
            else
                this.textBlock.Visibility = System.Windows.Visibility.Visible;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // This is the template part named PlaceHolderTextBlock, and the focus and text
            // handlers all use this reference.
            this.textBlock = (TextBlock)this.GetTemplateChild("PlaceHolderTextBlock");
            this.TextChanged += TextBox_TextChanged;
        }

        #endregion

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            this.isFocused = true;
            base.OnGotFocus(e);
            this.textBlock.Visibility = Visibility.Collapsed;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            this.isFocused = false;
            base.OnLostFocus(e);
            // Leaving focus brings the placeholder back only for an empty box.
            if (string.IsNullOrEmpty(this.Text))
                this.textBlock.Visibility = Visibility.Visible;
            else
                this.textBlock.Visibility = Visibility.Collapsed;
        }


        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
        }
    }
}
