/*
 * View model for a page that lists the exported symbols of one or more DLLs and lets the user
 * filter them by name prefix, sort them, and switch each symbol between exported and excluded. All
 * persistent state lives in the shared ViewModelExportOptions: its DllFileNames feed
 * LoadDllSymbols, and its ExcludedDllSymbols names are the symbols shown as disabled, which item
 * toggles and the select/clear-all commands edit. DllSymbols builds a fresh filtered and sorted
 * copy on every read, so filter and sort changes reach the view only through the DllSymbols change
 * notification. The _disableEnabledChanged flag stops Enabled changes made here from re-entering
 * the item handler.
 */
using System;
using System.Collections.Generic;
using JaldeBex.DllImport;
using System.Linq;
using System.Windows.Forms;
using System.IO;

using WpfWaitCursor = JaldeBex.Wpf.General.WpfWaitCursor;
using ViewModelBase = JaldeBex.Wpf.General.ViewModelBase;

namespace JaldeBex.Wpf.ViewModel
{
    public class DllExportsPage : ViewModelBase
    {
        #region Public methods

        public DllExportsPage(ViewModelExportOptions exportOptions)
        {
            _exportOptions = exportOptions;
            // A change to the DLL set reloads the whole symbol list from disk.
            _exportOptions.DllFilesChanged += _exportOptions_DllFilesChanged;
        }

        #endregion // Public methods


        #region Public properties

        /// <summary>
        /// Maps the ExportAllSymbols flag onto the radio-button indices of ExportSelectionTypes: 0
        /// means export all, 1 means export only the checked symbols.
        /// </summary>
        public int ExportSelectionType
        {
            get { return _exportOptions.ExportAllSymbols ? (int)ExportSelectionTypes.ExportAll : (int)ExportSelectionTypes.ExportSelected; }
            set
            {
                if (ExportSelectionType != value)
                {
                    switch ((ExportSelectionTypes)value)
                    {
                        case ExportSelectionTypes.ExportAll:
                            _exportOptions.ExportAllSymbols = true;
                            break;
                        case ExportSelectionTypes.ExportSelected:
                            _exportOptions.ExportAllSymbols = false;
                            break;
                    }
                    OnPropertyChanged("ExportSelectionType");
                    // The list view's enabled state is derived from this value, so it is announced
                    // as well.
                    OnPropertyChanged("DllSymbolsListViewEnabled");
                }
            }
        }

        public bool DllSymbolsListViewEnabled
        {
            get { return ExportSelectionType == (int)ExportSelectionTypes.ExportSelected; }
        }

        /// <summary>
        /// Each read returns a new list, so callers can't reorder _dllSymbols through it. The
        /// filter is a case-sensitive, culture-sensitive prefix match against FunctionName: "Get"
        /// keeps "GetValue" but drops "getValue" and "Ge".
        /// </summary>
        public IList<DllExportsListViewItem> DllSymbols
        {
            get
            {
                List<DllExportsListViewItem> result = null;
                if (String.IsNullOrEmpty(_filter))
                {
                    result = new List<DllExportsListViewItem>(_dllSymbols);
                }
                else
                {
                    result = new List<DllExportsListViewItem>();
                    // The full symbol count is an upper bound on the number of matches, so
                    // AddRange never has to grow the list.
                    result.Capacity = _dllSymbols.Count;
                    var filteredResults = _dllSymbols.Where(
                        dllSymbol =>
                        {
                            return String.Compare(_filter, 0, dllSymbol.FunctionName, 0, _filter.Length) == 0;
                        }
                    );
                    result.AddRange(filteredResults);
                }
                // Sorting happens on this copy, so _dllSymbols keeps its load order.
                Sort(result);
                return result;
            }
        }

        public string Filter
        {
            get { return _filter; }
            set
            {
                if (value != _filter)
                {
                    _filter = value;
                    // Without this, rows selected under the old filter could end up hidden but
                    // still selected, and EnabledChanged, which walks all of _dllSymbols, would
                    // keep toggling them.
                    ClearSelection();
                    OnPropertyChanged("Filter");
                    OnDllSymbolsChanged();
                }
            }
        }

        /// <summary>
        /// SetAllSelected works through DllSymbols, so only rows matching the current filter are
        /// enabled.
        /// </summary>
        public void SelectAll()
        {
            using (new WpfWaitCursor())
            {
                SetAllSelected(true);
            }
        }

        /// <summary>
        /// Like SelectAll, this affects only rows that match the current filter.
        /// </summary>
        public void ClearAll()
        {
            using (new WpfWaitCursor())
            {
                SetAllSelected(false);
            }
        }

        /// <summary>
        /// Here "selected" means Enabled, as Sort uses it. Repeated calls alternate between
        /// enabled-first and disabled-first; coming from no sort or a name sort, the order starts
        /// with enabled first.
        /// </summary>
        public void SortBySelected()
        {
            switch (_sortType)
            {
                case DllExportsListSortType.SortBySelected:
                    _sortType = DllExportsListSortType.SortByDeselected;
                    break;
                case DllExportsListSortType.SortByDeselected:
                    _sortType = DllExportsListSortType.SortBySelected;
                    break;
                default:
                    _sortType = DllExportsListSortType.SortBySelected;
                    break;
            }
            OnDllSymbolsChanged();
        }

        /// <summary>
        /// Repeated calls alternate between ascending and descending; coming from any other sort,
        /// the order starts ascending.
        /// </summary>
        public void SortByName()
        {
            switch (_sortType)
            {
                case DllExportsListSortType.SortByNameAscending:
                    _sortType = DllExportsListSortType.SortByNameDescending;
                    break;
                case DllExportsListSortType.SortByNameDescending:
                    _sortType = DllExportsListSortType.SortByNameAscending;
                    break;
                default:
                    _sortType = DllExportsListSortType.SortByNameAscending;
                    break;
            }
            OnDllSymbolsChanged();
        }
        #endregion // Public properties

        #region Event handlers

        /// <summary>
        /// Use this method to signal all the properties have changed. It's usually called when
        /// a different dll has been loaded, in which case all the properties need to be updated.
        /// </summary>
        protected override void OnFireAllPropertiesChanged()
        {
            OnPropertyChanged("ExportSelectionType");
            OnPropertyChanged("DllSymbolsListViewEnabled");
            // The field is set directly, bypassing the Filter setter and its ClearSelection,
            // because the reload below replaces every item anyway.
            _filter = string.Empty;
            OnPropertyChanged("Filter");
            // A freshly loaded list is shown unsorted, in load order.
            _sortType = DllExportsListSortType.SortNone;
            LoadDllSymbols();
        }

        private void _exportOptions_DllFilesChanged(object sender, EventArgs e)
        {
            LoadDllSymbols();
        }

        #endregion // Event handlers


        #region Private methods

        /// <summary>
        /// Builds one item per exported symbol across all DLL files. An item starts disabled when
        /// its name is already in ExcludedDllSymbols. A file that raises DllImportException is
        /// reported and skipped while the other files still load; any other exception type
        /// propagates. _dllSymbols is replaced only after every file has been read.
        /// </summary>
        private void LoadDllSymbols()
        {
            var result = new List<DllExportsListViewItem>();

            var excluded = _exportOptions.ExcludedDllSymbols;
            foreach (var dllFile in _exportOptions.DllFileNames)
            {
                try
                {
                    var symbols = DllSymbolImporter.ImportSymbols(dllFile);
                    // Capacity grows by each file's symbol count, so the adds below don't
                    // reallocate item by item.
                    result.Capacity += symbols.Count;
                    foreach (var symbol in symbols)
                    {
                        var enabled = !excluded.Contains(symbol.SymbolName);
                        var item = new DllExportsListViewItem(symbol, enabled);
                        item.EnabledChanged += DllExportsListViewItem_EnabledChanged;
                        result.Add(item);
                    }
                }
                catch (DllImportException ex)
                {
                    MessageBox.Show(
                        String.Format("An error occured loading {0} - {1}", Path.GetFileName(dllFile), ex.Message),
                        MainWindow.ApplicationName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
            }

            _dllSymbols = result;
            OnDllSymbolsChanged();
        }

        /// <summary>
        /// Keeps ExcludedDllSymbols in step when a row's Enabled changes. If the changed row is
        /// itself selected, its new state is copied to every other selected row. For example, with
        /// three rows selected and all enabled, unchecking one disables the other two and adds all
        /// three names. Setting dllSymbol.Enabled raises this event again, and the flag makes that
        /// nested call return at once. Items not in the current _dllSymbols are ignored.
        /// </summary>
        private void DllExportsListViewItem_EnabledChanged(object sender, EventArgs e)
        {
            if (_disableEnabledChanged)
            {
                return;
            }
            _disableEnabledChanged = true;
            try
            {
                var excludedSymbols = _exportOptions.ExcludedDllSymbols;
                var item = sender as DllExportsListViewItem;
                if (item != null && _dllSymbols.Contains(item))
                {
                    // If item is selected, then it's a multi selection.
                    if (item.Selected)
                    {
                        // Apply this change to all selected symbols.
                        foreach (var dllSymbol in _dllSymbols)
                        {
                            // A selected symbol already in the new state is left alone, so
                            // each name is excluded once.
                            if (Object.ReferenceEquals(item, dllSymbol) ||
                                !dllSymbol.Selected || dllSymbol.Enabled == item.Enabled)
                            {
                                continue;
                            }
                            dllSymbol.Enabled = item.Enabled;
                            if (dllSymbol.Enabled)
                            {
                                excludedSymbols.Remove(dllSymbol.Symbol.SymbolName);
                            }
                            else
                            {
                                excludedSymbols.Add(dllSymbol.Symbol.SymbolName);
                            }
                        }
                    }
                    if (item.Enabled)
                    {
                        excludedSymbols.Remove(item.Symbol.SymbolName);
                    }
                    else
                    {
                        excludedSymbols.Add(item.Symbol.SymbolName);
                    }
                    // Marks the options as changed so that the exclusion edits count as unsaved
                    // changes.
                    _exportOptions.SetDirty();
                }
            }
            finally
            {
                _disableEnabledChanged = false;
            }
        }

        /// <summary>
        /// Select-all enables every visible row and removes its name from the exclusions. Clear-all
        /// disables each visible row whose name is not yet excluded and adds that name. Names of
        /// rows hidden by the filter keep their state. The flag suppresses the per-item handler, so
        /// the exclusion list is written back once at the end. Distinct is required because
        /// ToDictionary throws on a repeated key.
        /// </summary>
        private void SetAllSelected(bool selected)
        {
            _disableEnabledChanged = true;
            try
            {
                // Converting to a dictionary drops duplicate names, as a project file may repeat
                // one.
                var excludedSymbols = _exportOptions.ExcludedDllSymbols.Distinct().ToDictionary(x => x, x => true);
                foreach (var item in this.DllSymbols)
                {
                    if (selected)
                    {
                        item.Enabled = true;
                        if (excludedSymbols.ContainsKey(item.Symbol.SymbolName))
                        {
                            excludedSymbols.Remove(item.Symbol.SymbolName);
                        }
                    }
                    else
                    {
                        if (!excludedSymbols.ContainsKey(item.Symbol.SymbolName))
                        {
                            item.Enabled = false;
                            excludedSymbols.Add(item.Symbol.SymbolName, true);
                        }
                    }
                }
                _exportOptions.ExcludedDllSymbols = excludedSymbols.Keys.ToList();
            }
            finally
            {
                _disableEnabledChanged = false;
            }
        }

        /// <summary>
        /// Reorders the list in place according to _sortType; SortNone leaves it untouched. The
        /// enabled/disabled partition keeps each group's existing relative order, because Where
        /// preserves sequence. The name sorts are stable and use the default culture-sensitive
        /// string comparison.
        /// </summary>
        private void Sort(List<DllExportsListViewItem> items)
        {
            if (_sortType != DllExportsListSortType.SortNone)
            {
                var result = new List<DllExportsListViewItem>();
                if (_sortType == DllExportsListSortType.SortBySelected ||
                    _sortType == DllExportsListSortType.SortByDeselected)
                {
                    var selected = items.Where(x => x.Enabled);
                    var deSelected = items.Where(x => !x.Enabled);
                    if (_sortType == DllExportsListSortType.SortBySelected)
                    {
                        result.AddRange(selected);
                        result.AddRange(deSelected);
                    }
                    else
                    {
                        result.AddRange(deSelected);
                        result.AddRange(selected);
                    }
                }
                else if (_sortType == DllExportsListSortType.SortByNameAscending)
                {
                    result.AddRange(items.OrderBy(x => x.FunctionName));
                }
                else if (_sortType == DllExportsListSortType.SortByNameDescending)
                {
                    result.AddRange(items.OrderByDescending(x => x.FunctionName));
                }
                // The Where and OrderBy queries are lazy over items, so they must be fully copied
                // into result before items is cleared, or they would yield nothing.
                items.Clear();
                items.AddRange(result);
            }
        }

        private void ClearSelection()
        {
            // This clears every loaded item, including rows the current filter hides.
            foreach (var dllSymbol in _dllSymbols)
            {
                dllSymbol.Selected = false;
            }
        }

        private void OnDllSymbolsChanged()
        {
            OnPropertyChanged("DllSymbols");
        }

        #endregion // Private methods


        #region Private types

        /// <summary>
        /// These values are the radio-button indices exposed by ExportSelectionType.
        /// </summary>
        private enum ExportSelectionTypes
        {
            ExportAll = 0,
            ExportSelected = 1
        }

        /// <summary>
        /// SortNone is the default value of _sortType and keeps load order.
        /// </summary>
        private enum DllExportsListSortType
        {
            SortNone,
            SortBySelected,
            SortByDeselected,
            SortByNameAscending,
            SortByNameDescending
        }

        #endregion // Private types


        #region Private data

        private ViewModelExportOptions _exportOptions;
        /// <summary>
        /// Every symbol from every DLL, in load order; it is replaced as a whole on each load and
        /// never filtered.
        /// </summary>
        private List<DllExportsListViewItem> _dllSymbols = new List<DllExportsListViewItem>();
        /// <summary>
        /// True while this class itself is changing item Enabled values, so that EnabledChanged
        /// ignores those changes.
        /// </summary>
        private bool _disableEnabledChanged;
        /// <summary>
        /// Starts as null; DllSymbols treats null the same as empty, as no filter.
        /// </summary>
        private string _filter;
        private DllExportsListSortType _sortType;

        #endregion // Private data
    }
}
