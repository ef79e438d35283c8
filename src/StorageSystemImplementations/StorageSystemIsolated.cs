/*
 * Implements StorageSystem over the application's per-user isolated store, which is created once
 * on first use of Instance and then shared. Most calls pass the path straight to the store.
 * Deletes and listings check existence first, so a missing path gives no error and an empty
 * result. Directory deletion recurses depth first. The two space methods ask to grow the quota
 * only when the current one falls short.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;

namespace ZendeTia
{
    /// <summary>
    /// Full implementation of a storage system to access files in the application's isolated storage.
    /// </summary>
    public class StorageSystemIsolated : StorageSystem
    {
        private static StorageSystem instance;
        private readonly IsolatedStorageFile store;

        /// <summary>
        /// Public static instance of the storage system.
        /// </summary>
        public static StorageSystem Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new StorageSystemIsolated();
                }
                return instance;
            }
        }

        /// <summary>
        /// Private constructor.
        /// </summary>
        private StorageSystemIsolated()
        {
            store = IsolatedStorageFile.GetUserStoreForApplication();
        }

        public override FileStream OpenFileForReading(string path)
        {
            return store.OpenFile(path, FileMode.Open, FileAccess.Read);
        }

        public override FileStream OpenFileForWriting(string path)
        {
            // FileMode.Create empties an existing file or creates a new one.
            return store.OpenFile(path, FileMode.Create, FileAccess.Write);
        }

        public override void DeleteFile(string path)
        {
            if (FileExists(path))
            {
                store.DeleteFile(path);
            }
        }

        public override bool FileExists(string path)
        {
            return store.FileExists(path);
        }

        public override long GetFileSize(string path)
        {
            if (!FileExists(path))
            {
                // A missing file reports 0, the same as an empty file.
                return 0;
            }
            using (var stream = OpenFileForReading(path))
            {
                return stream.Length;
            }
        }

        public override void CreateDirectory(string path)
        {
            store.CreateDirectory(path);
        }

        /// <summary>
        /// Deletes the specified directory and any subdirectories and files in the directory.
        /// </summary>
        public override void DeleteDirectory(string path)
        {
            if (DirectoryExists(path))
            {
                // Files go first, then subdirectories recursively, then the directory itself,
                // because the store only deletes empty directories.
                foreach (var file in GetFileNames(path))
                {
                    store.DeleteFile(Path.Combine(path, file));
                }
                foreach (var directory in GetDirectoryNames(path))
                {
                    DeleteDirectory(Path.Combine(path, directory));
                }
                store.DeleteDirectory(path);
            }
        }

        public override bool DirectoryExists(string path)
        {
            return store.DirectoryExists(path);
        }

        public override IEnumerable<string> GetFileNames(string path)
        {
            // The "*" pattern lists the entries inside path; they come back as bare names, which
            // is why DeleteDirectory combines them with the path again.
            return DirectoryExists(path) ? store.GetFileNames(Path.Combine(path, "*")) : new string[0];
        }

        public override IEnumerable<string> GetDirectoryNames(string path)
        {
            return DirectoryExists(path) ? store.GetDirectoryNames(Path.Combine(path, "*")) : new string[0];
        }

        public override bool RequestFreeSpace(long amount)
        {
            // A request is granted at once if free space covers it; otherwise the quota is raised
            // by the amount. For example, with a 1 MB quota and 200 KB free, asking for 500 KB
            // requests 1.5 MB in total. Silverlight asks the user for the increase, and a refusal
            // gives false.
            return store.AvailableFreeSpace >= amount || store.IncreaseQuotaTo(store.Quota + amount);
        }

        public override bool RequestTotalSpace(long amount)
        {
            // Unlike RequestFreeSpace, amount here is the whole quota wanted, not an addition.
            return store.Quota >= amount || store.IncreaseQuotaTo(amount);
        }
    }
}
