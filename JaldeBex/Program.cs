/*
 * Command-line entry point: prints a banner, loads options from the arguments, requires dll names,
 * a header file name and an output path, then runs the export and returns 0 on success or -1
 * otherwise. One FileReporter serves the banner, the errors and the Exporter, so the final warning
 * count covers the export.
 */
using System;
using System.Reflection;
using JaldeBex.Configuration;
using JaldeBex.General;

namespace JaldeBex.Application
{
	class Program
	{
		[STAThread]
		private static int Main(string[] args)
		{
			FileReporter fileReporter = new FileReporter();
            string version = Assembly.GetEntryAssembly().GetName().Version.ToString();
            fileReporter.ReportMessage(string.Format("JaldeBex .NET Version {0}", version));
            fileReporter.ReportMessage(string.Format("Copyright (c) Selnetec Limited {0}. All rights reserved.", DateTime.Now.Year));
			IOptions options;
			try
			{
                options = ConfigurationLoader.LoadOptions(args);
				// A null result with no exception also ends the run with -1, and nothing is
				// reported here.
				if (options == null)
				{
					return -1;
				}
			}
			catch (ConfigurationException e)
			{
				fileReporter.ReportError(e.Message);
				return -1;
			}
			if(options.DllFileNames.Count == 0 || String.IsNullOrEmpty(options.HeaderFileName))
			{
				fileReporter.ReportError("You must specify dll filenames and header filenames using the /Dll and /H options");
				return -1;
			}

            if (String.IsNullOrEmpty(options.OutputAssemblyFileName))
            {
                fileReporter.ReportError("You must specify the output dll path by using the /out option");
                return -1;
            }

            // Set before the Exporter is created; hidden warnings still appear in the summary's
            // WarningCount.
            fileReporter.HideWarnings = !options.ShowWarnings;
			Exporter exporter = new Exporter(fileReporter);
			try
			{
				bool exportSucceeded = exporter.Export(options);

				// Report warning count
				String warningReport = String.Format("{0} warnings{1}", fileReporter.WarningCount,
                                                     options.ShowWarnings ? "." : " (hidden - use /showwarn option to show).");
				if (exportSucceeded)
				{
                    fileReporter.ReportMessage(String.Format("Export successful, {0}", warningReport));
					return 0;
				}
                fileReporter.ReportMessage(String.Format("Export failed, {0}", warningReport));
				return -1;
			}
			finally
			{
				// Runs on both returns and when Export throws; that exception is not caught here.
				if (null != exporter) exporter.Dispose();
			}
		}
	}
}
