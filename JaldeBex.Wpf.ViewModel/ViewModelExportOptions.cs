/*
 * Wraps a configuration Options object so the WPF pages can read and edit it while tracking
 * unsaved changes. Each setter compares the incoming value with the stored one and, only when they
 * differ, writes it into the wrapped Options and calls SetDirty, which raises DirtyChanged on the
 * clean-to-dirty transition. A few setters also raise their own events (DLL files, show warnings,
 * home directory), so listeners such as the DLL exports page can reload. Load, Save and New
 * replace or persist the wrapped object and then clear the dirty flag. List properties differ in
 * whether they hand out the live list, a read-only wrapper or a copy.
 */
using System;
using System.Collections.Generic;
using JaldeBex.Configuration;
using JaldeBex.Wpf.General;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Text;

namespace JaldeBex.Wpf.ViewModel
{
    /// <summary>
    /// Wraps an Options instance and raises DirtyChanged whenever a setter actually changes a
    /// value; setters that receive an equal value leave the dirty state untouched.
    /// </summary>
    public class ViewModelExportOptions : IOptions, IDirtyable
    {
        #region Public events

        /// <summary>
        /// Raised by OnDirtyChanged only when _dirty actually flips, in either direction; listeners
        /// read IsDirty to learn which way it went.
        /// </summary>
        public event EventHandler<EventArgs> DirtyChanged;

        /// <summary>
        /// Raised only by the DllFileNames setter after the stored list has been replaced; Load and
        /// New replace the whole options object without raising it.
        /// </summary>
        public event EventHandler<EventArgs> DllFilesChanged;

        /// <summary>
        /// Raised only by the ShowWarnings setter, and only when the value really changed.
        /// </summary>
        public event EventHandler<EventArgs> ShowWarningsChanged;

        #endregion // Public events


        #region Public methods

        /// <summary>
        /// The _options field initialiser has already created an Options by the time this body
        /// runs, so the template header can be written into it while _dirty stays false.
        /// </summary>
        public ViewModelExportOptions()
        {
            FillSourceHeaderFileContents();
        }

        #endregion // Public methods


        #region IOptions implementation

        public List<string> DllFileNames
        {
            // Returns the live list, so callers that mutate it in place bypass the dirty tracking
            // and DllFilesChanged.
            get { return _options.DllFileNames; }
            set
            {
                // File names compare as file names, so a list differing only in that respect
                // counts as unchanged and does not reload symbols.
                if (!StringListComparer.AreEqual(_options.DllFileNames, value, comparingFileNames: true))
                {
                    // The incoming list is stored by reference, not copied.
                    _options.DllFileNames = value;
                    // SetDirty runs before OnDllFilesChanged, so handlers that reload symbols
                    // already see IsDirty as true.
                    SetDirty();
                    OnDllFilesChanged();
                }
            }
        }

        /// <summary>
        /// Explicit interface view wraps the current list; it reflects later in-place changes to it
        /// but cannot itself be used to modify it.
        /// </summary>
        IList<string> IOptions.DllFileNames
        {
            // Immutable
            get { return new ReadOnlyCollection<string>(_options.DllFileNames); }
        }

        public string HeaderFileName
        {
            get { return _options.HeaderFileName; }
            set
            {
                // Case-insensitive, so changing only the letter case of the header path neither
                // stores the new text nor marks the options dirty.
                if (String.Compare(_options.HeaderFileName, value, ignoreCase: true) != 0)
                {
                    _options.HeaderFileName = value;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// The string != operator compares ordinally and handles null, so unlike HeaderFileName a
        /// change in letter case alone counts as a change and marks the options dirty.
        /// </summary>
        public string OutputAssemblyFileName
        {
            get { return _options.OutputAssemblyFileName; }
            set
            {
                if (_options.OutputAssemblyFileName != value)
                {
                    _options.OutputAssemblyFileName = value;
                    SetDirty();
                }
            }
        }

        public List<string> AdditionalIncludeDirectories
        {
            get { return _options.AdditionalIncludeDirectories; }
            set
            {
                // Compared as file names like DllFileNames, but no event is raised here, so
                // nothing reloads when only the include directories change.
                if (!StringListComparer.AreEqual(_options.AdditionalIncludeDirectories, value, comparingFileNames: true))
                {
                    // The caller's list is stored by reference, as in DllFileNames.
                    _options.AdditionalIncludeDirectories = value;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Same read-only wrapper as the other explicit list members: it shows later in-place edits
        /// of the stored list but cannot make any.
        /// </summary>
        IList<string> IOptions.AdditionalIncludeDirectories
        {
            // Immutable
            get { return new ReadOnlyCollection<string>(_options.AdditionalIncludeDirectories); }
        }

        public List<DefineSymbol> DefineSymbols
        {
            get { return _options.DefineSymbols; }
            set
            {
                // Set comparison by Contains, so reordering or duplicate entries alone are not
                // treated as a change; a null value throws here.
                int countRemoved = _options.DefineSymbols.Where(a => !value.Contains(a)).Count();
                // Contains uses the default equality of DefineSymbol. Example: stored {A, B} and
                // incoming {B, A, A} give countRemoved 0 and countAdded 0, so the old list object
                // is kept and the options stay clean; incoming {A} gives countRemoved 1 and is
                // stored.
                int countAdded = value.Where(a => !_options.DefineSymbols.Contains(a)).Count();
                if (countRemoved > 0 || countAdded > 0)
                {
                    // The incoming list is stored by reference, so later edits to it by the caller
                    // change the options without marking them dirty.
                    _options.DefineSymbols = value;
                    SetDirty();
                }
            }
        }

        IList<DefineSymbol> IOptions.DefineSymbols
        {
            // Immutable
            get { return new ReadOnlyCollection<DefineSymbol>(_options.DefineSymbols); }
        }

        /// <summary>
        /// The getter hands out the live list; DllExportsPage edits it in place for single toggles
        /// and then calls SetDirty itself, because that path never reaches this setter.
        /// </summary>
        public List<string> ExcludedDllSymbols
        {
            get { return _options.ExcludedDllSymbols; }
            set
            {
                // Symbol names compare without the file-name option used for the path lists.
                if (!StringListComparer.AreEqual(_options.ExcludedDllSymbols, value))
                {
                    // Stored by reference; DllExportsPage passes a list it has just built, so no
                    // other holder shares it.
                    _options.ExcludedDllSymbols = value;
                    SetDirty();
                }
            }
        }

        IList<string> IOptions.ExcludedDllSymbols
        {
            // Immutable
            get { return new ReadOnlyCollection<string>(_options.ExcludedDllSymbols); }
        }

        /// <summary>
        /// Plain ordinal comparison, like the other string setters below apart from Keyfile.
        /// </summary>
        public string DumpPreprocessorOutputToFile
        {
            get { return _options.DumpPreprocessorOutputToFile; }
            set
            {
                if (_options.DumpPreprocessorOutputToFile != value)
                {
                    _options.DumpPreprocessorOutputToFile = value;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// The class-name and namespace setters treat null, empty and case-only changes as distinct
        /// values, each marking the options dirty.
        /// </summary>
        public string ConstantsClassName
        {
            get { return _options.ConstantsClassName; }
            set
            {
                if (_options.ConstantsClassName != value)
                {
                    _options.ConstantsClassName = value;
                    SetDirty();
                }
            }
        }

        public string VariablesClassName
        {
            get { return _options.VariablesClassName; }
            set
            {
                if (_options.VariablesClassName != value)
                {
                    _options.VariablesClassName = value;
                    SetDirty();
                }
            }
        }

        public string FunctionsClassName
        {
            get { return _options.FunctionsClassName; }
            set
            {
                if (_options.FunctionsClassName != value)
                {
                    _options.FunctionsClassName = value;
                    SetDirty();
                }
            }
        }

        public string DefaultNamespace
        {
            get { return _options.DefaultNamespace; }
            set
            {
                if (_options.DefaultNamespace != value)
                {
                    _options.DefaultNamespace = value;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Boolean setters mark the options dirty only when the flag actually toggles; assigning
        /// the current value does nothing.
        /// </summary>
        public bool NoDefaultPaths
        {
            get { return _options.NoDefaultPaths; }
            set
            {
                if (_options.NoDefaultPaths != value)
                {
                    _options.NoDefaultPaths = value;
                    SetDirty();
                }
            }
        }

        public bool NoDefaultSymbols
        {
            get { return _options.NoDefaultSymbols; }
            set
            {
                if (_options.NoDefaultSymbols != value)
                {
                    _options.NoDefaultSymbols = value;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Version is a free string here, compared ordinally like the other assembly-information
        /// fields that follow.
        /// </summary>
        public string Version
        {
            get { return _options.Version; }
            set
            {
                if (_options.Version != value)
                {
                    _options.Version = value;
                    SetDirty();
                }
            }
        }

        public string Company
        {
            get { return _options.Company; }
            set
            {
                if (_options.Company != value)
                {
                    _options.Company = value;
                    SetDirty();
                }
            }
        }

        public string Copyright
        {
            get { return _options.Copyright; }
            set
            {
                if (_options.Copyright != value)
                {
                    _options.Copyright = value;
                    SetDirty();
                }
            }
        }

        public string Product
        {
            get { return _options.Product; }
            set
            {
                if (_options.Product != value)
                {
                    _options.Product = value;
                    SetDirty();
                }
            }
        }

        public string Trademark
        {
            get { return _options.Trademark; }
            set
            {
                if (_options.Trademark != value)
                {
                    _options.Trademark = value;
                    SetDirty();
                }
            }
        }

        public string Keyfile
        {
            get { return _options.Keyfile; }
            set
            {
                // Like HeaderFileName, a case-only change is ignored and the old spelling is kept.
                if (String.Compare(_options.Keyfile, value, ignoreCase: true) != 0)
                {
                    _options.Keyfile = value;
                    SetDirty();
                }
            }
        }

        public string Description
        {
            get { return _options.Description; }
            set
            {
                if (_options.Description != value)
                {
                    _options.Description = value;
                    SetDirty();
                }
            }
        }

        public bool ShowWarnings
        {
            get { return _options.ShowWarnings; }
            set
            {
                if (_options.ShowWarnings != value)
                {
                    _options.ShowWarnings = value;
                    SetDirty();
                    // Raised after SetDirty, so DirtyChanged listeners run before
                    // ShowWarningsChanged listeners.
                    OnShowWarningsChanged();
                }
            }
        }

        public bool ShowTimings
        {
            get { return _options.ShowTimings; }
            set
            {
                if (_options.ShowTimings != value)
                {
                    _options.ShowTimings = value;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Read-only in this wrapper: there is no setter, so it can never affect the dirty state
        /// from here.
        /// </summary>
        public bool AutoIncludeWindowsHeader
        {
            get { return _options.AutoIncludeWindowsHeader; }
        }

        public bool ExportAllSymbols
        {
            get { return _options.ExportAllSymbols; }
            set
            {
                if (_options.ExportAllSymbols != value)
                {
                    _options.ExportAllSymbols = value;
                    SetDirty();
                }
            }
        }

        public bool ExportAllEnums
        {
            get { return _options.ExportAllEnums; }
            set
            {
                if (_options.ExportAllEnums != value)
                {
                    _options.ExportAllEnums = value;
                    SetDirty();
                }
            }
        }

        public IList<string> SpecifiedEnums
        {
            // Returns a read-only wrapper, so edits must go through the setter to be recorded.
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<string>(_options.SpecifiedEnums); }
            set
            {
                // When StringListComparer.AreEqual reports the lists equal, the stored list and
                // the clean state are kept, as when EnumsPage resubmits text that splits into the
                // same names.
                if (!StringListComparer.AreEqual(value, _options.SpecifiedEnums))
                {
                    // Copied into a new list so the caller's collection cannot change the options
                    // afterwards.
                    _options.SpecifiedEnums = new List<string>(value);
                    SetDirty();
                }
            }
        }

        public bool ExportAllConstants
        {
            get { return _options.ExportAllConstants; }
            set
            {
                if (_options.ExportAllConstants != value)
                {
                    _options.ExportAllConstants = value;
                    SetDirty();
                }
            }
        }


        IList<string> IOptions.SpecifiedConstants
        {
            // Unlike the other explicit interface members, this hands out the underlying mutable
            // list.
            get { return _options.SpecifiedConstants; }
        }

        public string[] SpecifiedConstants
        {
            // Returns a copy; changing the array has no effect on the options.
            get { return _options.SpecifiedConstants.ToArray(); }
            set
            {
                if (!StringListComparer.AreEqual(value, _options.SpecifiedConstants))
                {
                    // ToList copies the array, so later writes into the caller's array do not
                    // reach the options.
                    _options.SpecifiedConstants = value.ToList();
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Setting this marks the options dirty, unlike FillSourceHeaderFileContents, which writes
        /// the template straight into the wrapped options.
        /// </summary>
        public string SourceHeaderFileContents
        {
            get { return _options.SourceHeaderFileContents; }
            set
            {
                if (_options.SourceHeaderFileContents != value)
                {
                    _options.SourceHeaderFileContents = value;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Raised only by the HomeDirectory setter when the stored directory changes.
        /// </summary>
        public event EventHandler<EventArgs> HomeDirectoryChanged;

        public string HomeDirectory
        {
            get { return _options.HomeDirectory; }
            set
            {
                if (_options.HomeDirectory != value)
                {
                    _options.HomeDirectory = value;
                    // Unlike the other notifying setters, the change event fires before SetDirty.
                    OnHomeDirectoryChanged();
                    // Because the event fires first, HomeDirectoryChanged handlers still see
                    // IsDirty with its value from before this change.
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Enum value compared with !=, so only a different member marks the options dirty.
        /// </summary>
        public JaldeBex.General.VisualStudioVersions VisualStudioVersion
        {
            get { return _options.VisualStudioVersion; }
            set
            {
                if (_options.VisualStudioVersion != value)
                {
                    _options.VisualStudioVersion = value;
                    SetDirty();
                }
            }
        }

        public string WindowsSDKVersion
        {
            get { return _options.WindowsSDKVersion; }
            set
            {
                if (_options.WindowsSDKVersion != value)
                {
                    _options.WindowsSDKVersion = value;
                    SetDirty();
                }
            }
        }

        public CallingConventionOverride CallingConventionOverride
        {
            get { return _options.CallingConventionOverride; }
            set
            {
                if (_options.CallingConventionOverride != value)
                {
                    _options.CallingConventionOverride = value;
                    SetDirty();
                }
            }
        }

        #endregion // IOptions implementation


        #region IDirtyable implementation

        /// <summary>
        /// Changed only through ClearDirty and SetDirty, so every transition is announced by
        /// DirtyChanged.
        /// </summary>
        public bool IsDirty
        {
            get { return _dirty; }
        }
        /// <summary>
        /// Called after Load, Save and New; callers can also use it to discard the dirty state
        /// without saving.
        /// </summary>
        public void ClearDirty()
        {
            // Guarded so DirtyChanged fires only on an actual transition, not on every call.
            if (IsDirty)
            {
                _dirty = false;
                OnDirtyChanged();
            }
        }
        /// <summary>
        /// Public so code that edits a live list in place can record the change. Repeated calls
        /// while already dirty raise DirtyChanged only once, until ClearDirty resets the flag.
        /// </summary>
        public void SetDirty()
        {
            if (!IsDirty)
            {
                _dirty = true;
                OnDirtyChanged();
            }
        }

        #endregion // IDirtyable implementation


        #region Public methods

        /// <summary>
        /// Replaces the whole options object; on failure the previous options and dirty state stay
        /// as they were.
        /// </summary>
        public void Load(string filename)
        {
            // Lists obtained earlier from the list getters still belong to the replaced options,
            // so they no longer affect anything once this succeeds.
            try
            {
                // No per-property events fire here, so pages must refresh themselves after a load.
                _options = OptionsSerialiser.Deserialise(filename);
                // Raises DirtyChanged only if the options were dirty before the load; an already
                // clean state stays silent.
                ClearDirty();
            }
            catch (JaldeBex.Configuration.ConfigurationException ex)
            {
                // Only configuration errors are wrapped; other exceptions propagate unchanged.
                throw new ViewModelException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes the wrapped Options exactly as held, including any in-place list edits made
        /// through the live getters.
        /// </summary>
        public void Save(string filename)
        {
            try
            {
                OptionsSerialiser.Serialise(filename, _options);
                // The dirty flag is cleared only after the write succeeded.
                ClearDirty();
            }
            catch (JaldeBex.Configuration.ConfigurationException ex)
            {
                // Wrapped the same way as in Load; because ClearDirty was not reached, the options
                // stay dirty after a failed write.
                throw new ViewModelException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The template header text is filled after replacing the options, and dirtiness is cleared
        /// afterwards so the template does not count as an unsaved change.
        /// </summary>
        public void New()
        {
            // Like Load, no per-property events or DllFilesChanged fire here, so pages holding
            // earlier values must refresh themselves.
            _options = new Options();
            FillSourceHeaderFileContents();
            ClearDirty();
        }

        #endregion // Public methods


        #region Event invokers

        /// <summary>
        /// The null check means raising the event with no subscribers does nothing; the methods are
        /// virtual, so a derived class can add behaviour around each notification.
        /// </summary>
        protected virtual void OnDirtyChanged()
        {
            if (DirtyChanged != null)
            {
                DirtyChanged(this, new EventArgs());
            }
        }

        protected virtual void OnHomeDirectoryChanged()
        {
            if (HomeDirectoryChanged != null)
            {
                HomeDirectoryChanged(this, new EventArgs());
            }
        }

        protected virtual void OnDllFilesChanged()
        {
            if (DllFilesChanged != null)
            {
                DllFilesChanged(this, new EventArgs());
            }
        }

        protected virtual void OnShowWarningsChanged()
        {
            if (ShowWarningsChanged != null)
            {
                ShowWarningsChanged(this, new EventArgs());
            }
        }

        #endregion // Event invokers


        #region Private methods

        /// <summary>
        /// Writes straight to the options field to avoid marking the options dirty when seeding the
        /// template.
        /// </summary>
        private void FillSourceHeaderFileContents()
        {
            // AppendLine ends each template line with Environment.NewLine, the same separator
            // EnumsPage splits on.
            var sb = new StringBuilder();
            sb.AppendLine("// You must include the following line for any windows SDK headers.");
            sb.AppendLine("// It can be removed for any header files which do not depend on windows SDK types.");
            sb.AppendLine("#include <windows.h>");
            sb.AppendLine();
            sb.AppendLine("// Insert your dll's header files as #include statements here.");
            sb.AppendLine("// e.g. #include \"Example.h\"");
            sb.AppendLine("// Remember to add #include statements for all dependent header files,");
            sb.AppendLine("// in the correct order.");
            sb.AppendLine("// The starting directory is specified in the 'Directories' tab.");
            sb.AppendLine();

            // Both callers run this after _options holds a fresh Options, so the template always
            // lands in the current object.
            _options.SourceHeaderFileContents = sb.ToString();
        }

        #endregion // Private methods


        /// <summary>
        /// Created at construction so the constructor can seed the template; Load and New replace
        /// this reference rather than editing the object.
        /// </summary>
        private Options _options = new Options();
        /// <summary>
        /// Starts false, so a freshly constructed wrapper with the template header counts as clean.
        /// </summary>
        private bool _dirty;
    }
}
