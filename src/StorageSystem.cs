using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ZendeTia
{
    /// <summary>
    /// Storage backend. DumpDirectory, CopyFrom and CopyStreams are built only on these members, so
    /// every backend gets them.
    /// </summary>
    public abstract class StorageSystem
    {
        public abstract FileStream OpenFileForReading(string path);

        public abstract FileStream OpenFileForWriting(string path);

        public abstract void DeleteFile(string path);

        public abstract bool FileExists(string path);

        public abstract long GetFileSize(string path);

        public abstract void CreateDirectory(string path);

        public abstract void DeleteDirectory(string path);

        public abstract bool DirectoryExists(string path);

        public abstract IEnumerable<string> GetFileNames(string path);

        public abstract IEnumerable<string> GetDirectoryNames(string path);

        public abstract bool RequestFreeSpace(long amount);

        public abstract bool RequestTotalSpace(long amount);

        /// <summary>
        /// Walks the file-system hierarchy.
        /// </summary>
        /// <param name="path">The path to walk.</param>
        public void DumpDirectory(string path = "")
        {
            foreach (var filename in GetFileNames(path))
            {
            }
            foreach (var dirname in GetDirectoryNames(path))
            {
                // Child paths are combined with the parent, so every name stays relative to the
                // starting path, which defaults to empty.
                DumpDirectory(Path.Combine(path, dirname));
            }
        }

        /// <summary>
        /// Copies a file from another system into this one.
        /// </summary>
        /// <param name="source">The system to copy from.</param>
        /// <param name="srcPath">The file path in the source system.</param>
        /// <param name="dstPath">The file path in this system.</param>
        public void CopyFrom(StorageSystem source, string srcPath, string dstPath)
        {
            // When the source file is missing, nothing is copied and no destination file is
            // opened.
            if (source.FileExists(srcPath))
            {
                using (var istream = source.OpenFileForReading(srcPath))
                using (var ostream = this.OpenFileForWriting(dstPath))
                {
                    CopyStreams(istream, ostream);
                }
            }
        }

        /// <summary>
        /// Copies all the contents of one stream into another.
        /// </summary>
        public static void CopyStreams(Stream inputStream, Stream outputStream)
        {
            // Disposing the reader and writer also closes both streams, so callers cannot use them
            // afterwards.
            using (var reader = new BinaryReader(inputStream))
            {
                // Rewinds so the whole input is copied whatever its position was. The input stream
                // must be seekable.
                inputStream.Seek(0, SeekOrigin.Begin);
                using (var writer = new BinaryWriter(outputStream))
                {
                    // The whole input is read into one array, so its length must fit in an int.
                    var data = reader.ReadBytes((int)reader.BaseStream.Length);
                    writer.Write(data);
                }
            }
        }
    }
}
