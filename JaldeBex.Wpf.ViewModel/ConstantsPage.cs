/*
 * Exposes the constant-export settings of a shared ViewModelExportOptions to the view. It offers
 * an integer choice between exporting all constants or only a named list, and that list as
 * newline-separated text. Setters write straight through to the options object and raise change
 * notifications only when the stored value actually changes.
 */
using System;
using System.Linq;
using JaldeBex.Wpf.General;

namespace JaldeBex.Wpf.ViewModel
{
    public class ConstantsPage : ViewModelBase
    {
        private ViewModelExportOptions _exportOptions;

        /// <summary>
        /// Values are the integer indices that ExportType reads and writes: 0 for all constants, 1
        /// for the specified list.
        /// </summary>
        private enum ConstantExportTypes
        {
            ExportAll = 0,
            ExportSpecified = 1
        };

        public ConstantsPage(ViewModelExportOptions exportOptions)
        {
            _exportOptions = exportOptions;
        }

        /// <summary>
        /// True only in specified-list mode, so the list text box is editable only when its
        /// contents are used.
        /// </summary>
        public bool ConstantsTextBoxEnabled
        {
            get { return !_exportOptions.ExportAllConstants; }
        }

        public int ExportType
        {
            get { return _exportOptions.ExportAllConstants ? (int)ConstantExportTypes.ExportAll : (int)ConstantExportTypes.ExportSpecified; }
            set
            {
                // Any value other than 0 counts as specified-list mode, so both 1 and 5 set
                // ExportAllConstants to false.
                bool allConstants = (value == (int)ConstantExportTypes.ExportAll);

                if (allConstants != _exportOptions.ExportAllConstants)
                {
                    _exportOptions.ExportAllConstants = allConstants;
                    OnPropertyChanged("ExportType");
                    // ConstantsTextBoxEnabled is derived from the same flag, so it is re-announced
                    // with ExportType.
                    OnPropertyChanged("ConstantsTextBoxEnabled");
                }
            }
        }

        public string SpecifiedConstants
        {
            get { return String.Join(Environment.NewLine, _exportOptions.SpecifiedConstants); }
            set
            {
                // Blank lines are dropped, so text with A, an empty line and B yields two entries.
                // A null value throws here.
                string[] newValue = value.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                // An edit that only adds blank lines produces the same list, so nothing is stored
                // or raised.
                if (!StringListComparer.AreEqual(newValue, _exportOptions.SpecifiedConstants, false))
                {
                    _exportOptions.SpecifiedConstants = newValue;
                    OnPropertyChanged("SpecifiedConstants");
                }
            }
        }

        protected override void OnFireAllPropertiesChanged()
        {
            OnPropertyChanged("ExportType");
            OnPropertyChanged("ConstantsTextBoxEnabled");
            OnPropertyChanged("SpecifiedConstants");
        }
    }
}
