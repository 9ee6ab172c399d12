/*
 * Runs the built program as its own process in a scratch folder, then checks the exit code, the
 * console text and what the run leaves on disk. Most tests get their folder from NewFolder, which
 * builds the native test library and copies in the headers and project files. The usage-error
 * theory instead uses a bare folder with empty placeholder files. Run starts the program with that
 * folder as working directory, so every path on the command line is relative to it. Generated
 * assemblies are loaded by reflection, and PInvokeMethods and DllImportOf pick out the
 * native-bound methods and their import attributes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using JaldeBex.Tests.TestSupport;
using Xunit;

namespace JaldeBex.Tests.Application
{
    /// <summary>
    /// Runs JaldeBex.exe as a user does (under Mono here, with the environment's VS90COMNTOOLS) in a
    /// fresh folder with relative paths; Program runs the Exporter with a FileReporter.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// The executable is expected beside the test assembly, in the same base directory.
        /// </summary>
        private static readonly string ProgramPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JaldeBex.exe");

        [Fact]
        public void Export_WritesInteropAssemblyFromDllAndHeader()
        {
            string directory = NewFolder();
            string output;

            // The tests expect 0 from a successful export and -1 from a failed one.
            Assert.Equal(0, Run(directory, "/dll testlib.dll /h testlib.h /out Program.Interop.dll", out output));

            Assert.Contains("Trial version.", output);
            Assert.Contains("Export successful, ", output);
            Assert.True(File.Exists(Path.Combine(directory, "JaldeBex.Marshal.dll")));
            Assembly generated = Assembly.LoadFrom(Path.Combine(directory, "Program.Interop.dll"));
            MethodInfo[] pinvokes = PInvokeMethods(generated);
            // Sum appears twice because both overloads are exported; OrderBy keeps the comparison
            // independent of the order in which reflection returns the methods.
            Assert.Equal(new[] { "Add", "Apply", "Multiply", "NextColor", "PointSum", "Sum", "Sum" }, pinvokes.Select(m => m.Name).OrderBy(n => n));
            // DllImportOf picks a method by name and return type, which is how the int and double
            // Sum overloads are told apart.
            Assert.Equal(CallingConvention.Cdecl, DllImportOf(pinvokes, "Add", typeof(int)).CallingConvention);
            Assert.Equal(CallingConvention.StdCall, DllImportOf(pinvokes, "Multiply", typeof(int)).CallingConvention);
            // each C++ overload is bound to its own decorated export
            Assert.Equal("?Sum@@YAHHH@Z", DllImportOf(pinvokes, "Sum", typeof(int)).EntryPoint);
            Assert.Equal("?Sum@@YANNN@Z", DllImportOf(pinvokes, "Sum", typeof(double)).EntryPoint);
            // The generated types sit in a namespace that matches the /out file name without
            // ".dll", here Program.Interop, as in the other tests.
            Assert.NotNull(generated.GetType("Program.Interop.NativeVariables").GetProperty("Counter"));
        }

        [Fact]
        public void Export_CallingConventionOverrideReachesPInvokeAttribute()
        {
            string directory = NewFolder();
            string output;

            Assert.Equal(0, Run(directory, "/dll testlib.dll /h testlib.h /out TestLib.Cdecl.dll /callingconventionoverride cdecl", out output));

            MethodInfo[] pinvokes = PInvokeMethods(Assembly.LoadFrom(Path.Combine(directory, "TestLib.Cdecl.dll")));
            // Without the override, Multiply is StdCall (see the first test); the cdecl switch
            // must reach the DllImport attribute.
            Assert.Equal(CallingConvention.Cdecl, DllImportOf(pinvokes, "Multiply", typeof(int)).CallingConvention);
        }

        [Fact]
        public void Export_ProjectFileSelectsConstantsAndEnums()
        {
            string directory = NewFolder();
            string output;

            // selected.jaldebexprj names the #define TESTLIB_MASK and the enum Mode, which no function uses
            Assert.Equal(0, Run(directory, "/config selected.jaldebexprj /dll testlib.dll /h testlib.h /out Selected.Interop.dll", out output));

            Assembly generated = Assembly.LoadFrom(Path.Combine(directory, "Selected.Interop.dll"));
            Type constants = generated.GetType("Selected.Interop.NativeConstants");
            // GetRawConstantValue gives the literal stored in the field, so the #define must
            // become a compile-time constant, not a computed property.
            Assert.Equal(18, constants.GetField("TESTLIB_MASK").GetRawConstantValue());
            // Only the names listed in the project file are exported, so another #define from the
            // same header is absent.
            Assert.Null(constants.GetField("TESTLIB_VERSION"));
            Assert.True(generated.GetType("Selected.Interop.Mode").IsEnum);
        }

        [Fact]
        public void Export_NoDefaultSymbolsAndPathsLeaveThemOut_UndeclaredExportsWarn()
        {
            string directory = NewFolder();
            string output;

            // nodefaults.h stops with #error when the default symbols are defined
            Assert.Equal(0, Run(directory, "/dll testlib.dll /h nodefaults.h /out TestLib.Bare.dll /nodefaultsymbols /nodefaultpaths /showwarn", out output));

            // With /nodefaultpaths, the message about the library folder must not be printed.
            Assert.DoesNotContain("Using C++ library folder", output);
            Assert.Contains("Couldn't find definition in .h file for Multiply from testlib.dll", output);
            Assert.True(File.Exists(Path.Combine(directory, "TestLib.Bare.dll")));
        }

        [Theory]
        [InlineData("/help", "/dll <dll file path> : The path of a dll to import")]
        [InlineData("/h testlib.h /out X.dll", "You must specify dll filenames and header filenames using the /Dll and /H options")]
        [InlineData("/dll testlib.dll /h testlib.h", "You must specify the output dll path by using the /out option")]
        [InlineData("/dll testlib.dll /bogus", "Unknown command line option /bogus")]
        [InlineData("/dll missing.dll /h testlib.h /out X.dll", "File does not exist - missing.dll")]
        [InlineData("/config missingdll.jaldebexprj /out X.dll", "Couldn't open file missing.dll")]
        public void Run_UsageErrorsExitWithMessage(string arguments, string message)
        {
            // No native build is needed, because each of these cases fails before any file is
            // read.
            string directory = NativeBuild.NewDirectory();
            // the switches only check that these files exist
            File.WriteAllText(Path.Combine(directory, "testlib.dll"), "");
            File.WriteAllText(Path.Combine(directory, "testlib.h"), "");
            File.Copy(Path.Combine(NativeBuild.DataDirectory, "Application", "missingdll.jaldebexprj"), Path.Combine(directory, "missingdll.jaldebexprj"));
            string output;

            // Besides the -1 exit code, none of these cases may create the X.dll named by /out.
            Assert.Equal(-1, Run(directory, arguments, out output));

            Assert.Contains(message, output);
            Assert.False(File.Exists(Path.Combine(directory, "X.dll")));
        }

        [Fact]
        public void Export_HeaderErrorReportsFileAndLineAndLeavesNoAssembly()
        {
            string directory = NewFolder();
            // A stale file at the output path shows that a failed export removes it rather than
            // leaving it in place.
            File.WriteAllText(Path.Combine(directory, "Program.Interop.dll"), "stale");
            string output;

            Assert.Equal(-1, Run(directory, "/dll testlib.dll /h bad.h /out Program.Interop.dll", out output));

            // The header error is reported in "file(line): " form against the header the user
            // gave.
            Assert.Contains("bad.h(3): ", output);
            Assert.Contains("Export failed", output);
            Assert.False(File.Exists(Path.Combine(directory, "Program.Interop.dll")));
        }

        /// <summary>A fresh folder holding testlib.dll, testlib.h and this area's data files.</summary>
        private static string NewFolder()
        {
            string directory = NativeBuild.NewDirectory();
            NativeBuild.BuildWindowsDll("testlib", directory);
            NativeBuild.CopyData("testlib.h", directory);
            // Every file in the Application data folder is copied, so tests can name bad.h,
            // nodefaults.h or a project file directly.
            foreach (string header in Directory.GetFiles(Path.Combine(NativeBuild.DataDirectory, "Application")))
            {
                File.Copy(header, Path.Combine(directory, Path.GetFileName(header)));
            }
            return directory;
        }

        /// <summary>Runs the program and gives its exit code as Main returned it, and its output.</summary>
        private static int Run(string directory, string arguments, out string output)
        {
            // Type.GetType("Mono.Runtime") is non-null only under Mono; there the executable path
            // is passed, quoted, as the first argument to the mono launcher.
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo startInfo = new ProcessStartInfo(mono ? "mono" : ProgramPath, mono ? "\"" + ProgramPath + "\" " + arguments : arguments)
            {
                WorkingDirectory = directory,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(startInfo))
            {
                // Standard output comes first, then standard error, so assertions can match text
                // from either stream.
                output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                // Some platforms report exit codes as 0 to 255, so -1 from Main arrives as 255;
                // casting to sbyte turns 255 back into -1, and 0 stays 0.
                return (sbyte)process.ExitCode;
            }
        }

        private static MethodInfo[] PInvokeMethods(Assembly generated)
        {
            // Only declared static methods are gathered, public or not, from every type, and only
            // those carrying the PinvokeImpl flag that DllImport sets are kept.
            return generated.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
                .Where(m => (m.Attributes & MethodAttributes.PinvokeImpl) != 0).ToArray();
        }

        private static DllImportAttribute DllImportOf(MethodInfo[] pinvokes, string name, Type returnType)
        {
            // Single throws unless exactly one method matches and it carries exactly one
            // DllImportAttribute, so each name and return type pair must be unique.
            return pinvokes.Single(m => m.Name == name && m.ReturnType == returnType).GetCustomAttributes(false).OfType<DllImportAttribute>().Single();
        }
    }
}
