using System.Reflection;

namespace JaldeBexGuiWpf {
    public class Copyright {
        /// <summary>
        /// Displays the copyright of the application.
        /// </summary>
        /// <value>A string dictating the copyright to show.</value>
        public string Value { get; set; }

        public Copyright() {
            // setup the application copyright
            var attributes = GetType().Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            if (attributes != null && attributes.Length == 1) {
                var copyrightAttribute = attributes[0] as AssemblyCopyrightAttribute;
                Value = copyrightAttribute.Copyright;
            }
        }
    }
}
