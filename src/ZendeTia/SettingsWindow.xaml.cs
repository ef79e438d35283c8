/*
 * Shows and edits the shared Settings.Instance. Card background gradient colours are written
 * straight into the live brushes as they are picked, while play mode, prompting and linked-image
 * checking are copied back only on OK, followed by Save; Cancel calls Reload. Restore points from
 * Storage are listed, and restoring or deleting one goes through a BackupRestore dialog whose Done
 * event reloads the storage browser or refreshes the list. The linked-image and format buttons
 * pass their work to other windows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using h;

namespace ZendeTia
{
    public partial class SettingsWindow : ChildWindow
    {
        public SettingsWindow()
        {
            InitializeComponent();
            // This must come after InitializeComponent because it writes to the named controls.
            UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            //physically update the settings window from actual values
            chkPrompt.IsChecked = Settings.Instance.AutoPrompt;
            // PlayMode true selects the normal option and false selects the spaced one.
            // OKButton_Click maps these back the same way.
            if (Settings.Instance.PlayMode)
                optPlayNormal.IsChecked = true;
            else
                optPlaySpaced.IsChecked = true;
            UpdateRestorePoints();
            // Each background brush must be a LinearGradientBrush with at least two stops. Stop 0
            // feeds the start picker and stop 1 feeds the stop picker.
            SetBrushFromBrush(FrontBkgndBrushStart, FrontBkgndBrushStop, Settings.Instance.CardFrontBackground);
            SetBrushFromBrush(BackBkgndBrushStart, BackBkgndBrushStop, Settings.Instance.CardBackBackground);
            
            UpdateLinkedImagesDisplay();
        }

        private void UpdateLinkedImagesDisplay() {
            var loaded = Storage.LoadedLinkedImageAssets.Count;
            var total = Storage.LinkedImageAssets.Count;
            LinkedImagesLoaded.Text = loaded.ToString();
            LinkedImagesTotal.Text = total.ToString();
            // For example, 3 of 5 loaded enables both buttons, 5 of 5 enables only unload, and 0
            // of 5 enables only load.
            btnUnloadLinkedImages.IsEnabled = loaded > 0;
            btnLoadLinkedImages.IsEnabled = loaded < total;
            this.chkCheckLinkedImages.IsChecked = Settings.Instance.CheckLinkedImages;
        }

        private void UpdateRestorePoints()
        {
            while (lbPoints.Items.Count > 0) lbPoints.Items.RemoveAt(0);
            var restorepoints = Storage.GetRestorePointList();
            foreach (var rp in restorepoints)
                lbPoints.Items.Add(rp);
        }

        void Control_SelectedBackBackgroundColorChanged(object sender, SelectedBrushEventArgs e)
        {
            // The picked colour replaces stop 0 of the shared brush at once, before OK or Cancel
            // is chosen.
            var br = Settings.Instance.CardBackBackground as System.Windows.Media.LinearGradientBrush;
            br.GradientStops[0].Color = (e.SelectedBrush as SolidColorBrush).Color;
        }
        void Control_SelectedBackBackgroundColorChanged2(object sender, SelectedBrushEventArgs e)
        {
            // Same as above, but for stop 1, the end colour.
            var br = Settings.Instance.CardBackBackground as System.Windows.Media.LinearGradientBrush;
            br.GradientStops[1].Color = (e.SelectedBrush as SolidColorBrush).Color;
        }

        void Control_SelectedFrontBackgroundColorChanged(object sender, SelectedBrushEventArgs e)
        {
            var br = Settings.Instance.CardFrontBackground as System.Windows.Media.LinearGradientBrush;
            br.GradientStops[0].Color = (e.SelectedBrush as SolidColorBrush).Color;
        }

        void Control_SelectedFrontBackgroundColorChanged2(object sender, SelectedBrushEventArgs e)
        {
            var br = Settings.Instance.CardFrontBackground as System.Windows.Media.LinearGradientBrush;
            br.GradientStops[1].Color = (e.SelectedBrush as SolidColorBrush).Color;
        }


        private void SetBrushFromBrush(BrushPickerDropDown start, BrushPickerDropDown stop, Brush brush)
        {
            var gbrush = brush as LinearGradientBrush;
            // New solid brushes are built from each stop colour so the pickers show the gradient's
            // current end colours.
            start.SelectedBrush = new SolidColorBrush(gbrush.GradientStops[0].Color);
            stop.SelectedBrush = new SolidColorBrush(gbrush.GradientStops[1].Color);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (optPlayNormal.IsChecked.Value)
                Settings.Instance.PlayMode = true;
            else
                Settings.Instance.PlayMode = false;
            Settings.Instance.CheckLinkedImages = this.chkCheckLinkedImages.IsChecked.Value;
            Settings.Instance.AutoPrompt = chkPrompt.IsChecked.Value;
            
            // Save runs only after all three values have been copied from the controls.
            Settings.Instance.Save();
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Settings are reloaded instead of saved, the counterpart of Save in OKButton_Click.
            Settings.Instance.Reload();
            DialogResult = false;
        }

        private void BtnResetSettings_Click(object sender, RoutedEventArgs e)
        {
            // Settings are reset only after the user confirms with OK. UpdateDisplay then moves
            // the reset values into the controls.
            if (MessageBox.Show(av.arf(25022), av.arf(25128), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                Settings.Instance.Reset();
                UpdateDisplay();
            }
        }

        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            if (lbPoints.SelectedItem == null) return;
            // Items in the list are the DateTime values from GetRestorePointList, and each one
            // identifies a restore point.
            var dt = (DateTime)lbPoints.SelectedItem;

            BackupRestore br = new BackupRestore();
            // The Done handler is attached only when Restore returns true. The storage browser is
            // unloaded here and loaded again in the Done handler.
            if (br.Restore(dt))
            {
                br.Done += new EventHandler<BackupRestoreArgs>(restorerestorepoints_Done);
                App.Instance.MainContent.StorageBrowser.Unload();
                br.Show();
                this.Close();
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (lbPoints.SelectedItem == null) return;

            var dt = (DateTime)lbPoints.SelectedItem;

            BackupRestore br = new BackupRestore();
            // Unlike restore, this window stays open so the Done handler can refresh its list.
            if (br.Delete(dt)) {
                br.Done += new EventHandler<BackupRestoreArgs>(restorerestorepoints_Done);
                br.Show();
            }
        }

        void restorerestorepoints_Done(object sender, BackupRestoreArgs e)
        {
            // Restore reloads the storage browser and Delete refreshes the list. Any other
            // operation type is ignored.
            switch (e.Type) {
                case BackupRestoreArgs.BackupRestoreOperation.Restore:
                    App.Instance.MainContent.StorageBrowser.Load();
                    break;
                case BackupRestoreArgs.BackupRestoreOperation.Delete:
                    UpdateRestorePoints();
                    break;
            }
        }

        private void btnLoadLinkedImages_Click(object sender, RoutedEventArgs e)
        {
            // Both linked-image buttons pass the work to a LinkedImagesWindow and close this
            // window without setting DialogResult.
            LinkedImagesWindow liw = new LinkedImagesWindow();
            liw.LoadLinkedImages();
            this.Close();
        }

        private void btnUnloadLinkedImages_Click(object sender, RoutedEventArgs e)
        {
            LinkedImagesWindow liw = new LinkedImagesWindow();
            liw.UnloadLinkedImages();
            this.Close();
        }

        private void FormatButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes this window before the format dialog opens.
            DialogResult = true;
            FormatCardsDialog d = new FormatCardsDialog();
            d.Show();
        }
    }
}
