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
using System.IO;

namespace ZendeTia
{
    public class Card : DependencyObject, System.ComponentModel.INotifyPropertyChanged, ISerialization
    {
        public XElement storage;

        private CardSet cardsetContainer = null;
        private CardFace _FrontFace;
        private CardFace _BackFace;
        private ImageSource _FrontThumbnail;
        private ImageSource _BackThumbnail;
        private Canvas _FrontCanvas = null;
        private Canvas _BackCanvas = null;
        private bool isDirty = false;
        private bool isBeingRemoved = false;

        public bool IsDirty
        {
            get
            {
                return isDirty;
            }

            set
            {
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
                this.storage.SetAttributeValue("Status", value);
                this.IsDirty = true;

            }
        }

        public DateTime? LastViewed
        {
            get
            {
                DateTime? result = null;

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
                string temp = null;

                if (value != null)
                    temp = value.Value.ToShortDateString();

                this.storage.SetAttributeValue("LastViewed", temp);
                this.IsDirty = true;

            }
        }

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

            set
            {
                this.storage.SetAttributeValue("EF", value.ToString());
                this.IsDirty = true;

            }
        }

        public int Index
        {
            get { return this.cardsetContainer.Cards.IndexOf(this) + 1; }
        }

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

        internal void MoveTo(XElement newIndex, int newPos, bool insertLast = false)
        {
            XElement target = null;
            this.isBeingRemoved = false;

            if (newIndex.Elements().Count() == 0)
            {
                newIndex.AddFirst(this.storage);
                return;
            }

            if (newPos == newIndex.Elements().Count())
            {
                target = newIndex.Elements().Last();
                insertLast = true;
            }
            else
                target = newIndex.Elements().ElementAt(newPos);

            if (insertLast)
                target.AddAfterSelf(this.storage);
            else
                target.AddBeforeSelf(this.storage);
        }

        public void UpdateIndex()
        {
            NotifyPropertyChanged("Index");
        }


        public void Remove()
        {
            this.isBeingRemoved = true;
            this.storage.Remove();
            this.IsDirty = true;
        }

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

        internal void SetStorage(XElement _Storage)
        {
            this.storage = _Storage;
        }
    }

    /// <summary>
    /// Keeps the card groups, sets and cards in the storage file (plain XML) and the imported files in the data folder.
    /// A card's faces are SideAsset elements marked with their Side; the two unmarked SideAssets of an imported card
    /// are its front and its back. A text asset keeps its rich text as XAML and its place as fractions of the face.
    /// </summary>
    public static class Storage
    {
        private const string StorageFile = "frc.mp3";
        private const string DataFolder = "colors";
        private const double FaceWidth = 400d;
        private const double FaceHeight = 307.87;
        private static XDocument document;

        public static bool IsDirty { get; set; }

        public static StorageSystem MainStorage
        {
            get { return StorageSystemIsolated.Instance; }
        }

        public static StorageSystem BackupStorage
        {
            get { return StorageSystemLocal.Instance; }
        }

        public static List<CardGroup> Load()
        {
            document = null;
            if (MainStorage.FileExists(StorageFile))
            {
                using (var stream = MainStorage.OpenFileForReading(StorageFile))
                {
                    document = XDocument.Load(stream, LoadOptions.PreserveWhitespace);
                }
            }
            if (document == null)
            {
                document = new XDocument(new XElement("Storage"));
            }
            IsDirty = false;
            return document.Root.Elements("CardGroup").Select(e => new CardGroup(e)).ToList();
        }

        public static void Save()
        {
            using (var stream = MainStorage.OpenFileForWriting(StorageFile))
            {
                document.Save(stream);
            }
            IsDirty = false;
        }

        public static CardGroup CreateCardGroup(string name)
        {
            var element = new XElement("CardGroup", new XAttribute("name", name));
            document.Root.Add(element);
            IsDirty = true;
            return new CardGroup(element);
        }

        public static void LoadCards(XElement setElement, CardSet cardSet, ICollection<Card> cards)
        {
            foreach (var element in setElement.Elements().Where(e => e.Name.LocalName == "card" || e.Name.LocalName == "Card"))
            {
                cards.Add(new Card(element, cardSet));
            }
        }

        private static string SideOf(XElement asset)
        {
            var side = (string)asset.Attribute("Side");
            if (side != null)
            {
                return side;
            }
            return asset.ElementsBeforeSelf("SideAsset").Any(e => e.Attribute("Side") == null) ? "Back" : "Front";
        }

        private static List<XElement> FaceAssets(XElement cardElement, bool isFront)
        {
            return cardElement.Elements("SideAsset").Where(e => SideOf(e) == (isFront ? "Front" : "Back")).ToList();
        }

        private static bool IsText(XElement asset)
        {
            return asset.Attribute("Type") == null;
        }

        private static void Place(FrameworkElement element, XElement asset)
        {
            Canvas.SetLeft(element, (double)asset.Attribute(h.av.arf(8084)) * FaceWidth);
            Canvas.SetTop(element, (double)asset.Attribute(h.av.arf(8090)) * FaceHeight);
            element.Width = (double)asset.Attribute(h.av.arf(8096)) * FaceWidth;
            element.Height = (double)asset.Attribute(h.av.arf(8110)) * FaceHeight;
        }

        private static void KeepPlace(XElement asset, FrameworkElement element)
        {
            asset.SetAttributeValue(h.av.arf(8084), Canvas.GetLeft(element) / FaceWidth);
            asset.SetAttributeValue(h.av.arf(8090), Canvas.GetTop(element) / FaceHeight);
            asset.SetAttributeValue(h.av.arf(8096), element.Width / FaceWidth);
            asset.SetAttributeValue(h.av.arf(8110), element.Height / FaceHeight);
        }

        public static Canvas LoadCardFace(XElement cardElement, bool isFront)
        {
            var canvas = new Canvas { Width = FaceWidth, Height = FaceHeight };
            foreach (var asset in FaceAssets(cardElement, isFront))
            {
                FrameworkElement element;
                switch ((string)asset.Attribute("Type"))
                {
                    case "Image":
                        var uri = (string)asset.Attribute("fileuri");
                        element = new ImageAsset(uri == null ? null : HttpUtility.HtmlDecode(uri), (string)asset.Attribute("filepath"));
                        break;
                    case "Media":
                        var file = (string)asset.Attribute("file");
                        element = file != null ? new MediaPlayer(file) : new MediaPlayer(new Uri((string)asset.Attribute("uri"), UriKind.RelativeOrAbsolute));
                        break;
                    default:
                        element = CreateTextAsset(asset);
                        new RTBController((RichTextBox)element);
                        break;
                }
                Place(element, asset);
                canvas.Children.Add(element);
            }
            return canvas;
        }

        public static void SaveCardFace(XElement cardElement, Canvas canvas, bool isFront)
        {
            if (canvas == null)
            {
                return;
            }
            var sides = cardElement.Elements("SideAsset").ToDictionary(asset => asset, SideOf);
            foreach (var asset in sides.Keys)
            {
                asset.SetAttributeValue("Side", sides[asset]);
            }
            foreach (var asset in FaceAssets(cardElement, isFront))
            {
                asset.Remove();
            }
            foreach (var child in canvas.Children.OfType<FrameworkElement>())
            {
                var asset = new XElement("SideAsset", new XAttribute("Side", isFront ? "Front" : "Back"));
                var rtb = child as RichTextBox;
                var image = child as ImageAsset;
                var media = child as MediaPlayer;
                if (rtb != null)
                {
                    asset.Add(new XAttribute(XNamespace.Xml + "space", "preserve"));
                    SaveTextAsset(asset, rtb);
                }
                else if (image != null)
                {
                    asset.SetAttributeValue("Type", "Image");
                    asset.SetAttributeValue("fileuri", image.ImageUrl == null ? null : HttpUtility.HtmlEncode(image.ImageUrl));
                    asset.SetAttributeValue("filepath", image.ImageFile);
                    KeepPlace(asset, image);
                }
                else if (media != null)
                {
                    asset.SetAttributeValue("Type", "Media");
                    asset.SetAttributeValue(media.Source is string ? "file" : "uri", media.Source is Uri ? ((Uri)media.Source).OriginalString : media.Source);
                    KeepPlace(asset, media);
                }
                else
                {
                    continue;
                }
                cardElement.Add(asset);
            }
        }

        public static List<string> GetCardFaceText(XElement cardElement, bool isFront)
        {
            return FaceAssets(cardElement, isFront).Where(IsText).Select(a => TextOf(a.Value)).ToList();
        }

        private static string TextOf(string xaml)
        {
            if (string.IsNullOrEmpty(xaml))
            {
                return string.Empty;
            }
            var paragraphs = XElement.Parse(xaml).Elements().Where(p => p.Name.LocalName == "Paragraph");
            return string.Join("\n", paragraphs.Select(p => string.Concat(p.Elements().Where(r => r.Name.LocalName == "Run").Select(r => (string)r.Attribute("Text")))));
        }

        // The place is taken from the box only for an asset that has none yet (Format cards sets its own first).
        public static void SaveTextAsset(XElement element, RichTextBox richTextBox)
        {
            element.Value = richTextBox.Xaml;
            if (element.Attribute(h.av.arf(8084)) == null)
            {
                KeepPlace(element, richTextBox);
            }
        }

        public static FrameworkElement CreateTextAsset(XElement element)
        {
            var rtb = new RichTextBox
            {
                Background = new SolidColorBrush(Colors.Transparent),
                BorderThickness = new Thickness(0)
            };
            rtb.Xaml = element.Value;
            Place(rtb, element);
            return rtb;
        }

        public static List<XElement> TextAssets
        {
            get { return document.Descendants("SideAsset").Where(IsText).ToList(); }
        }

        public static List<XElement> LinkedImageAssets
        {
            get { return document.Descendants("SideAsset").Where(a => (string)a.Attribute("Type") == "Image" && a.Attribute("fileuri") != null).ToList(); }
        }

        public static List<XElement> LoadedLinkedImageAssets
        {
            get { return LinkedImageAssets.Where(a => a.Attribute("filepath") != null).ToList(); }
        }

        public static List<XElement> UnloadedLinkedImageAssets
        {
            get { return LinkedImageAssets.Where(a => a.Attribute("filepath") == null).ToList(); }
        }

        public static bool ImportFile(Stream stream, string name)
        {
            if (!MainStorage.RequestFreeSpace(stream.Length))
            {
                return false;
            }
            MainStorage.CreateDirectory(DataFolder);
            using (var file = MainStorage.OpenFileForWriting(Path.Combine(DataFolder, name)))
            {
                StorageSystem.CopyStreams(stream, file);
            }
            return true;
        }

        public static Stream OpenDataFileForReading(string name)
        {
            return MainStorage.OpenFileForReading(Path.Combine(DataFolder, name));
        }

        public static List<DateTime> GetRestorePointList()
        {
            long ticks;
            return BackupStorage.GetDirectoryNames("Backups")
                .Where(n => long.TryParse(n, out ticks))
                .Select(n => new DateTime(long.Parse(n)))
                .OrderByDescending(d => d)
                .ToList();
        }
    }
}
