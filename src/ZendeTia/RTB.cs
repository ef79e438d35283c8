/*
 * On a left click, this hit-tests under the pointer and, if another rich text box is there, makes
 * this one read-only and focuses that one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace ZendeTia
{
    public class RTB : RichTextBox
    {
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            Point point = e.GetPosition(this);

            // Hit-testing expects root-visual coordinates, so the local click point is converted
            // first.
            GeneralTransform transform = this.TransformToVisual(Application.Current.RootVisual);

            point = transform.Transform(point);

            IEnumerable<UIElement> elements = VisualTreeHelper.FindElementsInHostCoordinates(point, Application.Current.RootVisual);

            // Excluding this control keeps it from selecting itself.
            UIElement topPanned = elements.Where(b => b is RichTextBox && b != this).FirstOrDefault();

            if (topPanned != null)
            {
                IsReadOnly = true;
                (topPanned as RichTextBox).Focus();
            }
        }
    }
}
