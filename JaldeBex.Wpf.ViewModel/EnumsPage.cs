/*
 * View model for choosing whether every enum is exported or only the used ones plus a typed list
 * of names. It reads and writes ViewModelExportOptions directly and keeps no state of its own, so
 * OnFireAllPropertiesChanged only has to re-announce each property when the options change.
 */
using System;
using System.Linq;
using JaldeBex.Wpf.General;
using System.Collections.Generic;

namespace JaldeBex.Wpf.ViewModel
{
    public class EnumsPage : ViewModelBase
    {
        #region Public methods

        public EnumsPage(ViewModelExportOptions options)
        {
            _options = options;
        }

        #endregion // Public methods


        #region Public properties

        public int EnumExportType
        {
            get { return _options.ExportAllEnums ? (int)EnumExportTypes.ExportAll : (int)EnumExportTypes.ExportOnlyUsedAndSpecified; }
            set
            {
                // Any value other than 0 counts as "only used and specified".
                var exportAllEnums = value == (int)EnumExportTypes.ExportAll;
                if (exportAllEnums != _options.ExportAllEnums)
                {
                    _options.ExportAllEnums = exportAllEnums;
                    OnPropertyChanged("EnumExportType");
                    // The text box's enabled state follows this choice, so it is announced too.
                    OnPropertyChanged("SpecifiedEnumTextBoxEnabled");
                }
            }
        }

        public string SpecifiedEnums
        {
            // Shows the names one per line.
            get { return String.Join(Environment.NewLine, _options.SpecifiedEnums.ToArray()); }
            set
            {
                // Comparing with the joined current text skips rebuilding the list when the same
                // content arrives again.
                var oldValue = SpecifiedEnums;
                if (oldValue != value)
                {
                    // Blank lines are dropped but names are not trimmed: "A", an empty line and
                    // "B" store [A, B], while " A" keeps its leading space.
                    var enumNames = value.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    var specifiedEnums = new List<string>(enumNames);
                    _options.SpecifiedEnums = specifiedEnums;
                    OnPropertyChanged("SpecifiedEnums");
                }
            }
        }

        public bool SpecifiedEnumTextBoxEnabled
        {
            get { return EnumExportType == (int)EnumExportTypes.ExportOnlyUsedAndSpecified; }
        }

        #endregion // Public properties


        #region Protected overrides

        protected override void OnFireAllPropertiesChanged()
        {
            OnPropertyChanged("EnumExportType");
            OnPropertyChanged("SpecifiedEnumTextBoxEnabled");
            OnPropertyChanged("SpecifiedEnums");
        }

        #endregion // Protected overrides


        #region Private types

        private enum EnumExportTypes
        {
            ExportAll = 0,
            /// <summary>
            /// Implicitly 1, matching the second radio-button index.
            /// </summary>
            ExportOnlyUsedAndSpecified
        }
        #endregion // Private types


        #region Private data

        private ViewModelExportOptions _options;

        #endregion // Private data
    }
}
