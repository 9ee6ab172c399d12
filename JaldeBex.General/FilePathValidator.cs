using System;
using System.IO;

namespace JaldeBex.General
{
    /// <summary>
    /// Helpers that bring folder paths to one form before they are compared.
    /// </summary>
    public static class FilePathValidator
    {
        /// <summary>
        /// Removes one trailing backslash (or the platform's directory separator), so "C:\Sdk\"
        /// and "C:\Sdk" compare equal.
        /// </summary>
        public static string RemoveLastBackslashIfExists(string path)
        {
            if (!String.IsNullOrEmpty(path) &&
                (path[path.Length - 1] == '\\' || path[path.Length - 1] == Path.DirectorySeparatorChar))
            {
                return path.Substring(0, path.Length - 1);
            }
            return path;
        }
    }
}
