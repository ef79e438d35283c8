/*
 * Runs a child window that either downloads the images linked from stored XML asset elements into
 * the "colors" folder of local storage, or deletes those local copies again, while showing
 * progress. Each job runs on its own BackgroundWorker. Its DoWork loops over the assets and hands
 * each UI-side step to ProgressChanged, then spins on a busy flag until the handler on the UI
 * thread clears it. Downloads share one WebClient: DoWork starts a read for one asset and waits
 * until webClient_OpenReadCompleted has saved the file and cleared webClientBusy. Closing the
 * window cancels whatever is still running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace ZendeTia
{
	public partial class LinkedImagesWindow : ChildWindow
	{
		/// <summary>
		/// Passed as UserState from the load worker; the ProgressChanged handler switches on it.
		/// </summary>
		private enum ProgressStatus
		{
			DownloadBegan,
			DownloadProgressChanged,
			InternalError,
			RequestingStorageSpace
		}

        // ************************************* LOAD LINKED IMAGES *************************************

		BackgroundWorker loadLinkedImagesWorker;
		StorageSystem ss;

		private WebClient webClient;
		private List<XElement> assets;
		private XElement asset;
		/// <summary>
		/// Counts downloads begun so far, from 0 up to total.
		/// </summary>
		private int remaining;
		private int total;
		private int failed;
		/// <summary>
		/// Byte length of the current download, read before asking the UI thread for that much free
		/// space.
		/// </summary>
		private long length;
		/// <summary>
		/// Set on the UI thread when the free-space request is refused; the download loop stops
		/// after the current asset.
		/// </summary>
		private bool cancelled;
		/// <summary>
		/// The worker thread spins on these until a callback clears them.
		/// </summary>
		private bool webClientBusy, progressBusy;

		public LinkedImagesWindow( )
		{
			InitializeComponent( );

			ss = Storage.MainStorage;
			webClient = new WebClient( );
			// These lists must exist before the Initialize calls below, because each reset calls
			// Clear on its list.
			assets = new List<XElement>( );
			loadedAssets = new List<XElement>( );
			loadLinkedImagesWorker = new BackgroundWorker( );
			unloadLinkedImagesWorker = new BackgroundWorker( );

			InitializeLoadLinkedImages( );
			InitializeUnloadLinkedImages( );

			Closing += LinkedImagesWindow_Closing;
		}

		private void LinkedImagesWindow_Closing( object sender, CancelEventArgs e )
		{
			if( webClient.IsBusy )
				webClient.CancelAsync( );
			if( loadLinkedImagesWorker.IsBusy )
				loadLinkedImagesWorker.CancelAsync( );
			if( unloadLinkedImagesWorker.IsBusy )
				unloadLinkedImagesWorker.CancelAsync( );
		}

		public void LoadLinkedImages( )
		{
			ResetLoadLinkedImages( );

			// The reset above cleared the previous list; this one is read by DoWork on the worker
			// thread.
			assets = Storage.UnloadedLinkedImageAssets;

			total = assets.Count;

			OKButton.IsEnabled = false;

			Show( );

			loadLinkedImagesWorker.RunWorkerAsync( );
		}

		private void InitializeLoadLinkedImages( )
		{
			ResetLoadLinkedImages( );

			loadLinkedImagesWorker.WorkerSupportsCancellation = true;
			loadLinkedImagesWorker.DoWork += new DoWorkEventHandler( loadLinkedImagesWorker_DoWork );
			loadLinkedImagesWorker.ProgressChanged += new ProgressChangedEventHandler( loadLinkedImagesWorker_ProgressChanged );
			loadLinkedImagesWorker.WorkerReportsProgress = true;
			loadLinkedImagesWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler( loadLinkedImagesWorker_RunWorkerCompleted );
		}

		private void ResetLoadLinkedImages( )
		{
			assets.Clear( );

			progressBusy = false;
			webClientBusy = false;

			remaining = 0;
			total = 0;
			cancelled = false;
			length = 0;

			asset = null;
			failed = 0;

			LoaderStatus.Visibility = Visibility.Visible;
			UnloaderStatus.Visibility = Visibility.Collapsed;

			ProgressMessage.Text = "Loading external image files...";
			LoaderProgressBar1.Value = 0;
			LoaderProgressBar2.Value = 0;
			LoaderProgressBar2.IsIndeterminate = false;
		}

		private void ReportLoaderProgressChanged( ProgressStatus type )
		{
			// The flag is raised before reporting so the UI handler cannot clear it first. Waiting
			// means failed and cancelled are already updated when this returns.
			progressBusy = true;

			loadLinkedImagesWorker.ReportProgress( 0, type );

			while( progressBusy )
				System.Threading.Thread.Sleep( 1 );
		}

		private void loadLinkedImagesWorker_ProgressChanged( object sender, ProgressChangedEventArgs e )
		{
			// Any UserState other than a ProgressStatus becomes null and is ignored.
			ProgressStatus? status = e.UserState as ProgressStatus?;

			if( status == null )
				return;

			switch( status )
			{
				case ProgressStatus.DownloadBegan:
					remaining++;
					// Integer percentage of assets started, e.g. the 2nd of 4 gives 100 * 2 / 4 =
					// 50. Total is at least 1 here, because this case only fires from inside the
					// asset loop.
					LoaderProgressBar1.Value = 100 * remaining / total;
					LoaderProgressBar2.Value = 0;
					LoaderProgressBar2.IsIndeterminate = true;
					LoaderStatusText.Text = "Downloading image " + remaining + " of " + total + "...";
					break;
				case ProgressStatus.DownloadProgressChanged:
					LoaderProgressBar2.Value = e.ProgressPercentage;
					LoaderProgressBar2.IsIndeterminate = false;
					break;
				case ProgressStatus.InternalError:
					failed++;
					break;
				case ProgressStatus.RequestingStorageSpace:
					// RequestFreeSpace is called here, on the UI thread, and its answer is passed
					// back inverted through cancelled.
					cancelled = !ss.RequestFreeSpace( length );
					break;
			}

			progressBusy = false;
		}

        private void loadLinkedImagesWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
			LoaderProgressBar1.Value = 100;
			LoaderProgressBar2.Value = 100;
			LoaderProgressBar2.IsIndeterminate = false;

			if( failed > 0 )
			{
				// failed counts every InternalError report. For example, total 5 and failed 2
				// reads "Loaded 3 of 5 images."
				ProgressMessage.Text += "(Some images were skipped because you did not have enough space available on this device. You can free up additional space by unloading some decks or images at any time. Images can be loaded later if you want to try again.)\n\n";

				ProgressMessage.Text += "Importing images is complete. Loaded " + ( total - failed ).ToString( ) + " of " + total.ToString( ) + " images.";
			}
			else
				ProgressMessage.Text += "Importing images is complete.";

            // A caught exception is stored in Result by DoWork and shown only when the run was not
            // cancelled.
            if (!e.Cancelled) {
                Exception r = e.Result as Exception;

				if( r != null )
					MessageBox.Show( r.Message );
            }

			// Reloads the storage browser so it reflects the changed files.
			App.Instance.MainContent.StorageBrowser.Unload( );
			App.Instance.MainContent.StorageBrowser.Load( );

			OKButton.IsEnabled = true;
        }

		// This method must not perform any external actions that would interfere with the progress indicator, such as displaying message boxes
		private void loadLinkedImagesWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			e.Result = null;

			BackgroundWorker worker = sender as BackgroundWorker;
			
			try
			{
				foreach( XElement a in assets )
				{
					// Reported for every asset, even one without a fileuri, so the counter
					// advances once per asset.
					ReportLoaderProgressChanged( ProgressStatus.DownloadBegan );

					XAttribute u = a.Attribute( "fileuri" );

					if( u != null )
					{
						// The attribute holds an HTML-encoded address, and it may be relative or
						// absolute.
						string uri = HttpUtility.HtmlDecode( u.Value );

						// Attached per download and detached in OpenReadCompleted, so only one
						// pair of handlers is attached at a time.
						webClient.OpenReadCompleted += new OpenReadCompletedEventHandler( webClient_OpenReadCompleted );
						webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler( webClient_DownloadProgressChanged );

						asset = a;

						webClientBusy = true;

						webClient.OpenReadAsync( new Uri( uri, UriKind.RelativeOrAbsolute ) );

						while( webClientBusy )
							System.Threading.Thread.Sleep( 1 );
					}

					// Cancellation is only seen between assets, never during a download.
					if( worker.CancellationPending == true )
					{
						e.Cancel = true;
						return;
					}

					// A refused space request ends the loop without setting e.Cancel, so the
					// completion handler still reads Result.
					if( cancelled )
						return;
				}
			}
			catch( Exception ex )
			{
				e.Result = ex;
				ReportLoaderProgressChanged( ProgressStatus.InternalError );
			}
		}

		private void webClient_DownloadProgressChanged( object sender, DownloadProgressChangedEventArgs e )
		{
			// Forwards the percentage without touching progressBusy, so this does not block the
			// download.
			loadLinkedImagesWorker.ReportProgress( e.ProgressPercentage, ProgressStatus.DownloadProgressChanged );
		}

		private void webClient_OpenReadCompleted( object sender, OpenReadCompletedEventArgs e )
		{
			WebClient wc = sender as WebClient;

			wc.OpenReadCompleted -= new OpenReadCompletedEventHandler( webClient_OpenReadCompleted );
			wc.DownloadProgressChanged -= new DownloadProgressChangedEventHandler( webClient_DownloadProgressChanged );

			if( e.Error != null )
				ReportLoaderProgressChanged( ProgressStatus.InternalError );
			else
			{
				Stream s = e.Result;

				try
				{
					// A new GUID names each file. The asset keeps only that name, and the "colors"
					// folder is added back when unloading.
					string name = Guid.NewGuid( ).ToString( );
					string path = Path.Combine( "colors", name );

					ss.CreateDirectory( "colors" );

					try
					{
						// The whole length is needed up front, so the space request comes before
						// any byte is written.
						length = s.Length;

						ReportLoaderProgressChanged( ProgressStatus.RequestingStorageSpace );

						if( cancelled == false )
						{
							using( Stream f = ss.OpenFileForWriting( path ) )
								StorageSystem.CopyStreams( s, f );

							// The filepath is recorded and storage saved only after the file is
							// fully written.
							asset.SetAttributeValue( "filepath", name );
							Storage.Save( );
						}
						else
							ReportLoaderProgressChanged(ProgressStatus.InternalError);
					}
					catch
					{
						// Any failure while writing removes the partial file and counts the asset
						// as failed.
						ss.DeleteFile( path );
						ReportLoaderProgressChanged( ProgressStatus.InternalError );
					}
				}
				finally
				{
					if( s != null )
						s.Dispose( );
				}
			}

			// Releases the DoWork loop that is waiting for this download.
			webClientBusy = false;
		}

		// ************************************* UNLOAD LINKED IMAGES *************************************

		BackgroundWorker unloadLinkedImagesWorker;

		public void UnloadLinkedImages( )
		{
			ResetUnloadLinkedImages( );

			loadedAssets = Storage.LoadedLinkedImageAssets;

			// Used as the divisor for the unload percentage.
			loadedAssetsCount = loadedAssets.Count;

			OKButton.IsEnabled = false;

			Show( );

			unloadLinkedImagesWorker.RunWorkerAsync( );
		}

		private void InitializeUnloadLinkedImages( )
		{
			unloadLinkedImagesWorker.WorkerSupportsCancellation = true;
			unloadLinkedImagesWorker.DoWork += new DoWorkEventHandler( unloadLinkedImagesWorker_DoWork );
			unloadLinkedImagesWorker.ProgressChanged += new ProgressChangedEventHandler( unloadLinkedImagesWorker_ProgressChanged );
			unloadLinkedImagesWorker.WorkerReportsProgress = true;
			unloadLinkedImagesWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler( unloadLinkedImagesWorker_RunWorkerCompleted );

			// The reset runs after wiring because it also sets the shared UI to the unloader view.
			ResetUnloadLinkedImages( );
		}

		private void ResetUnloadLinkedImages( )
		{
            loadedAssets.Clear( );

			loadedAsset = null;
			unloadedCount = 0;
			loadedAssetsCount = 0;

			unloadLinkedImagesUnloadingImage = false;

			LoaderStatus.Visibility = Visibility.Collapsed;
			UnloaderStatus.Visibility = Visibility.Visible;

			ProgressMessage.Text = "Unloading unsaved images...\n";

			UnloaderProgressBar.Value = 0;
		}

		private void unloadLinkedImagesWorker_ProgressChanged( object sender, ProgressChangedEventArgs e )
		{
			// Integer percentage, e.g. 3 of 4 images gives 75.
			UnloaderProgressBar.Value = 100 * unloadedCount / loadedAssetsCount;
			UnloaderStatusText.Text = "Unloading image " + unloadedCount.ToString() + " of " + loadedAssetsCount.ToString() + "...";

			// Lets the worker go on to delete the file.
			unloadLinkedImagesUnloadingImage = false;
		}

		private void unloadLinkedImagesWorker_RunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
		{
			UnloaderProgressBar.Value = 100;

			ProgressMessage.Text += "Unloading unsaved images is complete. You may close this window now.\n\n";

			if( !e.Cancelled )
			{
				Exception r = e.Result as Exception;

				if( r != null )
					MessageBox.Show( r.Message );
			}

			App.Instance.MainContent.StorageBrowser.Unload( );
			App.Instance.MainContent.StorageBrowser.Load( );

			OKButton.IsEnabled = true;
		}

		List<XElement> loadedAssets;
		XElement loadedAsset;
		int unloadedCount;
		int loadedAssetsCount;
		bool unloadLinkedImagesUnloadingImage;

		// This method must not perform any external actions that would interfere with the progress indicator, such as displaying message boxes
		private void unloadLinkedImagesWorker_DoWork( object sender, DoWorkEventArgs e )
		{
			e.Result = null;

			try
			{
				BackgroundWorker worker = sender as BackgroundWorker;

				foreach(XElement a in loadedAssets )
				{
					loadedAsset = a;

					// Incremented before reporting, so the first image reads "1 of N".
					unloadedCount++;

					unloadLinkedImagesUnloadingImage = true;

					worker.ReportProgress( 0 );

					while( unloadLinkedImagesUnloadingImage )
						System.Threading.Thread.Sleep( 1 );

					XAttribute filepath = loadedAsset.Attribute( "filepath" );

					if( filepath != null )
					{
						string f = filepath.Value;

						string path = Path.Combine( "colors", f );

						// The attribute is removed and storage saved before the file is deleted. A
						// failed delete therefore leaves no asset pointing at a missing file.
						filepath.Remove( );

						Storage.Save( );

						ss.DeleteFile( path );
					}

					if( worker.CancellationPending == true )
					{
						e.Cancel = true;
						return;
					}
				}
			}
			catch( Exception exception )
			{
				// An exception ends the loop, and the remaining assets keep their files.
				e.Result = exception;
			}
		}

		private void OKButton_Click( object sender, RoutedEventArgs e )
		{
			// Setting DialogResult closes the window, which raises Closing and cancels any running
			// work.
			DialogResult = true;
		}

		private void CancelButton_Click( object sender, RoutedEventArgs e )
		{
			DialogResult = false;
		}
	}
}
