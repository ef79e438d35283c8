using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZendeTia
{
    /// <summary>
    /// Renders the small images of card faces shown in the thumbnail list.
    /// </summary>
    public static class CardThumbnail
    {
        private const double Scale = 0.2;

        public static ImageSource RenderThumbnail(Canvas canvas)
        {
            var bitmap = new WriteableBitmap(canvas, new ScaleTransform { ScaleX = Scale, ScaleY = Scale });
            bitmap.Invalidate();
            return bitmap;
        }
    }
}
