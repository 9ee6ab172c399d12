using CppParser;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace JaldeBex.Parser
{
	/// <summary>
	/// Parses a single file or multiple files and returns the root definition
	/// </summary>
	/// <remarks>
	/// <para>
	/// An instance of this class can be used to parse a series of otherwise unrelated files. If a file again
	/// includes another previously included file, the definitions within will not be created a second time.
	/// </para>
	/// <para>
	/// A file parser instance can be used to parse only one set of files per instance of FileParser. Ideally
	/// the files should have no corelation, e.g. do not use the same parser to parse alternative versions
	/// of the same headers for different platforms.
    /// </para>
	/// </remarks>
	public partial class FileParser
	{
		/// <summary>
		/// Constructs a file parser with a progress feedback interface.
		/// </summary>
		/// <param name="progress">Progress feedback interface.</param>
		public FileParser(IFileParserProgress progress)
		{
            // Both constructors set up the same lists; only this one records a progress interface,
            // which otherwise stays null.
            mAdditionalIncludeDirectories = new List<string>();
            mDefineSymbols = new List<DefineSymbol>();
            mTypeBuilder = new TypeBuilder();
			mProgress = progress;
		}

        public FileParser()
        {
            mAdditionalIncludeDirectories = new List<string>();
            mDefineSymbols = new List<DefineSymbol>();
            mTypeBuilder = new TypeBuilder();
        }

		/// <summary>
		/// Parses a temporary pre-processor file with include directives in, containing all the files passed
		/// as parameters, as well as other files included in the pre-processor files.
		/// </summary>
		/// <param name="fileLineCollection">Object which holds all the file line positions in the pre-processed temporary files.</param>
		/// <param name="filePaths">Array of file paths to parse.</param>
		/// <returns>The root namespace of the source code files parsed.</returns>
		public IRootNamespace Parse(DefinitionFileLineCollection fileLineCollection, string[] filePaths )
		{
            // Defines go before the includes so the included headers see them.
            StringBuilder builder = new StringBuilder();
            foreach (DefineSymbol defineSymbol in mDefineSymbols)
            {
                builder.AppendFormat("#define {0} {1}", defineSymbol.Name, defineSymbol.Value);
                builder.AppendLine();
            }

            // The temporary file goes in the directory of the last file found; with no files this
            // stays empty and the temporary path is relative.
            string directory = string.Empty;			
			for(int i = 0 ; i < filePaths.Length ; i++)
			{
				string filePath = filePaths[i];
				string actualFilePath = FindFilePath(filePath);
				builder.AppendFormat("#include \"{0}\"", actualFilePath);
			    builder.AppendLine();
				directory = Path.GetDirectoryName(actualFilePath);
			}
            
            // Placing the temporary file beside the headers keeps quoted relative includes
            // resolving as they would from there.
            string tempFilePath = Path.Combine(directory, "__myfile__x_.h");
			return this.PreprocessAndParseLoadedFile(fileLineCollection, builder.ToString(), tempFilePath);
		}

		/// <summary>
		/// Parses a source code file and returns the root definition
		/// </summary>
		/// <param name="filePath">Path of the file to parse.</param>
		/// <returns>The parsed root definition for the file parsed.</returns>
		/// <remarks>
		/// This method will also call the parsing method to parse files included as include directives.
		/// </remarks>
		public IRootNamespace Parse(DefinitionFileLineCollection fileLineCollection, string filePath )
		{
			// The path is resolved here and again in the array overload; an absolute result is
			// returned unchanged the second time.
			return this.Parse(fileLineCollection, new string[] { FindFilePath(filePath) } );
		}

		/// <summary>
		/// Add a path to the file system where additional #include files may be placed.
		/// </summary>
		/// <param name="path">Path on the file system where files for #include directives may be found.</param>
        /// <remarks>
        /// You can call this method multiple times to specify multiple include directories.
        /// </remarks>
		public void AddIncludePath(string path)
		{
			mAdditionalIncludeDirectories.Add(path);
		}

        /// <summary>
        /// Add a #define symbol to the set of files being parsed.
        /// </summary>
        /// <param name="name">Name of the symbol.</param>
        /// <param name="value">Value of the symbol, or string.Empty if not specified.</param>
        public void AddSymbol(string name, string value)
		{
			DefineSymbol symbol = new DefineSymbol(name, value);
			mDefineSymbols.Add(symbol);
		}

        /// <summary>
        /// Remove all the #define symbols that were added.
        /// </summary>
        public void ClearSymbols()
		{
			mDefineSymbols.Clear();
		}


        /// <summary>
        /// If this property is set then a file containing each #include'd file
        /// is placed as the filename specified.
        /// </summary>
        public string OutputPreprocessorFile
		{
			get { return mOutputPreprocessorFile; }
			set { mOutputPreprocessorFile = value; }
		}
		


        /// <summary>
        /// Paths longer than two characters that are UNC or have a drive letter are used as given
        /// without checking they exist; others try the current directory, then each include folder
        /// in the order added.
        /// </summary>
        private string FindFilePath(string filePath)
        {
            if (filePath.Length > 2)
            {
                if (filePath.StartsWith(@"\\"))
                    return filePath;
                if (filePath[1] == ':')
                    return filePath;
            }

            string nakedName = Path.Combine(Environment.CurrentDirectory, filePath);
            if (File.Exists(nakedName))
                return nakedName;

            foreach(string includePath in mAdditionalIncludeDirectories)
            {
                string actualPath = Path.Combine(includePath, filePath);
                if (File.Exists(actualPath))
                    return actualPath;
            }
            // Throws rather than returning null, so an unknown file stops the whole parse.
            throw new ParserException(string.Format("Unable to find file {0}", filePath), 0, string.Empty);
        }
		

		private struct DefineSymbol
		{
            public readonly string Name;
            public readonly string Value;
            public DefineSymbol(string name, string value)
            {
				this.Name = name;
                this.Value = value;
            }
        }
		private TypeBuilder mTypeBuilder;
		private IFileParserProgress mProgress;
        private List<string> mAdditionalIncludeDirectories;
        private List<DefineSymbol> mDefineSymbols;
        private string mOutputPreprocessorFile;
	}

}
