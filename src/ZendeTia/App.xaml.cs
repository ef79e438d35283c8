/*
 * Decides what to show at startup and guards closing. Out of browser, it checks for an update
 * first. It only shows MainPage and hooks the window's Closing when no update was downloaded,
 * nothing blocks startup and permissions are elevated. In the browser it shows an install or
 * already-installed page. Save writes each modified container plus Storage. Closing uses the same
 * dirty test to cancel and ask for confirmation, unless Shutdown has set IsShuttingDown. Unhandled
 * exceptions are marked handled and, outside the debugger, rethrown as a JavaScript error in the
 * host page.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ZendeTia
{
    public partial class App : Application
    {
        private MACAddressManager macmanager;
        private MacTest macTest;
        private bool isShuttingDown;

        /// <summary>
        /// Adds the sender's MACAddress to macTest's list; a sender that is not a MACAddressManager
        /// makes the cast throw.
        /// </summary>
        void ListBox_macchanged(object sender, EventArgs e)
        {
            MACAddressManager ctrl = (MACAddressManager)sender;
            macTest.ListBox.Items.Add(ctrl.MACAddress);
        }

        /// <summary>
        /// Captured at startup so Closing can be attached after the update check completes.
        /// </summary>
        private Window rootWindow;

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;
            InitializeComponent();
        }

        void Application_Startup(object sender, StartupEventArgs e)
        {
            if (Application.Current.IsRunningOutOfBrowser)
            {
                rootWindow = MainWindow;
                // This will check for updates and download them if
                // an update is available, but will not restart the 
                // application.
                Current.CheckAndDownloadUpdateCompleted +=
                    new CheckAndDownloadUpdateCompletedEventHandler(Current_CheckAndDownloadUpdateCompleted);
                // The result arrives in Current_CheckAndDownloadUpdateCompleted, which sets
                // RootVisual.
                Current.CheckAndDownloadUpdateAsync();
            }
            else
            {
                // In the browser the app only offers installation; the main page is not loaded on
                // this path.
                if (Current.InstallState != InstallState.Installed)
                {
                    RootVisual = new InstallPage();
                }
                else
                {
                    RootVisual = new AlreadyInstalled();
                }
            }
        }

        public void Save(bool askConfirmation = true)
        {
            // When neither Storage nor ModifiedItemsContainer has changes, nothing is written and
            // no prompt appears.
            if (!IsDirty())
                return;

            // Cancelling the prompt leaves every change pending.
            if (askConfirmation && MessageBox.Show(TextResource.Scheduler_QuestionSaveData, TextResource.Scheduler_HeaderSaveData, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;
            
            foreach (ISerialization container in ModifiedItemsContainer.Items)
                container.Save();
            // Cleared after saving so IsDirty stops counting these containers.
            ModifiedItemsContainer.Items.Clear();

            if (Storage.IsDirty)
            {
                Storage.Save();
                MainContent.StorageBrowser.ClearDirtyCardGroups();
            }
        }

        private static bool IsDirty()
        {
            return Storage.IsDirty || ModifiedItemsContainer.Items.Count > 0;
        }

        void Current_CheckAndDownloadUpdateCompleted(object sender,
            CheckAndDownloadUpdateCompletedEventArgs e)
        {
            // Starts true, so an error other than PlatformNotSupportedException still lets the app
            // run.
            bool canStart = true;
            // If an update has been downloaded then tell the user
            // and close the window
            if (e.UpdateAvailable)
            {
                MessageBox.Show(TextResource.App_MessageUpdateDownloaded);
                canStart = false;
            }
            else
            {
                if (e.Error != null)
                {
                    // If there was a platform requirement not met
                    // then display that information and close the window
                    if (e.Error is PlatformNotSupportedException)
                    {
                        MessageBox.Show(TextResource.App_MessagePlatformNotSupported);
                        canStart = false;
                    }
                }
            }

            if (!canStart)
            {
                // Closing here happens before rootWindow_Closing is attached, so no save or exit
                // prompt appears.
                MainWindow.Close();
            }
            else if (Current.HasElevatedPermissions)
            {
                // User already has the latest version
                RootVisual = new MainPage();
                rootWindow.Closing += rootWindow_Closing;
                LinkedImagesCheck.Check();
            }
            else
            {
                // Without elevated permissions the install page is shown even out of browser.
                RootVisual = new InstallPage();
            }
        }
        
        public static App Instance
        {
            get
            {
                return (App)Current;
            }
        }

        public MainPage MainPage
        {
            get
            {
                return RootVisual as MainPage;
            }
        }

        public MainContent MainContent
        {
            get
            {
                MainPage mainPage = RootVisual as MainPage;
                if (mainPage != null)
                {
                    return mainPage.MainContent;
                }
                return null;
            }
        }

        public bool IsShuttingDown
        {
            get
            {
                return this.isShuttingDown;
            }
            set
            {
                this.isShuttingDown = value;
            }
        }

        /// <summary>
        /// Shuts down the application
        /// Does not notify about unsaved data
        /// </summary>
        public void Shutdown()
        {
            // Set before closing so rootWindow_Closing returns without the dirty or playing
            // checks.
            IsShuttingDown = true;
            MainWindow.Close();
        }

        /// <summary>
        /// Saves data and shuts down app with no confirmation
        /// </summary>
        public void SaveAndShutdown()
        {
            // Save(false) writes pending changes without asking, then Shutdown closes without
            // prompting.
            Save(false);
            Shutdown();
        }

        private void rootWindow_Closing(object sender, System.ComponentModel.ClosingEventArgs ex)
        {
            // Save window size
            try
            {
                // Any failure while storing the size is ignored so the close still proceeds.
                IsolatedStorageSettings.ApplicationSettings["appWindowWidth"] = Application.Current.MainWindow.Width;
                IsolatedStorageSettings.ApplicationSettings["appWindowHeight"] = Application.Current.MainWindow.Height;
            }catch(Exception ignored){}

            if (IsShuttingDown)
                return;
            if (IsDirty())
            {
                // Cancels the close and leaves the decision to ExitSaveConfirmation.
                ex.Cancel = true;
                new ExitSaveConfirmation().Show();
            }
            else
            {
                // With nothing to save, closing while MainContent is playing still needs
                // confirmation.
                if (MainContent.IsPlaying)
                {
                    ex.Cancel = true;
                    new ExitConfirmation().Show();
                }
            }
        }

        private void Application_Exit(object sender, EventArgs e)
        {
        }

        void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            // If the app is running outside of the debugger then report the exception
            // to the hosting page.
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                e.Handled = true;
                // Queued on the dispatcher so the report runs after this handler returns.
                Deployment.Current.Dispatcher.BeginInvoke(() => ReportErrorToDOM(e));
            }
        }
        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Doubles backslashes, turns double quotes into single ones and CRLF into \n, so
                // the text fits the double-quoted JavaScript literal below. For example, C:\temp
                // becomes C:\\temp.
                errorMsg = errorMsg.Replace("\\", "\\\\").Replace('"', '\'').Replace("\r\n", @"\n");

                // Throwing in the page surfaces the error to the browser; any failure here is
                // swallowed.
                System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
