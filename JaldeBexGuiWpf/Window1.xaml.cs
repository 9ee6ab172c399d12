/*
 * Code-behind for the main window, which sends application commands, menu clicks and close
 * requests to the MainWindow view model held in DataContext. Closing is stopped while an export
 * runs or when the unsaved-options prompt asks to cancel. Dropped files are sorted by extension:
 * ".h" files go to the header page and ".dll" files to the DLL page, and the matching radio button
 * is checked in each case.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using JaldeBex.Wpf.ViewModel;

namespace JaldeBexGuiWpf
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        public Window1()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            MainWindow mainWindow = DataContext as MainWindow;
            if (mainWindow != null)
            {
                bool cancel = false;
                // An export in progress blocks closing outright, without showing the save prompt.
                if (mainWindow.RightPaneWindow.ExportPage.IsExporting)
                {
                    cancel = true;
                }
                else
                {
                    // AskSaveDirtyOptions sets cancel through the out argument when closing should
                    // be stopped.
                    mainWindow.AskSaveDirtyOptions(out cancel);
                }

                // e.Cancel is only ever set to true here and never reset to false, so a cancel set
                // by another Closing handler is not undone.
                if (cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        private void ApplicationCommands_New_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindow mainWindow = DataContext as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.NewOptions();
            }
        }

        private void ApplicationCommands_Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindow mainWindow = DataContext as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.LoadOptions();
            }
        }

        private void ApplicationCommands_Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindow mainWindow = DataContext as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.SaveOptions(false);
            }
        }

        private void ApplicationCommands_SaveAs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindow mainWindow = DataContext as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.SaveOptions(true);
            }
        }

        /// <summary>
        /// Close raises Window_Closing, so Exit goes through the same export and unsaved-options
        /// checks as any other way of closing the window.
        /// </summary>
        private void ApplicationCommands_Exit_Executed(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_DragEnter(object sender, DragEventArgs e)
        {
            // Header files are tried first, and the DLL check runs only when no ".h" file was
            // accepted, so either kind of file enables the drop cursor.
            DragHelper.HandleDragEnter(e, ".h");
            if (e.Effects == DragDropEffects.None)
            {
                DragHelper.HandleDragEnter(e, ".dll");
            }
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            // Both extensions are checked independently, so a mixed drop adds both headers and
            // DLLs, and the DLL radio button is set after the header one.
            string[] droppedFiles = DragHelper.GetDroppedFiles(e, ".h");
            if (droppedFiles != null && droppedFiles.Length > 0)
            {
                HeaderFileRadioButton.IsChecked = true;
                RightPaneControl.AddHeaderFiles(droppedFiles);
                e.Handled = true;
            }

            droppedFiles = DragHelper.GetDroppedFiles(e, ".dll");
            if (droppedFiles != null && droppedFiles.Length > 0)
            {
                DllFilesRadioButton.IsChecked = true;
                RightPaneControl.AddDllFiles(droppedFiles);
                e.Handled = true;
            }
        }

        private void Window_DragOver(object sender, DragEventArgs e)
        {
            // This is the same two-step extension check as in Window_DragEnter, repeated because
            // WPF asks for the effects on every drag move.
            DragHelper.HandleDragEnter(e, ".h");
            if (e.Effects == DragDropEffects.None)
            {
                DragHelper.HandleDragEnter(e, ".dll");
            }
        }

        private void FAQMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = DataContext as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.GotoFAQ();
            }
        }

        private void ForumsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = DataContext as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.GotoForums();
            }
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AboutBox aboutBox = new AboutBox();
            // Setting Owner lets CenterOwner place the box over this window, and ShowDialog blocks
            // until the box closes.
            aboutBox.Owner = this;
            aboutBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            aboutBox.ShowDialog();
        }
    }
}
