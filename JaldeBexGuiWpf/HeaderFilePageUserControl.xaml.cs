using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using JaldeBex.Wpf.ViewModel;

namespace JaldeBexGuiWpf {
    public partial class HeaderFilePageUserControl : UserControl {
        /// <summary>
        /// Initializes a new instance of the HeaderFilePageUserControl class.
        /// </summary>
        public HeaderFilePageUserControl() {
            InitializeComponent();
        }

        /// <summary>
        /// Allows the addition of header files to the header-file page.
        /// </summary>
        /// <param name="headerFiles">
        /// Defines the list of header files to add.
        /// </param>
        public void AddHeaderFiles(string[] headerFiles) {
            // Does nothing until the DataContext is a HeaderFilePage; a null or empty array is
            // ignored too.
            var page = DataContext as HeaderFilePage;
            if (page != null) {
                // if a valid array passed in
                if (headerFiles != null && headerFiles.Length > 0) {
                    // process each header file
                    foreach (var fileName in headerFiles) {
                        page.AddHeaderFile(fileName);
                    }

                    // setup focus on the header-file-textbox and put the cursor
                    // at the end.
                    HeaderFileTextBox.Focus();
                    // Putting the caret after the last character lets the user keep typing after
                    // the new path.
                    HeaderFileTextBox.Select(HeaderFileTextBox.Text.Length, 0);
                }
            }
        }

        /// <summary>
        /// The binding source is pushed on every keystroke so the page holds the typed path even if
        /// focus never leaves the box.
        /// </summary>
        private void HeaderFileTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            // update the binding source with the new path (in case they intend to
            // *not* click onto anything else).
            BindingOperations.GetBindingExpressionBase(HeaderFileTextBox, TextBox.TextProperty).UpdateSource();
            e.Handled = true;
        }

        /// <summary>
        /// Adds whatever path the page already holds, which the text-changed handler keeps in step
        /// with the box.
        /// </summary>
        private void AddHeaderFileButton_Click(object sender, RoutedEventArgs e) {
            var page = DataContext as HeaderFilePage;
            if (page != null) {
                page.AddHeaderFile();

                // setup focus on the header-file-textbox and put the cursor
                // at the end.
                HeaderFileTextBox.Focus();
                HeaderFileTextBox.Select(HeaderFileTextBox.Text.Length, 0);
                e.Handled = true;
            }
        }

        private void OnDragEnter(object sender, DragEventArgs e) {
            // Drags over the inner text box are already judged by that box, so this handler only
            // covers the rest of the page.
            if (sender != HeaderFileTextBox) {
                DragHelper.HandleDragEnter(e, ".h");
                e.Handled = true;
            }
        }

        private void OnDrop(object sender, DragEventArgs e) {
            // A null result here goes to AddHeaderFiles, which ignores it.
            string[] files = DragHelper.GetDroppedFiles(e, ".h");
            AddHeaderFiles(files);
            e.Handled = true;
        }

        private void OnHeaderFilesDropped(object sender, FilesDroppedEventArgs args) {
            AddHeaderFiles(args.Files);
            args.Handled = true;
        }
    }
}
