/*
 * Code-behind for a page listing DLL paths that passes button clicks, Delete key presses and
 * dropped files to the DllFilePathsPage held in DataContext. Each handler looks up that view model
 * again, so nothing is stored here. A handler does nothing while DataContext is null or of another
 * type. Drags over the list accept only ".dll" files.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JaldeBex.Wpf.ViewModel;

namespace JaldeBexGuiWpf
{
    /// <summary>
    /// Interaction logic for DllFilenamesPageUserControl.xaml
    /// </summary>
    public partial class DllFilenamesPageUserControl : UserControl
    {
        public DllFilenamesPageUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Public entry for DLL paths gathered elsewhere. The paths are passed on unchanged, and
        /// nothing happens when no DllFilePathsPage is bound.
        /// </summary>
        public void AddDllFiles(string[] dllFiles)
        {
            DllFilePathsPage dllFilenamesPage = DataContext as DllFilePathsPage;
            if (dllFilenamesPage != null)
            {
                dllFilenamesPage.AddDllFiles(dllFiles);
            }
        }

        private void AddDllButton_Click(object sender, RoutedEventArgs e)
        {
            DllFilePathsPage dllFilenamesPage = DataContext as DllFilePathsPage;
            if (dllFilenamesPage != null)
            {
                dllFilenamesPage.AddDllFile();
                // Marking the click handled stops it from bubbling to parent elements.
                e.Handled = true;
            }
        }

        private void RemoveDllButton_Click(object sender, RoutedEventArgs e)
        {
            DllFilePathsPage dllFilenamesPage = DataContext as DllFilePathsPage;
            if (dllFilenamesPage != null)
            {
                dllFilenamesPage.RemoveSelectedDllFile();
                e.Handled = true;
            }
        }

        private void ListView_DragEnter(object sender, DragEventArgs e)
        {
            DragHelper.HandleDragEnter(e, ".dll");
            e.Handled = true;
        }

        private void ListView_DragOver(object sender, DragEventArgs e)
        {
            // DragOver repeats the DragEnter check because WPF asks for the allowed effects again
            // on every drag move.
            DragHelper.HandleDragEnter(e, ".dll");
            e.Handled = true;
        }

        private void ListView_Drop(object sender, DragEventArgs e)
        {
            string[] droppedFiles = DragHelper.GetDroppedFiles(e, ".dll");
            if (droppedFiles != null && droppedFiles.Length > 0)
            {
                DllFilePathsPage dllFilenamesPage = DataContext as DllFilePathsPage;
                if (dllFilenamesPage != null)
                {
                    dllFilenamesPage.AddDllFiles(droppedFiles);
                    // Handled is set only after files were added, so a drop with no ".dll" files
                    // keeps bubbling up to the containing window.
                    e.Handled = true;
                }
            }
        }

        private void ListView_KeyDown(object sender, KeyEventArgs e)
        {
            DllFilePathsPage dllFilenamesPage = DataContext as DllFilePathsPage;
            if (dllFilenamesPage != null)
            {
                // Delete follows the Remove button's enabled state, so the key cannot remove
                // anything the button could not.
                if (dllFilenamesPage.RemoveDllButtonEnabled &&
                    e.Key == Key.Delete)
                {
                    dllFilenamesPage.RemoveSelectedDllFile();
                    e.Handled = true;
                }
            }
        }
    }
}
