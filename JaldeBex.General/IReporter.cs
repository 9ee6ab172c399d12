using System;

namespace JaldeBex.General
{
    /// <summary>
    /// Receives the plain-text messages, warnings and errors of an import or export.
    /// </summary>
    public interface IReporter
    {
        void ReportMessage(string message);
        void ReportWarning(string message);
        void ReportError(string message);
    }
}
