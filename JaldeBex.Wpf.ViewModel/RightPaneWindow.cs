/*
 * Creates and owns the page view models of the right pane, handing every options-bound page the
 * same ViewModelExportOptions instance, so a change made on one page is seen by the others through
 * that shared object. A full refresh is passed down to each of those pages in turn.
 */
using JaldeBex.Wpf.General;

namespace JaldeBex.Wpf.ViewModel
{
    public class RightPaneWindow : ViewModelBase
    {
        #region MemberVariables
        StartPage _startPage;
        HeaderFilePage _headerFilePage;
        DirectoriesPage _directoriesPage;
        DllFilePathsPage _dllsPage;
        DllExportsPage _dllExportsPage;
        EnumsPage _enumsPage;
        ConstantsPage _constantsPage;
        OptionsPage _optionsPage;
        ExportPage _exportPage;
        /// <summary>
        /// Stored here, while each page receives the same object through its constructor.
        /// </summary>
        ViewModelExportOptions _exportOptions;
        #endregion

        #region Public Methods
        public RightPaneWindow(ViewModelExportOptions exportOptions)
        {
            _exportOptions = exportOptions;
            // The start page takes no options; it tracks only the license state.
            _startPage = new StartPage();
            _headerFilePage = new HeaderFilePage(exportOptions);
            _directoriesPage = new DirectoriesPage(exportOptions);
            _dllsPage = new DllFilePathsPage(exportOptions);
            _dllExportsPage = new DllExportsPage(exportOptions);
            _enumsPage = new EnumsPage(exportOptions);
            _constantsPage = new ConstantsPage(exportOptions);
            _optionsPage = new OptionsPage(exportOptions);
            _exportPage = new ExportPage(exportOptions);
        }
        #endregion

        #region Public Properties
        public HeaderFilePage HeaderFilePage { get { return _headerFilePage; } }
        public DirectoriesPage DirectoriesPage { get { return _directoriesPage; } }
        public DllFilePathsPage DllFilesPage { get { return _dllsPage; } }
        public DllExportsPage DllExportsPage { get { return _dllExportsPage; } }
        public EnumsPage EnumsPage { get { return _enumsPage; } }
        public StartPage StartPage { get { return _startPage; } }
        public ConstantsPage ConstantsPage { get { return _constantsPage; } }
        public OptionsPage OptionsPage { get { return _optionsPage; } }
        public ExportPage ExportPage { get { return _exportPage; } }
        #endregion

        #region Protected Methods
        /// <summary>
        /// StartPage is left out because none of its values come from the options. The export page
        /// is refreshed last, and its refresh also clears the message and warning windows.
        /// </summary>
        protected override void OnFireAllPropertiesChanged()
        {
            _headerFilePage.FireAllPropertiesChanged();
            _directoriesPage.FireAllPropertiesChanged();
            _dllsPage.FireAllPropertiesChanged();
            _dllExportsPage.FireAllPropertiesChanged();
            _enumsPage.FireAllPropertiesChanged();
            _constantsPage.FireAllPropertiesChanged();
            _optionsPage.FireAllPropertiesChanged();
            _exportPage.FireAllPropertiesChanged();
        }
        #endregion
    }
}
