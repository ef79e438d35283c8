/*
 * Tests linked card images, text formatting across cards and printing, with ImageServer serving
 * the linked images. A test registers bytes under a path and links a card to server.Url(path). It
 * then loads or unloads linked images through the settings screen and checks the saved document
 * through Stored() and the data files in isolated storage. Clearing ImageServer.Files, or linking
 * a path that was never registered, makes later requests get 404. That is how the tests show that
 * a loaded image no longer needs the server, and that a failed download leaves the link as it was.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.IO.IsolatedStorage;
using StandIn;
using Xunit;

namespace ZendeTia.Tests
{
    /// <summary>Serves files by path on a loopback port of its own (HTTP/1.1, one request a connection); others get 404.</summary>
    public sealed class ImageServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; Url reads the real port from LocalEndpoint
        /// after Start.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

        public ImageServer()
        {
            listener.Start();
            // A background thread does not keep the process alive if a test never disposes the
            // server.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url(string path) => "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/" + path;

        void Serve()
        {
            try
            {
                // Handles one client at a time; after Dispose stops the listener, AcceptTcpClient
                // throws and the catch below ends the thread.
                while (true)
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        // From a request line such as "GET /a.png HTTP/1.1" this takes "a.png"; a
                        // connection that closes before sending any line gives an empty path.
                        var path = reader.ReadLine()?.Split(' ')[1].TrimStart('/') ?? "";
                        // Reads and discards the headers, up to the blank line that ends them.
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                        var found = Files.TryGetValue(path, out var body);
                        // A 404 gets an empty body and a Content-Length of 0.
                        body ??= new byte[0];
                        stream.Write(Encoding.ASCII.GetBytes((found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") +
                            "\r\nContent-Type: image/png\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
                        stream.Write(body);
                    }
            }
            catch (Exception) { } // stopped
        }

        public void Dispose() => listener.Stop();
    }

    /// <summary>Linked images, format cards, print.</summary>
    public class LinkedImagesTests : AppTest
    {
        /// <summary>
        /// Opens the saved document fresh on each call, so it reflects the app's last write; the
        /// tests look at its SideAsset elements.
        /// </summary>
        static XDocument Stored()
        {
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            using var stream = store.OpenFile("frc.mp3", FileMode.Open);
            return XDocument.Load(stream);
        }

        static bool DataFileExists(string name)
        {
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            return store.FileExists(Path.Combine("colors", name));
        }

        /// <summary>A saved card set whose first card shows an image from this address.</summary>
        static void StartWithLinkedImage(string url)
        {
            FaceTests.StartWithCard();
            Input.Click(FaceTests.Named<Border>("CardFrontPane"));
            Input.Click(FaceTests.Named<Button>("BtnInsertImage"));
            Input.Click(FaceTests.Shown<Button>("Insert image from URL (advanced) ..."));
            Input.Type(FaceTests.Named<TextBox>("TxtBox"), url);
            Input.Click(FaceTests.Named<Button>("OKButton"));
            Input.Click(FaceTests.Named<Button>("BtnSave"));
        }

        /// <summary>
        /// Gives the loaded and total linked images as "loaded/total", such as "0/1" before a load.
        /// </summary>
        static string Counts() => FaceTests.Named<TextBlock>("LinkedImagesLoaded").Text + "/" + FaceTests.Named<TextBlock>("LinkedImagesTotal").Text;

        static void Finish(ChildWindow window)
        {
            // The load or unload runs while the window is open; OK is clicked only after it
            // becomes enabled, and the window must then be gone.
            Assert.True(Host.WaitUntil(() => FaceTests.Named<Button>("OKButton").IsEnabled));
            Input.Click(FaceTests.Named<Button>("OKButton"));
            Assert.DoesNotContain(window, Host.OpenWindows);
        }

        [Fact]
        public void LinkedImagesAreLoadedIntoStorageAndUnloadedAgain()
        {
            using var server = new ImageServer();
            // The PNG bytes are kept so they can be compared with the stored copy later.
            var png = server.Files["a.png"] = FaceTests.Png(60, 40);
            StartWithLinkedImage(server.Url("a.png"));
            Input.Click(FaceTests.Named<Button>("BtnShowSettings"));
            Assert.Equal("0/1", Counts());
            Input.Click(FaceTests.Named<Button>("btnLoadLinkedImages"));
            Finish(AppSession.Window<LinkedImagesWindow>());
            var file = (string)Stored().Descendants("SideAsset").Single().Attribute("filepath");
            // Asking for one byte more than the PNG's length checks that the stored file holds
            // exactly those bytes: a longer file would give a longer array and fail the match.
            using (var kept = Storage.OpenDataFileForReading(file)) Assert.Equal(png, new BinaryReader(kept).ReadBytes(png.Length + 1));
            // With the server emptied, the image that still shows after the set is reopened must
            // come from the stored file.
            server.Files.Clear();
            FaceTests.OpenSet();
            var image = Host.All().OfType<ImageAsset>().Single();
            Assert.Equal(file, image.ImageFile);
            Assert.True(Host.WaitUntil(() => Host.IsVisible((Image)image.FindName("Image"))));

            Input.Click(FaceTests.Named<Button>("BtnShowSettings"));
            Assert.Equal("1/1", Counts());
            Input.Click(FaceTests.Named<Button>("btnUnloadLinkedImages"));
            Finish(AppSession.Window<LinkedImagesWindow>());
            // Unloading removes the filepath attribute and deletes the data file, and the count
            // goes back to 0/1.
            Assert.Null(Stored().Descendants("SideAsset").Single().Attribute("filepath"));
            Assert.False(DataFileExists(file));
            Input.Click(FaceTests.Named<Button>("BtnShowSettings"));
            Assert.Equal("0/1", Counts());
        }

        [Fact]
        public void TheCheckAtStartOffersTheLoadAndAFailedDownloadLeavesTheImageLinked()
        {
            using var server = new ImageServer();
            // gone.png is never registered, so its download gets a 404.
            StartWithLinkedImage(server.Url("gone.png"));
            AppSession.Restart();
            Assert.NotNull(AppSession.Window<LinkedImagesCheck>());
            Input.Click(FaceTests.Named<Button>("YesButton"));
            Finish(AppSession.Window<LinkedImagesWindow>());
            // The failed download leaves no filepath attribute and shows no message.
            Assert.Null(Stored().Descendants("SideAsset").Single().Attribute("filepath"));
            Assert.Empty(Host.Messages);
        }

        [Fact]
        public void FormatCardsAppliesTheFontAndSizeToEveryTextAndKeepsItOnTheFace()
        {
            FaceTests.StartWithCard();
            Input.Click(FaceTests.Named<Button>("BtnAddCard"));
            // The front text box is dragged to x 350 and the back text box to x 20.
            foreach (var (pane, left) in new[] { ("CardFrontPane", 350.0), ("CardBackFacePane", 20.0) })
            {
                Input.Click(FaceTests.Named<Border>(pane));
                Input.Click(FaceTests.Named<Button>("BtnInsertTextBox"));
                Input.Type(Host.All().OfType<RichTextBox>().Last(), "text " + left);
                // Drags the first Rectangle inside the single BBoxElement from its origin to the
                // target x.
                Input.MouseDown(Host.Descendants(Host.All().OfType<BBoxElement>().Single()).OfType<System.Windows.Shapes.Rectangle>().First(), new Point());
                Input.MouseMove(new Point(left, 0));
                Input.MouseUp(new Point(left, 0));
            }
            Input.Click(FaceTests.Named<Button>("BtnSave"));
            Input.Click(FaceTests.Named<Button>("BtnShowSettings"));
            Input.Click(FaceTests.Shown<Button>("Format cards"));
            var dialog = AppSession.Window<FormatCardsDialog>();
            // The first combo box sets the font and the last one sets the size.
            FaceTests.Choose(Host.Descendants(dialog).OfType<ComboBox>().First(), f => (string)f == "Verdana");
            FaceTests.Choose(Host.Descendants(dialog).OfType<ComboBox>().Last(), s => (double)s == 32);
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a decimal comma: the stored places are read all the same
            try
            {
                Input.Click(Host.Descendants(dialog).OfType<Button>().First(b => b.Name == "OKButton"));
                Assert.True(Host.WaitUntil(() => !Host.OpenWindows.Any()));
            }
            finally { CultureInfo.CurrentCulture = culture; }

            // Expects one SideAsset per text box, with every Run in each stored XAML carrying
            // Verdana and 32.
            var texts = Stored().Descendants("SideAsset").ToList();
            Assert.Equal(2, texts.Count);
            Assert.All(texts, t => Assert.All(XElement.Parse(t.Value).Descendants().Where(e => e.Name.LocalName == "Run"),
                r => Assert.Equal(("Verdana", "32"), ((string)r.Attribute("FontFamily"), (string)r.Attribute("FontSize")))));
            // Stored X and Y are scaled by 400 and 307.87 and rounded to six places. The front box
            // dragged to 350 is expected at 190, the back box stays at 20, and both sit at 10
            // vertically.
            Assert.Equal(new[] { (190.0, 10.0), (20.0, 10.0) }, texts.Select(t => (Math.Round((double)t.Attribute("X") * 400, 6), Math.Round((double)t.Attribute("Y") * 307.87, 6))));
        }

        [Theory]
        [InlineData(816, 1056, typeof(Print6), 1)]
        [InlineData(1056, 816, typeof(Print4), 2)]
        public void PrintPutsEachCardsFrontBesideItsBackOnAsManyPagesAsNeeded(double width, double height, Type page, int pages)
        {
            // An 816x1056 area expects Print6 pages and a 1056x816 area expects Print4 pages; the
            // five cards fit on one Print6 page but take two Print4 pages.
            FaceTests.StartWithCard(new HostOptions { PrintableArea = new Size(width, height) });
            Input.Click(FaceTests.Named<Border>("CardFrontPane"));
            FaceTests.InsertTextBox("Capital of France?");
            Input.Click(FaceTests.Named<Border>("CardBackFacePane"));
            FaceTests.InsertTextBox("Paris");
            // Four more cards make five in all, which the last assertion counts across the printed
            // pages.
            for (int i = 0; i < 4; i++) Input.Click(FaceTests.Named<Button>("BtnAddCard"));
            Input.Click(FaceTests.Named<Button>("BtnSave"));
            Input.Click(FaceTests.Named<Button>("btnPrint"));

            Assert.Equal(pages, Host.PrintedPages.Count);
            Assert.All(Host.PrintedPages, p => Assert.IsType(page, p));
            Assert.Empty(Host.OpenWindows);
            // A printed face is read as the Xaml of the one RichTextBox on the canvas inside the
            // slot's Viewbox.
            string Face(string slot) => ((Canvas)((Viewbox)((ContentControl)((FrameworkElement)Host.PrintedPages[0]).FindName(slot)).Content).Child)
                .Children.OfType<RichTextBox>().Single().Xaml;
            Assert.Contains("Capital of France?", Face("card1front"));
            Assert.Contains("Paris", Face("card1back"));
            // Slots card1 to card6 are tried on every page. FindName gives null for a name the
            // page lacks, and the null-conditional counts that slot as empty, so only filled back
            // slots add up to 5.
            Assert.Equal(5, Host.PrintedPages.Sum(p => Enumerable.Range(1, 6).Count(i => (((FrameworkElement)p).FindName("card" + i + "back") as ContentControl)?.Content != null)));
        }
    }
}
