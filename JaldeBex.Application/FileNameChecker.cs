using System;
using System.IO;
using System.Collections.Generic;
using JaldeBex.General;
using JaldeBex.Parser;

namespace JaldeBex.Application
{
    static class FileNameChecker
    {
        // Check that the parent directory of the specified file exists (for writing a file)
        public static void CheckParentDirectoryExists(String filename, String type)
        {
            // A null or empty name is accepted silently, so an optional output path skips the
            // check.
            if (!String.IsNullOrEmpty(filename))
            {
                try
                {
                    // A bare file name gives an empty directory, which CheckFilenameExists then
                    // treats as valid, so writing to the current folder passes.
                    String parentDirectory = Path.GetDirectoryName(filename);
                    CheckFilenameExists(parentDirectory, type, true);
                }
                catch (ArgumentException)
                {
                    // Paths with invalid characters in will cause an exception
                    throw new JaldeBexApplicationException(String.Format("{0} {1} does not exist", type, filename));
                }
            }
        }

        // check thata file or parent directory exists
        public static void CheckFilenameExists(String filename, String type, bool directory)
        {
            // Null or empty input passes without error; only a non-empty path that does not exist
            // throws.
            try
            {
                if (!String.IsNullOrEmpty(filename))
                {
                    if (directory)
                    {
                        if (!Directory.Exists(filename))
                        {
                            throw new JaldeBexApplicationException(String.Format("{0} {1} does not exist", type, filename));
                        }
                    }
                    else
                    {
                        if (!File.Exists(filename))
                        {
                            throw new JaldeBexApplicationException(String.Format("{0} {1} does not exist", type, filename));
                        }
                    }
                }
            }
            catch (ArgumentException)
            {
                // Paths with invalid characters in will cause an exception
                throw new JaldeBexApplicationException(String.Format("{0} {1} does not exist", type, filename));
            }
        }

        // Check that a list of files exist
        public static void CheckFilenamesExist(IEnumerable<String> filenames)
        {
            // Stops at the first missing file, so only that one is reported; an empty sequence
            // passes.
            foreach (String filename in filenames)
            {
                if (!System.IO.File.Exists(filename))
                {
                    throw new JaldeBexApplicationException(String.Format("Couldn't open file {0}", filename));
                }
            }
        }
    }
}
