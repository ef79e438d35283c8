/*
 * Carries one brush, fixed at construction, to handlers of a selected-brush-changed event; it may
 * be null.
 */
using System;
using System.Windows.Media;

namespace ZendeTia
{
    public class SelectedBrushEventArgs : EventArgs
    {
        public readonly Brush SelectedBrush;

        public SelectedBrushEventArgs(Brush selectedBrush)
        {
            SelectedBrush = selectedBrush;
        }
    }
}
