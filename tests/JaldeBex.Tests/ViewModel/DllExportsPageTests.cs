using System.Collections.Generic;
using System.Linq;
using JaldeBex.Tests.TestSupport;
using JaldeBex.Wpf.ViewModel;
using Xunit;

namespace JaldeBex.Tests.ViewModel
{
    public class DllExportsPageTests
    {
        [Fact]
        public void Symbols_LoadWithDllsAndUncheckedOnesAreExcluded()
        {
            string dll = NativeBuild.BuildWindowsDll("testlib", NativeBuild.NewDirectory());
            var options = new ViewModelExportOptions();
            var page = new DllExportsPage(options);

            options.DllFileNames = new List<string> { dll };
            Assert.Equal(new[] { "Add", "Apply", "Counter", "Multiply", "NextColor", "PointSum", "Sum", "Sum" }, page.DllSymbols.Select(s => s.FunctionName).OrderBy(n => n));

            options.ClearDirty();
            page.ExportSelectionType = 1;
            Assert.True(page.DllSymbolsListViewEnabled);
            page.Filter = "Mul";
            page.DllSymbols.Single().Enabled = false;
            Assert.Equal(new[] { "Multiply@8" }, options.ExcludedDllSymbols);
            Assert.False(options.ExportAllSymbols);
            Assert.True(options.IsDirty);
        }
    }
}
