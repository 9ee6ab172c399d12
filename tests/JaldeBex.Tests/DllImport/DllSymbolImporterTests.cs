/*
 * Builds testlib as a Windows DLL and checks that DllSymbolImporter reads its named exports and
 * pairs each with an undecorated function name. It also checks that files which are not DLLs fail
 * with DllImportException.
 */
using System.IO;
using System.Linq;
using JaldeBex.DllImport;
using JaldeBex.Tests.TestSupport;
using Xunit;

namespace JaldeBex.Tests.DllImport
{
    public class DllSymbolImporterTests
    {
        [Fact]
        public void ImportSymbols_ReadsNamedExportsAndUndecoratesThem()
        {
            string dll = NativeBuild.BuildWindowsDll("testlib", NativeBuild.NewDirectory());

            // The dictionary is keyed by raw export name, and ToDictionary would throw on a
            // repeated symbol. The two Sum overloads share one undecorated name but have different
            // decorated keys.
            var names = DllSymbolImporter.ImportSymbols(dll).ToDictionary(s => s.SymbolName, s => s.FunctionName);

            Assert.Equal(8, names.Count);
            Assert.Equal("Add", names["Add"]);
            Assert.Equal("Multiply", names["Multiply@8"]);
            Assert.Equal("Counter", names["Counter"]);
            Assert.Equal("Sum", names["?Sum@@YAHHH@Z"]);
            Assert.Equal("Sum", names["?Sum@@YANNN@Z"]);
        }

        [Fact]
        public void ImportSymbols_FileThatIsNotADll_Throws()
        {
            string directory = NativeBuild.NewDirectory();
            string dll = NativeBuild.BuildWindowsDll("testlib", directory);
            string truncated = Path.Combine(directory, "truncated.dll");
            // Only the first 256 bytes of a real DLL are kept, so the file begins correctly but is
            // cut short.
            File.WriteAllBytes(truncated, File.ReadAllBytes(dll).Take(0x100).ToArray());

            // A C source file, the truncated DLL and a missing path must all come out as
            // DllImportException rather than any other exception type.
            Assert.Throws<DllImportException>(() => DllSymbolImporter.ImportSymbols(Path.Combine(NativeBuild.DataDirectory, "testlib.c")));
            Assert.Throws<DllImportException>(() => DllSymbolImporter.ImportSymbols(truncated));
            Assert.Throws<DllImportException>(() => DllSymbolImporter.ImportSymbols(Path.Combine(directory, "missing.dll")));
        }
    }
}
