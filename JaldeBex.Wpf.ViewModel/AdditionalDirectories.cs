/*
 * Wraps folder paths in objects that expose the full path and its last path segment, and turns a
 * sequence of paths into a read-only list of them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace JaldeBex.Wpf.ViewModel
{
    public class AdditionalDirectory
    {
        #region Public methods

        /// <summary>
        /// FolderName is taken once from the last segment of the path, so "C:\Tools\Lib" gives
        /// "Lib"; setting FolderPath later does not refresh it.
        /// </summary>
        public AdditionalDirectory(string path)
        {
            _folderName = System.IO.Path.GetFileName(path);
            _folderPath = path;
        }

        #endregion // Public methods


        #region Public properties

        public string FolderName
        {
            get { return _folderName; }
            set { _folderName = value; }
        }
        public string FolderPath
        {
            get { return _folderPath; }
            set { _folderPath = value; }
        }

        #endregion // Public properties


        #region Private data

        private string _folderName;
        private string _folderPath;

        #endregion // Private data
    }

    public static class AdditionalDirectoriesCollection
    {
        public static IList<AdditionalDirectory> Get(IEnumerable<string> paths)
        {
            var result = 
                paths.Select(x => new AdditionalDirectory(x));

            // The lazy Select is copied into a List before wrapping, so the result is a fixed
            // snapshot in which each path is wrapped once; Add or Remove through the returned
            // IList throws.
            return new ReadOnlyCollection<AdditionalDirectory>(new List<AdditionalDirectory>(result));
        }
    }
}
