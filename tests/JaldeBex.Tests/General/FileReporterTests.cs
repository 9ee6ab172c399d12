/*
 * Captures console output to check that FileReporter counts a warning even when it hides it, and
 * prints file reports as "file(line): message".
 */
using System;
using System.IO;
using JaldeBex.General;
using Xunit;

namespace JaldeBex.Tests.General
{
    public class FileReporterTests
    {
        [Fact]
        public void HiddenWarningsAreCounted_FileReportsPrintAsFileLine()
        {
            StringWriter output = new StringWriter();
            TextWriter old = Console.Out;
            // Console.Out is restored in finally, so a failure cannot leave the console redirected
            // for later tests.
            Console.SetOut(output);
            FileReporter reporter = new FileReporter();
            try
            {
                reporter.HideWarnings = true;
                reporter.ReportWarning("a.h", 12, "hidden");
                reporter.HideWarnings = false;
                reporter.ReportWarning("a.h", 13, "shown");
                reporter.ReportError("b.h", 3, "bad");
            }
            finally
            {
                Console.SetOut(old);
            }

            // Both warnings count, hidden or not, and the error does not add to the warning count.
            Assert.Equal(2, reporter.WarningCount);
            Assert.DoesNotContain("hidden", output.ToString());
            Assert.Contains("a.h(13): shown" + Environment.NewLine + "b.h(3): bad" + Environment.NewLine, output.ToString());
        }
    }
}
