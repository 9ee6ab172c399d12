/*
 * Splits full DLL paths into a file name and a directory for display. It also turns a sequence of
 * paths into an array of such objects, keeping their order.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace JaldeBex.Wpf.ViewModel
{
    public class DllFilePath
    {
        private string _path;
        
        public DllFilePath(string path)
        {
            _path = path;
        }

        public string FileName
        {
            // Both parts are computed on each read from the stored path, so C:\x\a.dll gives a.dll
            // and C:\x.
            get { return Path.GetFileName(_path); }
        }

        public string FilePath
        {
            get { return Path.GetDirectoryName(_path); }
        }
    }

    public static class DllFilePathCollection
    {
        public static DllFilePath[] Get(IEnumerable<string> paths)
        {
            IEnumerable<DllFilePath> filePaths = paths.Select(x => new DllFilePath(x));
            return filePaths.ToArray();
        }
    }
}
