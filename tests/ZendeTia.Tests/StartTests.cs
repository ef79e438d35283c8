/*
 * Starts the app under different host options and checks what it shows and how it closes. Out of
 * the browser, the main page is shown; in the browser, the install page or the already-installed
 * page appears; and when the update check reports a downloaded update or an unsupported platform,
 * a message is shown and the window closes. Other tests cover the linked-image check at start, the
 * save prompt and the play confirmation on close, the window size kept in isolated storage
 * settings, and the title bar's window controls. MenuItem finds a button by its exact text, and
 * NewGroup uses it to leave an unsaved change.
 */
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using StandIn;
using Xunit;

namespace ZendeTia.Tests
{
    public class StartTests : AppTest
    {
        /// <summary>
        /// First throws when no button has that text.
        /// </summary>
        static Button MenuItem(string text) => Host.All().OfType<Button>().First(b => (string)b.Content == text);

        /// <summary>Leaves an unsaved change: a new card group.</summary>
        static void NewGroup()
        {
            Input.Click(AppSession.Find<Button>("BtnNew"));
            Input.Click(MenuItem("New Card Group"));
        }

        [Fact]
        public void InstalledOutOfBrowserStartShowsTheMainPage()
        {
            // Starting with no options is expected to give the main page with its parts, and no
            // other window is open at startup.
            var app = AppSession.StartFresh();

            var page = Assert.IsType<MainPage>(app.RootVisual);
            Assert.True(Host.IsVisible(page.MainContent));
            Assert.NotNull(AppSession.Find<TitleBar>("TitleBar"));
            Assert.NotNull(AppSession.Find<ToolBar>("ToolBar"));
            Assert.NotNull(AppSession.Find<TreeViewEx>("TreeViewStorage"));
            Assert.NotNull(AppSession.Find<CardFaceDesigner>("DesignerFront"));
            Assert.NotNull(AppSession.Find<CardFaceDesigner>("DesignerBack"));
            Assert.Empty(Host.OpenWindows);
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void UnloadedLinkedImagesAreOfferedAtStartWhenTheSettingIsOn(bool check, bool offered)
        {
            AppSession.StartFresh();
            // Writes a storage holding one card whose front image is a web link rather than a data
            // file, then restarts so it is read at start; LinkedImagesCheck appears only when
            // CheckLinkedImages is on.
            using (var file = Storage.MainStorage.OpenFileForWriting("frc.mp3"))
            using (var writer = new System.IO.StreamWriter(file))
                writer.Write("<Storage><CardGroup name='g'><CardSet name='s'><card><SideAsset Side='Front' Type='Image' fileuri='http://images.example/a.png' X='0' Y='0' Width='0.5' Height='0.5' /></card></CardSet></CardGroup></Storage>");
            Settings.Instance.CheckLinkedImages = check;
            // Save is needed because Restart reads the settings back.
            Settings.Instance.Save();

            AppSession.Restart();

            Assert.Equal(offered, AppSession.Window<LinkedImagesCheck>() != null);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void InTheBrowserTheInstallPageInstallsAndAnInstalledAppSaysSo(bool installed)
        {
            var app = AppSession.StartFresh(new HostOptions { OutOfBrowser = false, Installed = installed });

            // An installed app opened in the browser only shows AlreadyInstalled, so the install
            // steps do not apply.
            if (installed)
            {
                Assert.IsType<AlreadyInstalled>(app.RootVisual);
                return;
            }
            Assert.IsType<InstallPage>(app.RootVisual);
            Input.Click(AppSession.Find<Button>("BtnInstall"));
            Assert.Equal(InstallState.Installed, app.InstallState);
        }

        [Theory]
        [InlineData(UpdateAnswer.UpdateDownloaded)]
        [InlineData(UpdateAnswer.PlatformNotSupported)]
        public void AnUpdateOrAnUnsupportedPlatformClosesTheWindowWithAMessage(UpdateAnswer answer)
        {
            var app = AppSession.StartFresh(new HostOptions { UpdateAnswer = answer });

            // One message, a closed main window and no root visual: the app stops before it builds
            // its main page.
            Assert.Single(Host.Messages);
            Assert.True(app.MainWindow.IsClosed);
            Assert.Null(app.RootVisual);
        }

        [Fact]
        public void ClosingWithoutChangesQuitsAndKeepsTheWindowSize()
        {
            var app = AppSession.StartFresh();
            // Only the width is changed; after closing and a restart, the stored width is 900 and
            // the stored height is 768.
            app.MainWindow.Width = 900;

            Input.Click(AppSession.Find<Button>("BtnCloseApp"));

            Assert.True(app.MainWindow.IsClosed);
            AppSession.Restart();
            Assert.Equal(900.0, IsolatedStorageSettings.ApplicationSettings["appWindowWidth"]);
            Assert.Equal(768.0, IsolatedStorageSettings.ApplicationSettings["appWindowHeight"]);
        }

        /// <summary>
        /// Yes saves and closes, so the new group survives the restart; No closes without saving;
        /// Cancel and Esc keep the window open, and the restart then drops the unsaved group.
        /// </summary>
        [Theory]
        [InlineData("YesButton", true, 1)]
        [InlineData("NoButton", true, 0)]
        [InlineData("CancelButton", false, 0)]
        [InlineData("Escape", false, 0)]
        public void ClosingWithUnsavedChangesAsksWhetherToSave(string answer, bool closed, int groupsAfterRestart)
        {
            var app = AppSession.StartFresh();
            NewGroup();

            app.MainWindow.Close();
            var ask = Assert.IsType<ExitSaveConfirmation>(AppSession.Window<ExitSaveConfirmation>());
            if (answer == "Escape") Input.PressKey(ask, Key.Escape);
            else Input.Click(AppSession.Find<Button>(answer));

            Assert.Equal(closed, app.MainWindow.IsClosed);
            Assert.Equal(closed, ask.IsOpen);
            AppSession.Restart();
            Assert.Equal(groupsAfterRestart, AppSession.Find<TreeViewEx>("TreeViewStorage").ItemsSource.Cast<object>().Count());
        }

        [Fact]
        public void ClosingWhilePlayingAsksForConfirmation()
        {
            var app = AppSession.StartFresh();
            Input.Click(AppSession.Find<Button>("BtnPlayAll"));
            Assert.True(app.MainContent.IsPlaying);

            // A close while playing is held back until ExitConfirmation's OkButton is clicked.
            app.MainWindow.Close();
            Assert.False(app.MainWindow.IsClosed);
            Assert.NotNull(AppSession.Window<ExitConfirmation>());

            Input.Click(AppSession.Find<Button>("OkButton"));
            Assert.True(app.MainWindow.IsClosed);
        }

        [Fact]
        public void TheTitleBarMinimizesMaximizesRestoresMovesAndTheHandleResizes()
        {
            var app = AppSession.StartFresh();
            var window = app.MainWindow;

            Input.Click(AppSession.Find<Button>("BtnMinimizeApp"));
            Assert.Equal(WindowState.Minimized, window.WindowState);
            Input.Click(AppSession.Find<Button>("BtnMaxRestoreApp"));
            Assert.Equal(WindowState.Maximized, window.WindowState);
            Input.Click(AppSession.Find<Button>("BtnMaxRestoreApp"));
            Assert.Equal(WindowState.Normal, window.WindowState);

            var titleBar = AppSession.Find<TitleBar>("TitleBar").Content;
            Input.DoubleClick(titleBar);
            Assert.Equal(WindowState.Maximized, window.WindowState);
            // The double click on the title bar content maximizes the window and records DragMove
            // twice in Host.WindowActions.
            Assert.Equal(new[] { "DragMove", "DragMove" }, Host.WindowActions);

            // A mouse down on the resize handle is recorded as a bottom-right drag resize.
            Input.MouseDown(AppSession.Find<System.Windows.Shapes.Path>("ResizeHandle"), new Point(1020, 760));
            Assert.Equal("DragResize BottomRight", Host.WindowActions.Last());

            Input.Click(AppSession.Find<Button>("BtnCloseApp"));
            Assert.True(window.IsClosed);
        }
    }
}
