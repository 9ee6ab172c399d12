using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace JaldeBexGuiWpf {
    public static class DragHelper {
        /// <summary>
        /// Sets Copy, and marks the event handled, only if at least one dropped path has the
        /// extension, or with no extension given is a folder, whose name may hold a dot;
        /// otherwise the cursor shows no drop.
        /// </summary>
        public static void HandleDragEnter(DragEventArgs e, String allowedExtension) {
            // default to none
            e.Effects = DragDropEffects.None;

            // if the data present is files...
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                // get the list of files
                var files = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (files != null && files.Length > 0) {
                    // weed out the files with the allowed extension
                    var count = files.Where(x => string.Compare(Path.GetExtension(x), allowedExtension, true) == 0 || (allowedExtension.Length == 0 && Directory.Exists(x)))
                                     .Count();
                    if (count > 0) {
                        e.Effects = DragDropEffects.Copy;
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the matching paths (folders too, with no extension given) in drop order, an
        /// empty array if none match, or null when there is no file list.
        /// </summary>
        public static string[] GetDroppedFiles(DragEventArgs e, String allowedExtension) {
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                var files = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (files != null && files.Length > 0) {
                    var query = from x in files
                                where String.Compare(Path.GetExtension(x), allowedExtension, true) == 0 || (allowedExtension.Length == 0 && Directory.Exists(x))
                                select x;

                    return query.ToArray();
                }
            }
            return null;
        }
    }
}
