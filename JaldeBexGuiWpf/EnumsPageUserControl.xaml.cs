/*
 * Pushes each edit of the specified-enums text box into its binding source at once and marks
 * TextChanged handled, so the event stops routing to ancestor elements.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace JaldeBexGuiWpf {

    /// <summary>
    /// Interaction logic for EnumsPageUserControl.xaml
    /// </summary>
    public partial class EnumsPageUserControl : UserControl {
       
        public EnumsPageUserControl() {
            InitializeComponent();
        }
        
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e) {
            BindingOperations.GetBindingExpressionBase(SpecifiedEnumsTextBox, TextBox.TextProperty).UpdateSource();
            e.Handled = true;
        }
        
    }
    
}
