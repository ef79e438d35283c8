/*
 * Holds the whole card store as one XML document in memory, loaded from the main storage by Load
 * and written back in one piece by Save, with IsDirty tracking unsaved changes. Load must run
 * before any other member, since every other member reads or edits that document. Card faces
 * become canvases of text, image and media controls, and are turned back into SideAsset elements
 * when saved. Imported files are copied into a data folder, and restore points are read from the
 * backup storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace ZendeTia
{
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
        /// <summary>
        /// Set by Load and shared by every other member, so edits through any CardGroup or card
        /// element change what Save writes.
        /// </summary>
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
            // Cleared first so that a missing storage file leaves no earlier document behind, and
            // a fresh empty Storage root is used instead.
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
            // Each CardGroup wraps its own live element, so later edits to it go straight into the
            // shared document.
            return document.Root.Elements("CardGroup").Select(e => new CardGroup(e)).ToList();
        }

        /// <summary>
        /// Writes the whole document, not only the changed parts, and needs Load to have run first.
        /// </summary>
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
            // The group is only in memory until Save is called, which is why IsDirty is set.
            document.Root.Add(element);
            IsDirty = true;
            return new CardGroup(element);
        }

        public static void LoadCards(XElement setElement, CardSet cardSet, ICollection<Card> cards)
        {
            // Both spellings of the element name are accepted, and the match is on the local name
            // only, so a namespace on the element does not matter.
            foreach (var element in setElement.Elements().Where(e => e.Name.LocalName == "card" || e.Name.LocalName == "Card"))
            {
                cards.Add(new Card(element, cardSet));
            }
        }

        /// <summary>
        /// An explicit Side attribute wins. An unmarked asset counts as Back if any earlier
        /// unmarked SideAsset exists, otherwise as Front. With two unmarked assets A then B, A is
        /// Front and B is Back, and a third unmarked one would also be Back. Marked siblings before
        /// it do not count.
        /// </summary>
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

        /// <summary>
        /// An asset with no Type attribute is taken to be rich text.
        /// </summary>
        private static bool IsText(XElement asset)
        {
            return asset.Attribute("Type") == null;
        }

        /// <summary>
        /// The four place attributes hold fractions of the face. A left of 0.25 gives 0.25 × 400 =
        /// 100 pixels, and a height of 0.5 gives about 153.9 pixels.
        /// </summary>
        private static void Place(FrameworkElement element, XElement asset)
        {
            Canvas.SetLeft(element, (double)asset.Attribute(h.av.arf(8084)) * FaceWidth);
            Canvas.SetTop(element, (double)asset.Attribute(h.av.arf(8090)) * FaceHeight);
            element.Width = (double)asset.Attribute(h.av.arf(8096)) * FaceWidth;
            element.Height = (double)asset.Attribute(h.av.arf(8110)) * FaceHeight;
        }

        /// <summary>
        /// Inverse of Place: a box 100 pixels from the left is stored as 100 / 400 = 0.25, so the
        /// place stays the same whatever size the face is later drawn at.
        /// </summary>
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
                        // The stored uri is HTML-encoded on save, so it is decoded here before the
                        // image gets it.
                        element = new ImageAsset(uri == null ? null : HttpUtility.HtmlDecode(uri), (string)asset.Attribute("filepath"));
                        break;
                    case "Media":
                        var file = (string)asset.Attribute("file");
                        // A local file name is preferred. Without one, the uri attribute is read
                        // as a relative or absolute Uri.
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
            // Every side is worked out before any attribute is written, because SideOf depends on
            // whether earlier siblings are unmarked. Stamping them one by one would change the
            // answer for the assets still waiting.
            var sides = cardElement.Elements("SideAsset").ToDictionary(asset => asset, SideOf);
            foreach (var asset in sides.Keys)
            {
                asset.SetAttributeValue("Side", sides[asset]);
            }
            // This removal is safe because every asset now carries its side, so the other face's
            // assets keep their place as Front or Back.
            foreach (var asset in FaceAssets(cardElement, isFront))
            {
                asset.Remove();
            }
            // Each control on the canvas becomes a new SideAsset added at the end of the card.
            // Controls of any other type are skipped.
            foreach (var child in canvas.Children.OfType<FrameworkElement>())
            {
                var asset = new XElement("SideAsset", new XAttribute("Side", isFront ? "Front" : "Back"));
                var rtb = child as RichTextBox;
                var image = child as ImageAsset;
                var media = child as MediaPlayer;
                if (rtb != null)
                {
                    // Keeps the whitespace in the stored XAML when the document is saved and
                    // loaded again.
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
                    // A string source is stored as a file name and a Uri as its original text,
                    // matching the two ways LoadCardFace rebuilds the player.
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

        /// <summary>
        /// Gets plain text from the rich-text XAML. Paragraphs are joined with line feeds, and the
        /// Text of each Run is joined with nothing between. Paragraphs holding runs "Hi", " there"
        /// and "Bye" give "Hi there\nBye". Inlines that are not Runs, and anything nested deeper,
        /// are left out.
        /// </summary>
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
            // Setting Value replaces the element's whole content with the XAML text.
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
            // The XAML is loaded before Place sets the box's size and position.
            rtb.Xaml = element.Value;
            Place(rtb, element);
            return rtb;
        }

        public static List<XElement> TextAssets
        {
            // Searches the whole document, so it covers text assets from every group, set and
            // card.
            get { return document.Descendants("SideAsset").Where(IsText).ToList(); }
        }

        public static List<XElement> LinkedImageAssets
        {
            get { return document.Descendants("SideAsset").Where(a => (string)a.Attribute("Type") == "Image" && a.Attribute("fileuri") != null).ToList(); }
        }

        /// <summary>
        /// An image is linked when it has a fileuri. It counts as loaded once a filepath to a local
        /// copy is also stored.
        /// </summary>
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
            // Nothing is written when the space is refused. Reading Length needs a stream that can
            // seek.
            if (!MainStorage.RequestFreeSpace(stream.Length))
            {
                return false;
            }
            // The folder is created on every import so that the first import finds it.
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
            // Restore points are backup folders named by a tick count. Names that are not numbers
            // are skipped, and the list is sorted with the newest first.
            return BackupStorage.GetDirectoryNames("Backups")
                .Where(n => long.TryParse(n, out ticks))
                .Select(n => new DateTime(long.Parse(n)))
                .OrderByDescending(d => d)
                .ToList();
        }
    }
}
