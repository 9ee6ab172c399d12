/*
 * Code-behind for the symbol list. The select-all, clear-all and two sort buttons are forwarded to
 * the DllExportsPage view model in DataContext. Filter text is pushed to the view model on every
 * change, after which the list scrolls to its first item. When the list is resized, the name
 * column takes up the whole change in width.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace JaldeBexGuiWpf {
    /// <summary>
    /// Interaction logic for DllSymbolsViewUserControl.xaml
    /// </summary>
    public partial class DllSymbolsViewUserControl : UserControl {
       
        public DllSymbolsViewUserControl() {
            InitializeComponent();
        }

        private void SymbolsListView_SizeChanged(object sender, System.Windows.SizeChangedEventArgs args) {
            // A previous width of 0 marks the first layout pass and is skipped, so the full
            // initial width is not added to the column. For example, a list that grows from 400 to
            // 500 widens a 200-wide name column to 300.
            if (args.PreviousSize.Width > 0 && args.WidthChanged) {
                SymbolsListViewNameColumn.Width = SymbolsListViewNameColumn.Width + (args.NewSize.Width - args.PreviousSize.Width);
            }
        }

        private void SelectAllButton_Click(object sender, RoutedEventArgs e) {
            var vm = (DataContext as JaldeBex.Wpf.ViewModel.DllExportsPage);
            if (vm != null) {
                vm.SelectAll();
            }
        }

        private void ClearAllButton_Click(object sender, RoutedEventArgs e) {
            var vm = (DataContext as JaldeBex.Wpf.ViewModel.DllExportsPage);
            if (vm != null) {
                vm.ClearAll();
            }
        }

        private void FilterTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            BindingOperations.GetBindingExpressionBase(FilterTextBox, TextBox.TextProperty).UpdateSource();
            // The list scrolls to whatever item is first after the filter change; the check skips
            // the call when no items are present.
            if (this.SymbolsListView.Items.Count > 0) {
                this.SymbolsListView.ScrollIntoView(this.SymbolsListView.Items[0]);
            }

            
        }

        private void SortBySelected_Click(object sender, RoutedEventArgs e) {
            var vm = (DataContext as JaldeBex.Wpf.ViewModel.DllExportsPage);
            if (vm != null) {
                vm.SortBySelected();
            }
        }

        private void SortByName_Click(object sender, RoutedEventArgs e) {
            var vm = (DataContext as JaldeBex.Wpf.ViewModel.DllExportsPage);
            if (vm != null) {
                vm.SortByName();
            }
        }
        
    }
}
