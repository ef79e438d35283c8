/*
 * Base for lightweight popup dialogs shown at a given point. On the first Show it builds a Popup
 * holding a transparent mask sized to the host content. The subclass's content sits over the mask
 * at the top left, offset by a margin equal to the requested point. Clicks on the mask, which
 * means outside the content, go to OnClickOutside, which subclasses may override. Show and Close
 * must alternate, because a second Show without a Close throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ZendeTia
{
    public abstract class Dialog
    {
        #region Fields

        private Point _location;
        /// <summary>
        /// Set by Show and cleared by Close, it guards against showing the dialog twice.
        /// </summary>
        private bool _show;

        private Popup _popup;
        private Grid _layoutRoot;
        private Canvas _mask;
        private FrameworkElement _content;

        #endregion

        #region Methods

        public void Show(Point location)
        {
            if (_show)
                throw new InvalidOperationException();

            _show = true;
            _location = location;
            EnsurePopup();
            _content.Margin = new Thickness(_location.X, _location.Y, 0, 0);
            _popup.IsOpen = true;
        }

        public void Close()
        {
            _show = false;

            if (_popup != null)
            {
                _popup.IsOpen = false;
            }
        }

        protected virtual void OnClickOutside()
        {
        }

        /// <summary>
        /// Called once, when the popup is first built; the same element is reused on later shows.
        /// </summary>
        protected abstract FrameworkElement GetContent();

        #endregion

        private void EnsurePopup()
        {
            if (_popup == null)
            {
                _popup = new Popup();

                _layoutRoot = new Grid();
                _mask = new Canvas();
                _mask.MouseLeftButtonDown += mask_MouseLeftButtonDown;
                _mask.MouseRightButtonDown += mask_MouseRightButtonDown;
                // A transparent brush, unlike no brush, lets the canvas receive mouse clicks
                // across its whole area.
                _mask.Background = new SolidColorBrush(Colors.Transparent);
                _layoutRoot.Children.Add(_mask);

                _content = GetContent();
                _content.VerticalAlignment = VerticalAlignment.Top;
                _content.HorizontalAlignment = HorizontalAlignment.Left;
                _layoutRoot.Children.Add(_content);

                _popup.Child = _layoutRoot;

                Resize();
            }
            else
                return;
        }

        /// <summary>
        /// Sizes the layout root and mask to the host's current size, so the mask covers everything
        /// outside the content.
        /// </summary>
        private void Resize()
        {
            if (_layoutRoot != null)
            {
                _layoutRoot.Height = Application.Current.Host.Content.ActualHeight;
                _layoutRoot.Width = Application.Current.Host.Content.ActualWidth;

                if (_mask != null)
                {
                    _mask.Width = _layoutRoot.Width;
                    _mask.Height = _layoutRoot.Height;
                }
            }
        }

        void mask_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnClickOutside();
        }

        void mask_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            OnClickOutside();
        }
    }
}
