/*
 * Works the settings window, backup and restore points, and storage import and export through the
 * UI. Results are checked in Settings.Instance, in the storage browser's groups and in the
 * gradient stops painted by the card face designers. Groups joins group names with semicolons,
 * Stop reads one stop colour from a designer's canvas background, and PickFromList chooses a
 * colour in a brush picker's drop-down. WaitForBackupRestore blocks until no BackupRestore window
 * is open, and every backup, restore, delete, import and export step calls it before its result is
 * read. Click and NewItem come from StorageTests through the static using.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using StandIn;
using Xunit;
using static ZendeTia.Tests.StorageTests;

namespace ZendeTia.Tests
{
    /// <summary>Settings, backup and restore points, import and export of the storage.</summary>
    public class SettingsTests : AppTest
    {
        /// <summary>
        /// Unlike the StorageTests version, only group names are listed, so an empty storage reads
        /// as an empty string.
        /// </summary>
        static string Groups => string.Join(";", AppSession.Find<StorageBrowser>("StorageBrowser").CardGroups.Select(g => g.Name));

        /// <summary>
        /// Assumes the designer's first Canvas has a LinearGradientBrush background; the tests read
        /// stop 0 after setting a start picker and stop 1 after setting a stop picker.
        /// </summary>
        static Color Stop(string designer, int stop) =>
            ((LinearGradientBrush)VisualHelper.FindVisualChild<Canvas>(AppSession.Find<CardFaceDesigner>(designer)).Background).GradientStops[stop].Color;

        /// <summary>Opens the colour list of a brush picker of the settings window and clicks the colour.</summary>
        static void PickFromList(string picker, Color color)
        {
            var comboBox = VisualHelper.FindVisualChild<ComboBoxEx>(AppSession.Find<BrushPickerDropDown>(picker));
            Input.Click(comboBox);
            // Items are matched by the exact Color of their SolidColorBrush content; First throws
            // if the list holds no such colour.
            Input.Click(Host.Descendants(comboBox).OfType<ComboBoxItem>().First(i => ((SolidColorBrush)i.Content).Color == color));
        }

        /// <summary>
        /// WaitUntil's result is asserted, so a window that never closes fails the test instead of
        /// letting it run on.
        /// </summary>
        static void WaitForBackupRestore() => Assert.True(Host.WaitUntil(() => !Host.OpenWindows.OfType<BackupRestore>().Any()));

        [Fact]
        public void SettingsChosenAndConfirmedHoldAfterARestartAndTheDesignersFollow()
        {
            AppSession.StartFresh();
            // optPlaySpaced is expected to turn PlayMode off, and both check boxes are flipped
            // from their starting values, as the asserts after the restart show.
            Click("BtnShowSettings");
            Click("optPlaySpaced");
            Click("chkPrompt");
            Click("chkCheckLinkedImages");
            // The button inside the start picker opens a colour editor; two Right presses on the
            // hue slider and End on saturation give the orange (255, 85, 0) checked below, and
            // closing that window keeps the colour.
            Input.Click(VisualHelper.FindVisualChild<Button>(AppSession.Find<BrushPickerDropDown>("FrontBkgndBrushStart")));
            Input.Click(AppSession.Find<Slider>("HueSlider"));
            Input.PressKey(null, Key.Right);
            Input.PressKey(null, Key.Right);
            Input.Click(AppSession.Find<Slider>("SaturationSlider"));
            Input.PressKey(null, Key.End);
            Input.CloseWindow(Host.OpenWindows.Last());
            PickFromList("BackBkgndBrushStop", Colors.Blue);
            Click("OKButton");

            // The front designer already shows the new colour after OK; the second check after the
            // restart proves the colour was saved.
            var orange = Color.FromArgb(255, 255, 85, 0);
            Assert.Equal(orange, Stop("DesignerFront", 0));
            AppSession.Restart();
            var settings = Settings.Instance;
            Assert.False(settings.PlayMode);
            Assert.True(settings.AutoPrompt);
            Assert.False(settings.CheckLinkedImages);
            Assert.Equal(orange, Stop("DesignerFront", 0));
            Assert.Equal(Colors.Blue, Stop("DesignerBack", 1));
        }

        [Fact]
        public void CancelDropsTheChangesAndResetRestoresTheDefaults()
        {
            AppSession.StartFresh();
            // Captured before any change, so the cancel check compares against the default front
            // start colour, whatever it is.
            var white = Stop("DesignerFront", 0);
            Click("BtnShowSettings");
            Click("optPlaySpaced");
            Click("OKButton");

            Click("BtnShowSettings");
            // The picker updates the designer live, so Cancel must both undo that preview and keep
            // PlayMode at the false value saved by the first OK.
            Click("optPlayNormal");
            PickFromList("FrontBkgndBrushStart", Colors.Blue);
            Assert.Equal(Colors.Blue, Stop("DesignerFront", 0));
            Click("CancelButton");
            Assert.False(Settings.Instance.PlayMode);
            Assert.Equal(white, Stop("DesignerFront", 0));

            Click("BtnShowSettings");
            // Queues answers for the next two message boxes: Cancel for the first reset, which
            // leaves the options as they are, then OK for the second, which restores the defaults.
            Input.AnswerMessageBox(MessageBoxResult.Cancel, MessageBoxResult.OK);
            Click("BtnResetSettings");
            Assert.False(AppSession.Find<RadioButton>("optPlayNormal").IsChecked.Value);
            Click("BtnResetSettings");
            Assert.Equal("Reset settings: Are you sure you want to reset all of the settings?", Host.Messages.Last());
            Assert.True(AppSession.Find<RadioButton>("optPlayNormal").IsChecked.Value);
            // The restored defaults are only saved on OK, after which PlayMode is true again
            // across a restart.
            Click("OKButton");
            AppSession.Restart();
            Assert.True(Settings.Instance.PlayMode);
        }

        [Fact]
        public void ABackupIsListedRestoredAfterTheStorageChangedAndDeleted()
        {
            AppSession.StartFresh();
            NewItem("New Card Group");
            Click("BtnSave");
            Click("BtnBackup");
            WaitForBackupRestore();
            // A folder that is not a restore point is placed among the backups; it must not be
            // listed as a point and must survive the point's deletion.
            var backups = Path.Combine(AppSession.Documents, "ZendeTia", "Backups");
            Directory.CreateDirectory(Path.Combine(backups, "notes"));
            Input.PressKey(AppSession.Find<TreeViewEx>("TreeViewStorage"), Key.Delete);
            Click("BtnSave");
            Assert.Equal("", Groups);

            Click("BtnShowSettings");
            // Assert.Single proves the notes folder is not shown as a point.
            var point = Assert.Single(AppSession.Find<ListBox>("lbPoints").GetContainers<ListBoxItem>());
            Input.Click(point);
            Click("btnRestore");
            WaitForBackupRestore();
            Assert.Equal("New Card Group", Groups);

            Click("BtnShowSettings");
            Input.Click(AppSession.Find<ListBox>("lbPoints").GetContainers<ListBoxItem>().Single());
            Click("btnDelete");
            WaitForBackupRestore();
            Assert.Empty(AppSession.Find<ListBox>("lbPoints").GetContainers());
            // Deleting the point removes only its own folder, leaving notes.
            Assert.Equal(new[] { "notes" }, Directory.GetDirectories(backups).Select(Path.GetFileName));
        }

        [Fact]
        public void AnIncompleteRestorePointOrAMissingExportLeavesTheStorageAsItIs()
        {
            AppSession.StartFresh();
            NewItem("New Card Group");
            Click("BtnSave");
            Click("BtnBackup");
            WaitForBackupRestore();
            // Deleting every frc.mp3 under Backups makes the only restore point incomplete; the
            // restore fails, and so does the import that follows with no export made, and each
            // leaves the group in place, also after a restart.
            foreach (var file in Directory.GetFiles(Path.Combine(AppSession.Documents, "ZendeTia", "Backups"), "frc.mp3", SearchOption.AllDirectories))
                File.Delete(file);

            Click("BtnShowSettings");
            Input.Click(AppSession.Find<ListBox>("lbPoints").GetContainers<ListBoxItem>().Single());
            Click("btnRestore");
            WaitForBackupRestore();
            Assert.Equal("New Card Group", Groups);
            Click("BtnImportStorage");
            WaitForBackupRestore();
            Assert.Equal("New Card Group", Groups);

            // Exactly two such messages are expected: one from the failed restore and one from the
            // failed import.
            Assert.Equal(2, Host.Messages.Count(m => m.Contains("the storage is left as it is")));
            AppSession.Restart();
            Assert.Equal("New Card Group", Groups);
        }

        [Fact]
        public void AnExportedStorageIsImportedBackWithItsDataFiles()
        {
            AppSession.StartFresh();
            NewItem("New Card Group");
            Click("BtnSave");
            // A three-byte data file is added before the export, so after the import its length
            // shows that data files come back too.
            using (var data = new MemoryStream(new byte[] { 1, 2, 3 }))
                Storage.ImportFile(data, "picture.png");
            Click("BtnExportStorage");
            WaitForBackupRestore();
            // The group is deleted and saved, and the colors directory is removed, so everything
            // read afterwards has to come from the import.
            Input.PressKey(AppSession.Find<TreeViewEx>("TreeViewStorage"), Key.Delete);
            Click("BtnSave");
            Storage.MainStorage.DeleteDirectory("colors");

            Click("BtnImportStorage");
            WaitForBackupRestore();

            Assert.Equal("New Card Group", Groups);
            using (var data = Storage.OpenDataFileForReading("picture.png"))
                Assert.Equal(3, data.Length);
        }
    }
}
