/*
 * A content control that draws a header above its content. Header and HeaderTemplate are stored as
 * dependency properties. Once the template is applied, the header's clip rectangle is kept in step
 * with the header's size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZendeTia
{
    public class GroupBox : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(GroupBox), null);

        public static readonly DependencyProperty HeaderTemplateProperty =
            DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(GroupBox), null);

        private RectangleGeometry _borderClip;

        private RectangleGeometry _headerClip;

        private ContentControl _header;

        /// <summary>
        /// The template must define parts named BorderClip, HeaderClip and Header with these types;
        /// a part of the wrong type throws on its cast, and a missing Header throws when IsTabStop
        /// is set on it.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _borderClip = (RectangleGeometry)GetTemplateChild("BorderClip");
            _headerClip = (RectangleGeometry)GetTemplateChild("HeaderClip");
            _header = (ContentControl)GetTemplateChild("Header");

            _header.IsTabStop = false;

            IsTabStop = false;

            _header.SizeChanged += Header_SizeChanged;
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }

        private void GroupBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _borderClip.Rect = new Rect(new Point(), e.NewSize);
        }

        private void Header_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The clip starts at the header's left margin and takes the header's new size; for
            // example, a margin of 8 and a size of 100 by 20 give a rectangle at (8,0) sized 100
            // by 20.
            _headerClip.Rect = new Rect(new Point(_header.Margin.Left, 0), e.NewSize);
        }
    }
}
