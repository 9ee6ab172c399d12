using System.Reflection;

namespace JaldeBexGuiWpf {
    /// <summary>
    /// Allows the graphical show of the version of the application when
    /// data-binding.
    /// </summary>
    public class Version {
        /// <summary>
        /// Displays the version of the application.
        /// </summary>
        /// <value>A string dictating the version to show.</value>
        public string Value { get; set; }

        /// <summary>
        /// Shows the four-part assembly version, such as 1.2.0.0.
        /// </summary>
        public Version() {
            Value = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
