/*
 * Tests of the card face designer, each starting from StartWithCard: a fresh program, with one
 * group holding one set, the set opened and one card added. Helpers find controls on screen by
 * x:Name or by the text they show. They build grey PNG files in memory, write them under the
 * temporary home and place them by dropping or by the insert menus. Images and media load
 * asynchronously, so tests poll with Host.WaitUntil before they check sizes or visibility. Tests
 * that load from an address use an ImageServer whose Files map names to bytes and whose Url builds
 * the address for a name.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using StandIn;
using Xunit;

namespace ZendeTia.Tests
{
    /// <summary>Card faces: text and formatting, images and media, arranging, symbols, the text box menu.</summary>
    public class FaceTests : AppTest
    {
        /// <summary>The element on screen with this x:Name (the first, where windows share names).</summary>
        internal static T Named<T>(string name) where T : FrameworkElement =>
            Host.All().Where(Host.IsVisible).OfType<T>().FirstOrDefault(e => e.Name == name) ?? throw new InvalidOperationException(name + " is not on screen");

        /// <summary>The control on screen that shows this text.</summary>
        internal static T Shown<T>(string text) where T : ContentControl =>
            Host.All().Where(Host.IsVisible).OfType<T>().First(e => Convert.ToString(e.Content) == text);

        /// <summary>
        /// The predicate gets the item's raw Content, so each caller casts to what that box holds:
        /// a string for fonts, a double for sizes and a SolidColorBrush for colours.
        /// </summary>
        internal static void Choose(ComboBox box, Func<object, bool> item)
        {
            Input.Click(box);
            Input.Click(Host.Descendants(box).OfType<ComboBoxItem>().First(i => item(i.Content)));
        }

        /// <summary>
        /// Clicks the first Grid under the last visible TreeViewItem; with a single group holding a
        /// single set, that is expected to be the set's header.
        /// </summary>
        internal static void OpenSet() => Input.Click(Host.Descendants(Host.All().Where(Host.IsVisible).OfType<TreeViewItem>().Last()).OfType<Grid>().First());

        /// <summary>A fresh start with a group holding a set, the set opened and one card added to it.</summary>
        internal static App StartWithCard(HostOptions options = null)
        {
            var app = AppSession.StartFresh(options);
            Input.Click(Named<Button>("BtnNew"));
            Input.Click(Shown<Button>("New Card Group"));
            Input.Click(Named<Button>("BtnNew"));
            Input.Click(Shown<Button>("New Card Set"));
            OpenSet();
            Input.Click(Named<Button>("BtnAddCard"));
            return app;
        }

        internal static string WriteFile(string name, byte[] bytes)
        {
            // Files go under the temporary home; a second write under the same name, such as
            // image.png, overwrites the first.
            var path = Path.Combine(AppSession.Home, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>A grey PNG image of this size.</summary>
        internal static byte[] Png(int width, int height)
        {
            // Raw image data: each row is a filter byte 0 (no filter) followed by width bytes of
            // 128. For Png(2, 1) the data is 0, 128, 128 before compression.
            var pixels = new MemoryStream();
            // leaveOpen keeps the pixels stream usable; disposing the ZLibStream flushes the last
            // compressed block before ToArray reads the stream.
            using (var z = new System.IO.Compression.ZLibStream(pixels, System.IO.Compression.CompressionLevel.Fastest, true))
                for (int y = 0; y < height; y++) { z.WriteByte(0); z.Write(Enumerable.Repeat((byte)128, width).ToArray()); }
            var png = new MemoryStream();
            // The eight-byte signature that every PNG file starts with.
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            // A chunk is its data length, then its type and data, then a CRC-32 over the type and
            // data, all multi-byte numbers big-endian.
            void Chunk(string type, byte[] data)
            {
                var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
                uint crc = 0xFFFFFFFF;
                // Bitwise CRC-32 with the reflected polynomial: (uint)-(int)(crc & 1) is all ones
                // when the low bit is set and zero otherwise, so the polynomial is XORed in only
                // for odd values; the sum is complemented when written.
                foreach (var b in body) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1)); }
                png.Write(BigEndian((uint)data.Length)); png.Write(body); png.Write(BigEndian(~crc));
            }
            // Width and height, then bit depth 8, greyscale colour type 0 and zero for the
            // compression, filter and interlace methods.
            Chunk("IHDR", BigEndian((uint)width).Concat(BigEndian((uint)height)).Concat(new byte[] { 8, 0, 0, 0, 0 }).ToArray());
            Chunk("IDAT", pixels.ToArray());
            Chunk("IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>
        /// Most significant byte first, as PNG requires: 800 gives 0, 0, 3, 32.
        /// </summary>
        static byte[] BigEndian(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        internal static RichTextBox InsertTextBox(string text)
        {
            Input.Click(Named<Button>("BtnInsertTextBox"));
            // Takes the last RichTextBox in Host.All, expecting the one just inserted to be last;
            // typing then replaces its selection.
            var box = Host.All().OfType<RichTextBox>().Last();
            Input.Click(box);
            Input.Type(box, text);
            return box;
        }

        static ImageAsset DropImage(string designer, int width, int height)
        {
            Input.DropFiles(Named<CardFaceDesigner>(designer), WriteFile("image.png", Png(width, height)));
            var image = Host.All().OfType<ImageAsset>().Last();
            // A fitted image's width differs from 200, so the wait ends once the image has loaded
            // and been sized; an image exactly 200 wide passes at once.
            Assert.True(Host.WaitUntil(() => image.Width != 200 || width == 200));
            return image;
        }

        [Fact]
        public void TextWithItsFormattingAndAnImageComeBackAfterARestart()
        {
            StartWithCard();
            Input.Click(Named<Border>("CardFrontPane"));
            var box = InsertTextBox("Hello world");
            Input.PressKey(box, Key.A, ModifierKeys.Control);
            foreach (var button in new[] { "btnBold", "btnItalic", "btnUnderline" }) Input.Click(Named<FrameworkElement>(button));
            // The font box's items are ComboBoxItems with string content, while the size box holds
            // doubles directly, which is why the checks after the restart read SelectedItem
            // differently.
            Choose(Named<ComboBox>("CBoxFonts"), f => (string)f == "Georgia");
            Choose(Named<ComboBox>("cmbFontSizes"), s => (double)s == 24);
            Choose(Named<ComboBox>("comboBox"), c => ((SolidColorBrush)c).Color == Colors.Red);
            // The 800 by 300 image is fitted to 400 by 150 on the same face.
            DropImage("DesignerFront", 800, 300);
            Input.Click(Named<Button>("BtnSave"));

            AppSession.Restart();
            OpenSet();
            // After the restart, one text box must come back with one paragraph holding one run
            // that carries every format; clicking it is what lets the toggle buttons and combo
            // boxes show the selection's formatting.
            box = Host.All().OfType<RichTextBox>().Single();
            Input.Click(box);
            var run = Assert.IsType<Run>(Assert.Single(((Paragraph)Assert.Single(box.Blocks)).Inlines));
            Assert.Equal(("Hello world", "Georgia", 24.0, FontWeights.Bold, FontStyles.Italic, Colors.Red),
                (run.Text, run.FontFamily.Source, run.FontSize, run.FontWeight, run.FontStyle, ((SolidColorBrush)run.Foreground).Color));
            Assert.All(new[] { "btnBold", "btnItalic", "btnUnderline" }, b => Assert.True(Named<ToggleButton>(b).IsChecked));
            Assert.Equal("Georgia", (Named<ComboBox>("CBoxFonts").SelectedItem as ComboBoxItem)?.Content);
            Assert.Equal(24.0, Named<ComboBox>("cmbFontSizes").SelectedItem);
            var image = Host.All().OfType<ImageAsset>().Single();
            Assert.Equal((400.0, 150.0), (image.Width, image.Height));
            Assert.True(Host.WaitUntil(() => Host.IsVisible((Image)image.FindName("Image"))));
        }

        [Fact]
        public void BoldAndUnderlineButtonsTurnTheirFormattingOffAgain()
        {
            StartWithCard();
            Input.Click(Named<Border>("CardFrontPane"));
            var box = InsertTextBox("one two");
            // Selects from the position four symbols past the start to the end, so the buttons act
            // on part of the text.
            box.Selection.Select(box.ContentStart.GetPositionAtOffset(4, LogicalDirection.Forward), box.ContentEnd);
            Input.Click(Named<ToggleButton>("btnBold"));
            Input.Click(Named<ToggleButton>("btnUnderline"));
            Assert.Equal(TextDecorations.Underline, box.Selection.GetPropertyValue(Inline.TextDecorationsProperty));
            Input.Click(Named<ToggleButton>("btnBold"));
            Input.Click(Named<ToggleButton>("btnUnderline"));
            // A second click on each button must clear the format: normal weight and no
            // decorations.
            Assert.Equal(FontWeights.Normal, box.Selection.GetPropertyValue(Inline.FontWeightProperty));
            Assert.Null(box.Selection.GetPropertyValue(Inline.TextDecorationsProperty));
            Assert.False(Named<ToggleButton>("btnBold").IsChecked);
        }

        [Fact]
        public void ImagesAndMediaFromFilesAndAddressesArePlacedOnTheFace()
        {
            using var server = new ImageServer();
            server.Files["small.png"] = Png(100, 50);
            server.Files["clip.mp4"] = new byte[] { 0, 0, 0, 24, 102, 116, 121, 112 };
            StartWithCard();
            Input.Click(Named<Border>("CardBackFacePane"));
            var big = Png(800, 300);
            Input.Click(Named<Button>("BtnInsertImage"));
            // The path is queued before the click that opens the file dialog, which takes the next
            // queued file; with none queued, the dialog counts as cancelled.
            Input.PickFile(WriteFile("big.png", big));
            Input.Click(Shown<Button>("Insert image from file ..."));
            Input.Click(Named<Button>("BtnInsertImage"));
            Input.Click(Shown<Button>("Insert image from URL (advanced) ..."));
            Input.Type(Named<TextBox>("TxtBox"), server.Url("small.png"));
            Input.Click(Named<Button>("OKButton"));
            Input.Click(Named<Button>("BtnInsertMedia"));
            Input.PickFile(WriteFile("clip.mp4", server.Files["clip.mp4"]));
            Input.Click(Shown<Button>("Insert media from file ..."));
            Input.Click(Named<Button>("BtnInsertMedia"));
            Input.Click(Shown<Button>("Insert media from URL (advanced) ..."));
            Input.Type(Named<TextBox>("TxtBox"), server.Url("clip.mp4"));
            Input.Click(Named<Button>("OKButton"));

            var face = Named<CardFaceDesigner>("DesignerBack").Canvas.Children;
            var images = face.OfType<ImageAsset>().ToList();
            Assert.True(Host.WaitUntil(() => images.All(i => Host.IsVisible((Image)i.FindName("Image")))));
            // The picked 800 by 300 image is fitted to 400 by 150; the 100 by 50 image from the
            // address already fits and keeps its size.
            Assert.Equal(new[] { (400.0, 150.0), (100.0, 50.0) }, images.Select(i => (i.Width, i.Height)));
            // The picked file is copied into the program's storage with its full length, and the
            // address image keeps its URL instead.
            using (var kept = Storage.OpenDataFileForReading(images[0].ImageFile)) Assert.Equal(big.Length, kept.Length);
            Assert.Equal(server.Url("small.png"), images[1].ImageUrl);
            var players = face.OfType<MediaPlayer>().Select(p => (VideoPlayer.Page)p.Content).ToList();
            Assert.True(Host.WaitUntil(() => players.All(p => ((MediaElement)p.FindName("Media")).CurrentState == MediaElementState.Stopped)));
            Assert.Equal(new Uri(server.Url("clip.mp4")), players[1].Source);
            // The last media inserted stays selected in the back designer.
            Assert.Equal(Named<CardFaceDesigner>("DesignerBack").SelectedElement, face.OfType<MediaPlayer>().Last());

            // dropped files: audio and video become players, fonts are not placed
            Input.DropFiles(Named<CardFaceDesigner>("DesignerBack"), WriteFile("drop.mp3", new byte[3]), WriteFile("font.ttf", new byte[5]));
            // Skip(2) passes over the two players inserted through the menu; Single then proves
            // that the audio file gave exactly one player and the font file none.
            var dropped = Assert.Single(face.OfType<MediaPlayer>().Skip(2));
            using (var kept = Storage.OpenDataFileForReading((string)dropped.Source)) Assert.Equal(3, kept.Length);
        }

        [Fact]
        public void AVideoServiceAddressShowsAPlaceholderThatOpensThePlayer()
        {
            using var server = new ImageServer(); // the web proxy: nothing leaves this machine
            // The server also acts as the proxy, so this key is the thumbnail's full address as
            // the program requests it.
            server.Files["http://img.youtube.com/vi/abc/0.jpg"] = Png(120, 90);
            var proxy = System.Net.Http.HttpClient.DefaultProxy;
            // DefaultProxy is process-wide, so it is restored in finally even when an assertion
            // fails.
            System.Net.Http.HttpClient.DefaultProxy = new System.Net.WebProxy(server.Url(""));
            try
            {
                StartWithCard();
                Input.Click(Named<Border>("CardFrontPane"));
                Input.Click(Named<Button>("BtnInsertMedia"));
                Input.Click(Shown<Button>("Insert media from URL (advanced) ..."));
                Input.Type(Named<TextBox>("TxtBox"), "http://www.youtube.com/watch?v=abc");
                Input.Click(Named<Button>("OKButton"));
                // A video service address gives a placeholder with a thumbnail, not a media
                // element.
                var placeholder = Assert.IsType<MediaPlayerPlaceholder>(Host.All().OfType<MediaPlayer>().Single().Content);
                var thumbnail = (System.Windows.Media.Imaging.BitmapImage)((Image)placeholder.FindName("Thumbnail")).Source;
                Assert.True(Host.WaitUntil(() => thumbnail.PixelWidth == 120));
                Input.Click(Named<Button>("BtnPlay"));
                // BtnPlay shows a further placeholder; clicking its play icon opens a window whose
                // browser holds the embed page for the same video id.
                placeholder = Host.All().OfType<MediaPlayerPlaceholder>().Last();
                Input.Click((FrameworkElement)placeholder.FindName("PlayIcon"));
                var player = Host.Descendants(Host.OpenWindows.Single()).OfType<WebBrowser>().Single();
                Assert.Contains("youtube.com/embed/abc", player.Html);
            }
            finally { System.Net.Http.HttpClient.DefaultProxy = proxy; }
        }

        [Fact]
        public void AnImageThatFailsShowsItsAddress()
        {
            using var server = new ImageServer();
            StartWithCard();
            Input.Click(Named<Border>("CardFrontPane"));
            Input.Click(Named<Button>("BtnInsertImage"));
            Input.Click(Shown<Button>("Insert image from URL (advanced) ..."));
            // The server has no file under this name, so the load fails and the image shows its
            // address instead of a picture.
            Input.Type(Named<TextBox>("TxtBox"), server.Url("missing.png"));
            Input.Click(Named<Button>("OKButton"));
            var image = Host.All().OfType<ImageAsset>().Single();
            var address = (TextBlock)image.FindName("BrokenUrl");
            Assert.True(Host.WaitUntil(() => Host.IsVisible(address)));
            Assert.Equal(server.Url("missing.png"), address.Text);
        }

        /// <summary>
        /// Images are scaled down to fit the face while keeping their proportions: 800 by 300 is
        /// limited by width to 400 by 150 (factor 0.5); 200 by 600 is limited by height to 307.87,
        /// a factor of about 0.513, which gives 102.62 wide; 100 by 50 already fits and is not
        /// enlarged.
        /// </summary>
        [Theory]
        [InlineData(800, 300, 400, 150)]
        [InlineData(200, 600, 102.62, 307.87)]
        [InlineData(100, 50, 100, 50)]
        public void ADroppedImageIsFittedToTheFace(int width, int height, double fittedWidth, double fittedHeight)
        {
            StartWithCard();
            var image = DropImage("DesignerFront", width, height);
            Assert.Equal(fittedWidth, image.Width, 2);
            Assert.Equal(fittedHeight, image.Height, 2);
            Assert.Equal(image, Named<CardFaceDesigner>("DesignerFront").SelectedElement);
        }

        [Fact]
        public void AnElementIsSelectedMovedResizedFittedAndDeleted()
        {
            StartWithCard();
            var image = DropImage("DesignerFront", 100, 50);
            // Clicking the other pane clears the selection, so no bounding box is left.
            Input.Click(Named<Border>("CardBackFacePane"));
            Assert.Empty(Host.All().OfType<BBoxElement>());

            // A drag by (30, 20) from the image's start at 0, 0 moves it to 30, 20 without
            // resizing it.
            Input.MouseDown(image, new Point(10, 10));
            Input.MouseMove(new Point(40, 30));
            Input.MouseUp(new Point(40, 30));
            var box = Host.All().OfType<BBoxElement>().Single();
            Assert.Equal((30.0, 20.0, 100.0, 50.0), (Canvas.GetLeft(image), Canvas.GetTop(image), box.Width, box.Height));
            var handle = Host.Descendants(box).OfType<System.Windows.Shapes.Rectangle>()
                .Single(r => r.HorizontalAlignment == HorizontalAlignment.Left && r.VerticalAlignment == VerticalAlignment.Top);
            // Dragging the top-left handle by (-10, -5) moves the left and top edges out, giving
            // 20, 15 and a size of 110 by 55.
            Input.MouseDown(handle, new Point(26, 16));
            Input.MouseMove(new Point(16, 11));
            Input.MouseUp(new Point(16, 11));
            Assert.Equal((20.0, 15.0, 110.0, 55.0), (Canvas.GetLeft(image), Canvas.GetTop(image), image.Width, image.Height));

            // Fitting places the element at 0, 0 and sizes it to 400 by 307.87, even though it had
            // a 2:1 shape.
            Input.Click(Named<Button>("BtnFitAsset"));
            Assert.Equal((0.0, 0.0, 400.0, 307.87), (Canvas.GetLeft(image), Canvas.GetTop(image), image.Width, image.Height));
            Input.Click(Named<Button>("BtnDeleteAsset"));
            Assert.Empty(Named<CardFaceDesigner>("DesignerFront").Canvas.Children);
            Assert.Empty(Host.All().OfType<BBoxElement>());
        }

        [Fact]
        public void ASymbolIsInsertedIntoTheSelectedTextBox()
        {
            StartWithCard();
            Input.Click(Named<Border>("CardFrontPane"));
            var box = InsertTextBox("x = ");
            Input.Click(Named<Button>("BtnInsertSymbol"));
            // The chosen symbol goes in at the caret, after the typed text.
            Input.Click(Shown<ListBoxItem>("alpha"));
            Assert.Equal("x = \u03b1", Text(box));
            // Clicking the designer closes the symbols list and hides the insert symbol button.
            Input.Click(Named<CardFaceDesigner>("DesignerFront"));
            Assert.Empty(Host.Roots.OfType<SymbolsControl>());
            Assert.False(Host.IsVisible(Host.Find<Button>("BtnInsertSymbol")));
        }

        [Fact]
        public void TheTextBoxMenuCopiesCutsAndPastes()
        {
            StartWithCard();
            Input.Click(Named<Border>("CardFrontPane"));
            var box = InsertTextBox("copy me");
            Input.PressKey(box, Key.A, ModifierKeys.Control);
            Input.RightClick(box);
            Input.Click(Shown<Button>("Copy"));
            Assert.Equal("copy me", Clipboard.GetText());
            // The menu closes after Copy, so the Cut entry is no longer on screen and Shown's
            // First throws.
            Assert.Throws<InvalidOperationException>(() => Shown<Button>("Cut"));
            box.Selection.Select(box.ContentStart, box.ContentStart.GetPositionAtOffset(5, LogicalDirection.Forward));
            Input.RightClick(box);
            Input.Click(Shown<Button>("Cut"));
            // Cut leaves only the unselected text; Paste then puts the cut text back.
            Assert.Equal(("copy ", "me"), (Clipboard.GetText(), Text(box)));
            Input.RightClick(box);
            Input.Click(Shown<Button>("Paste"));
            Assert.Equal("copy me", Text(box));
        }

        /// <summary>
        /// One line per paragraph, made of its runs' text; other inlines and blocks are ignored.
        /// </summary>
        static string Text(RichTextBox box) => string.Join("\n", box.Blocks.OfType<Paragraph>().Select(p => string.Concat(p.Inlines.OfType<Run>().Select(r => r.Text))));
    }
}
