using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using System.ComponentModel;
using System.Collections.Generic;

namespace ZendeTia
{
    /// <summary>
    /// Keeps track of the state for each side of a flashcard. 
    /// This will be used for both faces.
    /// </summary>
    public class CardFace : INotifyPropertyChanged, ISerialization
    {
        /// <summary>
        /// The same card element serves both faces; IsFront picks which one is read and written.
        /// </summary>
        private XElement element;
        private ImageSource thumbnail;
        private Canvas canvas;
        private bool isDirty;
        private bool isFront;

        public CardFace(XElement element, bool isFront)
        {
            this.element = element;
            IsFront = isFront;
        }

        /// <summary>
        /// Notifies listeners when a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // The name of this face.
        public string Name
        {
            get
            {
                if (!IsFront)
                    return "Back";

                return "Front";
            }
        }

        /// <summary>
        /// Determines if this face is the front or back of the card.
        /// </summary>
        public bool IsFront
        {
            get { return isFront; }
            private set { isFront = value; }
        }

        /// <summary>
        /// Determines if this face has changed since it was last saved.
        /// </summary>
        public bool IsDirty
        {
            get { return isDirty; }
            set
            {
                // Unlike Thumbnail, this raises no PropertyChanged.
                if (IsDirty != value)
                {
                    isDirty = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the thumbnail for this face of the card.
        /// </summary>
        public ImageSource Thumbnail
        {
            get { return thumbnail; }
            set
            {
                // Compares by reference, so only a different ImageSource instance notifies.
                if (Thumbnail != value)
                {
                    thumbnail = value;
                    OnPropertyChanged("Thumbnail");
                }
            }
        }

        /// <summary>
        /// Gets the canvas for the current face.
        /// </summary>
        public Canvas Canvas
        {
            get
            {
                // Loaded from the XML on first access and cached. Later edits live only in this
                // instance until saved.
                if (canvas == null)
                    canvas = GetCanvas();

                return canvas;
            }
        }

        /// <summary>
        /// Gets the canvas for the current face.
        /// </summary>
        public Canvas GetCanvas()
        {
            // Every call loads a new canvas, separate from the cached one behind the Canvas
            // property.
            return Storage.LoadCardFace(element, IsFront);
        }

        /// <summary>
        /// Gets a list of the text on the canvas of the current face.
        /// </summary>
        public List<string> GetCanvasText()
        {
            return Storage.GetCardFaceText(element, IsFront);
        }

        /// <summary>
        /// Saves changes to the XML file if the face has changed.
        /// </summary>
        public void Save()
        {
            // Writes the cached canvas, not a fresh load. IsDirty is left unchanged afterwards.
            if (IsDirty)
            {
                Storage.SaveCardFace(element, canvas, IsFront);
            }
        }

        /// <summary>
        /// Generates notifications when properties change.
        /// </summary>        
        private void OnPropertyChanged(string e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(e));
            }
        }
    }
}
