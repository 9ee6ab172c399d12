using System;
using System.Linq;
using System.Text;
using System.IO;

using JaldeBex.Wpf.General;
using System.Windows.Forms;

namespace JaldeBex.Wpf.ViewModel
{
    /// <summary>
    /// Top-level screen model: owns the export options, the project file name and the new, open and
    /// save commands with their unsaved-change prompts.
    /// </summary>
    public class MainWindow : ViewModelBase
    {
        #region MemberVariables
        public static readonly String ApplicationName = "JaldeBex";
        private static readonly String FAQLink = "http://forums.example/viewtopic.php?f=12&t=4";
        private static readonly String ForumsLink = "http://forums.example/";

        ViewModelExportOptions _exportOptions;
        RightPaneWindow _rightPaneWindow;
        String _projectFileName;
        #endregion

        #region Public Methods
        public MainWindow()
        {
            _exportOptions = new ViewModelExportOptions();
            _exportOptions.DirtyChanged += this._exportOptions_DirtyChanged;
            _rightPaneWindow = new RightPaneWindow(_exportOptions);
            _rightPaneWindow.StartPage.PropertyChanged += StartPage_PropertyChanged;
            // Both subscriptions feed IsEnabled, which depends on the license state and on whether
            // an export is running.
            _rightPaneWindow.ExportPage.PropertyChanged += ExportPage_PropertyChanged;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the object containing the data for the right pane.
        /// </summary>
        public RightPaneWindow RightPaneWindow { get { return _rightPaneWindow; } }

        /// <summary>
        /// Is the GUI enabled for user interaction: the license is loaded and no export is running.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return
                       this.RightPaneWindow.StartPage.LicenseLoaded
                    && !this.RightPaneWindow.ExportPage.IsExporting;
            }
        }

        /// <summary>
        /// Is this option set dirty : has it changed since it was last saved?
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return _exportOptions.IsDirty;
            }
        }

        /// <summary>
        /// Title of the main window which includes an asterisk if the options
        /// are dirty and the project file name if known.
        /// </summary>
        public string WindowTitle
        {
            get
            {
                StringBuilder windowTitle = new StringBuilder();
                windowTitle.Append(ApplicationName);
                if (!String.IsNullOrEmpty(_projectFileName))
                {
                    // Only the file name is shown, e.g. "JaldeBex - proj.jaldebexprj*" for a dirty
                    // project.
                    windowTitle.AppendFormat(" - {0}", Path.GetFileName(_projectFileName));
                }
                if (_exportOptions.IsDirty)
                {
                    windowTitle.Append("*");
                }
                return windowTitle.ToString();
            }
        }

        /// <summary>
        /// Project file name
        /// </summary>
        public String ProjectFileName
        {
            get
            {
                return _projectFileName;
            }
            set
            {
                if (_projectFileName != value)
                {
                    _projectFileName = value;
                    OnPropertyChanged("ProjectFileName");
                    OnPropertyChanged("WindowTitle");
                }
            }
        }

        /// <summary>
        /// Ask the user to save dirty options.  If they select 'Cancel' then set cancel to true.
        /// </summary>
        /// <param name="cancel"></param>
        public void AskSaveDirtyOptions(out bool cancel)
        {
            cancel = false;
            if (IsDirty)
            {
                DialogResult result = System.Windows.Forms.MessageBox.Show("The export settings have changed - do you want to save ?",
                    "JaldeBex", System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);
                switch (result)
                {
                    case System.Windows.Forms.DialogResult.Cancel:
                        cancel = true;
                        break;
                    case System.Windows.Forms.DialogResult.No:
                        // do nothing
                        break;
                    case System.Windows.Forms.DialogResult.Yes:
                        SaveOptions(false);
                        // A cancelled or failed save keeps the options, as Cancel does.
                        cancel = IsDirty;
                        break;
                    // Any other dialog result counts as cancel, so the caller never discards
                    // changes by accident.
                    default:
                        cancel = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Create a new options object - deleting the old one and resetting fields.
        /// </summary>
        public void NewOptions()
        {
            bool cancel = false;
            AskSaveDirtyOptions(out cancel);

            if (!cancel)
            {
                using (new WpfWaitCursor())
                {
                    // The file name is cleared first so a later save asks for a new one instead of
                    // overwriting the previous project.
                    ProjectFileName = String.Empty;
                    _exportOptions.New();
                    // The options object is reused rather than replaced, so every page must be
                    // told to re-read it.
                    this.FireAllPropertiesChanged();
                }
            }
        }

        /// <summary>
        /// Save this project's options.
        /// </summary>
        /// <param name="showFileSaveDialog">
        /// True - show the filename select / save dialog box even if a project file name is already set.
        /// False - only show the filename select / save dialog box if no project file name has been set.
        /// </param>
        public void SaveOptions(bool showFileSaveDialog)
        {
            //// if desired or there is no filename open the select filename dialog
            String projectFile = _projectFileName;
            if (showFileSaveDialog || String.IsNullOrEmpty(projectFile))
            {
                SaveFileDialog fileDialog = new SaveFileDialog();
                fileDialog.FileName = _projectFileName;
                fileDialog.Filter = "JaldeBex project files (*.jaldebexprj)|*.jaldebexprj|All files (*.*)|*.*||";
                fileDialog.Title = "JaldeBex - Save Project File";

                // else we don't have a filename, just cancel.
                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    projectFile = fileDialog.FileName;
                }
                else
                {
                    // Cancelling the dialog leaves the name empty, which skips the save below.
                    projectFile = String.Empty;
                }
            }

            // if there is a filename, save!
            if (!String.IsNullOrEmpty(projectFile))
            {
                try
                {
                    using (new WpfWaitCursor())
                    {
                        // save
                        _exportOptions.Save(projectFile);
                        // set project file now that the save was successful
                        ProjectFileName = projectFile;
                    }
                }
                catch (ViewModelException ex)
                {
                    MessageBox.Show(String.Format("Error saving project file : {0}", ex.Message), MainWindow.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Present the user with a 'File Open' dialog box and give them the option of loading another project file.
        /// </summary>
        public void LoadOptions()
        {
            bool cancel = false;
            AskSaveDirtyOptions(out cancel);

            if (!cancel)
            {
                 OpenFileDialog fileDialog = new OpenFileDialog();
                fileDialog.FileName = _projectFileName;
                fileDialog.Filter = "JaldeBex project files (*.jaldebexprj)|*.jaldebexprj|All files (*.*)|*.*||";
                fileDialog.Title = "JaldeBex - Open Project File";

                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        using (new WpfWaitCursor())
                        {
                            _exportOptions.Load(fileDialog.FileName);
                            // The name is changed only after a successful load, for the same
                            // reason.
                            ProjectFileName = fileDialog.FileName;

                            this.FireAllPropertiesChanged();
                        }
                    }
                    catch (ViewModelException ex)
                    {
                        MessageBox.Show(String.Format("Error loading project file : {0}", ex.Message), MainWindow.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }

        public void GotoFAQ()
        {
            System.Diagnostics.Process.Start(FAQLink);
        }

        public void GotoForums()
        {
            System.Diagnostics.Process.Start(ForumsLink);
        }

        protected override void OnFireAllPropertiesChanged()
        {
            _rightPaneWindow.FireAllPropertiesChanged();
            this.OnPropertyChanged("IsDirty");
            this.OnPropertyChanged("WindowTitle");
        }
        #endregion

        #region Private Methods

        void _exportOptions_DirtyChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged("IsDirty");
            this.OnPropertyChanged("WindowTitle");
        }

        void ExportPage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsExporting")
            {
                this.OnPropertyChanged("IsEnabled");
            }
        }

        void StartPage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LicenseLoaded")
            {
                this.OnPropertyChanged("IsEnabled");
            }
        }
        #endregion
    }
}
