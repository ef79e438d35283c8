/*
 * Implements editor commands for a RichTextBox through ICommand. Three commands toggle bold,
 * italic or underline on the selection of whichever RichTextBox has focus, and a fourth writes a
 * symbol, named by its HTML entity name, into a RichTextBox set through a dependency property.
 * CanExecute returns true in every command, and each Execute puts keyboard focus back into the box
 * it edited. The commands share no state.
 */
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace ZendeTia
{
    public class BoldCommand : ICommand
    {
        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Raises CanExecuteChanged with empty arguments, and only when a handler is attached.
        /// </summary>
        private void OnCanExecuteChanged()
        {
            if (this.CanExecuteChanged != null)
            {
                CanExecuteChanged(this, new EventArgs());
            }
        }
        public void Execute(object parameter)
        {
            // Uses the element that has focus when the command runs. If that element is not a
            // RichTextBox, the command does nothing.
            RichTextBox rtb = FocusManager.GetFocusedElement() as RichTextBox;

            if (rtb != null)
            {
                // A selection of mixed weights does not give back a single FontWeight, so the type
                // test guards the cast. Only a selection that is all Normal becomes Bold. For
                // example, a selection that is half bold and half normal becomes Normal
                // throughout.
                if (rtb.Selection.GetPropertyValue(Inline.FontWeightProperty) is FontWeight && (FontWeight)rtb.Selection.GetPropertyValue(Inline.FontWeightProperty) == FontWeights.Normal)
                {
                    rtb.Selection.ApplyPropertyValue(Inline.FontWeightProperty, FontWeights.Bold);
                }
                else //CHANGING EXISTING STYLE
                {
                    rtb.Selection.ApplyPropertyValue(Inline.FontWeightProperty, FontWeights.Normal);
                }
                // Returns keyboard focus to the box so typing can carry on in the edited text.
                rtb.Focus();
            }
        }
        #endregion
    }
    public class ItalicCommand : ICommand
    {
                #region ICommand Members

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        private void OnCanExecuteChanged()
        {
            if (this.CanExecuteChanged != null)
            {
                CanExecuteChanged(this, new EventArgs());
            }
        }
        public void Execute(object parameter)
        {
            RichTextBox rtb = FocusManager.GetFocusedElement() as RichTextBox;

            if (rtb != null)
            {
                // Same toggle as in BoldCommand: only an all-Normal selection turns Italic, and a
                // mixed or italic selection turns Normal.
                if (rtb.Selection.GetPropertyValue(Inline.FontStyleProperty) is FontStyle && (FontStyle)rtb.Selection.GetPropertyValue(Inline.FontStyleProperty) == FontStyles.Normal)
                {
                    rtb.Selection.ApplyPropertyValue(Inline.FontStyleProperty, FontStyles.Italic);
                }
                else //CHANGING EXISTING STYLE
                {
                    rtb.Selection.ApplyPropertyValue(Inline.FontStyleProperty, FontStyles.Normal);
                }
                rtb.Focus();
            }
        }
        #endregion
    }
    public class UnderlineCommand : ICommand
    {
        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        private void OnCanExecuteChanged()
        {
            if (this.CanExecuteChanged != null)
            {
                CanExecuteChanged(this, new EventArgs());
            }
        }
        public void Execute(object parameter)
        {
            RichTextBox rtb = FocusManager.GetFocusedElement() as RichTextBox;

            if (rtb != null)
            {
                // Any non-null decoration value clears the decorations. Underline is applied only
                // when the selection reports null.
                if (rtb.Selection.GetPropertyValue(Inline.TextDecorationsProperty) != null)
                {
                    rtb.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
                }
                else //CHANGING EXISTING STYLE
                {
                    rtb.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations.Underline);
                }
                rtb.Focus();
            }
        }
        #endregion
    }
    
    public class InsertSymbolCommand : DependencyObject, ICommand
    {
        /// <summary>
        /// The property is registered under the name "Element", which matches the CLR wrapper
        /// below. Commands target this bound element, not the focused one.
        /// </summary>
        public static readonly DependencyProperty SelectedElementProperty = DependencyProperty.Register("Element", typeof(FrameworkElement), typeof(InsertSymbolCommand), new PropertyMetadata(null, SelectedElementPropertyChanged));

        public FrameworkElement Element
        {
            get { return GetValue(SelectedElementProperty) as FrameworkElement; }
            set { SetValue(SelectedElementProperty, value); }
        }

        private static void SelectedElementPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
        private void OnCanExecutedChanged()
        {
            if (this.CanExecuteChanged != null)
            {
                CanExecuteChanged(this, new EventArgs());
            }
        }

        public void Execute(object parameter)
        {
            RichTextBox rtb = Element as RichTextBox;

            if (rtb != null)
            {
                // Wraps the parameter as an entity and decodes it, then replaces the selected text
                // with the result. For example, "copy" becomes "&copy;", which decodes to ©.
                rtb.Selection.Text = HttpUtility.HtmlDecode(string.Format("&{0};", parameter));
                rtb.Focus();
            }
        }
    }
}
