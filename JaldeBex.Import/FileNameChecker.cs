/*
 * Turns missing or malformed paths into a JaldeBexImportException whose message names the kind of
 * path, for the importers' up-front option checks.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace JaldeBex.Import
{
	internal static class FileNameChecker
	{
		public static void CheckParentDirectoryExists(string filename, string type)
		{
		    if (!String.IsNullOrEmpty(filename))
		    {
		        try
		        {
		            // For a bare file name this is empty, and for a root it is null;
		            // CheckFilenameExists treats both as nothing to check. For example,
		            // C:\out\pp.i checks C:\out.
		            string path = Path.GetDirectoryName(filename);
		            CheckFilenameExists(path, type, true);
		        }
		        catch (ArgumentException)
		        {
		            throw new JaldeBexImportException(String.Format("{0} {1} does not exist", type, filename));
		        }
		    }
		}

		public static void CheckFilenameExists(string filename, string type, bool directory)
		{
			try
			{
				// A null or empty path means the option is unset, and it passes without a check.
				if (!String.IsNullOrEmpty(filename))
				{
					if (directory)
					{
						if (!Directory.Exists(filename))
						{
							throw new JaldeBexImportException(String.Format("{0} {1} does not exist", type, filename));
						}
					}
					else
					{
						if (!File.Exists(filename))
						{
							throw new JaldeBexImportException(String.Format("{0} {1} does not exist", type, filename));
						}
					}
				}
			}
			catch (ArgumentException)
			{
				throw new JaldeBexImportException(String.Format("{0} {1} does not exist", type, filename));
			}
		}

		public static void CheckFilenamesExist(IEnumerable<string> filenames)
		{
			foreach (string filename in filenames)
			{
				// Unlike CheckFilenameExists, this does not skip null or empty names; File.Exists
				// returns false for them, so they fail too.
				if (!File.Exists(filename))
				{
					throw new JaldeBexImportException(String.Format("Couldn't open file {0}", filename));
				}
			}
		}
	}
}
