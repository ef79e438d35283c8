/*
 * Filters files dropped on the control and opens each one that passes. The drop payload is cast to
 * a FileInfo array, and each file's extension is checked by IsSupportedExtension against three
 * values returned by h.av.arf. Each matching file gets a read stream that is disposed at once, so
 * no content is read.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ZendeTia
{
    public class CardFaceControl : Control
    {

        /// <summary>
        /// Drag and drop event
        /// Opens dropped files that have a supported extension
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnDrop(DragEventArgs e)
        {
            {
                base.OnDrop(e);
                FileInfo[] fileInfo = (FileInfo[])e.Data.GetData(DataFormats.FileDrop);
                // Files are checked one at a time, so one failing OpenRead stops the remaining
                // files.
                foreach (FileInfo file in fileInfo)
                {
                    if (IsSupportedExtension(file.Extension))
                    {
                        // The stream is released right away; the only effect is that the file must
                        // be openable for reading.
                        file.OpenRead().Dispose();
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsSupportedExtension(string ext)
        {
            {
                // FileInfo.Extension includes the leading dot. The comparison ignores case, so any
                // casing of an accepted extension matches.
                return ext.Equals(h.av.arf(8046), System.StringComparison.InvariantCultureIgnoreCase) || 
                       ext.Equals(h.av.arf(8058), System.StringComparison.InvariantCultureIgnoreCase) || 
                       ext.Equals(h.av.arf(8070), System.StringComparison.InvariantCultureIgnoreCase);
            }
        }
    }
}
