/*
 * Maintains the list of DLL paths held in the shared export options. Files can be added from a
 * string, a sequence or a file dialog, and the selected entry can be removed. Each change builds a
 * new list and assigns it back to DllFileNames instead of mutating the existing one, then raises
 * DllFilePaths so the view rebuilds its rows. The selected index lives only in this page and is
 * clamped after a removal.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using JaldeBex.Wpf.General;

namespace JaldeBex.Wpf.ViewModel
{
    public class DllFilePathsPage : ViewModelBase
    {
        private ViewModelExportOptions _options;
        /// <summary>
        /// -1 means no row is selected.
        /// </summary>
        private int _selectedDllIndex = -1;

        public DllFilePathsPage(ViewModelExportOptions options)
        {
            _options = options;
        }

        /// <summary>
        /// A new array is built from the options on every read, so rows reflect the current
        /// DllFileNames.
        /// </summary>
        public DllFilePath[] DllFilePaths
        {
            get { return DllFilePathCollection.Get(_options.DllFileNames); }
        } 

        public int SelectedDllIndex
        {
            get { return _selectedDllIndex; }
            set
            {
                if (_selectedDllIndex != value)
                {
                    _selectedDllIndex = value;
                    OnPropertyChanged("SelectedDllIndex");
                    OnPropertyChanged("RemoveDllButtonEnabled");
                }
            }
        }

        [SuppressMessage("Microsoft.MSInternal", "CA903:InternalNamespaceShouldNotContainPublicTypes",
            Justification = "Has to be in Wpf.ViewModel, integration test needs this class")]
        public bool RemoveDllButtonEnabled
        {
            // Both conditions are needed: a selection index can remain non-negative while the list
            // is empty.
            get { return _options.DllFileNames.Count > 0 && _selectedDllIndex >= 0; }
        }

        public void AddDllFile(string file)
        {            
            // A file that JaldeBexStringComparer judges already present is ignored and raises no
            // notification.
            if (!_options.DllFileNames.Contains(file, new JaldeBexStringComparer(true)))
            {
                List<string> dllFileNames = new List<string>(_options.DllFileNames);
                dllFileNames.Add(file);
                _options.DllFileNames = dllFileNames;
                OnPropertyChanged("DllFilePaths");
            }
        }

        public void AddDllFiles(IEnumerable<string> files)
        {
            List<string> dllFileNames = new List<string>(_options.DllFileNames);
            int addedFiles = 0;

            foreach (string file in files)
            {
                if (!_options.DllFileNames.Contains(file, new JaldeBexStringComparer(true)))
                {
                    dllFileNames.Add(file);
                    addedFiles++;
                }
            }

            // The whole batch raises a single notification, and none at all if every file was
            // already present.
            if (addedFiles > 0)
            {
                _options.DllFileNames = dllFileNames;
                OnPropertyChanged("DllFilePaths");
            }
        }

        public void AddDllFile()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Dll files (*.dll)|*.dll|All files (*.*)|*.*||";
            dlg.Title = "Select Dll File to Import";

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // A wait cursor is shown while the chosen file is added.
                using (new WpfWaitCursor())
                {
                    AddDllFile(dlg.FileName);
                }
            }
        }

        public void RemoveSelectedDllFile()
        {
            int index = SelectedDllIndex;

            if (index >= 0 && index < _options.DllFileNames.Count)
            {
                List<string> dllFileNames = new List<string>(_options.DllFileNames);
                dllFileNames.RemoveAt(index);
                _options.DllFileNames = dllFileNames;
                OnPropertyChanged("DllFilePaths");

                // Clamps the selection to the new end. With three items, removing index 2 leaves
                // two, so the selection moves to 1. Removing the only item gives -1.
                if (index >= _options.DllFileNames.Count)
                {
                    index = _options.DllFileNames.Count -1;
                }

                // Assigning through the property raises SelectedDllIndex and
                // RemoveDllButtonEnabled when the index changes.
                SelectedDllIndex = index;
            }
        }

        protected override void OnFireAllPropertiesChanged()
        {
            OnPropertyChanged("DllFilePaths");
            // Resets the selection to none, which also re-announces the remove button state if the
            // index was set.
            SelectedDllIndex = -1;
        }
    }
}
