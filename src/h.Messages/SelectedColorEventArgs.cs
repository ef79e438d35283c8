using System;
using System.Windows.Media;

namespace ZendeTia
{
    public class SelectedColorEventArgs : EventArgs
    {
        public readonly Color SelectedColor;
    }
}
