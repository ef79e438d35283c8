using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ZendeTia {
    /// <summary>
    ///  A Designer template that allows for modifying card faces.
    /// </summary>
    public class CardFaceDesigner : Control {
        public delegate void OnThumbnailChanged(ImageSource imgSrc);

        private Viewbox TemplateViewbox;
        private Canvas TemplateCanvasBackground;

        private Canvas TemplateCanvas;
        private DesignerController SelectedElementContorller;

        private OnThumbnailChanged ThumbnailChanged_Callback;

        public CardFaceDesigner() {
            // This makes the control take its template from the default style keyed to this type.
            // OnApplyTemplate depends on the named parts of that template.
            DefaultStyleKey = typeof(CardFaceDesigner);
            SelectedElementContorller = new DesignerController();
            SelectedElementContorller.SelectedElementChanged += SelectedElementContorller_SelectedElementChanged;
            SelectedElementContorller.SelectedObjectDragged += SelectedElementContorller_ElementChanged;
            SizeChanged += CardFaceDesigner_SizeChanged;
        }

        public event OnThumbnailChanged ThumbnailChanged {
            add {
                OnThumbnailChanged _prevHandler;
                OnThumbnailChanged _newHandler;

                // Delegates are immutable, so Combine returns a new list. The compare-exchange
                // publishes it only if no other thread replaced the field since it was read, and
                // otherwise retries with the fresh value.
                do {
                    _prevHandler = ThumbnailChanged_Callback;
                    _newHandler = (OnThumbnailChanged)Delegate.Combine(_prevHandler, value);

                } while (System.Threading.Interlocked.CompareExchange(ref ThumbnailChanged_Callback,
                    _newHandler, _prevHandler) != _prevHandler);
            }

            remove {
                OnThumbnailChanged _prevHandler;
                OnThumbnailChanged _newHandler;

                do {
                    _prevHandler = ThumbnailChanged_Callback;
                    // Removal uses the same retry loop as add. Removing a handler that was never
                    // added leaves the list unchanged.
                    _newHandler = (OnThumbnailChanged)Delegate.Remove(_prevHandler, value);

                } while (System.Threading.Interlocked.CompareExchange(ref ThumbnailChanged_Callback,
                    _newHandler, _prevHandler) != _prevHandler);
            }
        }

        #region OnSelectedElementChange
        public delegate void OnSelectedElementChangedDelegate(FrameworkElement elem);

        OnSelectedElementChangedDelegate OnSelectedElementChanged_Callback;
        public event OnSelectedElementChangedDelegate SelectedElementChanged {
            add {
                OnSelectedElementChangedDelegate prevHandler;
                OnSelectedElementChangedDelegate newHandler;

                do {
                    prevHandler = OnSelectedElementChanged_Callback;
                    newHandler = (OnSelectedElementChangedDelegate)Delegate.Combine(prevHandler, value);

                } while (System.Threading.Interlocked.CompareExchange(ref OnSelectedElementChanged_Callback,
                    newHandler, prevHandler) != prevHandler);
            }

            remove {
                OnSelectedElementChangedDelegate prevHandler;
                OnSelectedElementChangedDelegate newHandler;

                do {
                    prevHandler = OnSelectedElementChanged_Callback;
                    newHandler = (OnSelectedElementChangedDelegate)Delegate.Remove(prevHandler, value);

                } while (System.Threading.Interlocked.CompareExchange(ref OnSelectedElementChanged_Callback,
                    newHandler, prevHandler) != prevHandler);
            }
        }

        #endregion

        #region DependencryProperty_IsCardFront

        /// <summary>
        ///  Is the card that should appear IS the front face or back. 
        ///  Mostly this property is used to modify the background color
        /// </summary>
        public bool IsCardFront {
            get { return (bool)GetValue(IsCardFrontProperty); }
            set { SetValue(IsCardFrontProperty, value); }
        }

        #region DependencyProperty_IsCardFront
        /// <summary>
        ///  Is the card that should appear IS the front face or back. 
        ///  Mostly this property is used to modify the background color
        /// </summary>
        public static readonly DependencyProperty IsCardFrontProperty =
            DependencyProperty.Register(h.av.arf(13472), typeof(bool), typeof(CardFaceDesigner), new PropertyMetadata(false, IsCardFrontProperty_ValueChanged));

        /// <summary>
        ///  Is the card that should appear IS the front face or back. 
        ///  Mostly this property is used to modify the background color
        /// </summary>
        private static void IsCardFrontProperty_ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        }
        #endregion

        #endregion

        #region Property: SelectedElementProperty

        /// <summary>
        ///  The currently selected element for the controller
        /// </summary>
        public FrameworkElement SelectedElement {
            get { return GetValue(SelectedElementProperty) as FrameworkElement; }
            set { SetValue(SelectedElementProperty, value); }
        }

        #region SelectedElementProperty
        /// <summary>
        ///  The currently selected element for the controller
        /// </summary>
        public static readonly DependencyProperty SelectedElementProperty =
           DependencyProperty.Register(h.av.arf(13498), typeof(FrameworkElement), typeof(CardFaceDesigner), new PropertyMetadata(null, SelectedElementProperty_ValueChanged));

        /// <summary>
        ///  The currently selected element for the controller
        /// </summary>
        private static void SelectedElementProperty_ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            CardFaceDesigner a;
            if ((a = d as CardFaceDesigner) != null) {
                // The controller is told about the new selection before subscribers are notified,
                // so handlers that query it see the new element.
                a.SelectedElementContorller.SelectedElement = e.NewValue as FrameworkElement;
                a.OnSelectedElementChanged(e.OldValue as FrameworkElement, e.NewValue as FrameworkElement);
            }
        }

        /// <summary>
        ///  Called when the selected element changes for the controller.
        /// </summary>
        void OnSelectedElementChanged(FrameworkElement oldValue, FrameworkElement newValue) {
            RichTextBox rtbox;
            if (OnSelectedElementChanged_Callback != null) OnSelectedElementChanged_Callback(newValue);
            // The previous RichTextBox is detached before the new one is attached. Only the
            // selected rich text box triggers thumbnail rebuilds as its content changes.
            if ((rtbox = oldValue as RichTextBox) != null) rtbox.ContentChanged -= RichTextBox_ContentChanged;
            if ((rtbox = newValue as RichTextBox) != null) rtbox.ContentChanged += RichTextBox_ContentChanged;
        }
        /// <summary>
        ///  Called when the content of a RichTextBox changes
        /// </summary>
        void RichTextBox_ContentChanged(object sender, ContentChangedEventArgs e) {
            // The rebuild is queued on the dispatcher rather than run inside the event. Each
            // trigger queues its own rebuild, so several changes in one pass produce several
            // renders.
            Dispatcher.BeginInvoke(delegate { BuildThumbnail(); });
        }
        /// <summary>
        ///  Called when the control changes size
        /// </summary>
        void CardFaceDesigner_SizeChanged(object sender, SizeChangedEventArgs e) {
            Dispatcher.BeginInvoke(delegate { BuildThumbnail(); });
        }
        #endregion
        #endregion

        #region Property: CanvasProperty

        /// <summary>
        ///  The underlying canvas being edited
        /// </summary>
        public Canvas Canvas {
            get { return GetValue(CanvasProperty) as Canvas; }
            set { SetValue(CanvasProperty, value); }
        }

        #region CanvasProperty
        /// <summary>
        ///  The underlying canvas being edited
        /// </summary>
        public static readonly DependencyProperty CanvasProperty =
            DependencyProperty.Register(h.av.arf(13532), typeof(Canvas), typeof(CardFaceDesigner), new PropertyMetadata(null, CanvasProperty_ValueChanged));

        /// <summary>
        ///  The underlying canvas being edited
        /// </summary>
        private static void CanvasProperty_ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            Canvas child;
            CardFaceDesigner c;
            if ((c = d as CardFaceDesigner) != null) {
                // The selection is cleared first so the controller and the RichTextBox handler let
                // go of an element from the replaced canvas.
                c.SelectedElement = null;
                // Before the template is applied the background part is null and nothing is
                // attached here. OnApplyTemplate adds the current Canvas once the part exists.
                if (c.TemplateCanvasBackground != null) {
                    c.TemplateCanvasBackground.Children.Clear();
                    if ((child = e.NewValue as Canvas) != null) {
                        c.TemplateCanvasBackground.Children.Add(child);
                        // Every child is cast to FrameworkElement, so any other child type throws
                        // here.
                        foreach (FrameworkElement fhwkElem in child.Children)
                            c.SelectedElementContorller.Add(fhwkElem);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// This is valid only after OnApplyTemplate has found the background part, and throws
        /// before that.
        /// </summary>
        public Size CanvasSize { get { return new Size(TemplateCanvasBackground.Width, TemplateCanvasBackground.Height); } }
        #endregion

        /// <summary>
        ///  Forces the selected element to apply all its modifications 
        /// </summary>
        public void UpdateSelectedElement() {
            SelectedElementContorller.UpdateSelectedElement();
        }

        /// <summary>
        ///  Adds a new FrameworkElement to the canvas
        /// </summary>
        /// <param name="elem"> The element to add </param>
        public void Add(FrameworkElement elem) {
            // The Loaded handler removes itself, so each added element triggers one rebuild on
            // first load.
            elem.Loaded += FrameworkElement_Loaded;

            switch (elem) {
                case ImageAsset img: img.StateChanged += ImageAsset_StateChanged; break;
                case VideoPlayer.Page vid: vid.MediaOpened += VideoPlayer_MediaOpened; vid.MediaFailed += VideoPlayer_MediaFailed; break;
            }

            // Canvas must be set before adding. The element goes into the visual tree first and
            // then under the controller.
            Canvas.Children.Add(elem);
            SelectedElementContorller.Add(elem);

            Dispatcher.BeginInvoke(delegate { BuildThumbnail(); });
        }

        /// <summary>
        ///  Called when the image state changed
        /// </summary>
        private void ImageAsset_StateChanged(object sender, EventArgs e) {
            var imageAsset = sender as ImageAsset;
            // The handler unsubscribes on the first state change, so FitToSize runs only once per
            // image asset.
            imageAsset.StateChanged -= ImageAsset_StateChanged;

            Dispatcher.BeginInvoke(delegate {
                // The fit is deferred so it uses the canvas size after the current layout pass.
                imageAsset.FitToSize(CanvasSize);
                BuildThumbnail();
            });
        }

        /// <summary>
        ///  Called when the video failed to open
        /// </summary>
        void VideoPlayer_MediaFailed(object sender, ExceptionRoutedEventArgs e) {
            (sender as VideoPlayer.Page).MediaFailed -= VideoPlayer_MediaFailed;
            Dispatcher.BeginInvoke(delegate { BuildThumbnail(); });
        }
        /// <summary>
        ///  Called when the video opens
        /// </summary>
        void VideoPlayer_MediaOpened(object sender, RoutedEventArgs e) {
            (sender as VideoPlayer.Page).MediaOpened -= VideoPlayer_MediaOpened;
            Dispatcher.BeginInvoke(delegate { BuildThumbnail(); });
        }

        /// <summary>
        ///  Removes an element from the control
        /// </summary>
        /// <param name="elem"> The element to remove</param>
        public void RemoveElement(FrameworkElement elem) {
            // Deselecting before removal detaches the controller and any RichTextBox handler from
            // the element being removed.
            SelectedElement = null;
            Canvas.Children.Remove(elem);
            Dispatcher.BeginInvoke(delegate { BuildThumbnail(); });
        }

        /// <summary>
        ///  Called when a framework element is loaded onto the control.
        /// </summary>
        void FrameworkElement_Loaded(object sender, RoutedEventArgs e) {
            (sender as FrameworkElement).Loaded -= FrameworkElement_Loaded;
            Dispatcher.BeginInvoke(delegate { BuildThumbnail(); });
        }

        /// <summary>
        ///  The method called when the template has been applyed
        /// </summary>
        public override void OnApplyTemplate() {
            TemplateViewbox = GetTemplateChild(h.av.arf(13324)) as Viewbox;
            TemplateCanvasBackground = GetTemplateChild(h.av.arf(13342)) as Canvas;
            // The background path is chosen from IsCardFront when the template is applied. The
            // binding to Settings.Instance then follows changes to that setting.
            var background = new Binding() {
                Source = Settings.Instance,
                Path = new PropertyPath(
                    IsCardFront ? h.av.arf(13430) : h.av.arf(13390)
                )
            };

            TemplateCanvasBackground.SetBinding(Canvas.BackgroundProperty, background);

            if (Canvas != null)
                TemplateCanvasBackground.Children.Add(Canvas);

            TemplateCanvas = GetTemplateChild(h.av.arf(13358)) as Canvas;

            // The controller receives the overlay canvas and the viewbox only after both template
            // parts are looked up.
            SelectedElementContorller.SetCanvas(TemplateCanvas, TemplateViewbox);

            // A left click that reaches the control clears the selection, which detaches any
            // selected RichTextBox.
            MouseLeftButtonDown += delegate { SelectedElement = null; };
        }

        /// <summary>
        ///  Builds an image for the current design
        /// </summary>
        public void BuildThumbnail() {
            // Forcing a layout pass makes the render reflect the latest sizes and positions of the
            // children.
            TemplateCanvasBackground.UpdateLayout();

            if (ThumbnailChanged_Callback != null)
                ThumbnailChanged_Callback(CardThumbnail.RenderThumbnail(TemplateCanvasBackground));
        }

        /// <summary>
        ///  Called when the controller selects an element
        /// </summary>
        private void SelectedElementContorller_SelectedElementChanged(FrameworkElement elem) {
            // Setting the property pushes the value back into the controller through the change
            // callback. That callback fires only when the value actually differs, so this does not
            // loop.
            SelectedElement = elem;
        }

        /// <summary>
        ///  Called when the controller changes an element
        /// </summary>
        private void SelectedElementContorller_ElementChanged() {
            Dispatcher.BeginInvoke(delegate { BuildThumbnail(); });
        }

        /// <summary>
        ///  Called when the controller modifies an element
        /// </summary>
        private void SelectedElementContorller_ElementModified(object sender, EventArgs e) {
            Dispatcher.BeginInvoke(delegate { BuildThumbnail(); });
        }
    }
}
