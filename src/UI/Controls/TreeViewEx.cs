/*
 * Adds in-place renaming to a TreeView: F2 puts the selected EditingBase item into edit mode and
 * hooks the first TextBox found inside its container. Enter or loss of focus pushes the text to
 * the bound source, while Escape puts back the text captured at the start. Either way the item
 * leaves edit mode and the handlers are detached. SelectedItem is shadowed so that setting it
 * selects the item's container.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections;
using Telerik.Windows.Data;

namespace ZendeTia
{
    public class TreeViewEx : TreeView
    {
        private string _originalText;
        private List<EditingBase> _selectedItems;
        private bool IsControlDown
        {
            get
            {
                return KeyboardTools.IsKeyDown(ModifierKeys.Control);
            }
        }
        public new object SelectedItem
        {
            get
            {
                return base.SelectedItem;
            }
            set
            {
                // Selection goes through the container's IsSelected; if no container is found for
                // the value, the selection stays as it was.
                if (base.SelectedItem != value)
                {
                    var container = this.GetContainerFromItem(value);
                    if (container != null)
                        container.IsSelected = true;
                }
            }
        }
        public IList SelectedItems
        {
            get
            {
                return _selectedItems;
            }
        }
        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {

        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.Key == Key.F2)
            {
                BeginEdit();
            }
        }

        // begins edit on selected object
        public void BeginEdit()
        {
            var item = SelectedItem as EditingBase;
            if (item != null)
            {
                item.IsEditing = true;
            }
            if (SelectedItem != null)
            {
                var container = this.GetContainerFromItem(SelectedItem);
                var textbox = VisualHelper.FindVisualChild<TextBox>(container);
                if (textbox != null)
                {
                    // This captured text is what Escape restores in EndEdit.
                    _originalText = textbox.Text;
                    textbox.SelectionStart = textbox.Text.Length;
                    // Removing before adding keeps exactly one subscription of each handler when
                    // F2 is pressed again on the same box.
                    textbox.KeyUp -= OnTextBoxKeyUp;
                    textbox.LostFocus -= OnTextBoxLostFocus;
                    textbox.KeyUp += OnTextBoxKeyUp;
                    textbox.LostFocus += OnTextBoxLostFocus;
                    textbox.Focus();
                }
            }
        }

        // saves or cancels the edit and detaches from the text box
        private void EndEdit(TextBox box, bool save = true)
        {
            (box.GetBindingExpression(TextBox.TextProperty).DataItem as EditingBase).IsEditing = false;
            if (save)
            {
                // Writes the box's current text to the bound property through its binding.
                box.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
            else
            {
                // Cancelling puts back the text captured in BeginEdit instead of updating the
                // source.
                box.Text = _originalText;
            }
            // Detaching here stops the focus loss that follows Enter or Escape from running
            // EndEdit a second time.
            box.LostFocus -= OnTextBoxLostFocus;
            box.KeyUp -= OnTextBoxKeyUp;
        }
        private void OnTextBoxKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                EndEdit(sender as TextBox, false);
            }
            // Keys other than Escape and Enter do nothing, so typing continues.
            if (e.Key == Key.Enter)
            {
                EndEdit(sender as TextBox);
            }
        }
        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            EndEdit(sender as TextBox);
        }
    }
}
