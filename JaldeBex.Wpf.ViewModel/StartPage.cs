using System;
using System.ComponentModel;

using JaldeBex.Wpf.General;
using JaldeBex.DllImport;

namespace JaldeBex.Wpf.ViewModel
{
    /// <summary>
    /// Screen model for the start page: loads the license state once, on a background worker, the
    /// first time its text is read.
    /// </summary>
    public class StartPage : ViewModelBase
    {
        #region Member Variables
        BackgroundWorker _worker;
        WpfWaitCursor _waitCursor;

        Nullable<bool> _isTrialLicense;
        #endregion

        #region Public Properties

        /// <summary>
        /// Text for the License label for trial and full versions
        /// </summary>
        public String TrialLicenseText
        {
            get
            {
                // if worker needed, run
                if (!_isTrialLicense.HasValue)
                {
                    _waitCursor = new WpfWaitCursor();
                    _worker = new BackgroundWorker();
                    _worker.DoWork += this._worker_DoWork;
                    _worker.RunWorkerCompleted += this._worker_RunWorkerCompleted;
                    _worker.RunWorkerAsync();
                    return "Please wait - loading license...";
                }
                if (_isTrialLicense.Value)
                {
                    return "Trial license - a message box will be presented to the user" + Environment.NewLine +
                           "whenever a method is executed in any generated interface assembly.";
                }
                else
                {
                    return "License loaded - full version.";
                }
            }
        }

        /// <summary>
        /// Gets the 'license loaded' state.  True when the license file has been loaded.
        /// If the license file is not loaded, then the other controls are turned off,
        /// so the user cannot perform any action until the license is loaded successfully.
        /// </summary>
        public bool LicenseLoaded
        {
            get
            {
                // Any finished check counts as loaded, trial or full.
                return _isTrialLicense.HasValue;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Runs on the GUI thread. Disposing the wait cursor restores the normal cursor;
        /// LicenseLoaded is raised last so the window enables only after the text is updated.
        /// </summary>
        void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OnPropertyChanged("TrialLicenseText");

            using (_waitCursor)
            {
                _waitCursor = null;
            }
            OnPropertyChanged("LicenseLoaded");
        }

        void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            _isTrialLicense = GetIsTrialVersion();
        }

        private bool GetIsTrialVersion()
        {
            bool isTrialLicense = true;
            try
            {
                isTrialLicense = JaldeBex.DllImport.DllSymbolImporter.IsTrialLicense();
            }
            catch (DllImportException)
            {
            }
            return isTrialLicense;
        }

        protected override void OnFireAllPropertiesChanged()
        {
            // as we can't unload the license we can ignore this! :)
        }
        #endregion
    }
}
