/*
 * Backs the directories page by reading and writing the home directory and the list of additional
 * include directories held on the shared export options. It raises property-change notifications
 * so bound controls refresh. The folder dialogs feed the same setters the bindings use, so picked
 * and typed values take one path. Only the selected list index is stored here; the directory
 * values live on the options. A HomeDirectoryChanged event from the options re-raises both
 * directory properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using JaldeBex.Configuration;
using JaldeBex.General;

using JaldeBex.Wpf.General;

namespace JaldeBex.Wpf.ViewModel
{
    public class DirectoriesPage : ViewModelBase
    {
        #region Member Variables
        /// <summary>
        /// Shared with the other pages; directory values are read from it and written to it on each
        /// access, never cached here.
        /// </summary>
        ViewModelExportOptions _options;
        /// <summary>
        /// Selected row in the additional directories list; -1 means nothing is selected, which is
        /// also the starting state.
        /// </summary>
        int _selectedAdditionalDirectoryIndex = -1;
        #endregion

        #region Public Methods
        public DirectoriesPage(ViewModelExportOptions options)
        {
            _options = options;
            // Keeps the page in step when the home directory is changed on the options by other
            // code.
            _options.HomeDirectoryChanged += this._options_HomeDirectoryChanged;
        }
        #endregion

        #region Public Properties
        public String HomeDirectory
        {
            get
            {
                return _options.HomeDirectory;
            }
            set
            {
                // The comparison ignores case, so changing only letter case (C:\Data to c:\data)
                // neither writes the options nor raises a notification.
                if (String.Compare(_options.HomeDirectory, value, true) != 0)
                {
                    _options.HomeDirectory = value;
                    OnPropertyChanged("HomeDirectory");
                }
            }
        }

        public IList<AdditionalDirectory> AdditionalDirectories
        {
            get
            {
                // Built from the options on every read, so it reflects the current list after each
                // AdditionalDirectories notification.
                return AdditionalDirectoriesCollection.Get(_options.AdditionalIncludeDirectories);
            }
        }

        public bool RemoveDirectoryButtonEnabled
        {
            get
            {
                return (_options.AdditionalIncludeDirectories.Count > 0) && (_selectedAdditionalDirectoryIndex >= 0);
            }
        }

        /// <summary>
        /// Zero indexed, -1 if no option is selected.
        /// </summary>
        public int SelectedAdditionalDirectoryIndex
        {
            get
            {
                return _selectedAdditionalDirectoryIndex;
            }
            set
            {
                if (_selectedAdditionalDirectoryIndex != value)
                {
                    _selectedAdditionalDirectoryIndex = value;
                    OnPropertyChanged("SelectedAdditionalDirectoryIndex");
                    // The button state depends on the index, so it is re-raised whenever the
                    // selection moves.
                    OnPropertyChanged("RemoveDirectoryButtonEnabled");
                }
            }
        }

        /// <summary>
        /// Brigs up a dialog box for the user to select a home directory.  This will set the options object appropriately.
        /// </summary>
        public void BrowseForHomeDirectory()
        {
            // browse
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            // The dialog opens at the current home directory, and only an OK result updates it,
            // through the HomeDirectory setter so the notification fires.
            dialog.SelectedPath = _options.HomeDirectory;
            dialog.ShowNewFolderButton = true;
            dialog.Description = "Select the main file folder for the export";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                HomeDirectory = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Add an additional directory to the options.
        /// </summary>
        /// <param name="path"></param>
        public void AddAdditionalDirectory(String path)
        {
            // Works on a copy and writes a whole new list back to the options, instead of changing
            // the list they return in place.
            List<String> additionalDirs = new List<String>(_options.AdditionalIncludeDirectories);
            // Duplicates are matched ignoring case, so adding D:\Inc when d:\inc is listed does
            // nothing and raises no notification.
            int sameDirsInList = (from x in additionalDirs
                                  where String.Compare(path, x, true) == 0
                                  select x).Count();
            if (sameDirsInList == 0)
            {
                additionalDirs.Add(path);
                _options.AdditionalIncludeDirectories = additionalDirs;
                OnPropertyChanged("AdditionalDirectories");
            }
        }

        /// <summary>
        /// Removes the selected additional directory, according to the stored selected index value.  If there is no
        /// additional directory that matches the selection index, do nothing.
        /// </summary>
        public void RemoveSelectedAdditionalDirectory()
        {
            if (SelectedAdditionalDirectoryIndex >= 0 && SelectedAdditionalDirectoryIndex < _options.AdditionalIncludeDirectories.Count)
            {
                List<String> additionalIncludeDirs = new List<String>(_options.AdditionalIncludeDirectories);
                additionalIncludeDirs.RemoveAt(SelectedAdditionalDirectoryIndex);
                // Keeps the selection at the same position where it can. With three items,
                // removing index 2 leaves two and the index clamps to 1; removing the only item
                // gives -1.
                int newIndex = _selectedAdditionalDirectoryIndex;
                if (additionalIncludeDirs.Count == 0)
                {
                    newIndex = -1;
                }
                else if (newIndex >= additionalIncludeDirs.Count)
                {
                    newIndex = additionalIncludeDirs.Count - 1;
                }
                _options.AdditionalIncludeDirectories = additionalIncludeDirs;

                // The list is refreshed before the index is set, so the selection applies to the
                // updated items.
                OnPropertyChanged("AdditionalDirectories");
                SelectedAdditionalDirectoryIndex = newIndex;
            }
        }

        public void AddAdditionalDirectory()
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.ShowNewFolderButton = false;
            dialog.Description = "Select a folder to add as an additional directory";
            // Only an OK result adds the folder, through the overload that skips duplicates.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                AddAdditionalDirectory(dialog.SelectedPath);
            }
        }

        protected override void OnFireAllPropertiesChanged()
        {
            OnPropertyChanged("HomeDirectory");
            OnPropertyChanged("AdditionalDirectories");
            // Setting the index through the property, not the field, also raises
            // RemoveDirectoryButtonEnabled, so the button turns off on every full refresh.
            SelectedAdditionalDirectoryIndex = -1;
        }
        #endregion

        #region Private Methods
        void _options_HomeDirectoryChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("HomeDirectory");
            OnPropertyChanged("AdditionalDirectories");
        }
        #endregion

    }
}
