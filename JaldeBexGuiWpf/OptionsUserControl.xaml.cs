/*
 * Code-behind for the options page. Each text box's TextChanged handler writes the current text
 * into its bound view-model property immediately and marks the event handled, so the view model
 * always holds what was typed. The two browse buttons forward to the OptionsPage view model in
 * DataContext, and do nothing when DataContext is of another type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using JaldeBex.Wpf.ViewModel;

namespace JaldeBexGuiWpf {
/// <summary>
/// Interaction logic for OptionsUserControl.xaml
/// </summary>
public partial class OptionsUserControl : UserControl {
   
    public OptionsUserControl() {
        InitializeComponent();
    }

    /// <summary>
    /// Each of these handlers requires the box's Text property to be bound in markup, because the
    /// binding lookup returns null without one.
    /// </summary>
    private void VersionTextBox_TextChanged(object sender, TextChangedEventArgs e) {
        BindingOperations.GetBindingExpressionBase(VersionTextBox, TextBox.TextProperty).UpdateSource();
        // Handling the event stops TextChanged from bubbling on to the page's containers.
        e.Handled = true;
    }

    private void CopyrightTextBox_TextChanged(object sender, TextChangedEventArgs e) {
        BindingOperations.GetBindingExpressionBase(CopyrightTextBox, TextBox.TextProperty).UpdateSource();
        e.Handled = true;
    }

    private void CompanyTextBox_TextChanged(object sender, TextChangedEventArgs e) {
        BindingOperations.GetBindingExpressionBase(CompanyTextBox, TextBox.TextProperty).UpdateSource();
        e.Handled = true;
    }

    private void DescriptionTextBox_TextChanged(object sender, TextChangedEventArgs e) {
        BindingOperations.GetBindingExpressionBase(DescriptionTextBox, TextBox.TextProperty).UpdateSource();
        e.Handled = true;
    }

    private void ProductTextBox_TextChanged(object sender, TextChangedEventArgs e) {
        BindingOperations.GetBindingExpressionBase(ProductTextBox, TextBox.TextProperty).UpdateSource();
        e.Handled = true;
    }

    private void TradeMarkTextBox_TextChanged(object sender, TextChangedEventArgs e) {
        BindingOperations.GetBindingExpressionBase(TradeMarkTextBox, TextBox.TextProperty).UpdateSource();
        e.Handled = true;
    }

    private void DefaultNamespaceTextBox_TextChanged(object sender, TextChangedEventArgs e) {
        BindingOperations.GetBindingExpressionBase(DefaultNamespaceTextBox, TextBox.TextProperty).UpdateSource();
        e.Handled = true;
    }

    private void ConstantsClassNameTextBox_TextChanged(object sender, TextChangedEventArgs e) {
        BindingOperations.GetBindingExpressionBase(ConstantsClassNameTextBox, TextBox.TextProperty).UpdateSource();
        e.Handled = true;
    }

    private void FunctionsClassNameTextBox_TextChanged(object sender, TextChangedEventArgs e) {
        BindingOperations.GetBindingExpressionBase(FunctionsClassNameTextBox, TextBox.TextProperty).UpdateSource();
        e.Handled = true;
    }

    private void VariablesClassNameTextBox_TextChanged(object sender, TextChangedEventArgs e) {
        BindingOperations.GetBindingExpressionBase(VariablesClassNameTextBox, TextBox.TextProperty).UpdateSource();
        e.Handled = true;
    }

    /// <summary>
    /// When browsing sets the key file in the view model, the binding updates this box and raises
    /// TextChanged, so the same value is written back to the source.
    /// </summary>
    private void KeyFileTextBox_TextChanged(object sender, TextChangedEventArgs e) {
        BindingOperations.GetBindingExpressionBase(KeyFileTextBox, TextBox.TextProperty).UpdateSource();
        e.Handled = true;
    }

    /// <summary>
    /// Behaves like the key-file box: a value chosen through the preprocessor browse button comes
    /// back through the binding and is pushed to the source again.
    /// </summary>
    private void PreprocessorFileTextBox_TextChanged(object sender, TextChangedEventArgs e) {
        BindingOperations.GetBindingExpressionBase(PreprocessorFileTextBox, TextBox.TextProperty).UpdateSource();
        e.Handled = true;
    }


    /// <summary>
    /// The view model shows the browse dialog and stores the chosen preprocessor output path; the
    /// bound text box then reflects that path.
    /// </summary>
    private void BrowsePreprocessorFileButton_Click(object sender, RoutedEventArgs e) {
        var vm = (DataContext as OptionsPage);
        if (vm != null) {
            vm.BrowseForPreprocessorOutputFile();
        }
    }

    /// <summary>
    /// Same pattern for the key file: the view model chooses the path, and the binding updates the
    /// key-file text box.
    /// </summary>
    private void BrowseKeyFileButton_Click(object sender, RoutedEventArgs e) {
        var vm = (DataContext as OptionsPage);
        if (vm != null) {
            vm.BrowseForKeyFile();
        }
    }


    
}
}
