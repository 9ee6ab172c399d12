/*
 * Checks that the export page runs the export away from the calling thread and reports back
 * through the current synchronization context. RunExport installs a queue-backed context and calls
 * Export. It then runs the queued reports on the test thread until IsExporting turns false, and
 * restores the previous context afterwards. The success test loads the produced assembly and
 * checks which P/Invoke methods it declares. The failure test checks the messages and that no
 * output file appears.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using JaldeBex.Tests.TestSupport;
using JaldeBex.Wpf.ViewModel;
using Xunit;

namespace JaldeBex.Tests.ViewModel
{
    public class ExportPageTests
    {
        /// <summary>
        /// Runs the worker's reports on the test thread, in order, as the GUI's dispatcher does.
        /// </summary>
        private sealed class QueueContext : SynchronizationContext
        {
            /// <summary>
            /// Every posted callback waits here until RunExport takes it, so reports run only on
            /// the test thread and in posting order.
            /// </summary>
            public readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                // Post only enqueues, so nothing the worker posts can run before the test thread
                // drains the queue.
                Queue.Add(() => d(state));
            }
        }

        [Fact]
        public void Export_RunsTheEngineWithThePagesOptions()
        {
            string directory = NativeBuild.NewDirectory();
            string dll = NativeBuild.BuildWindowsDll("testlib", directory);
            NativeBuild.CopyData("testlib.h", directory);
            var options = new ViewModelExportOptions();
            // The symbols page is built before the DLL list is set, so its symbol list has to
            // follow later changes to the shared options object.
            var symbols = new DllExportsPage(options);
            var page = new ExportPage(options);
            options.DllFileNames = new List<string> { dll };
            options.HomeDirectory = directory;
            options.SourceHeaderFileContents = "#include \"testlib.h\"";
            // Selection type 1 with the filter "Mul" must leave exactly one visible symbol, or
            // Single throws; unchecking that one excludes it from the export.
            symbols.ExportSelectionType = 1;
            symbols.Filter = "Mul";
            symbols.DllSymbols.Single().Enabled = false;
            page.ExportFilePath = Path.Combine(directory, "Gui.Interop.dll");

            RunExport(page);

            Assert.EndsWith("Export succeeded.", page.Messages);
            // Only static methods carrying the PinvokeImpl attribute flag are collected, which
            // picks out the extern imports in the produced assembly.
            string[] pinvokes = Assembly.LoadFrom(page.ExportFilePath).GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
                .Where(m => (m.Attributes & MethodAttributes.PinvokeImpl) != 0).Select(m => m.Name).ToArray();
            Assert.Contains("Add", pinvokes);
            // unchecked on the symbols page
            Assert.DoesNotContain("Multiply", pinvokes);
        }

        [Fact]
        public void Export_EngineErrorFailsTheExport()
        {
            string directory = NativeBuild.NewDirectory();
            var options = new ViewModelExportOptions();
            var page = new ExportPage(options);
            // The fresh directory holds no such file, so the engine fails on the DLL path.
            options.DllFileNames = new List<string> { Path.Combine(directory, "missing.dll") };
            options.HomeDirectory = directory;
            page.ExportFilePath = Path.Combine(directory, "Missing.Interop.dll");

            RunExport(page);

            Assert.Contains("missing.dll", page.Messages);
            Assert.EndsWith("Export failed.", page.Messages);
            // A failed export must not leave a partial output file behind.
            Assert.False(File.Exists(page.ExportFilePath));
        }

        private static void RunExport(ExportPage page)
        {
            SynchronizationContext old = SynchronizationContext.Current;
            var context = new QueueContext();
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                page.Export();
                // Export has to return while the work is still running; otherwise the pump loop
                // below would never start.
                Assert.True(page.IsExporting);
                Action report;
                // The loop ends when the export finishes or when two minutes pass with no report;
                // a timeout leaves IsExporting true, so the assertion after the finally block
                // fails and shows Messages.
                while (page.IsExporting && context.Queue.TryTake(out report, TimeSpan.FromMinutes(2)))
                {
                    report();
                }
            }
            finally
            {
                // The previous context is put back even when an assertion throws, so later tests
                // on this thread do not post into this queue.
                SynchronizationContext.SetSynchronizationContext(old);
            }
            Assert.False(page.IsExporting, page.Messages);
        }
    }
}
