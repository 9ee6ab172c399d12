using System.Windows.Controls;
using System.Windows.Data;

namespace JaldeBexGuiWpf {
    /// <summary>
    /// The constants page for the application.
    /// </summary>
    public partial class ConstantsPageUserControl : UserControl {
        /// <summary>
        /// Initializes a new instance of the ConstantsPageUserControl
        /// </summary>
        public ConstantsPageUserControl() {
            // initialize
            InitializeComponent();
        }

        /// <summary>
        /// Determines if the text has changed in the text-box and if so, syncs the
        /// binding to match it on the underlying model.
        /// </summary>
        /// <param name="sender">
        /// The object that triggered the text-changed event.
        /// </param>
        /// <param name="e">
        /// The parameters to the text-changed event.
        /// </param>
        private void ConstantsTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            // The binding's trigger is Explicit, so without this call edits would never reach the
            // SpecifiedConstants property.
            BindingOperations.GetBindingExpressionBase(ConstantsTextBox, TextBox.TextProperty).UpdateSource();
            // Marking the event handled stops the text change from bubbling to parent controls.
            e.Handled = true;
        }
    }
}
