/*
 * Forwards user actions on the directories page to the DirectoriesPage view model held in
 * DataContext. Every handler that uses the view model does nothing when DataContext is of another
 * type. Typing in the home-directory box updates the view model on every change, a folder dropped
 * on that box becomes the home directory, paths dropped on the list are added as additional
 * directories, and the remove button or the Delete key removes the selected entry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using JaldeBex.Wpf.ViewModel;

namespace JaldeBexGuiWpf {
    /// <summary>
    /// Interaction logic for DirectoriesPageUserControl.xaml
    /// </summary>
    public partial class DirectoriesPageUserControl : UserControl {
       
        public DirectoriesPageUserControl() {
            InitializeComponent();
        }

        private void HomeDirectoryTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            // Writes the text into the bound view-model property on every change instead of
            // waiting for the binding's own trigger; the Text property must be bound in markup,
            // otherwise the lookup returns null.
            BindingOperations.GetBindingExpressionBase(this.HomeDirectoryTextBox, TextBox.TextProperty).UpdateSource();
        }
        
        private void HomeDirectoryBrowseButton_Click(object sender, RoutedEventArgs e) {
            var vm = (DataContext as JaldeBex.Wpf.ViewModel.DirectoriesPage);
            if (vm != null) {
                vm.BrowseForHomeDirectory();
            }
        }

        private void AddAdditionalDirectoryButton_Click(object sender, RoutedEventArgs e) {
            var vm = (DataContext as JaldeBex.Wpf.ViewModel.DirectoriesPage);
            if (vm != null) {
                vm.AddAdditionalDirectory();
            }
        }

        /// <summary>
        /// Only the first dropped path is used, and Directory.Exists is false for a file or a
        /// missing path, so those drops leave the home directory unchanged.
        /// </summary>
        private void HomeDirectoryTextBox_FolderDropped(object sender, FilesDroppedEventArgs args) {
            var vm = (DataContext as JaldeBex.Wpf.ViewModel.DirectoriesPage);
            if (vm != null) {
                if (System.IO.Directory.Exists(args.Files[0])) {
                    vm.HomeDirectory = args.Files[0];
                }
            }
        }

        /// <summary>
        /// DragOver and DragEnter pass the same empty-string argument to the same helper, so drop
        /// feedback is decided the same way on entry and while the pointer moves.
        /// </summary>
        private void ListView_DragOver(object sender, System.Windows.DragEventArgs e) {
            DragHelper.HandleDragEnter(e, String.Empty);
        }

        private void ListView_DragEnter(object sender, System.Windows.DragEventArgs e) {
            DragHelper.HandleDragEnter(e, String.Empty);
        }

        private void ListView_Drop(object sender, System.Windows.DragEventArgs e) {
            var vm = (DataContext as JaldeBex.Wpf.ViewModel.DirectoriesPage);
            if (vm != null) {
                // A null or empty result adds nothing; otherwise each path is passed on as given,
                // with no existence check here, leaving that to the view model.
                string[] droppedFiles = DragHelper.GetDroppedFiles(e, String.Empty);
                if (droppedFiles != null && droppedFiles.Length > 0) {
                    foreach (string file in droppedFiles) {
                        vm.AddAdditionalDirectory(file);
                    }
                }
            }
        }

        private void RemoveDirectoryButton_Click(object sender, RoutedEventArgs e) {
            var vm = (DataContext as JaldeBex.Wpf.ViewModel.DirectoriesPage);
            if (vm != null) {
                vm.RemoveSelectedAdditionalDirectory();
                // The click is marked handled only when a view model received it.
                e.Handled = true;
            }
        }

        private void ListView_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.Delete) {
                var vm = (DataContext as JaldeBex.Wpf.ViewModel.DirectoriesPage);
                if (vm != null) {
                    // Delete follows the same rule as the remove button, acting only when the
                    // button would be enabled; in the other case the key event is left unhandled
                    // and keeps routing.
                    if (vm.RemoveDirectoryButtonEnabled) {
                        vm.RemoveSelectedAdditionalDirectory();
                        e.Handled = true;
                    }
                }
            }
        }
        
    }
}
