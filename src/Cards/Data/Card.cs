/*
 * Wraps one card's XML element as a bindable object. Scheduling and status properties read and
 * write attributes directly on the element, falling back to defaults when an attribute is absent
 * or unparseable. Every setter marks the card dirty, which registers it in
 * ModifiedItemsContainer.Items and flags its CardSet. Faces and canvases are built lazily from the
 * same element and then cached. Remove detaches the element and stops Save from writing faces
 * until MoveTo puts it back, and the thumbnails and Index raise PropertyChanged for bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Windows.Browser;
using Telerik.Windows.Controls;

namespace ZendeTia
{
    public class Card : DependencyObject, System.ComponentModel.INotifyPropertyChanged, ISerialization
    {
        /// <summary>
        /// The card's element in the set's XML; every persisted property below is an attribute on
        /// it, so their changes land in the document as soon as they are set, not on Save.
        /// </summary>
        public XElement storage;

        private CardSet cardsetContainer = null;
        private CardFace _FrontFace;
        private CardFace _BackFace;
        private ImageSource _FrontThumbnail;
        private ImageSource _BackThumbnail;
        private Canvas _FrontCanvas = null;
        private Canvas _BackCanvas = null;
        private bool isDirty = false;
        /// <summary>
        /// Set by Remove and cleared by MoveTo; while it is set, Save does nothing, so a detached
        /// card's faces are not written.
        /// </summary>
        private bool isBeingRemoved = false;

        public bool IsDirty
        {
            get
            {
                return isDirty;
            }

            set
            {
                // Only a real change acts, so repeatedly setting true adds the card to
                // ModifiedItemsContainer.Items once, and clearing removes it only if present.
                // Setting true also flags the owning CardSet, so a card must have one by then.
                if (isDirty != value)
                {
                    isDirty = value;
                    if (value)
                    {
                        ModifiedItemsContainer.Items.Add(this);
                        CardSet.IsDirty = true;
                    }
                    else
                    {
                        if(ModifiedItemsContainer.Items.Contains(this))
                            ModifiedItemsContainer.Items.Remove(this);
                    }
                }
            }
        }

        private class CardStats
        {
            public string Title { get; set; }
        }

        /// <summary>
        /// Values of the Status attribute; ctNewUnviewed equals the Status getter's default, so a
        /// card without the attribute reads as new.
        /// </summary>
        public const string ctNewUnviewed = "Undefined";
        public const string ctMissed = "Missed";
        public const string ctCorrect = "Correct";

        private Card()
        {
        }

        public Card(XElement element, CardSet cardSet)
        {
            this.storage = element;
            this.cardsetContainer = cardSet;
        }

        /// <summary>
        /// Each check can overwrite the one before, and only dates are compared. Last viewed
        /// yesterday and next view today gives Due; both today gives Scheduled Today, because the
        /// Due check needs the last view to be before today; only NextView set stays Viewed.
        /// </summary>
        public string SpacedStatus
        {
            get
            {
                string result = "Viewed";
                DateTime today = DateTime.Now.Date;

                if (this.LastViewed == null && this.NextView == null)
                    result = "Not Started";

                if (this.LastViewed != null && this.NextView != null)
                    if (this.LastViewed.Value.Date == this.NextView.Value.Date)
                        result = "Scheduled Today";

                if (this.LastViewed != null && this.LastViewed.Value.Date < today)
                    if (this.NextView != null && this.NextView.Value.Date <= today)
                        result = "Due";

                return result;
                
            }
        }

        public string Status
        {
            get
            {
                string result = "Undefined";

                // A missing attribute or any exception while reading, including a null element,
                // leaves the default Undefined.
                try
                {
                    XAttribute _Status = this.storage.Attribute("Status");
                    if(_Status != null)
                    {
                        result = _Status.Value.ToString();
                    }
                }
                catch
                {
                }

                return result;
            }

            set
            {
                // Writing null removes the attribute, which then reads back as Undefined.
                this.storage.SetAttributeValue("Status", value);
                this.IsDirty = true;

            }
        }

        public DateTime? LastViewed
        {
            get
            {
                DateTime? result = null;

                // Missing or unparseable text yields null rather than an exception.
                try
                {
                    XAttribute _LastViewed = this.storage.Attribute("LastViewed");

                    if (_LastViewed != null)
                    {
                        result = DateTime.Parse(_LastViewed.Value);
                    }
                }
                catch
                {
                }

                return result;
            }

            set
            {
                // Only the date part is kept, as a short date string in the current culture, so
                // 14:30 on a day reads back as midnight of that day; null removes the attribute
                // and the getter then returns null.
                string temp = null;

                if (value != null)
                    temp = value.Value.ToShortDateString();

                this.storage.SetAttributeValue("LastViewed", temp);
                this.IsDirty = true;

            }
        }

        /// <summary>
        /// Follows the same storage rules as LastViewed, on the NextView attribute.
        /// </summary>
        public DateTime? NextView
        {
            get
            {
                DateTime? result = null;

                try
                {
                    XAttribute _NextView = this.storage.Attribute("NextView");

                    if (_NextView != null)
                    {
                        result = DateTime.Parse(_NextView.Value);
                    }
                }
                catch
                {
                }

                return result;
            }

            set
            {
                string temp = null;

                if (value != null)
                    temp = value.Value.ToShortDateString();

                this.storage.SetAttributeValue("NextView", temp);
                this.IsDirty = true;

            }
        }

        /// <summary>
        /// Iteration, IV and EF share one pattern: parse the attribute or fall back to a default
        /// (1, 2 and 2.5), and have the setter store ToString text and mark the card dirty.
        /// </summary>
        public int Iteration
        {
            get
            {
                int result = 1;

                try
                {
                    XAttribute _Iteration = this.storage.Attribute("Iteration");

                    if (_Iteration != null)
                    {
                        result = int.Parse(_Iteration.Value.ToString());
                    }
                }
                catch
                {
                }

                return result;
            }

            set
            {
                this.storage.SetAttributeValue("Iteration", value.ToString());
                this.IsDirty = true;

            }
        }

        public int IV
        {
            get
            {
                int result = 2;

                try
                {
                    XAttribute _IV = this.storage.Attribute("IV");

                    if (_IV != null)
                    {
                        result = int.Parse(_IV.Value.ToString());
                    }
                }
                catch
                {
                }

                return result;
            }

            set
            {
                this.storage.SetAttributeValue("IV", value.ToString());
                this.IsDirty = true;

            }
        }

        public double EF
        {
            get
            {
                double result = 2.5;

                try
                {
                    XAttribute _EF = this.storage.Attribute("EF");

                    if (_EF != null)
                    {
                        result = double.Parse(_EF.Value.ToString());
                    }
                }
                catch
                {
                }

                return result;
            }

            // EF is written and parsed with the current culture's number format.
            set
            {
                this.storage.SetAttributeValue("EF", value.ToString());
                this.IsDirty = true;

            }
        }

        /// <summary>
        /// One-based position in the owning set's Cards, recomputed on every read; having no field,
        /// it raises no change of its own, so bindings learn of a new value only when UpdateIndex
        /// is called.
        /// </summary>
        public int Index
        {
            get { return this.cardsetContainer.Cards.IndexOf(this) + 1; }
        }

        /// <summary>
        /// Built on first access over the same element, with true selecting the front; later reads
        /// return the same instance, and Save writes only faces that were built.
        /// </summary>
        public CardFace FrontFace
        {
            get
            {
                if (this._FrontFace == null)
                {
                    this._FrontFace = new CardFace(this.storage, true);
                }
                return _FrontFace;
            }
        }

        public CardFace BackFace
        {
            get
            {
                if (this._BackFace == null)
                {
                    this._BackFace = new CardFace(this.storage, false);
                }
                return _BackFace;
            }
        }

        /// <summary>
        /// Held only in memory, not in the element; PropertyChanged is raised only when a different
        /// reference is assigned.
        /// </summary>
        public ImageSource FrontThumbnail
        {
            get
            {
                return _FrontThumbnail;
            }
            set
            {
                if (this._FrontThumbnail != value)
                {
                    this._FrontThumbnail = value;
                    NotifyPropertyChanged("FrontThumbnail");
                }
            }
        }

        public ImageSource BackThumbnail
        {
            get
            {
                return _BackThumbnail;
            }
            set
            {
                if (this._BackThumbnail != value)
                {
                    this._BackThumbnail = value;
                    NotifyPropertyChanged("BackThumbnail");
                }
            }
        }

        /// <summary>
        /// Loaded once from the element by Storage.LoadCardFace and cached; later changes to the
        /// element do not rebuild it.
        /// </summary>
        public Canvas FrontCanvas
        {
            get
            {
                if (_FrontCanvas == null)
                {
                    _FrontCanvas = Storage.LoadCardFace(this.storage, true);
                }
                return this._FrontCanvas;
            }
        }

        public Canvas BackCanvas
        {
            get
            {
                if (_BackCanvas == null)
                {
                    _BackCanvas = Storage.LoadCardFace(this.storage, false);
                }
                return this._BackCanvas;
            }
        }

        /// <summary>
        /// Only swaps the reference, with no notification; the element itself is placed by MoveTo.
        /// </summary>
        public CardSet CardSet
        {
            get
            {
                return cardsetContainer;
            }
            set
            {
                if (value != cardsetContainer)
                {
                    cardsetContainer = value;
                }
            }
        }

        /// <summary>
        /// Inserts the element among setElement's children so that it ends at index newPos, and
        /// clears isBeingRemoved so Save works again after Remove. The element should be detached
        /// first, as Remove leaves it, because LINQ to XML copies an element that still has a
        /// parent.
        /// </summary>
        internal void MoveTo(XElement setElement, int newPos, bool insertLast = false)
        {
            XElement target = null;
            this.isBeingRemoved = false;

            // An empty set has no child to anchor to, so the element becomes the first one.
            if (setElement.Elements().Count() == 0)
            {
                setElement.AddFirst(this.storage);
                return;
            }

            // newPos equal to the count means append: with 3 children, newPos 3 goes after the
            // last one, and newPos 1 goes before the second and ends at index 1. With insertLast
            // and a smaller newPos, the element goes after the one at newPos; a newPos beyond the
            // count makes ElementAt throw.
            if (newPos == setElement.Elements().Count())
            {
                target = setElement.Elements().Last();
                insertLast = true;
            }
            else
                target = setElement.Elements().ElementAt(newPos);

            if (insertLast)
                target.AddAfterSelf(this.storage);
            else
                target.AddBeforeSelf(this.storage);
        }

        public void UpdateIndex()
        {
            NotifyPropertyChanged("Index");
        }


        /// <summary>
        /// The flag is raised first so a later Save writes no faces, then the element leaves its
        /// parent, and marking dirty registers the card as modified and flags its set.
        /// </summary>
        public void Remove()
        {
            this.isBeingRemoved = true;
            this.storage.Remove();
            this.IsDirty = true;
        }

        /// <summary>
        /// Attribute properties need no saving here, because their setters already wrote into the
        /// element.
        /// </summary>
        public void Save()
        {
            if (this.isBeingRemoved)
                return;
            if(_FrontFace!= null)
                _FrontFace.Save();
            if (_BackFace != null)
                _BackFace.Save();
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Replaces only the element reference; the card is not marked dirty, and faces and
        /// canvases already built are not reset.
        /// </summary>
        internal void SetStorage(XElement _Storage)
        {
            this.storage = _Storage;
        }
    }
}
