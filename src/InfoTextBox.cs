/*
 * A text box that shows a placeholder TextBlock from its template while it is empty and unfocused.
 * OnApplyTemplate finds that template part and hooks TextChanged. After that, text changes, focus
 * gain and focus loss each set the placeholder's visibility. Every handler uses the field filled
 * by OnApplyTemplate, so the template must be applied before any of them runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ZendeTia {
    public class InfoTextBox : TextBox {

        /// <summary>
        /// The template part named PlaceholderTextBlock. It stays null until OnApplyTemplate
        /// assigns it.
        /// </summary>
        private TextBlock PlaceholderTextBlock;

        public string PlaceholderText {
            get { return GetValue(PlaceholderTextProperty) as string; }
            set { SetValue(PlaceholderTextProperty, value); }
        }

        // Using a DependencyProperty as the backing store for PlaceholderText.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.Register("PlaceholderText", typeof(string), typeof(InfoTextBox), new PropertyMetadata(String.Empty, OnPlaceholderTextPropertyChanged));

        private static void OnPlaceholderTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        }

        private void InfoTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            // Typing or clearing text while focused also updates the placeholder, so programmatic
            // text changes are reflected too.
            if (String.IsNullOrEmpty(this.Text)) {
                this.PlaceholderTextBlock.Visibility = System.Windows.Visibility.Visible;
            }
            else {
                this.PlaceholderTextBlock.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            this.PlaceholderTextBlock = (TextBlock)this.GetTemplateChild("PlaceholderTextBlock");
            // Each call to OnApplyTemplate adds one more subscription, so reapplying the template
            // attaches the handler again.
            this.TextChanged += InfoTextBox_TextChanged;
        }

        private void PlaceholderTextUpdated(String newValue) {
            if (String.IsNullOrEmpty(newValue))
                this.PlaceholderTextBlock.Visibility = System.Windows.Visibility.Visible;
            else
                this.PlaceholderTextBlock.Visibility = System.Windows.Visibility.Collapsed;
        }        

        #region | Event Handlers |
        protected override void OnGotFocus(RoutedEventArgs e) {
            base.OnGotFocus(e);
            // Focus hides the placeholder even when the text is empty, so the user types into a
            // blank box.
            this.PlaceholderTextBlock.Visibility = System.Windows.Visibility.Collapsed;
        }

        protected override void OnLostFocus(RoutedEventArgs e) {
            base.OnLostFocus(e);
            // Leaving the box brings the placeholder back only if nothing was entered.
            if (String.IsNullOrEmpty(this.Text)) {
                this.PlaceholderTextBlock.Visibility = System.Windows.Visibility.Visible;
            }
            else {
                this.PlaceholderTextBlock.Visibility = System.Windows.Visibility.Collapsed;
            }

        }

        protected override void OnKeyUp(KeyEventArgs e) {
            base.OnKeyUp(e);
            switch (e.Key) {
                case Key.Delete:
                    break;
                case Key.Back:
                    break;
                default:
                    break;
            }
        }
        #endregion

    }
}
