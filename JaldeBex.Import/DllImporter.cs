/*
 * Loads the exported symbols of every dll named in the options and flattens them into one
 * read-only list, pairing each entry with the dll file it came from. File checks run first, then
 * the licence query, then each dll in option order. Any failure becomes a JaldeBexImportException,
 * and no partial list is returned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using JaldeBex.DllImport;
using JaldeBex.General;
using JaldeBex.Configuration;

namespace JaldeBex.Import
{
	public struct DllSymbolListItem
	{
		 public readonly string		DllFileName;
		 public readonly DllExportedSymbol Symbol;
		 
		 public DllSymbolListItem(string dllFileName, DllExportedSymbol symbol)
		 {
		 	DllFileName = dllFileName;
		 	Symbol = symbol;
		 }	
	}

	public static class DllImporter
	{
		/// <summary>
		/// Throws JaldeBexImportException if a dll file is missing, the licence check fails or a
		/// dll cannot be loaded; the first failing dll stops the whole import.
		/// </summary>
		public static IEnumerable<DllSymbolListItem> ImportDllSymbols(IOptions options, IFileReporter reporter, string trialLicenseMessage)
		{
			// This runs before any DllSymbolImporter call, so a missing dll or home directory is
			// reported before the licence query is made.
			CheckFilenamesExist(options);
			
			List<DllSymbolListItem> symbolItems = new List<DllSymbolListItem>();
	
			bool bIsTrialLicense = true;
			try
			{
				bIsTrialLicense = DllSymbolImporter.IsTrialLicense();
			}
			catch (DllImportException e)
			{
				throw new JaldeBexImportException(String.Format("Unable to obtain license information : {0}", e.Message), e);
			}
	
			if (bIsTrialLicense)
			{
				reporter.ReportMessage(trialLicenseMessage);
			}
	
			reporter.ReportMessage("Importing dll functions...");
	
			foreach (string dllFileName in options.DllFileNames)
			{
				IList<DllExportedSymbol> fileSymbols = null;
				try
				{
					// Each file's symbols are added in the order returned, after those of earlier
					// files, so two dlls exporting the same name give two entries.
					fileSymbols = DllSymbolImporter.ImportSymbols(dllFileName);
				}
				catch (DllImportException e)
				{
					throw new JaldeBexImportException(String.Format("Unable to load dll {0} : {1}", dllFileName, e.Message), e);
				}
				
				foreach (DllExportedSymbol symbol in fileSymbols)
				{
					symbolItems.Add(new DllSymbolListItem(dllFileName, symbol));
				}		
			}
			
			// The list is wrapped so callers enumerating the result cannot add to it.
			return new ReadOnlyCollection<DllSymbolListItem>(symbolItems);
		}
		
		private static void CheckFilenamesExist(IOptions options)
		{
			FileNameChecker.CheckFilenamesExist(options.DllFileNames);
		 	FileNameChecker.CheckFilenameExists(options.HomeDirectory, "Home directory", true);			
		}
	}
}
