/*
 * Binds the general export settings to the view, reading and writing a shared
 * ViewModelExportOptions. These cover assembly metadata, generated class names, yes/no flags, key
 * and preprocessor files, and the Visual Studio and Windows SDK versions. Yes/no choices are
 * exposed as combo indices, and version choices as indices into string lists built from
 * installed-version collections. Choosing Visual Studio 2005 pins the SDK to the 2005 string and
 * disables the SDK choice. Moving away from 2005 replaces that pinned value with the current
 * installed SDK. Setters notify only on real change, and the dependent SDK properties are
 * re-announced whenever the version changes.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Collections.ObjectModel;

using JaldeBex.General;
using JaldeBex.Wpf.General;

using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace JaldeBex.Wpf.ViewModel
{
    public class OptionsPage : ViewModelBase
    {
        private ViewModelExportOptions _exportOptions;
        /// <summary>
        /// Built on first read and kept for the page's lifetime, so versions installed later are
        /// not listed.
        /// </summary>
        private ReadOnlyCollection<string> _visualStudioVersionComboboxItems;

        public OptionsPage(ViewModelExportOptions exportOptions)
        {
            _exportOptions = exportOptions;
        }

        #region PROPERTIES

        /// <summary>
        /// Each text property below writes through only when the new value differs under
        /// case-sensitive string equality. It then raises a notification named after itself.
        /// </summary>
        public string Version
        {
            get { return _exportOptions.Version; }
            set
            {
                if (_exportOptions.Version != value)
                {
                    _exportOptions.Version = value;
                    OnPropertyChanged("Version");
                }
            }
        }

        public string Copyright
        {
            get { return _exportOptions.Copyright; }
            set
            {
                if (_exportOptions.Copyright != value)
                {
                    _exportOptions.Copyright = value;
                    OnPropertyChanged("Copyright");
                }
            }
        }

        public string Company
        {
            get { return _exportOptions.Company; }
            set
            {
                if (_exportOptions.Company != value)
                {
                    _exportOptions.Company = value;
                    OnPropertyChanged("Company");
                }
            }
        }

        public string Description
        {
            get { return _exportOptions.Description; }
            set
            {
                if (_exportOptions.Description != value)
                {
                    _exportOptions.Description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        public string Product
        {
            get { return _exportOptions.Product; }
            set
            {
                if (_exportOptions.Product != value)
                {
                    _exportOptions.Product = value;
                    OnPropertyChanged("Product");
                }
            }
        }

        public string TradeMark
        {
            get { return _exportOptions.Trademark; }
            set
            {
                if (_exportOptions.Trademark != value)
                {
                    _exportOptions.Trademark = value;
                    // The notification uses the property name TradeMark, not the options member
                    // name Trademark, because bindings target this property.
                    OnPropertyChanged("TradeMark");
                }
            }
        }

        public string DefaultNamespace
        {
            get { return _exportOptions.DefaultNamespace; }
            set
            {
                if (_exportOptions.DefaultNamespace != value)
                {
                    _exportOptions.DefaultNamespace = value;
                    OnPropertyChanged("DefaultNamespace");
                }
            }
        }

        public string ConstantsClassName
        {
            get { return _exportOptions.ConstantsClassName; }
            set
            {
                if (_exportOptions.ConstantsClassName != value)
                {
                    _exportOptions.ConstantsClassName = value;
                    OnPropertyChanged("ConstantsClassName");
                }
            }
        }

        public string FunctionsClassName
        {
            get { return _exportOptions.FunctionsClassName; }
            set
            {
                if (_exportOptions.FunctionsClassName != value)
                {
                    _exportOptions.FunctionsClassName = value;
                    OnPropertyChanged("FunctionsClassName");
                }
            }
        }

        public string VariablesClassName
        {
            get { return _exportOptions.VariablesClassName; }
            set
            {
                if (_exportOptions.VariablesClassName != value)
                {
                    _exportOptions.VariablesClassName = value;
                    OnPropertyChanged("VariablesClassName");
                }
            }
        }

        /// <summary>
        /// Combo indices for the yes/no choices: 0 is Yes and 1 is No.
        /// </summary>
        private static readonly int Yes = 0;
        private static readonly int No = 1;

        public int ShowTimingsSelectedIndex
        {
            get { return _exportOptions.ShowTimings ? Yes : No; }
            set
            {
                // Any index other than 0 means No, so 1 and -1 both clear the flag.
                bool isYes = (value == Yes);

                if (isYes != _exportOptions.ShowTimings)
                {
                    _exportOptions.ShowTimings = isYes;
                    OnPropertyChanged("ShowTimingsSelectedIndex");
                }
            }
        }

        public int ShowWarningsSelectedIndex
        {
            get { return _exportOptions.ShowWarnings ? Yes : No; }
            set
            {
                bool isYes = (value == Yes);

                if (isYes != _exportOptions.ShowWarnings)
                {
                    _exportOptions.ShowWarnings = isYes;
                    OnPropertyChanged("ShowWarningsSelectedIndex");
                }
            }
        }

        public string KeyFile
        {
            get { return _exportOptions.Keyfile; }
            set
            {
                // Comparison ignores case, so changing only letter case, such as key.snk to
                // KEY.SNK, is neither stored nor notified.
                if (string.Compare(_exportOptions.Keyfile, value, true) != 0)
                {
                    _exportOptions.Keyfile = value;
                    OnPropertyChanged("KeyFile");
                }
            }
        }

        public string PreprocessorOutputFile
        {
            get { return _exportOptions.DumpPreprocessorOutputToFile; }
            set
            {
                // Uses the same case-insensitive check as KeyFile.
                if (string.Compare(_exportOptions.DumpPreprocessorOutputToFile, value, true) != 0)
                {
                    _exportOptions.DumpPreprocessorOutputToFile = value;
                    OnPropertyChanged("PreprocessorOutputFile");
                }
            }
        }

        public IList<string> VisualStudioVersionComboBoxItems
        {
            get
            {
                if (_visualStudioVersionComboboxItems == null)
                {
                    List<string> versionStrings = new List<string>();

                    foreach (VisualStudioVersions version in InstalledVisualStudioCollection.Instance)
                    {
                        versionStrings.Add(VisualStudioVersionStrings.GetStringForVersion(version));
                    }

                    // Sorted by display string, so combo positions follow alphabetical order, not
                    // the order of the installed collection.
                    versionStrings.Sort();
                    _visualStudioVersionComboboxItems = new ReadOnlyCollection<string>(versionStrings);
                }

                return _visualStudioVersionComboboxItems;
            }
        }

        public int SelectedVisualStudioVersion
        {
            get
            {
                string currentVersionString = VisualStudioVersionStrings.GetStringForVersion(_exportOptions.VisualStudioVersion);
                // Yields -1 when the stored version's string is not among the installed versions.
                // That -1 leaves the combo unselected and disables the SDK choice.
                return VisualStudioVersionComboBoxItems.IndexOf(currentVersionString);
            }
            set
            {
                // The index is looked up directly in the cached list, so an out-of-range value
                // throws before anything is stored.
                if (SelectedVisualStudioVersion != value)
                {
                    _exportOptions.VisualStudioVersion = VisualStudioVersionStrings.GetVersionForString(VisualStudioVersionComboBoxItems[value]);

                    // Visual Studio 2005 forces the SDK to the 2005 string, the only entry the SDK
                    // list then offers.
                    if (_exportOptions.VisualStudioVersion == VisualStudioVersions.VisualStudio2005)
                    {
                        _exportOptions.WindowsSDKVersion = VisualStudioVersionStrings.VisualStudio2005String;
                    }
                    else if (_exportOptions.WindowsSDKVersion == VisualStudioVersionStrings.VisualStudio2005String)
                    {
                        // Only the pinned 2005 value is replaced. Any other SDK already chosen is
                        // kept when switching between non-2005 versions.
                        _exportOptions.WindowsSDKVersion = InstalledWindowsSDKCollection.Instance.CurrentVersion;
                    }

                    // The SDK list, its enabled state and its selected index all depend on the
                    // Visual Studio version, so all are re-raised.
                    OnPropertyChanged("SelectedVisualStudioVersion");
                    OnPropertyChanged("WindowsSDKComboBoxEnabled");
                    OnPropertyChanged("WindowsSDKComboBoxItems");
                    OnPropertyChanged("SelectedWindowsSDK");
                }
            }
        }

        public IList<string> WindowsSDKComboBoxItems
        {
            get
            {
                // if the visual studio 2005 is selected only one item
                // must be shown in the combo box and it must be 2005
                if (IsVisualStudio2005Selected())
                {
                    // A new single-item list is built on each read while 2005 is selected.
                    return new ReadOnlyCollection<string>(new List<string>() { VisualStudioVersionStrings.VisualStudio2005String });
                }
                else
                {
                    List<string> sdkVersions = InstalledWindowsSDKCollection.Instance.ToList();
                    // Outside 2005 the 2005 string is removed, so it cannot be chosen with a newer
                    // Visual Studio.
                    sdkVersions.Remove(VisualStudioVersionStrings.VisualStudio2005String);
                    return new ReadOnlyCollection<string>(sdkVersions);
                }
            }
        }

        [SuppressMessage("Microsoft.MSInternal", "CA903:InternalNamespaceShouldNotContainPublicTypes",
            Justification = "Has to be in Wpf.ViewModel, integration test needs this class")]
        public int SelectedWindowsSDK
        {
            // Resolved against a freshly built list on each read. It gives -1 if the stored SDK
            // string is not offered, for example an SDK that is not installed.
            get { return WindowsSDKComboBoxItems.IndexOf(_exportOptions.WindowsSDKVersion); }
            set
            {
                if (SelectedWindowsSDK != value)
                {
                    // The index refers to the list the getter just rebuilt, so both reads must see
                    // the same installed SDKs and Visual Studio choice.
                    _exportOptions.WindowsSDKVersion = WindowsSDKComboBoxItems[value];
                    OnPropertyChanged("SelectedWindowsSDK");
                }
            }
        }

        private bool IsVisualStudio2005Selected()
        {
            int selectedIndex = SelectedVisualStudioVersion;

            // With no Visual Studio selected, 2005 is treated as not selected.
            if (selectedIndex < 0)
                return false;

            return VisualStudioVersionComboBoxItems[selectedIndex] == VisualStudioVersionStrings.VisualStudio2005String;
        }

        [SuppressMessage("Microsoft.MSInternal", "CA903:InternalNamespaceShouldNotContainPublicTypes",
            Justification = "Has to be in Wpf.ViewModel, integration test needs this class")]
        public bool WindowsSDKComboBoxEnabled
        {
            get
            {
                // No Visual Studio selection disables the SDK combo, even though
                // IsVisualStudio2005Selected would return false.
                if (this.SelectedVisualStudioVersion < 0)
                    return false;

                return !IsVisualStudio2005Selected();
            }
        }

        #endregion

        #region EXTERNAL METHODS

        public void BrowseForKeyFile()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Select keyfile to sign export assembly";
            dlg.Filter = "Key files (*.snk)|*.snk|All files (*.*)|*.*||";

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // Assigning through the property applies the case-insensitive change check and
                // raises KeyFile.
                KeyFile = dlg.FileName;
            }
        }

        public void BrowseForPreprocessorOutputFile()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Save preprocessor output to file";
            dlg.Filter = "Header files (*.h)|*.h|All files (*.*)|*.*||";

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // The save dialog only chooses a path. Assigning it stores the path through the
                // property, which also notifies.
                PreprocessorOutputFile = dlg.FileName;
            }
        }

        #endregion

        /// <summary>
        /// Re-raises every bound property. Each item list is announced before its selected index,
        /// so a bound view has the new items when the index arrives.
        /// </summary>
        protected override void OnFireAllPropertiesChanged()
        {
            OnPropertyChanged("Version");
            OnPropertyChanged("Copyright");
            OnPropertyChanged("Company");
            OnPropertyChanged("Description");
            OnPropertyChanged("Product");
            OnPropertyChanged("TradeMark");
            OnPropertyChanged("DefaultNamespace");
            OnPropertyChanged("ConstantsClassName");
            OnPropertyChanged("FunctionsClassName");
            OnPropertyChanged("VariablesClassName");
            OnPropertyChanged("ShowTimingsSelectedIndex");
            OnPropertyChanged("ShowWarningsSelectedIndex");
            OnPropertyChanged("KeyFile");
            OnPropertyChanged("PreprocessorOutputFile");
            OnPropertyChanged("VisualStudioVersionComboBoxItems");
            OnPropertyChanged("SelectedVisualStudioVersion");
            OnPropertyChanged("WindowsSDKComboBoxItems");
            OnPropertyChanged("WindowsSDKComboBoxEnabled");
            OnPropertyChanged("SelectedWindowsSDK");
        }
    }
}
