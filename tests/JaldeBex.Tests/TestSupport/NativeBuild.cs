using System;
using System.Diagnostics;
using System.IO;

namespace JaldeBex.Tests.TestSupport
{
    /// <summary>
    /// Builds the tests' C sources during the test run: Windows PE DLLs with i686 mingw-w64 gcc, and
    /// Linux shared libraries with gcc (lib&lt;name&gt;.so, which Mono finds for DllImport("&lt;name&gt;.dll")).
    /// </summary>
    public static class NativeBuild
    {
        public static readonly string DataDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

        /// <summary>A fresh, empty directory for one test's files.</summary>
        public static string NewDirectory()
        {
            string directory = Path.Combine(Path.GetTempPath(), "jaldebex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            return directory;
        }

        /// <summary>Builds Data/&lt;name&gt;.c (and Data/&lt;name&gt;.def when present) as &lt;name&gt;.dll in the directory.</summary>
        public static string BuildWindowsDll(string name, string directory)
        {
            string output = Path.Combine(directory, name + ".dll");
            string source = Path.Combine(DataDirectory, name + ".c");
            string def = Path.Combine(DataDirectory, name + ".def");
            string arguments = string.Format("-shared -o \"{0}\" \"{1}\"", output, source);
            if (File.Exists(def))
            {
                arguments += string.Format(" \"{0}\"", def);
            }
            Run("i686-w64-mingw32-gcc", arguments);
            return output;
        }

        /// <summary>Builds Data/&lt;name&gt;.c as lib&lt;name&gt;.so in the directory.</summary>
        public static string BuildSharedLibrary(string name, string directory)
        {
            string output = Path.Combine(directory, "lib" + name + ".so");
            Run("gcc", string.Format("-shared -fPIC -o \"{0}\" \"{1}\"", output, Path.Combine(DataDirectory, name + ".c")));
            return output;
        }

        /// <summary>Copies Data/&lt;fileName&gt; into the directory and returns the copy's path.</summary>
        public static string CopyData(string fileName, string directory)
        {
            string copy = Path.Combine(directory, fileName);
            File.Copy(Path.Combine(DataDirectory, fileName), copy, true);
            return copy;
        }

        public static void Run(string program, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(program + " " + arguments + " failed: " + output);
                }
            }
        }
    }
}
