/*
 * Holds all settings of a run as a mutable, serialisable object with defaults. It is filled by the
 * command-line handlers or by XML deserialisation, and the rest of the program reads it through
 * IOptions. Each list setting appears twice: as a public List<T> property used by XmlSerializer
 * and OptionsCopier, and as an explicit IOptions member that hands out a read-only wrapper. Each
 * new instance also takes its version defaults from the installed Visual Studio and Windows SDK
 * collections.
 */
using System;
using System.Collections.Generic;
using JaldeBex.General;
using System.Collections.ObjectModel;

namespace JaldeBex.Configuration
{
    [Serializable]
    public class Options : IOptions
    {
        /// <summary>
        /// All setup happens in the field initialisers, so a new instance already carries the
        /// defaults; XmlSerializer needs this public parameterless constructor.
        /// </summary>
        public Options()
        {
        }

        public List<string> DllFileNames
        {
            get { return _dllFileNames; }
            // The setter keeps the same list instance and replaces its contents, so references
            // handed out earlier, including read-only wrappers, see the new items; a null value
            // makes AddRange throw.
            set 
            { 
                _dllFileNames.Clear();
                _dllFileNames.AddRange(value);
            }
        }

        public string HeaderFileName
        {
            get { return _headerFileName; }
            set { _headerFileName = value; }
        }

        public string OutputAssemblyFileName
        {
            get { return _outputAssemblyFileName; }
            set { _outputAssemblyFileName = value; }
        }

        public List<string> AdditionalIncludeDirectories
        {
            get { return _additionalIncludeDirectories; }
            // Same copy-into-place rule as DllFileNames; the remaining list setters follow it too.
            set 
            {
                _additionalIncludeDirectories.Clear();
                _additionalIncludeDirectories.AddRange(value);
            }
        }

        /// <summary>
        /// Setting copies the struct values, so later edits to the source list do not reach this
        /// one.
        /// </summary>
        public List<DefineSymbol> DefineSymbols
        {
            get { return _defineSymbols;  }
            set 
            {
                _defineSymbols.Clear();
                _defineSymbols.AddRange(value);
            }
        }

        public List<string> ExcludedDllSymbols
        {
            get { return _excludeSymbols; }
            set 
            {
                _excludeSymbols.Clear();
                _excludeSymbols.AddRange(value);
            }
        }

        public string Keyfile
        {
            get { return _keyFile; }
            set { _keyFile = value; }
        }

        public string DumpPreprocessorOutputToFile
        {
            get { return _preprocessorDumpFile; }
            set { _preprocessorDumpFile = value; }
        }

        public string ConstantsClassName
        {
            get { return _constantsClassName; }
            set { _constantsClassName = value; }
        }
        public string FunctionsClassName
        {
            get { return _functionsClassName; }
            set { _functionsClassName = value; }
        }
        public string VariablesClassName
        {
            get { return _variablesClassName; }
            set { _variablesClassName = value; }
        }

        public string DefaultNamespace
        {
            get { return _defaultNamespace; }
            set { _defaultNamespace = value; }
        }

        public bool NoDefaultSymbols
        {
            get { return _noDefaultSymbols; }
            set { _noDefaultSymbols = value; }
        }
        public bool NoDefaultPaths
        {
            get { return _noDefaultPaths; }
            set { _noDefaultPaths = value; }
        }

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }
        public string Company
        {
            get { return _company; }
            set { _company = value; }
        }
        public string Copyright
        {
            get { return _copyright; }
            set { _copyright = value; }
        }
        public string Product
        {
            get { return _product; }
            set { _product = value; }
        }
        public string Trademark
        {
            get { return _trademark; }
            set { _trademark = value; }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public CallingConventionOverride CallingConventionOverride
        {
            get { return _callingConventionOverride; }
            set { _callingConventionOverride = value; }
        }

        #region IOptions Members

        /// <summary>
        /// These explicit members are not public, so OptionsCopier's lookup by name on Options
        /// finds the List&lt;T&gt; property instead. ReadOnlyCollection wraps the live list rather
        /// than copying it, so later changes show through, but callers cannot add or remove through
        /// it.
        /// </summary>
        IList<string> IOptions.AdditionalIncludeDirectories
        {
            get { return new ReadOnlyCollection<string>(_additionalIncludeDirectories); }
        }

        IList<DefineSymbol> IOptions.DefineSymbols
        {
            // The structs come back as copies, so even reading elements cannot alter the stored
            // symbols.
            get { return new ReadOnlyCollection<DefineSymbol>(_defineSymbols); }
        }

        IList<string> IOptions.DllFileNames
        {
            get { return new ReadOnlyCollection<string>(_dllFileNames); }
        }

        IList<string> IOptions.ExcludedDllSymbols
        {
            get { return new ReadOnlyCollection<string>(_excludeSymbols); }
        }

        public bool ShowWarnings
        {
            get { return _showWarnings; }
            set { _showWarnings = value; }
        }

        public bool ShowTimings
        {
            get { return _showTimings; }
            set { _showTimings = value; }
        }

        public bool AutoIncludeWindowsHeader
        {
            get { return _autoIncludeWindowsHeader; }
            set { _autoIncludeWindowsHeader = value; }
        }

        /// <summary>
        /// All three export flags start true.
        /// </summary>
        public bool ExportAllSymbols
        {
            get { return _exportAllSymbols; }
            set { _exportAllSymbols = value; }
        }

        public bool ExportAllEnums
        {
            get { return _exportAllEnums; }
            set { _exportAllEnums = value; }
        }
        public List<string> SpecifiedEnums
        {
            get { return _specifiedEnums; }
            set
            {
                _specifiedEnums.Clear();
                _specifiedEnums.AddRange(value);
            }
        }

        IList<string> IOptions.SpecifiedEnums
        {
            get { return new ReadOnlyCollection<string>(_specifiedEnums); }
        }


        public bool ExportAllConstants
        {
            get { return _exportAllConstants; }
            set { _exportAllConstants = value; }
        }
        public List<string> SpecifiedConstants
        {
            get { return _specifiedConstants; }
            set 
            {
                _specifiedConstants.Clear();
                _specifiedConstants.AddRange(value);
            }
        }

        public string SourceHeaderFileContents
        {
            get { return _sourceHeaderFileContents; }
            set { _sourceHeaderFileContents = value; }
        }

        public string HomeDirectory
        {
            get { return _homeDirectory; }
            set { _homeDirectory = value; }
        }

        IList<string> IOptions.SpecifiedConstants
        {
            get { return new ReadOnlyCollection<string>(_specifiedConstants); }
        }

        public VisualStudioVersions VisualStudioVersion
        {
            get { return _visualStudioVersion; }
            set { _visualStudioVersion = value; }
        }

        public string WindowsSDKVersion
        {
            get { return _windowsSDKVersion; }
            set { _windowsSDKVersion = value; }
        }

        #endregion

        private bool _noDefaultPaths;
        private bool _noDefaultSymbols;
        
        private bool _showWarnings;
        private bool _showTimings;

        /// <summary>
        /// These two start as null, unlike most other strings here, which start empty.
        /// </summary>
        private string _sourceHeaderFileContents;
        private string _homeDirectory;
        
        /// <summary>
        /// The list fields are created once and never reassigned; the setters copy into them.
        /// </summary>
        private List<string> _dllFileNames = new List<string>();
        private string _headerFileName = String.Empty;
        private string _outputAssemblyFileName = String.Empty;
        private List<string> _additionalIncludeDirectories = new List<string>();
        private List<DefineSymbol> _defineSymbols = new List<DefineSymbol>();
        private string _preprocessorDumpFile = String.Empty;
        private string _keyFile = String.Empty;
        /// <summary>
        /// Default names of the generated classes, used unless an option or a loaded file replaces
        /// them.
        /// </summary>
        private string _constantsClassName = "NativeConstants";
        private string _variablesClassName = "NativeVariables";
        private string _functionsClassName = "NativeFunctions";
        private string _defaultNamespace = "";
        private string _version = "1.0.0.0";
        private string _company = "";
        private string _copyright = "";
        private string _product = "";
        private string _trademark = "";
        private string _description = "";

        private bool _autoIncludeWindowsHeader = true;

        private List<string> _excludeSymbols = new List<string>();

        private bool _exportAllSymbols = true;

        private bool _exportAllEnums = true;
        private List<string> _specifiedEnums = new List<string>();

        private bool _exportAllConstants = true;
        private List<string> _specifiedConstants = new List<string>();

        /// <summary>
        /// Evaluated for every new instance, including the ones XmlSerializer creates, so
        /// constructing Options always queries these collections; a value read from a file then
        /// overwrites it.
        /// </summary>
        private VisualStudioVersions _visualStudioVersion = InstalledVisualStudioCollection.Instance.LatestVersion;
        private string _windowsSDKVersion = InstalledWindowsSDKCollection.Instance.CurrentVersion;

        /// <summary>
        /// Stays None unless something sets Stdcall or Cdecl.
        /// </summary>
        private CallingConventionOverride _callingConventionOverride = CallingConventionOverride.None;
    }
}
