/*
 * Prints every report to the console. The overloads that take a file and line only format the text
 * and pass it to the plain overloads, so warnings tagged with a location are counted and hidden
 * the same way as plain ones.
 */
using System;

namespace JaldeBex.General
{
    /// <summary>
    /// The console reporter of the command-line program. Every warning is counted, but while
    /// HideWarnings is set warnings are not printed. Location-tagged reports are printed as
    /// "file(line): message".
    /// </summary>
    public class FileReporter : IFileReporter
    {
        /// <summary>
        /// Nothing resets the count, so it totals every warning since this reporter was created.
        /// </summary>
        public int WarningCount
        {
            get { return _warningCount; }
        }

        public bool HideWarnings
        {
            get { return _hideWarnings; }
            set { _hideWarnings = value; }
        }

        #region IFileReporter Members

        public void ReportMessage(string filename, long lineNumber, string message)
        {
            ReportMessage(FormatFileLine(filename, lineNumber, message));
        }

        /// <summary>
        /// Going through the string overload keeps the counting and the HideWarnings check in one
        /// place.
        /// </summary>
        public void ReportWarning(string filename, long lineNumber, string message)
        {
            ReportWarning(FormatFileLine(filename, lineNumber, message));
        }

        public void ReportError(string filename, long lineNumber, string message)
        {
            ReportError(FormatFileLine(filename, lineNumber, message));
        }

        #endregion

        #region IReporter Members

        public void ReportMessage(string message)
        {
            Console.WriteLine(message);
        }

        public void ReportWarning(string message)
        {
            _warningCount++;
            if (!_hideWarnings)
            {
                Console.WriteLine(message);
            }
        }

        /// <summary>
        /// Errors are written to standard output, like messages, and are never counted or hidden.
        /// </summary>
        public void ReportError(string message)
        {
            Console.WriteLine(message);
        }

        #endregion

        /// <summary>
        /// For example, "a.h", 12, "bad token" gives "a.h(12): bad token". A null filename formats
        /// as empty, giving "(12): bad token".
        /// </summary>
        private static string FormatFileLine(string filename, long lineNumber, string message)
        {
            return String.Format("{0}({1}): {2}", filename, lineNumber, message);
        }

        private int _warningCount;
        private bool _hideWarnings;
    }
}
