using System;
using System.Windows;
using System.Windows.Controls;

namespace JaldeBexGuiWpf {
    /// <summary>
    /// Defines the control showing the right-pane
    /// </summary>
    public partial class RightPaneViewUserControl : UserControl {
        /// <summary>
        /// Defines the property that allows the setting of the visibility
        /// of the start-page
        /// </summary>
        public static readonly DependencyProperty StartPageVisibleProperty =
            DependencyProperty.Register("StartPageVisible", typeof(bool), typeof(RightPaneViewUserControl),
                                        new PropertyMetadata(true, OnStartPageVisibleChanged));

        /// <summary>
        /// Defines the property that allows the setting of the visibility
        /// of the header-file page.
        /// </summary>
        public static readonly DependencyProperty HeaderPageVisibleProperty =
            DependencyProperty.Register("HeaderPageVisible", typeof(bool), typeof(RightPaneViewUserControl),
                                        new PropertyMetadata(false, OnHeaderPageVisibleChanged));

        /// <summary>
        /// Defines the property that allows the setting of the visibility
        /// of the dllfilenames page.
        /// </summary>
        public static readonly DependencyProperty DllFilenamesPageVisibleProperty =
            DependencyProperty.Register("DllFilenamesPageVisible", typeof(bool), typeof(RightPaneViewUserControl),
                                        new PropertyMetadata(false, OnDllFilenamesPageVisibleChanged));

        /// <summary>
        /// Defines the property that allows the setting of the visibility
        /// of the directories page.
        /// </summary>
        public static readonly DependencyProperty DirectoriesPageVisibleProperty =
            DependencyProperty.Register("DirectoriesPageVisible", typeof(bool), typeof(RightPaneViewUserControl),
                                        new PropertyMetadata(false, OnDirectoriesPageVisibleChanged));

        /// <summary>
        /// Defines the property that allows the setting of the visibility
        /// of the dll-symbols page.
        /// </summary>
        public static readonly DependencyProperty DllSymbolsPageVisibleProperty =
            DependencyProperty.Register("DllSymbolsPageVisible", typeof(bool), typeof(RightPaneViewUserControl),
                                        new PropertyMetadata(false, OnDllSymbolsPageVisibleChanged));

        /// <summary>
        /// Defines the property that allows the setting of the visibility
        /// of the enumrations page.
        /// </summary>
        public static readonly DependencyProperty EnumsPageVisibleProperty =
            DependencyProperty.Register("EnumsPageVisible", typeof(bool), typeof(RightPaneViewUserControl),
                                        new PropertyMetadata(false, OnEnumsPageVisibleChanged));

        /// <summary>
        /// Defines the property that allows the setting of the visibility
        /// of the constants page.
        /// </summary>
        public static readonly DependencyProperty ConstantsPageVisibleProperty =
            DependencyProperty.Register("ConstantsPageVisible", typeof(bool), typeof(RightPaneViewUserControl),
                                        new PropertyMetadata(false, OnConstantsPageVisibleChanged));

        /// <summary>
        /// Defines the property that allows the setting of the visibility
        /// of the options page.
        /// </summary>
        public static readonly DependencyProperty OptionsPageVisibleProperty =
            DependencyProperty.Register("OptionsPageVisible", typeof(bool), typeof(RightPaneViewUserControl),
                                        new PropertyMetadata(false, OnOptionsPageVisibleChanged));

        /// <summary>
        /// Defines the property that allows the setting of the visibility
        /// of the export page.
        /// </summary>
        public static readonly DependencyProperty ExportPageVisibleProperty =
            DependencyProperty.Register("ExportPageVisible", typeof(bool), typeof(RightPaneViewUserControl),
                                        new PropertyMetadata(false, OnExportPageVisibleChanged));

        /// <summary>
        /// Each animator drives one child page; all stay null until Loaded, so a visibility change
        /// before that would throw.
        /// </summary>
        private ControlVisibilityAnimator _constantsPageVisibilityAnimator;
        private ControlVisibilityAnimator _directoriesPageVisibilityAnimator;
        private ControlVisibilityAnimator _dllFilenamesVisibilityAnimator;
        private ControlVisibilityAnimator _dllSymbolsPageVisibilityAnimator;
        private ControlVisibilityAnimator _enumsPageVisibilityAnimator;
        private ControlVisibilityAnimator _exportPageVisibilityAnimator;
        private ControlVisibilityAnimator _headerFileVisibilityAnimator;
        private ControlVisibilityAnimator _optionsPageVisibilityAnimator;

        private ControlVisibilityAnimator _startPageVisibilityAnimator;

        /// <summary>
        /// Initializes a new instance of the RightPaneViewUserControl.
        /// </summary>
        public RightPaneViewUserControl() {
            InitializeComponent();
            // A page property may be set before Loaded, so the animators are made here too.
            RightPaneViewUserControl_Loaded(this, null);
        }

        /// <summary>
        /// Gets the visibility of the start page
        /// </summary>
        /// <value>
        /// True if on, otherwise false;
        /// </value>
        public Boolean StartPageVisible {
            get { return (Boolean) GetValue(StartPageVisibleProperty); }
            set { SetValue(StartPageVisibleProperty, value); }
        }

        /// <summary>
        /// Gets the visibility of the header-file page.
        /// </summary>
        /// <value>
        /// True if on, otherwise false.
        /// </value>
        public Boolean HeaderPageVisible {
            get { return (Boolean) GetValue(HeaderPageVisibleProperty); }
            set { SetValue(HeaderPageVisibleProperty, value); }
        }

        /// <summary>
        /// Gets the visibility of the dllfilenames page.
        /// </summary>
        /// <value>
        /// True if on, otherwise false.
        /// </value>
        public Boolean DllFilenamesPageVisible {
            get { return (Boolean) GetValue(DllFilenamesPageVisibleProperty); }
            set { SetValue(DllFilenamesPageVisibleProperty, value); }
        }

        /// <summary>
        /// Gets the visibility of the directories page.
        /// </summary>
        /// <value>
        /// True if on, otherwise false
        /// </value>
        public Boolean DirectoriesPageVisible {
            get { return (Boolean) GetValue(DirectoriesPageVisibleProperty); }
            set { SetValue(DirectoriesPageVisibleProperty, value); }
        }

        /// <summary>
        /// Gets the visibility of the dll-symbols page.
        /// </summary>
        /// <value>
        /// True if on, otherwise false
        /// </value>
        public Boolean DllSymbolsPageVisible {
            get { return (Boolean) GetValue(DllSymbolsPageVisibleProperty); }
            set { SetValue(DllSymbolsPageVisibleProperty, value); }
        }

        /// <summary>
        /// Gets the visibility of the enums page.
        /// </summary>
        /// <value>
        /// True if on, otherwise false
        /// </value>
        public Boolean EnumsPageVisible {
            get { return (Boolean) GetValue(EnumsPageVisibleProperty); }
            set { SetValue(EnumsPageVisibleProperty, value); }
        }

        /// <summary>
        /// Gets the visibility of the constants page.
        /// </summary>
        /// <value>
        /// True if on, otherwise false
        /// </value>
        public Boolean ConstantsPageVisible {
            get { return (Boolean) GetValue(ConstantsPageVisibleProperty); }
            set { SetValue(ConstantsPageVisibleProperty, value); }
        }

        /// <summary>
        /// Gets the visibility of the options page
        /// </summary>
        /// <value>
        /// True if on, otherwise false.
        /// </value>
        public Boolean OptionsPageVisible {
            get { return (Boolean) GetValue(OptionsPageVisibleProperty); }
            set { SetValue(OptionsPageVisibleProperty, value); }
        }

        /// <summary>
        /// Gets the visibility of the export page.
        /// </summary>
        /// <value>
        /// True if on, otherwise false.
        /// </value>
        public Boolean ExportPageVisible {
            get { return (Boolean) GetValue(ExportPageVisibleProperty); }
            set { SetValue(ExportPageVisibleProperty, value); }
        }

        /// <summary>
        /// Allows the passing of a series of dropped .h files to be added to
        /// the list of header files.
        /// </summary>
        /// <param name="headerFiles">
        /// Defines an array of .h files to add to the list header files.
        /// </param>
        public void AddHeaderFiles(String[] headerFiles) {
            HeaderFileControl.AddHeaderFiles(headerFiles);
        }

        /// <summary>
        /// Allows the passing of a series of dll files to add to the dll filenames
        /// page.
        /// </summary>
        /// <param name="dllFiles">Defines an array of dll filenames to add to the
        /// dll filenames collection.
        /// </param>
        public void AddDllFiles(String[] dllFiles) {
            DllFilenamesPageControl.AddDllFiles(dllFiles);
        }

        private void RightPaneViewUserControl_Loaded(object sender, RoutedEventArgs e) {
            // Animators are built once the named child pages exist: in the constructor after
            // InitializeComponent, and again in Loaded.
            _startPageVisibilityAnimator = new ControlVisibilityAnimator(this, StartPageControl);
            _headerFileVisibilityAnimator = new ControlVisibilityAnimator(this, HeaderFileControl);
            _dllFilenamesVisibilityAnimator = new ControlVisibilityAnimator(this, DllFilenamesPageControl);
            _directoriesPageVisibilityAnimator = new ControlVisibilityAnimator(this, DirectoriesPageControl);
            _dllSymbolsPageVisibilityAnimator = new ControlVisibilityAnimator(this, DllSymbolsPageControl);
            _enumsPageVisibilityAnimator = new ControlVisibilityAnimator(this, EnumsPageControl);
            _constantsPageVisibilityAnimator = new ControlVisibilityAnimator(this, ConstantsPageControl);
            _optionsPageVisibilityAnimator = new ControlVisibilityAnimator(this, OptionsPageControl);
            _exportPageVisibilityAnimator = new ControlVisibilityAnimator(this, ExportPageControl);
        }

        /// <summary>
        /// Called only when the value actually changes, so setting the same value twice does not
        /// rerun the animation.
        /// </summary>
        private static void OnStartPageVisibleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            RightPaneViewUserControl c = obj as RightPaneViewUserControl;
            if (c != null) {
                // True shows the start page and false hides it; hiding one page does not show
                // another, so callers must switch the pair themselves.
                if ((Boolean) args.NewValue) {
                    c._startPageVisibilityAnimator.Show();
                }
                else {
                    c._startPageVisibilityAnimator.Hide();
                }
            }
        }

        /// <summary>
        /// Same show-or-hide pattern as the start page, applied to the header-file page.
        /// </summary>
        private static void OnHeaderPageVisibleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            RightPaneViewUserControl c = obj as RightPaneViewUserControl;
            if (c != null) {
                if ((Boolean) args.NewValue) {
                    c._headerFileVisibilityAnimator.Show();
                }
                else {
                    c._headerFileVisibilityAnimator.Hide();
                }
            }
        }

        /// <summary>
        /// Same show-or-hide pattern, applied to the dll filenames page.
        /// </summary>
        private static void OnDllFilenamesPageVisibleChanged(DependencyObject obj,
                                                             DependencyPropertyChangedEventArgs args) {
            RightPaneViewUserControl c = obj as RightPaneViewUserControl;
            if (c != null) {
                if ((Boolean) args.NewValue) {
                    c._dllFilenamesVisibilityAnimator.Show();
                }
                else {
                    c._dllFilenamesVisibilityAnimator.Hide();
                }
            }
        }

        /// <summary>
        /// Same show-or-hide pattern, applied to the directories page.
        /// </summary>
        private static void OnDirectoriesPageVisibleChanged(DependencyObject obj,
                                                            DependencyPropertyChangedEventArgs args) {
            RightPaneViewUserControl c = obj as RightPaneViewUserControl;
            if (c != null) {
                if ((Boolean) args.NewValue) {
                    c._directoriesPageVisibilityAnimator.Show();
                }
                else {
                    c._directoriesPageVisibilityAnimator.Hide();
                }
            }
        }

        /// <summary>
        /// Same show-or-hide pattern, applied to the dll-symbols page.
        /// </summary>
        private static void OnDllSymbolsPageVisibleChanged(DependencyObject obj,
                                                           DependencyPropertyChangedEventArgs args) {
            RightPaneViewUserControl c = obj as RightPaneViewUserControl;
            if (c != null) {
                if ((Boolean) args.NewValue) {
                    c._dllSymbolsPageVisibilityAnimator.Show();
                }
                else {
                    c._dllSymbolsPageVisibilityAnimator.Hide();
                }
            }
        }

        /// <summary>
        /// Same show-or-hide pattern, applied to the enums page.
        /// </summary>
        private static void OnEnumsPageVisibleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            RightPaneViewUserControl c = obj as RightPaneViewUserControl;
            if (c != null) {
                if ((Boolean) args.NewValue) {
                    c._enumsPageVisibilityAnimator.Show();
                }
                else {
                    c._enumsPageVisibilityAnimator.Hide();
                }
            }
        }

        /// <summary>
        /// Same show-or-hide pattern, applied to the constants page.
        /// </summary>
        private static void OnConstantsPageVisibleChanged(DependencyObject obj,
                                                          DependencyPropertyChangedEventArgs args) {
            RightPaneViewUserControl c = obj as RightPaneViewUserControl;
            if (c != null) {
                if ((Boolean) args.NewValue) {
                    c._constantsPageVisibilityAnimator.Show();
                }
                else {
                    c._constantsPageVisibilityAnimator.Hide();
                }
            }
        }

        /// <summary>
        /// Same show-or-hide pattern, applied to the options page.
        /// </summary>
        private static void OnOptionsPageVisibleChanged(DependencyObject obj,
                                                        DependencyPropertyChangedEventArgs args) {
            RightPaneViewUserControl c = obj as RightPaneViewUserControl;
            if (c != null) {
                if ((Boolean) args.NewValue) {
                    c._optionsPageVisibilityAnimator.Show();
                }
                else {
                    c._optionsPageVisibilityAnimator.Hide();
                }
            }
        }

        /// <summary>
        /// Same show-or-hide pattern, applied to the export page.
        /// </summary>
        private static void OnExportPageVisibleChanged(DependencyObject obj,
                                                       DependencyPropertyChangedEventArgs args) {
            RightPaneViewUserControl c = obj as RightPaneViewUserControl;
            if (c != null) {
                if ((Boolean) args.NewValue) {
                    c._exportPageVisibilityAnimator.Show();
                }
                else {
                    c._exportPageVisibilityAnimator.Hide();
                }
            }
        }
    }
}
