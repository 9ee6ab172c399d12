/*
 * Checks how ConfigurationLoader.LoadOptions turns command-line arguments into IOptions. Each test
 * makes its own folder of empty files so that the loader's checks for existing files and
 * directories pass. The tests cover every switch at once, the message of each kind of bad input,
 * and a project file that is written by OptionsSerialiser and read back through /config. The last
 * test shows that the position of /config among the other switches decides which value wins.
 */
using System;
using System.IO;
using JaldeBex.Configuration;
using JaldeBex.General;
using Xunit;

namespace JaldeBex.Tests.Configuration
{
    /// <summary>
    /// Command lines through ConfigurationLoader, with files in a fresh folder named relative to the
    /// current directory (an argument starting with '/' is a switch).
    /// </summary>
    public class ConfigurationLoaderTests : IDisposable
    {
        /// <summary>
        /// The name is relative, so the folder is made under the current directory. xUnit makes a
        /// new class instance for each test, so the Guid gives each test a folder of its own.
        /// </summary>
        private readonly string _folder = "cfg-" + Guid.NewGuid().ToString("N");

        public ConfigurationLoaderTests()
        {
            // Creating inc also creates the folder above it. The empty files exist only so that
            // the existence checks for /dll, /keyfile and /inc succeed.
            Directory.CreateDirectory(Path.Combine(_folder, "inc"));
            File.WriteAllText(Path.Combine(_folder, "a.dll"), "");
            File.WriteAllText(Path.Combine(_folder, "b.dll"), "");
            File.WriteAllText(Path.Combine(_folder, "key.snk"), "");
        }

        public void Dispose()
        {
            // The delete is recursive, so it also removes files a test added, such as the project
            // files.
            Directory.Delete(_folder, true);
        }

        private string F(string name)
        {
            return Path.Combine(_folder, name);
        }

        [Fact]
        public void CommandLine_SetsEverySwitch()
        {
            // /dll is given twice in different letter cases, and both files are kept in order.
            // This shows that switch names ignore case and that /dll adds to a list.
            IOptions options = ConfigurationLoader.LoadOptions(new[] {
                "/dll", F("a.dll"), "/DLL", F("b.dll"), "/h", "x.h", "/out", "X.Interop.dll", "/inc", F("inc"),
                "/keyfile", F("key.snk"), "/dumppre", "pre.txt", "/define", "A", "/define", "B = 2",
                "/version", "1.2.3.4", "/product", "P", "/company", "C", "/copyright", "CR", "/trademark", "T",
                "/description", "D", "/defaultnamespace", "NS", "/constantclassname", "CC",
                "/functionclassname", "FC", "/variableclassname", "VC", "/callingconventionoverride", "CDECL",
                "/nodefaultpaths", "/nodefaultsymbols", "/noautowindowsheader", "/showwarn", "/showtimings" });

            Assert.Equal(new[] { F("a.dll"), F("b.dll") }, options.DllFileNames);
            Assert.Equal("x.h", options.HeaderFileName);
            Assert.Equal("X.Interop.dll", options.OutputAssemblyFileName);
            Assert.Equal(new[] { F("inc") }, options.AdditionalIncludeDirectories);
            Assert.Equal(F("key.snk"), options.Keyfile);
            Assert.Equal("pre.txt", options.DumpPreprocessorOutputToFile);
            // A /define with no '=' gets an empty value, and "B = 2" loses the spaces around '='.
            Assert.Equal(new[] { new DefineSymbol("A", ""), new DefineSymbol("B", "2") }, options.DefineSymbols);
            Assert.Equal(new[] { "1.2.3.4", "P", "C", "CR", "T", "D", "NS" },
                new[] { options.Version, options.Product, options.Company, options.Copyright, options.Trademark, options.Description, options.DefaultNamespace });
            Assert.Equal(new[] { "CC", "FC", "VC" }, new[] { options.ConstantsClassName, options.FunctionsClassName, options.VariablesClassName });
            Assert.Equal(CallingConventionOverride.Cdecl, options.CallingConventionOverride);
            Assert.True(options.NoDefaultPaths && options.NoDefaultSymbols && options.ShowWarnings && options.ShowTimings);
            // /noautowindowsheader is the only switch here that clears a flag instead of setting
            // one.
            Assert.False(options.AutoIncludeWindowsHeader);
        }

        /// <summary>
        /// The first value in each row is the expected message, and the remaining values fill the
        /// params array as the command line. In the /out row the next argument is a switch, which
        /// counts as a missing filename. The last two rows name paths that do not exist under the
        /// current directory.
        /// </summary>
        [Theory]
        [InlineData("Unknown command line option /bogus", "/bogus")]
        [InlineData("/H option must be followed by header filename", "/h")]
        [InlineData("/out option must be followed by output assembly filename", "/out", "/h", "x.h")]
        [InlineData("Invalid format for symbol A=B=C", "/define", "A=B=C")]
        [InlineData("fastcall is not a valid calling convention override name (must be either none, cdecl or stdcall)", "/callingconventionoverride", "fastcall")]
        [InlineData("File does not exist - missing.dll", "/dll", "missing.dll")]
        [InlineData("Directory does not exist - missing", "/inc", "missing")]
        public void BadInput_ThrowsConfigurationExceptionWithHandlersMessage(string message, params string[] commandLine)
        {
            ConfigurationException e = Assert.Throws<ConfigurationException>(() => ConfigurationLoader.LoadOptions(commandLine));
            Assert.Equal(message, e.Message);
        }

        [Fact]
        public void MalformedProjectFile_ThrowsConfigurationException()
        {
            // The file is plain text, not XML, so reading it fails and the loader must report that
            // as a ConfigurationException.
            File.WriteAllText(F("junk.jaldebexprj"), "this is not xml");

            ConfigurationException e = Assert.Throws<ConfigurationException>(() => ConfigurationLoader.LoadOptions(new[] { "/config", F("junk.jaldebexprj") }));
            Assert.StartsWith("Error reading configuration file", e.Message);
        }

        [Fact]
        public void ProjectFile_SavedThenLoadedByConfig_LaterSwitchesOverrideIt()
        {
            // Each value differs from its default (ExportAllConstants false, Stdcall, a set
            // version), so a value that did not survive the round trip through the file would
            // show.
            Options saved = new Options();
            saved.DllFileNames = new System.Collections.Generic.List<string> { F("a.dll") };
            saved.HeaderFileName = "saved.h";
            saved.OutputAssemblyFileName = "Saved.dll";
            saved.DefineSymbols.Add(new DefineSymbol("X", "1"));
            saved.ExportAllConstants = false;
            saved.SpecifiedConstants.Add("WM_.*");
            saved.CallingConventionOverride = CallingConventionOverride.Stdcall;
            saved.VisualStudioVersion = VisualStudioVersions.VisualStudio2005;
            OptionsSerialiser.Serialise(F("p.jaldebexprj"), saved);

            // /out comes before /config and /h comes after it, so the result shows how order
            // decides between the file and the switches.
            IOptions options = ConfigurationLoader.LoadOptions(new[] { "/out", "Out.dll", "/config", F("p.jaldebexprj"), "/h", "later.h" });

            Assert.Equal(new[] { F("a.dll") }, options.DllFileNames);
            Assert.Equal(new[] { new DefineSymbol("X", "1") }, options.DefineSymbols);
            Assert.False(options.ExportAllConstants);
            Assert.Equal(new[] { "WM_.*" }, options.SpecifiedConstants);
            Assert.Equal(CallingConventionOverride.Stdcall, options.CallingConventionOverride);
            Assert.Equal(VisualStudioVersions.VisualStudio2005, options.VisualStudioVersion);
            // a switch after /config overrides the file; the file never replaces /out
            Assert.Equal("later.h", options.HeaderFileName);
            Assert.Equal("Out.dll", options.OutputAssemblyFileName);
        }
    }
}
