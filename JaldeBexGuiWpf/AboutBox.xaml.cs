using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace JaldeBexGuiWpf {
    /// <summary>
    /// The about box of the application.
    /// </summary>
    public partial class AboutBox {
        /// <summary>
        /// Initializes a new instance of the About class.
        /// </summary>
        public AboutBox() {
            // initialize
            InitializeComponent();
        }

        /// <summary>
        /// Handle request to navigate to the JaldeBex website.
        /// </summary>
        /// <param name="sender">
        /// The object that raised this event.
        /// </param>
        /// <param name="e">
        /// The arguments for this event.
        /// </param>
        private void JaldeBexHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
            // navigate to the URL
            Process.Start(e.Uri.AbsoluteUri);
        }

        /// <summary>
        /// Handle the request to navigate to the JaldeBex forum website.
        /// </summary>
        /// <param name="sender">
        /// The object that raised this event.
        /// </param>
        /// <param name="e">
        /// The navigate arguments.
        /// </param>
        private void JaldeBexForumsHyperlink_RequestNavigate(object sender,
                                                             RequestNavigateEventArgs e) {
            // Opens the link in the shell's default browser; RequestNavigate alone would not leave
            // the window.
            Process.Start(e.Uri.AbsoluteUri);
        }

        /// <summary>
        /// Handle requests to navigate to the author's website.
        /// </summary>
        /// <param name="sender">
        /// The control that raised this event.
        /// </param>
        /// <param name="e">
        /// The arguments for the event.
        /// </param>
        private void BelmeTecHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
            // navigate to the URL
            Process.Start(e.Uri.AbsoluteUri);
        }
    }
}
