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
            var cpr = GetType().Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            if (cpr != null && cpr.Length == 1) {
                var cprAttrib = cpr[0] as AssemblyCopyrightAttribute;
                Value = cprAttrib.Copyright;
            }
        }
    }
}
