/*
 * Export first selects the first output tab and makes sure the page's message-text event is
 * subscribed, then asks the ExportPage view model to export. Whenever the messages change, the
 * caret in the messages box is moved to the end of the text. The browse button and the file-path
 * box forward to the same view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using JaldeBex.Wpf.ViewModel;

namespace JaldeBexGuiWpf {
    /// <summary>
    /// Interaction logic for ExportUserControl.xaml
    /// </summary>
    public partial class ExportUserControl : UserControl {
       
        public ExportUserControl() {
            InitializeComponent();
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e) {
            var page = (DataContext as ExportPage);
            if (page != null) {
                // The handler is removed before being added so that repeated exports leave exactly
                // one subscription; without the removal, each click would add another handler.
                page.MessagesTextChanged -= page_MessagesTextChanged;
                page.MessagesTextChanged += page_MessagesTextChanged;
                OutputTabControl.SelectedIndex = 0;
                page.Export();
            }
        }

        private void page_MessagesTextChanged(object sender, EventArgs e) {
            // Clears any selection and puts the caret after the last character of the messages
            // text.
            MessagesTextBox.SelectionLength = 0;
            MessagesTextBox.SelectionStart = MessagesTextBox.Text.Length;
        }

        private void FilePathBrowseButton_Click(object sender, RoutedEventArgs e) {
            var page = (DataContext as ExportPage);
            if (page != null) {
                page.BrowseForExportFilePath();
            }
        }

        private void FilePathTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            BindingOperations.GetBindingExpressionBase(FilePathTextBox, TextBox.TextProperty).UpdateSource();
        }
    }
}
