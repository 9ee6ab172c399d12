using System;

namespace JaldeBex.General
{
    /// <summary>
    /// A reporter that also takes reports tagged with the header file and line they refer to.
    /// </summary>
    public interface IFileReporter : IReporter
    {
        void ReportMessage(string filename, long lineNumber, string message);
        void ReportWarning(string filename, long lineNumber, string message);
        void ReportError(string filename, long lineNumber, string message);
    }
}
