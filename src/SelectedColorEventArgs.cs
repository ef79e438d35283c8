/*
 * Passes one Color to handlers of a colour-selection event; the value is fixed when constructed.
 */
using System;
using System.Windows.Media;

namespace ZendeTia
{
    public class SelectedColorEventArgs : EventArgs
    {
        public readonly Color SelectedColor;

        public SelectedColorEventArgs(Color selectedColor)
        {
            SelectedColor = selectedColor;
        }
    }
}
