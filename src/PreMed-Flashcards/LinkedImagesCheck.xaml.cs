using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ZendeTia
{
	/// <summary>
	/// Window that gets displayed automatically when some of the linked image assets of the application failed to load. 
	/// This window offers the user the possibility of trying to reload those images.
	/// </summary>
	public partial class LinkedImagesCheck : ChildWindow
	{
		/// <summary>
		/// Checks whether there are unloaded linked image assets that need to be loaded, and shows this window automatically to try to load them.
		/// </summary>
		public static void Check()
		{
            // Shown only while the user keeps the check enabled and at least one linked image
            // asset is still unloaded; ChildWindow.Show returns at once, so Check never waits for
            // an answer.
            if (Settings.Instance.CheckLinkedImages && Storage.UnloadedLinkedImageAssets.Count > 0)
			{
				LinkedImagesCheck l = new LinkedImagesCheck();
                l.Show();
			}
		}
		
		/// <summary>
		/// Main constructor.
		/// </summary>
		public LinkedImagesCheck()
		{
			this.InitializeComponent();
		}
		
		/// <summary>
		/// Handler for the Cancel button.
		/// </summary>
		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{			
            // Cancel closes without saving, so the check box choice is dropped and
            // CheckLinkedImages keeps its previous value.
            this.DialogResult = false;			
		}
		
		/// <summary>
		/// Handler for the Yes button.
		/// </summary>
		private void YesButton_Click(object sender, RoutedEventArgs e)
		{
            // Yes and No both save the check box, so unticking it stops this window from appearing
            // in later checks.
            Settings.Instance.CheckLinkedImages = chkCheckLinkedImages.IsChecked.Value;
            Settings.Instance.Save();
			// The reload starts before this window closes.
			LinkedImagesWindow l = new LinkedImagesWindow();
			l.LoadLinkedImages();
            this.DialogResult = true;			
		}
		
		/// <summary>
		/// Handler for the No button.
		/// </summary>
		private void NoButton_Click(object sender, RoutedEventArgs e)
		{
            Settings.Instance.CheckLinkedImages = chkCheckLinkedImages.IsChecked.Value;
            Settings.Instance.Save();
            this.DialogResult = false;			
		}
	}
}
