/*
 * Holds UIElement items in a plain Collection, adding no behavior.
 */
using System.Collections.ObjectModel;
using System.Windows;


namespace ZendeTia
{
    public class UIElementCollectionEx : Collection<UIElement>
    {
        public UIElementCollectionEx() : base() { }
    }
}
