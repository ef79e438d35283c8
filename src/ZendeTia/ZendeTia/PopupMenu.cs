/*
 * A static service whose Attach method takes a Popup and has no effect.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZendeTia
{
    public static class PopupMenuService
    {
        public static void Attach(Popup popup)
        {
        }
    }
}
