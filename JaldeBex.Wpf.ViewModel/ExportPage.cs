/*
 * Drives the export page. It holds the output file path, stored on the shared options, starts the
 * export, and gathers the exporter's messages and warnings into text for the two output windows.
 * Export confirms overwriting, clears both windows, disables the controls and starts the
 * ViewModelExporter, which reports back through its MessageReceived, WarningReceived and Finished
 * events. Messages are announced one by one as they arrive, while warnings are stored silently and
 * announced once by the Finished handler, which also re-enables the controls. ControlsEnabled
 * drives IsExporting and ExportButtonEnabled, and the main window watches IsExporting to lock the
 * rest of its interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;

using JaldeBex.Wpf.General;
using JaldeBex.General;

namespace JaldeBex.Wpf.ViewModel
{
    public class ExportPage : ViewModelBase
    {
        #region Member Variables
        /// <summary>
        /// Shared options; the output path and the ShowWarnings flag are read from here.
        /// </summary>
        ViewModelExportOptions _exportOptions;

        // Messages
        List<String> _messages = new List<String>(); // the lower window's messages
        /// <summary>
        /// Joined with newlines by Warnings and counted by WarningsTabHeaderText.
        /// </summary>
        List<String> _warnings = new List<String>(); // the warning window's warnings

        // control states
        bool _controlsEnabled = true;

        // exporter
        ViewModelExporter _exporter;
        #endregion

        #region Public Methods
        public ExportPage(ViewModelExportOptions exportOptions)
        {
            _exportOptions = exportOptions;
            // Tab visibility follows the options' ShowWarnings flag, so it is re-raised whenever
            // that flag changes.
            _exportOptions.ShowWarningsChanged += this._exportOptions_ShowWarningsChanged;

            // One exporter serves every run from this page, and its Export call resets its
            // counters and buffers each time.
            _exporter = new ViewModelExporter(exportOptions);
            _exporter.MessageReceived += this._exporter_MessageReceived;
            _exporter.WarningReceived += this._exporter_WarningReceived;
            _exporter.Finished += this._exporter_Finished;
        }

        /// <summary>
        /// Add a message to the message list
        /// </summary>
        /// <param name="message"></param>
        public void AddMessage(String message)
        {
            _messages.Add(message);
            OnPropertyChanged("Messages");
            // Raised for every added message; ClearMessages does not raise it.
            OnMessagesTextChanged();
        }

        /// <summary>
        /// Clear all the lower window's messages
        /// </summary>
        public void ClearMessages()
        {
            _messages.Clear();
            OnPropertyChanged("Messages");
        }

        /// <summary>
        /// Add a warning to the warning list
        /// </summary>
        /// <param name="warning"></param>
        public void AddWarning(String warning, bool notify)
        {
            _warnings.Add(warning);
            // The exporter handler passes false, so a burst of warnings does not refresh the
            // window each time; the Finished handler raises Warnings and the header count once
            // instead.
            if (notify)
            {
                OnPropertyChanged("Warnings");
            }
        }

        /// <summary>
        /// Clear all warnings in the warnings window
        /// </summary>
        public void ClearWarnings()
        {
            _warnings.Clear();
            OnPropertyChanged("Warnings");
            // The header shows the count, so after clearing it reads Warnings (0).
            OnPropertyChanged("WarningsTabHeaderText");
        }

        /// <summary>
        /// Present a file browse dialog to allow the user to select the export (output) file path, then put it in the options.
        /// </summary>
        public void BrowseForExportFilePath()
        {
            System.Windows.Forms.SaveFileDialog fileDialog = new System.Windows.Forms.SaveFileDialog();
            fileDialog.Title = "Save Output Assembly";
            fileDialog.Filter = "Assemblies (*.dll)|*.dll|All files (*.*)|*.*||";

            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                String filePath = fileDialog.FileName;
                // A name with no extension gets .dll appended, so C:\out\lib becomes
                // C:\out\lib.dll. Any other extension is kept, then fails IsValidFilePath, which
                // disables the Export button.
                if (String.IsNullOrEmpty(Path.GetExtension(filePath))) { filePath = String.Format("{0}.dll", filePath); }
                // Going through the property raises ExportFilePath and ExportButtonEnabled.
                ExportFilePath = filePath;
            }
        }

        /// <summary>
        /// Called after the user clicks the 'Export' button.  This will open a dialog to confirm overwriting an existing file,
        /// or warn the user about an invalid file path.
        /// </summary>
        public void Export()
        {
            // before exporting ask the user about overwriting any existing file
            try
            {
                // An answer other than Yes returns before anything is cleared, so the previous
                // run's output stays visible.
                if (File.Exists(_exportOptions.OutputAssemblyFileName))
                {
                    if (System.Windows.Forms.MessageBox.Show("The file exists : do you want to overwrite it ?", MainWindow.ApplicationName, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes)
                    {
                        return;
                    }
                }
            }
            catch (ArgumentException) // if the file path has illegal characters
            {
                System.Windows.Forms.MessageBox.Show("Invalid file path", MainWindow.ApplicationName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return;
            }
            // Both windows are cleared before the run, so they and the warning count show only
            // this export.
            ClearMessages();
            ClearWarnings();

            // Disabling first raises IsExporting, which the main window uses to switch off its
            // other controls until Finished sets this back to true.
            ControlsEnabled = false;
            // start the exporter, which will call back into 'this' when it 
            // receives any messages, warnings, or errors or when it's finished
            _exporter.Export();
        }
        #endregion

        #region Public Properties
        public Visibility WarningsTabPageVisibility
        {
            get
            {
                if (!_exportOptions.ShowWarnings)
                {
                    return Visibility.Hidden;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// True if the controls are disabled (the exporter is running)
        /// </summary>
        public bool IsExporting
        {
            get
            {
                return !ControlsEnabled;
            }
        }

        /// <summary>
        /// The export button's enabled state
        /// </summary>
        public bool ExportButtonEnabled
        {
            get
            {
                // Needs both an idle page and a path that passes IsValidFilePath, and the path is
                // checked again on each read.
                return ControlsEnabled && IsValidFilePath();
            }
        }

        public bool ControlsEnabled
        {
            get
            {
                return _controlsEnabled;
            }
            set
            {
                if (_controlsEnabled != value)
                {
                    _controlsEnabled = value;
                    OnPropertyChanged("ControlsEnabled");
                    OnPropertyChanged("IsExporting");
                    OnPropertyChanged("ExportButtonEnabled");
                }
            }
        }

        public string ExportFilePath
        {
            get
            {
                return _exportOptions.OutputAssemblyFileName;
            }
            set
            {
                if (_exportOptions.OutputAssemblyFileName != value)
                {
                    _exportOptions.OutputAssemblyFileName = value;
                    OnPropertyChanged("ExportFilePath");
                    OnPropertyChanged("ExportButtonEnabled");
                }
            }
        }

        public String Messages
        {
            get
            {
                // Rebuilt on every read by joining all lines, so the cost grows with the number of
                // messages.
                return String.Join(Environment.NewLine, _messages.ToArray());
            }
        }

        public String Warnings
        {
            get
            {
                return String.Join(Environment.NewLine, _warnings.ToArray());
            }
        }

        public String WarningsTabHeaderText
        {
            get
            {
                return String.Format("Warnings ({0})", _warnings.Count);
            }
        }

        #endregion

        #region Protected Methods
        /// <summary>
        /// Refreshes the properties taken from the options and empties both output windows. The
        /// main window calls this after a project load or a new project, so old output is dropped.
        /// </summary>
        protected override void OnFireAllPropertiesChanged()
        {
            OnPropertyChanged("ExportFilePath");
            OnPropertyChanged("WarningsTabPageVisibility");
            OnPropertyChanged("ExportButtonEnabled");

            ClearMessages();
            ClearWarnings();
        }
        #endregion

        #region Private Methods
        void _exportOptions_ShowWarningsChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("WarningsTabPageVisibility");
        }

        private bool IsValidFilePath()
        {
            // A null or empty path is rejected before any Path call.
            if (String.IsNullOrEmpty(_exportOptions.OutputAssemblyFileName)) { return false; }

            try
            {
                // Each rule must pass: the folder must exist, the extension must be .dll in any
                // letter case, and the name before it must not be empty. C:\out\lib.DLL passes
                // when C:\out exists, while C:\out\.dll fails the last rule.
                String dir = System.IO.Path.GetDirectoryName(_exportOptions.OutputAssemblyFileName);
                if (!System.IO.Directory.Exists(dir)) { return false; }
                if (String.Compare(System.IO.Path.GetExtension(_exportOptions.OutputAssemblyFileName), ".dll", true) != 0) { return false; }
                if (String.IsNullOrEmpty(System.IO.Path.GetFileNameWithoutExtension(_exportOptions.OutputAssemblyFileName))) { return false; }
                return true;
            }
            catch (ArgumentException)
            {
                // A path the Path helpers cannot parse counts as invalid instead of throwing into
                // the binding.
                return false;
            }
            catch (IOException)
            {
                return false;
            }

        }

        void _exporter_Finished(object sender, EventArgs e)
        {
            ViewModelExporter exporter = sender as ViewModelExporter;
            if (exporter != null)
            {
                // ViewModelExporter counts both reported errors and an exception that escaped the
                // run, so either one gives the failed message.
                if (exporter.ErrorCount > 0)
                {
                    AddMessage("Export failed.");
                }
                else
                {
                    AddMessage("Export succeeded.");
                }
            }
            // Warnings were added without notification during the run, so the list and its count
            // are raised here once.
            OnPropertyChanged("Warnings");
            OnPropertyChanged("WarningsTabHeaderText");
            OnPropertyChanged("ExportButtonEnabled");

            // Re-enabling comes last and also raises IsExporting and ExportButtonEnabled.
            ControlsEnabled = true;
        }

        void _exporter_WarningReceived(object sender, ExporterMessageReceivedEventArgs e)
        {
            foreach (String warning in e.Messages)
            {
                // Passing false defers the notification to the Finished handler.
                AddWarning(warning, false);
            }
        }

        void _exporter_MessageReceived(object sender, ExporterMessageReceivedEventArgs e)
        {
            foreach (String message in e.Messages)
            {
                AddMessage(message);
            }
        }

        #endregion

        #region Notifications

        public event EventHandler MessagesTextChanged;
        /// <summary>
        /// Raised with a new EventArgs after each added message; nothing happens when no handler is
        /// attached.
        /// </summary>
        protected virtual void OnMessagesTextChanged()
        {
            if (MessagesTextChanged != null)
            {
                MessagesTextChanged(this, new EventArgs());
            }
        }
        #endregion
    }
}
