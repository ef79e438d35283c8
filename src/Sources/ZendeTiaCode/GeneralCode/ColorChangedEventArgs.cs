using System.Windows;

namespace ZendeTia
{
    /// <summary>
    /// the event of SelectedColor changed
    /// </summary>
    public delegate void SelectedColorChangedHandler(object sender, SelectedColorEventArgs e);

    /// <summary>
    /// the event of SelectedColor changing
    /// </summary>
    public delegate void SelectedColorChangingHandler(object sender, SelectedColorEventArgs e);

    /// <summary>
    /// the dragged direction
    /// </summary>
    public enum DragDirection : int
    {
        /// <summary>
        /// can drag to top
        /// </summary>
        Top = 1,
        /// <summary>
        /// can drag to left
        /// </summary>
        Left = 2,
        /// <summary>
        /// can drag to right
        /// </summary>
        Right = 4,
        /// <summary>
        /// can drag to bottom
        /// </summary>
        Bottom = 8,
    }
}
