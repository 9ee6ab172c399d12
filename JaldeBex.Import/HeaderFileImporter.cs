using System;
using System.Collections.Generic;
using System.Text;
using JaldeBex.Configuration;
using JaldeBex.DllImport;
using JaldeBex.General;
using JaldeBex.Parser;

using System.IO;

namespace JaldeBex.Import
{
	/// <summary>
	/// Builds the parsed declaration tree from the header file, or from header text typed in the
	/// options, and maps symbols back to functions in it.
	/// </summary>
	public class HeaderFileImporter: IDisposable
	{
		public static readonly string SourceHeaderFileName = "__sourceheaderfile__.h";
	
		private FileParser						_parser;
		private DefinitionFileLineCollection	_fileLineMapper;
		private IRootNamespace					_rootNamespace;
		private IFileReporter					_reporter;		

		public HeaderFileImporter(IFileReporter reporter)
		{
			_reporter = reporter;
		}
		
		/// <summary>
		/// Parses the header file into a declaration in memory
		/// </summary>
		public void Parse(IOptions options)
		{
			_parser = new FileParser(new FileParserProgress(_reporter, options.ShowTimings));
			_fileLineMapper = new DefinitionFileLineCollection();
			_parser.OutputPreprocessorFile = options.DumpPreprocessorOutputToFile;

			CheckFilenamesExist(options);
			LoadIncludePaths(options);
			_rootNamespace = ParseFile(options);
		}

		#region IDisposable Members

		public void Dispose()
		{
			using (_fileLineMapper)
			{
			_fileLineMapper = null;
			}
		}

		#endregion
		
		public IRootNamespace RootNamespace
		{
			get { return _rootNamespace; }
		}
		
		public FileParser Parser
		{
			get { return _parser; }
		}
		
		public DefinitionFileLineCollection FileLineMapper
		{
			get { return _fileLineMapper; }
		}
		
		/// <summary>
		/// Throws JaldeBexImportException when the undecorated declaration cannot be parsed, and
		/// InvalidOperationException when parsing gives no function.
		/// </summary>
		public IFunction GetFunctionFromSymbol(FileParser parser, string functionSymbol)
		{
			string undecoratedDeclaration = FunctionNameUndecorator.UndecorateToDeclaration(functionSymbol);
			string undecoratedName = FunctionNameUndecorator.UndecorateToName(functionSymbol);

			try
			{
				IFunction parsedFunction = parser.ParseFunction(undecoratedDeclaration);
				if (parsedFunction == null)
				{
					throw new InvalidOperationException(String.Format("Unable to find function {0} after parse", undecoratedName));
				}
				return parsedFunction;
			}
			catch (ParserException e)
			{
				throw new JaldeBexImportException(String.Format("Unable to parse function symbol {0}", functionSymbol), e);
			}
		}
		
		/// <summary>
		/// Throws JaldeBexImportException when neither the base function nor any of its overloads
		/// matches the symbol.
		/// </summary>
		public IFunction FindFunctionOverload(FileParser parser, IFunction baseFunction, string functionSymbol)
		{
			IFunction actualFunction = GetFunctionFromSymbol(parser, functionSymbol);
			
			// try base function first since its the most likely
			if (FunctionComparer.AreEqual(baseFunction, actualFunction))
			{
				return baseFunction;
			}
			
			foreach (IFunction overload in baseFunction.Overloads)
			{
				if (FunctionComparer.AreEqual(overload, actualFunction))
				{
					return overload;
				}
			}

			throw new JaldeBexImportException(String.Format("Unable to find definition for function overload {0}", functionSymbol));
		}
		
		/// <summary>
		/// Puts one #define line per default symbol before the user's text;
		/// JaldeBexImporter.ReportError depends on this prefix to correct line numbers.
		/// </summary>
		public string GetHeaderFileContents(IOptions options)
		{
			StringBuilder sb = new StringBuilder();

			// /nodefaultsymbols leaves the default #define lines out
			DefaultSymbols defaults = new DefaultSymbols();
			foreach (DefineSymbol symbol in defaults)
			{
				if (!options.NoDefaultSymbols)
				{
					sb.AppendFormat("#define {0} {1}", symbol.Name, symbol.Value);
					sb.AppendLine();
				}
			}
		
			sb.Append(options.SourceHeaderFileContents);
			
			return sb.ToString();		
		}
		
		private void CheckFilenamesExist(IOptions options)
		{
		 	FileNameChecker.CheckFilenameExists(options.HomeDirectory, "Home directory", true);
			FileNameChecker.CheckParentDirectoryExists(options.DumpPreprocessorOutputToFile, "Preprocessor output file directory");		
		}
		
		/// <summary>
		/// The trailing backslash is removed on both sides and the comparison ignores case, so
		/// "C:\Sdk\" matches "c:\sdk".
		/// </summary>
		private bool HomeDirectoryIsWindowsSDKDirectory(IOptions options)
		{
			if (String.IsNullOrEmpty(options.HomeDirectory))
				return false;
				
			string cleanedpath = FilePathValidator.RemoveLastBackslashIfExists(options.HomeDirectory);
		
			foreach (string version in InstalledWindowsSDKCollection.Instance)
			{
				string sdkdir = InstalledWindowsSDKCollection.Instance[version];
				if (!String.IsNullOrEmpty(sdkdir) && String.Compare(cleanedpath, FilePathValidator.RemoveLastBackslashIfExists(sdkdir), true) == 0)
				{
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Throws when no C++ library folder is found, but a missing Windows SDK folder only gives
		/// a warning and the import goes on.
		/// </summary>
		private void AddDefaultPaths(IOptions options)
		{
			string visualStudioIncludePath = InstalledVisualStudioCollection.Instance.GetIncludeDirectory(options.VisualStudioVersion);
			
			if (String.IsNullOrEmpty(visualStudioIncludePath))
			{
				throw new JaldeBexImportException("Cannot find visual studio C++ library folder");
			}
			
			_reporter.ReportMessage(String.Format("Using C++ library folder : {0}", visualStudioIncludePath));
			_parser.AddIncludePath(visualStudioIncludePath);
					
			if (HomeDirectoryIsWindowsSDKDirectory(options))
			{
				// see if the home directory is the windows SDK path
				_reporter.ReportMessage(String.Format("Using Windows SDK folder from options home directory : {0}", options.HomeDirectory));
				_parser.AddIncludePath(options.HomeDirectory);
			}
			else
			{
				// the windows sdk version overrides any path in the home directory
				string windowsSDKVersion = options.WindowsSDKVersion;
				if (String.IsNullOrEmpty(windowsSDKVersion)) 
				{
					windowsSDKVersion = InstalledWindowsSDKCollection.Instance.CurrentVersion;
				}
				
				if (String.IsNullOrEmpty(windowsSDKVersion))
				{
					_reporter.ReportWarning("Warning : cannot find the windows SDK folder");
					return;
				}
			
				string sdkfolder = InstalledWindowsSDKCollection.Instance[windowsSDKVersion];
				if (String.IsNullOrEmpty(sdkfolder))
				{
					_reporter.ReportWarning("Warning : cannot find the windows SDK folder");
					return;
				}
			
				_reporter.ReportMessage(String.Format("Using Windows SDK folder : {0}", sdkfolder));
				_parser.AddIncludePath(sdkfolder);
			}
		}
		
		/// <summary>
		/// The default folders are added before the user's extra folders, which fixes the order in
		/// which include paths are given to the parser.
		/// </summary>
		private void LoadIncludePaths(IOptions options)
		{
			// /nodefaultpaths leaves out the Visual Studio and Windows SDK folders
			if (!options.NoDefaultPaths)
			{
				AddDefaultPaths(options);
			}
			
			foreach (String path in options.AdditionalIncludeDirectories)
			{
				_parser.AddIncludePath(path);
			}
		}
		
		/// <summary>
		/// Duplicate names are skipped and the first one wins, so a user /D symbol with the same
		/// name as a default never replaces the default.
		/// </summary>
		private void AddDefinedSymbols(IOptions options)
		{
			// Symbols are cleared first so that repeated parses do not collect symbols from an
			// earlier run.
			_parser.ClearSymbols();

			// ensure first symbols added are the default symbols, then add the symbols specified by additional options on the command line
			DefaultSymbols defaults = new DefaultSymbols();
			
			Dictionary<string, bool> symbols = new Dictionary<string, bool>();
			
			foreach (DefineSymbol symbol in defaults)
			{
				// ensure each one is added only once; /nodefaultsymbols adds none of them
				if (!options.NoDefaultSymbols && !symbols.ContainsKey(symbol.Name))
				{
					symbols.Add(symbol.Name, true);
					_parser.AddSymbol(symbol.Name, symbol.Value);
				}
			}
			
			foreach (JaldeBex.Configuration.DefineSymbol symbol in options.DefineSymbols)
			{
				if (!symbols.ContainsKey(symbol.Name))
				{
					symbols.Add(symbol.Name, true);
					_parser.AddSymbol(symbol.Name, symbol.Symbol);
				}
			}
		}		
			
		private IRootNamespace ParseFile(IOptions options)
		{
			if (!options.ShowTimings)
			{
				_reporter.ReportMessage("Importing header files...");
			}
			
			// Symbols are only set here for the file path; typed header text gets the defaults as
			// #define lines from GetHeaderFileContents instead.
			if (String.IsNullOrEmpty(options.SourceHeaderFileContents))
			{
				AddDefinedSymbols(options);
							
				// windows.h is parsed before the user's header so Windows types are defined first;
				// if windows.h cannot be found the header is parsed by itself.
				if (options.AutoIncludeWindowsHeader && !IsWindowsHeader(options.HeaderFileName))
				{
					string directory = Path.GetDirectoryName(options.HeaderFileName);
				
					// folder not specified in file, use that from the options
					if (String.IsNullOrEmpty(directory))
					{
						directory = InstalledWindowsSDKCollection.Instance[options.WindowsSDKVersion];
					}
					
					// still no good - can't automate
					if (!String.IsNullOrEmpty(directory))
					{
						string windowspath = Path.Combine(directory, "windows.h");
						if (File.Exists(windowspath))
						{
							_reporter.ReportMessage("Windows SDK header file detected - including <windows.h>");
							string[] filenames = new string[2];
							filenames[0] = windowspath;
							filenames[1] = options.HeaderFileName;
							return _parser.Parse(_fileLineMapper, filenames);
						}
					}
				}
		 		return _parser.Parse(_fileLineMapper, options.HeaderFileName);
			}

			string sourceFileContents = GetHeaderFileContents(options);
			string sourceHeaderFileName = GetSourceHeaderFileName(options);
			return _parser.PreprocessAndParseLoadedFile(_fileLineMapper, sourceFileContents, sourceHeaderFileName);
		}
		
		private bool IsWindowsHeader(string headerFileName)
		{
			return String.Compare(Path.GetFileName(headerFileName), "windows.h", true) == 0;
		}
		
		/// <summary>
		/// The generated file is named as if it were in the home directory or SDK folder, which
		/// makes relative includes resolve from there; throws when neither can be found.
		/// </summary>
		private string GetSourceHeaderFileName(IOptions options)
		{
			string path = options.HomeDirectory;
			if (String.IsNullOrEmpty(path))
			{
				// get the version - this may be blank so we only want to use this if explicity required
				string sdkVersion = options.WindowsSDKVersion;

				if (String.IsNullOrEmpty(options.WindowsSDKVersion))
				{
					sdkVersion = InstalledWindowsSDKCollection.Instance.CurrentVersion;
					if (String.IsNullOrEmpty(sdkVersion))
					{
						// no default / no windows SDK installed
						throw new JaldeBexImportException("No default windows SDK version can be found, you must specify a home directory in the options");
					}
				}
				
				// get the dir for the specified version of the windows SDK
				path = InstalledWindowsSDKCollection.Instance[sdkVersion];
			}
			
			if (String.IsNullOrEmpty(path))
			{
				throw new JaldeBexImportException("No default windows SDK version can be found, you must specify a home directory in the options");
			}
			
			return Path.Combine(path, SourceHeaderFileName);
		}
	}
}
