/*
 * Runs a whole import: dll symbols first, then header parsing, keeping both results for callers
 * once Import returns true. Import turns every exception into a reporter error and returns false.
 * Parser errors located in the generated source header file are mapped back to the user's own line
 * numbers. Dispose releases the header importer, which disposes its file line mapper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JaldeBex.Configuration;
using JaldeBex.Parser;
using JaldeBex.General;

namespace JaldeBex.Import
{
	/// <summary>
	/// Imports the specified dll and header files
	/// </summary>
	public class JaldeBexImporter: IDisposable
	{
		public JaldeBexImporter()
		{
			TrialLicenseMessage = "Trial version. " + 
				Environment.NewLine +
				@"A message box will be presented whenever a method in an exported interface assembly is called." + 
				Environment.NewLine +
				"To remove this restriction licenses can be purchased from http://www.vendor.example/purchasing.aspx.";
		}
		
		/// <summary>
		/// The message displayed on the UI for trial licenses
		/// </summary>
		public string TrialLicenseMessage
		{
			get; set;
		}	
		
		#region IDisposable Members

		public void Dispose()
		{
			// The using statement disposes the header importer when one exists and skips a null
			// one, so Dispose can be called before Import or called twice.
			using (_headerFileImporter)
			{
				_headerFileImporter = null;
			}			
		}

		#endregion
		
		public bool Import(IOptions options, IFileReporter reporter)
		{
			try
			{
				 ImportInternal(options, reporter);
		
				return true;
			}
			catch (ParserException e)
			{
				// Only errors that carry a file path can be mapped to a location.
				if (!String.IsNullOrEmpty(e.FilePath))
				{
					ReportError(reporter, options, e.FilePath, e.LineNumber, e.Message);
				}
				else
				{
					// file is unknown / invalid - ie /D switch error
					reporter.ReportError(e.Message);
				}
			}
			catch (JaldeBexImportException e)
			{
				reporter.ReportError(e.Message);
			}
			catch (IOException e)
			{
				// for predictable file IO errors
				reporter.ReportError(String.Format("{0}\r\n{1}", e.Message, e.StackTrace));
			}
			catch (Exception e)
			{
				reporter.ReportError(String.Format("{0}\r\n{1}", e.Message, e.StackTrace));
			}

			return false;
		}

		public HeaderFileImporter HeaderFileImporter
		{
			get { return _headerFileImporter; }
		}
		
		public IEnumerable<JaldeBex.Import.DllSymbolListItem> DllExportedSymbols
		{
			get { return _dllExportedSymbols; }
		}			
		
		private void ImportInternal(IOptions options, IFileReporter reporter)
		{
			_dllExportedSymbols = DllImporter.ImportDllSymbols(options, reporter, TrialLicenseMessage);
			
			// The importer is assigned before Parse, so a ParserException thrown during parsing
			// still finds it set when ReportError rebuilds the header text.
			_headerFileImporter = new HeaderFileImporter(reporter);
			_headerFileImporter.Parse(options);
		}
		
		private void ReportError(IFileReporter reporter, IOptions options, string filePath, long lineNumber, string message)
		{
			if (String.Compare(Path.GetFileName(filePath), HeaderFileImporter.SourceHeaderFileName, true) == 0)
			{
				// redirect errors in the source header file to the ouput window using an appropriate string
				string contents = _headerFileImporter.GetHeaderFileContents(options);
				string[] generatedLines = contents.Split(new String[] { Environment.NewLine }, StringSplitOptions.None);
				string[] userLines = options.SourceHeaderFileContents.Split(new String[] { Environment.NewLine }, StringSplitOptions.None);
				reporter.ReportError(String.Format("Error in the source header file text (defined in the header file page of the UI)" + Environment.NewLine + "Line {0}: {1}", lineNumber - (generatedLines.Length - userLines.Length), message));
			}
			else
			{
				reporter.ReportError(filePath, lineNumber, message);
			}			
		}
		
		#region Private variables
		private HeaderFileImporter _headerFileImporter;	
		private IEnumerable<DllSymbolListItem> _dllExportedSymbols;
		#endregion
	}
}
