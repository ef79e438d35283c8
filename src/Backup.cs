/*
 * Runs backup, restore, deletion of backups, import and export of stored data (a frc.mp3 file plus
 * the files of a colors directory) behind a progress dialog. Each public starter method checks
 * space where needed, sets the title and the progress bar range to the number of colour files, and
 * starts a BackgroundWorker wired to that operation's three handlers. The DoWork handler copies or
 * deletes files off the UI thread, reports one progress step per colour file, and stores any
 * exception in its Result instead of letting it escape. The completed handler shows that
 * exception, closes the dialog by setting DialogResult, and raises Done with the operation kind
 * and whether it succeeded.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace ZendeTia
{
    public partial class BackupRestore : ChildWindow
    {
        /// <summary>
        /// Raised once for each started operation when its worker finishes; the args carry which
        /// operation ran and whether it ended without an exception.
        /// </summary>
        public event EventHandler<BackupRestoreArgs> Done;

        /// <summary>
        /// The null check covers the case where nobody has subscribed; the sender passed is this
        /// dialog.
        /// </summary>
        protected virtual void OnDone(BackupRestoreArgs e)
        {
            if (null != Done) Done(this, e);
        }

        /// <summary>
        /// Sums the bytes an operation will copy: the size of each file in Path/Colors when that
        /// directory exists, plus the size of Path/frc.mp3. With Path "" the paths are "Colors" and
        /// "frc.mp3"; with "Backups/12345" they are "Backups/12345/Colors" and
        /// "Backups/12345/frc.mp3".
        /// </summary>
        private static long GetUsedSpace(StorageSystem StorageSystem, string Path)
        {
            long usedSpace = 0;

            string ColorsPath = System.IO.Path.Combine(Path, "Colors");
            // A missing colours directory adds nothing rather than failing, while frc.mp3 below is
            // sized without an existence check.
            if (StorageSystem.DirectoryExists(ColorsPath))
                foreach (string colorname in StorageSystem.GetFileNames(ColorsPath))
                    usedSpace += StorageSystem.GetFileSize(System.IO.Path.Combine(ColorsPath, colorname));

            usedSpace += StorageSystem.GetFileSize(System.IO.Path.Combine(Path, "frc.mp3"));

            return usedSpace;
        }

        /// <summary>
        /// Reports failures raised synchronously by the starter methods before any worker runs;
        /// worker failures reach the user through the completed handlers instead.
        /// </summary>
        private static void RetrieveException(Exception e)
        {
            MessageBox.Show(e.Message, "Backup & Restore failed", MessageBoxButton.OK);
        }

        public BackupRestore()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Returns true as soon as the worker is running, not when copying ends; the outcome
        /// arrives later through Done. Returns false if the space request is refused or an
        /// exception is caught and shown. Unlike import and export, it does not call Show itself.
        /// </summary>
        public bool Backup()
        {
            bool ret = false;

            try
            {
                // Sized from main storage's root, so the figure covers frc.mp3 and the files under
                // "Colors".
                long usedSpace = GetUsedSpace(Storage.MainStorage, "");

                if (Storage.BackupStorage.RequestFreeSpace(usedSpace))
                {
                    Title = "Backup in progress";

                    progressBar1.Minimum = 0;
                    // One step per colour file, matching the single ReportProgress call per copied
                    // file in backupworker_DoWork.
                    progressBar1.Maximum = Storage.MainStorage.GetFileNames("colors").Count();
                    progressBar1.Value = 0;

                    // A new worker per call. Its ProgressChanged and RunWorkerCompleted events are
                    // raised back on the starting thread when that thread has a synchronisation
                    // context, which is what lets those handlers touch the progress bar and
                    // DialogResult.
                    BackgroundWorker bw = new BackgroundWorker();

                    bw.WorkerReportsProgress = true;
                    bw.DoWork += new DoWorkEventHandler(backupworker_DoWork);
                    bw.ProgressChanged += new ProgressChangedEventHandler(backupworker_ProgressChanged);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backupworker_RunWorkerCompleted);

                    bw.RunWorkerAsync();

                    ret = true;
                }
            }
            catch (Exception ex)
            {
                RetrieveException(ex);
            }

            return ret;
        }

        /// <summary>
        /// Ignores the reported value and advances by one, so the bar reaches Maximum when every
        /// colour file has been handled.
        /// </summary>
        void backupworker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = progressBar1.Value + 1;
        }

        /// <summary>
        /// Result is non-null only when DoWork caught an exception, so the cast holds; the dialog
        /// closes whether or not the backup succeeded.
        /// </summary>
        void backupworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (null != e.Result)
            {
                MessageBox.Show(((Exception)e.Result).Message);
            }
            DialogResult = true;

            OnDone(new BackupRestoreArgs(BackupRestoreArgs.BackupRestoreOperation.Backup, null == e.Result));
        }

        /// <summary>
        /// Runs on a worker thread; any exception is caught and stored in Result for the completed
        /// handler.
        /// </summary>
        void backupworker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = (BackgroundWorker)sender;

            e.Result = null;

            int progress = 0;

            try
            {
                string BackupsPath = "Backups/";

                Storage.BackupStorage.CreateDirectory(BackupsPath);
                // Each backup gets its own folder named by the current tick count, e.g.
                // "Backups/12345". Restore and Delete rebuild this name from the DateTime they
                // receive, so they need a value with exactly these ticks.
                string BackupPath = System.IO.Path.Combine(BackupsPath, DateTime.Now.Ticks.ToString());
                Storage.BackupStorage.CreateDirectory(BackupPath);
                string ColorsBackupPath = System.IO.Path.Combine(BackupPath, "Colors");
                Storage.BackupStorage.CreateDirectory(ColorsBackupPath);

                // frc.mp3 goes first; a failure here ends the backup before any colour file is
                // copied, with the folders created above left in place.
                Storage.BackupStorage.CopyFrom(Storage.MainStorage, "frc.mp3", System.IO.Path.Combine(BackupPath, "frc.mp3"));

                // Reads "colors" from main storage but writes under "Colors" in the backup folder,
                // the casing that Restore, Delete and GetUsedSpace look for.
                foreach (string colorname in Storage.MainStorage.GetFileNames(@"colors"))
                {
                    Storage.BackupStorage.CopyFrom(Storage.MainStorage, System.IO.Path.Combine(@"colors", colorname), System.IO.Path.Combine(ColorsBackupPath, colorname));
                    bw.ReportProgress(++progress);
                }
            }
            catch (Exception ex) { e.Result = ex;  }
        }


        /// <summary>
        /// Replaces main storage with the backup whose folder is named by point's ticks. A null
        /// point returns false without touching anything; otherwise returns true once the worker
        /// has started.
        /// </summary>
        public bool Restore(DateTime? point)
        {
            bool ret = false;

            try
            {
                if (point.HasValue)
                {
                    string backuppath = System.IO.Path.Combine("Backups/", point.Value.Ticks.ToString());
                    string colorspath = System.IO.Path.Combine(backuppath, "Colors");

                    // Space is requested on main storage using the size of the backup's own files.
                    long usedSpace = GetUsedSpace(Storage.BackupStorage, backuppath);

                    if (Storage.MainStorage.RequestTotalSpace(usedSpace))
                    {
                        Title = "Restore in progress";

                        progressBar1.Minimum = 0;
                        // The bar range counts the backup's colour files, one step per file copied
                        // back.
                        progressBar1.Maximum = Storage.BackupStorage.GetFileNames(colorspath).Count();
                        progressBar1.Value = 0;

                        BackgroundWorker bw = new BackgroundWorker();

                        bw.WorkerReportsProgress = true;
                        bw.DoWork += new DoWorkEventHandler(restoreworker_DoWork);
                        bw.ProgressChanged += new ProgressChangedEventHandler(restoreworker_ProgressChanged);
                        bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(restoreworker_RunWorkerCompleted);

                        // The point is passed as the worker argument so DoWork can rebuild the
                        // same backup path.
                        bw.RunWorkerAsync(point);

                        ret = true;
                    }
                }
            }
            catch (Exception ex)
            {
                RetrieveException(ex);
            }

            return ret;
        }

        void restoreworker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = progressBar1.Value + 1;
        }

        void restoreworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (null != e.Result)
            {
                MessageBox.Show(((Exception)e.Result).Message);
            }
            DialogResult = true;

            OnDone(new BackupRestoreArgs(BackupRestoreArgs.BackupRestoreOperation.Restore, null == e.Result));
        }

        /// <summary>
        /// The existence check runs before anything in main storage is deleted, so a restore point
        /// without frc.mp3 fails with main storage untouched and its message shown by the completed
        /// handler.
        /// </summary>
        void restoreworker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = (BackgroundWorker)sender;

            e.Result = null;

            int progress = 0;

            try
            {
                // The cast and .Value hold because Restore only starts the worker when point has a
                // value.
                DateTime? point = (DateTime?)e.Argument;

                string BackupPath = System.IO.Path.Combine("Backups/", point.Value.Ticks.ToString());
                string ColorsBackupPath = System.IO.Path.Combine(BackupPath, "Colors");

                // clean up main storage, once the restore point is known to hold the storage
                if (!Storage.BackupStorage.FileExists(System.IO.Path.Combine(BackupPath, "frc.mp3")))
                    throw new FileNotFoundException("The restore point holds no storage; the storage is left as it is.");
                // From here main storage is cleared; an exception during the copies below leaves
                // it with only the colour files copied so far, and frc.mp3 is copied only after
                // every colour file.
                Storage.MainStorage.DeleteFile("frc.mp3");
                Storage.MainStorage.DeleteDirectory("colors");
                // Recreated empty so the copies land in a fresh "colors" folder with no leftover
                // files.
                Storage.MainStorage.CreateDirectory("colors");

                foreach (string colorname in Storage.BackupStorage.GetFileNames(ColorsBackupPath))
                {
                    // and restore files
                    Storage.MainStorage.CopyFrom(Storage.BackupStorage, System.IO.Path.Combine(ColorsBackupPath, colorname), System.IO.Path.Combine("colors", colorname));
                    bw.ReportProgress(++progress);
                }

                // and restore files
                Storage.MainStorage.CopyFrom(Storage.BackupStorage, System.IO.Path.Combine(BackupPath, "frc.mp3"), "frc.mp3");
            }
            catch (Exception ex) { e.Result = ex; }
        }        


        /// <summary>
        /// Removes the backup folder named by point's ticks from backup storage; no space request
        /// is made. A null point returns false; otherwise returns true once the worker has started.
        /// </summary>
        public bool Delete(DateTime? point)
        {
            bool ret = false;

            try
            {
                if (point.HasValue)
                {
                    string BackupPath = System.IO.Path.Combine("Backups/", point.Value.Ticks.ToString());
                    string ColorsBackupPath = System.IO.Path.Combine(BackupPath, "Colors");

                    Title = "Deletion in progress";

                    progressBar1.Minimum = 0;
                    // Counted before the worker starts, matching the per-file deletions in
                    // deleteworker_DoWork.
                    progressBar1.Maximum = Storage.BackupStorage.GetFileNames(ColorsBackupPath).Count();
                    progressBar1.Value = 0;

                    BackgroundWorker bw = new BackgroundWorker();

                    bw.WorkerReportsProgress = true;
                    bw.DoWork += new DoWorkEventHandler(deleteworker_DoWork);
                    bw.ProgressChanged += new ProgressChangedEventHandler(deleteworker_ProgressChanged);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(deleteworker_RunWorkerCompleted);

                    bw.RunWorkerAsync(point);

                    ret = true;
                }
            }
            catch (Exception ex)
            {
                RetrieveException(ex);
            }

            return ret;
        }
        
        void deleteworker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = progressBar1.Value + 1;
        }

        void deleteworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (null != e.Result)
            {
                MessageBox.Show(((Exception)e.Result).Message);
            }
            DialogResult = true;

            OnDone(new BackupRestoreArgs(BackupRestoreArgs.BackupRestoreOperation.Delete, null == e.Result));
        }

        /// <summary>
        /// Deletes the colour files one at a time so each can report progress, then removes the
        /// backup folder itself.
        /// </summary>
        void deleteworker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = (BackgroundWorker)sender;

            e.Result = null;

            int progress = 0;

            try
            {
                DateTime? point = (DateTime?)e.Argument;

                string BackupPath = System.IO.Path.Combine("Backups/", point.Value.Ticks.ToString());
                string ColorsBackupPath = System.IO.Path.Combine(BackupPath, "Colors");

                foreach (string colorname in Storage.BackupStorage.GetFileNames(ColorsBackupPath))
                {
                    Storage.BackupStorage.DeleteFile(System.IO.Path.Combine(ColorsBackupPath, colorname));
                    bw.ReportProgress(++progress);
                }

                // Runs only after every colour file deletion succeeded; an earlier exception
                // leaves the folder and any remaining files.
                Storage.BackupStorage.DeleteDirectory(BackupPath);
            }
            catch (Exception ex) { e.Result = ex; }
        }
        

        /// <summary>
        /// Copies local storage into isolated storage and shows the dialog itself once the worker
        /// is running. It returns nothing, so a refused space request or a caught exception leaves
        /// the dialog unshown.
        /// </summary>
        public void ImportIsolatedStorage()
        {
            try
            {
                long usedSpace = GetUsedSpace(StorageSystemLocal.Instance,"");

                // Space is requested on the destination, sized from the source's root.
                if (StorageSystemIsolated.Instance.RequestTotalSpace(usedSpace))
                {
                    Title = "Import in progress";

                    progressBar1.Minimum = 0;
                    progressBar1.Maximum = StorageSystemLocal.Instance.GetFileNames(@"colors").Count();
                    progressBar1.Value = 0;

                    BackgroundWorker bw = new BackgroundWorker();

                    bw.WorkerReportsProgress = true;
                    bw.DoWork += new DoWorkEventHandler(importworker_DoWork);
                    bw.ProgressChanged += new ProgressChangedEventHandler(importworker_ProgressChanged);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(importworker_RunWorkerCompleted);

                    bw.RunWorkerAsync();

                    Show();
                }
            }
            catch (Exception ex)
            {
                RetrieveException(ex);
            }
        }

        void importworker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = progressBar1.Value + 1;
        }

        void importworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (null != e.Result)
            {
                MessageBox.Show(((Exception)e.Result).Message);
            }
            DialogResult = true;

            OnDone(new BackupRestoreArgs(BackupRestoreArgs.BackupRestoreOperation.Import, null == e.Result));
        }

        /// <summary>
        /// The destination is cleared only after the source is known to hold frc.mp3, so a location
        /// with nothing exported leaves isolated storage as it was.
        /// </summary>
        void importworker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = (BackgroundWorker)sender;

            e.Result = null;

            int progress = 0;

            try
            {
                StorageSystem source = StorageSystemLocal.Instance;
                StorageSystem destination = StorageSystemIsolated.Instance;

                // clean up destination storage, once the source is known to hold the storage
                if (!source.FileExists("frc.mp3"))
                    throw new FileNotFoundException("There is no exported storage to import; the storage is left as it is.");
                destination.DeleteFile("frc.mp3");
                destination.DeleteDirectory("colors");

                // copy all source storage to destination storage
                if (source.DirectoryExists("colors"))
                {
                    destination.CreateDirectory("colors");

                    foreach (string colorname in source.GetFileNames(@"colors"))
                    {
                        destination.CopyFrom(source, System.IO.Path.Combine(@"colors", colorname), System.IO.Path.Combine(@"colors", colorname));
                        bw.ReportProgress(++progress);
                    }
                }

                // Copied after all colour files, so an exception during them leaves the
                // destination without frc.mp3.
                destination.CopyFrom(source, "frc.mp3", "frc.mp3");
            }
            catch (Exception ex) { e.Result = ex; }
        }


        /// <summary>
        /// Mirrors ImportIsolatedStorage in the other direction, copying isolated storage into
        /// local storage and showing the dialog once the worker starts.
        /// </summary>
        public void ExportIsolatedStorage()
        {
            try
            {
                long usedSpace = GetUsedSpace(StorageSystemIsolated.Instance,"");

                if (StorageSystemLocal.Instance.RequestTotalSpace(usedSpace))
                {
                    Title = "Export in progress";

                    progressBar1.Minimum = 0;
                    progressBar1.Maximum = StorageSystemIsolated.Instance.GetFileNames(@"colors").Count();
                    progressBar1.Value = 0;

                    BackgroundWorker bw = new BackgroundWorker();

                    bw.WorkerReportsProgress = true;
                    bw.DoWork += new DoWorkEventHandler(exportworker_DoWork);
                    bw.ProgressChanged += new ProgressChangedEventHandler(exportworker_ProgressChanged);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(exportworker_RunWorkerCompleted);

                    bw.RunWorkerAsync();

                    Show();
                }
            }
            catch (Exception ex)
            {
                RetrieveException(ex);
            }
        }

        void exportworker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = progressBar1.Value + 1;
        }

        void exportworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (null != e.Result)
            {
                MessageBox.Show(((Exception)e.Result).Message);
            }
            DialogResult = true;

            OnDone(new BackupRestoreArgs(BackupRestoreArgs.BackupRestoreOperation.Export, null == e.Result));
        }

        /// <summary>
        /// Clears local storage before anything is read from the source, then copies the colour
        /// files if the source has that directory, and frc.mp3 last.
        /// </summary>
        void exportworker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = (BackgroundWorker)sender;

            e.Result = null;

            int progress = 0;

            try
            {
                StorageSystem source = StorageSystemIsolated.Instance;
                StorageSystem destination = StorageSystemLocal.Instance;

                // clean up destination storage
                destination.DeleteFile("frc.mp3");
                destination.DeleteDirectory("colors");

                // copy all source storage to destination storage
                if (source.DirectoryExists("colors"))
                {
                    destination.CreateDirectory("colors");

                    foreach (string colorname in source.GetFileNames(@"colors"))
                    {
                        destination.CopyFrom(source, System.IO.Path.Combine(@"colors", colorname), System.IO.Path.Combine(@"colors", colorname));
                        bw.ReportProgress(++progress);
                    }
                }

                destination.CopyFrom(source, "frc.mp3", "frc.mp3");
            }
            catch (Exception ex) { e.Result = ex; }
        }
    }
}
