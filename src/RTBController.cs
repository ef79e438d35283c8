/*
 * Gives a rich text box its own context menu. The right button press is marked handled, and on
 * release a new menu for that box is created and shown at the pointer position relative to the
 * application's root visual.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZendeTia {
    public class RTBController {
        private RichTextBox richTextBox;
        public RTBController(RichTextBox richTextBox) {
            this.richTextBox = richTextBox;
            richTextBox.MouseRightButtonDown += OnMouseRightButtonDown;
            richTextBox.MouseRightButtonUp += OnMouseRightButtonUp;
        }
        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            e.Handled = true;
        }
        private void OnMouseRightButtonUp(object sender, MouseButtonEventArgs e) {
            // A new menu is built on every release, so no menu state carries over between clicks.
            RTBContextMenu contextMenu = new RTBContextMenu(this.richTextBox);
            contextMenu.Show(e.GetPosition(Application.Current.RootVisual));
        }
    }
}
