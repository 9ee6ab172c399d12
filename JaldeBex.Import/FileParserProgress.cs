/*
 * Passes parser progress callbacks on to the file reporter, accepting a null reporter and printing
 * timing lines only when timings are enabled.
 */
using System;
using JaldeBex.Parser;
using JaldeBex.General;
using JaldeBex.Configuration;

namespace JaldeBex.Import
{
	internal class FileParserProgress: IFileParserProgress
	{
		private IFileReporter _reporter;
		private bool _showTimings;

		public FileParserProgress(IFileReporter reporter, bool showTimings)
		{
			_reporter = reporter;
			_showTimings = showTimings;
		}

		public void OnProgress(string message)
		{
			if (_reporter != null)
			{
				_reporter.ReportMessage(message);
			}
		}
		
		public void OnTiming(string message, double seconds)
		{
			if (_reporter != null && _showTimings)
			{
				// For example, ("Parsing", 1.234) reports "Parsing 1.23 seconds".
				_reporter.ReportMessage(String.Format("{0} {1:F2} seconds", message, seconds));
			}
		}
		
		/// <summary>
		/// Checks the dll files, the home directory, the key file and the parent folder of the
		/// preprocessor output file, stopping at the first failure.
		/// </summary>
		private void CheckFilenamesExist(IOptions options)
		{
			FileNameChecker.CheckFilenamesExist(options.DllFileNames);
			FileNameChecker.CheckFilenameExists(options.HomeDirectory, "Home directory", true);
			FileNameChecker.CheckFilenameExists(options.Keyfile, "Key file", false);
			FileNameChecker.CheckParentDirectoryExists(options.DumpPreprocessorOutputToFile, "Preprocessor output file directory");
		}		
	}
}
