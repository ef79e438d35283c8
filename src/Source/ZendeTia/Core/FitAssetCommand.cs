/*
 * Command that stretches its element to fill its parent and moves it to the canvas origin. It then
 * refreshes the designer's selection display and thumbnail.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZendeTia
{
    public class FitAssetCommand : AssetCommand
    {
        protected override void OnExecute(object parameter)
        {
            var parent = (this.Element.Parent as FrameworkElement);

            this.Element.Width = parent.Width;
            this.Element.Height = parent.Height;
            Canvas.SetLeft(this.Element, 0);
            Canvas.SetTop(this.Element, 0);

            this.Designer.UpdateSelectedElement();
            this.Designer.BuildThumbnail();
        }
    }
}
