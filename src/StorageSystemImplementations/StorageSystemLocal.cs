using System;
using System.IO;
using System.Collections.Generic;

namespace ZendeTia
{
    /// <summary>
    /// Full implementation of a storage system to access files on the local file system.
    /// </summary>
    public class StorageSystemLocal : StorageSystem
    {
        private static StorageSystem instance;
        /// <summary>
        /// Public static instance of the storage system.
        /// </summary>
        public static StorageSystem Instance
        {
            get
            {
                // Created on first access, so the constructor and its folder creation run only
                // when the storage is first used.
                if (instance == null)
                {
                    instance = new StorageSystemLocal();                    
                }
                return instance;
            }
        }

        /// <summary>
        /// The application's data folder, relative to its folder in the user's documents folder.
        /// </summary>
        public static string FlashcardsPath
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Private constructor.
        /// </summary>
        private StorageSystemLocal()
        {
            // The data folder is created up front, so later file calls can rely on it being
            // present.
            CreateDirectory(FlashcardsPath);
        }

        /// <summary>
        /// Opens a file for reading with FileAccess.Read permission and FileMode.Open mode. 
        /// </summary>
        /// <param name="path">The full path of the file relative to the application's data folder.</param>
        /// <returns>A FileStream with the requested file.</returns>
        public override FileStream OpenFileForReading(System.String path)
        {
            // FileMode.Open throws when the file is missing, so callers check FileExists first if
            // absence is expected.
            return new FileStream(CombinePathLocal(path), FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// Opens a file for writing with FileAccess.Write permission and FileMode.Create mode.
        /// </summary>
        /// <param name="path">The full path of the file relative to the application's data folder.</param>
        /// <returns>A FileStream with the requested file.</returns>
        public override FileStream OpenFileForWriting(System.String path)
        {
            // FileMode.Create truncates an existing file to zero length before writing, so a
            // previous file's content is lost even if nothing is written.
            return new FileStream(CombinePathLocal(path), FileMode.Create, FileAccess.Write);
        }

        /// <summary>
        /// Deletes the specified file.
        /// </summary>
        /// <param name="path">The full path of the file relative to the application's data folder.</param>
        public override void DeleteFile(System.String path)
        {
            // Deleting a missing file is a no-op rather than an error.
            if (FileExists(path))
            {
                File.Delete(CombinePathLocal(path));
            }
        }

        /// <summary>
        /// Gets whether the specified file exists.
        /// </summary>
        /// <param name="path">The full path of the file relative to the application's data folder.</param>
        /// <returns>True if the file exists, false otherwise.</returns>
        public override bool FileExists(System.String path)
        {
            return File.Exists(CombinePathLocal(path));
        }

        /// <summary>
        /// Returns the size in bytes of the specified file.
        /// </summary>
        /// <param name="path">The full path of the file relative to the application's data folder.</param>
        /// <returns>The size of the file in bytes, or 0 if the file doesn't exists.</returns>
        public override long GetFileSize(System.String path)
        {
            long size = 0;
            // A missing file reports 0, the same value as an existing empty file.
            if (FileExists(path))
            {
                FileInfo fileInfo = new FileInfo(CombinePathLocal(path));
                size = fileInfo.Length;
            }
            return size;
        }

        /// <summary>
        /// Creates a directory with the specified path.
        /// </summary>
        /// <param name="path">The full path of the directory relative to the application's data folder.</param>
        public override void CreateDirectory(System.String path)
        {
            // Directory.CreateDirectory also creates any missing parent folders, so nested paths
            // need no separate steps.
            if (!DirectoryExists(path))
            {
                Directory.CreateDirectory(CombinePathLocal(path));
            }
        }

        /// <summary>
        /// Deletes the specified directory and any subdirectories and files in the directory.
        /// </summary>
        /// <param name="path">The full path of the directory relative to the application's data folder.</param>
        public override void DeleteDirectory(System.String path)
        {
            if (DirectoryExists(path))
            {
                // Recursive delete; without true, a folder that still has content would throw.
                Directory.Delete(CombinePathLocal(path), true);
            }
        }

        /// <summary>
        /// Gets whether the specified directory exists.
        /// </summary>
        /// <param name="path">The full path of the directory relative to the application's data folder.</param>
        /// <returns>True if the directory exists, false otherwise.</returns>
        public override bool DirectoryExists(System.String path)
        {
            return Directory.Exists(CombinePathLocal(path));
        }

        /// <summary>
        /// Gets the specified files' names.
        /// </summary>
        /// <param name="path">The full path of the directory relative to the application's data folder.</param>
        /// <returns>An IEnumerable with the selected file's names.</returns>
        public override IEnumerable<string> GetFileNames(System.String path)
        {
            // A missing directory yields an empty list. Only direct children are listed, as bare
            // names without their folder path.
            List<string> fileNames = new List<string>();            
            if (DirectoryExists(path))
            {
                foreach (System.String file in Directory.EnumerateFiles(CombinePathLocal(path)))
                {
                    fileNames.Add(Path.GetFileName(file));
                }
            }
            return fileNames;
        }

        /// <summary>
        /// Gets the specified directories' names.
        /// </summary>
        /// <param name="path">The full path of the directory relative to the application's data folder.</param>
        /// <returns>An IEnumerable with the selected directories' names.</returns>
        public override IEnumerable<string> GetDirectoryNames(System.String path)
        {
            List<string> directoryNames = new List<string>();
            if (DirectoryExists(path))
            {
                foreach (System.String directory in Directory.EnumerateDirectories(CombinePathLocal(path)))
                {
                    // Path.GetFileName returns the last path segment, which here is the
                    // directory's own name.
                    directoryNames.Add(Path.GetFileName(directory));
                }
            }
            return directoryNames;
        }

        /// <summary>
        /// Requests the amount of free space required on the storage.
        /// </summary>
        /// <param name="amount">The requested amount of free space on bytes.</param>
        /// <returns>True if the requested amount of space is available, false otherwise.</returns>
        public override bool RequestFreeSpace(long amount)
        {
            return true;
        }

        /// <summary>
        /// Requests the amount of space required on the storage.
        /// </summary>
        /// <param name="amount">The requested amount of total space on bytes.</param>
        /// <returns>True if the requested amount of space is available, false otherwise.</returns>
        public override bool RequestTotalSpace(long amount)
        {
            return true;
        }

        /// <summary>
        /// Combines the application's data folder in the user's documents folder with the specified path.
        /// </summary>
        /// <param name="path">The path to combine with.</param>
        /// <returns>The combined path.</returns>
        private System.String CombinePathLocal(System.String path)
        {
            // Every relative path resolves under the ZendeTia folder in the user's Documents, e.g.
            // "decks\a.xml" becomes "<Documents>\ZendeTia\decks\a.xml". Path.Combine returns a
            // rooted path unchanged, so a rooted argument skips this prefix.
            System.String combinedPath =  System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            combinedPath = System.IO.Path.Combine(combinedPath, "ZendeTia");
            combinedPath = System.IO.Path.Combine(combinedPath, path);
            return combinedPath;
        }
    }
}
