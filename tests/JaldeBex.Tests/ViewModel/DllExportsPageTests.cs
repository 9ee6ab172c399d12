/*
 * Builds testlib as a Windows DLL and drives DllExportsPage through the ViewModelExportOptions it
 * was given. Setting DllFileNames fills the page's symbol rows. Unchecking Enabled on one selected
 * row applies the change to every selected row, adding their symbol names to
 * options.ExcludedDllSymbols once each and marking the options dirty.
 */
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
        public void UncheckingOneSelectedSymbol_ExcludesEverySelectedOne()
        {
            string dll = NativeBuild.BuildWindowsDll("testlib", NativeBuild.NewDirectory());
            var options = new ViewModelExportOptions();
            var page = new DllExportsPage(options);
            options.DllFileNames = new List<string> { dll };
            // Clearing the dirty flag after loading the DLL means IsDirty below reflects only the
            // exclusion.
            options.ClearDirty();

            // Sum is exported twice, so two rows share the function name but have different symbol
            // names.
            DllExportsListViewItem[] sums = page.DllSymbols.Where(s => s.FunctionName == "Sum").ToArray();
            foreach (DllExportsListViewItem sum in sums)
            {
                sum.Selected = true;
            }
            // Only the first row is unchecked; the second follows because both are selected.
            sums[0].Enabled = false;

            Assert.False(sums[1].Enabled);
            // The exclusion order is not fixed here, so the names are sorted before comparing.
            Assert.Equal(new[] { "?Sum@@YAHHH@Z", "?Sum@@YANNN@Z" }, options.ExcludedDllSymbols.OrderBy(n => n));
            Assert.True(options.IsDirty);
        }

        [Fact]
        public void UncheckingOneSelectedSymbol_LeavesAnAlreadyExcludedOneExcludedOnce()
        {
            string dll = NativeBuild.BuildWindowsDll("testlib", NativeBuild.NewDirectory());
            var options = new ViewModelExportOptions();
            var page = new DllExportsPage(options);
            options.DllFileNames = new List<string> { dll };
            DllExportsListViewItem add = page.DllSymbols.Single(s => s.Symbol.SymbolName == "Add");
            DllExportsListViewItem multiply = page.DllSymbols.Single(s => s.Symbol.SymbolName == "Multiply@8");

            // Multiply@8 is excluded before the selection is made.
            multiply.Enabled = false;
            add.Selected = multiply.Selected = true;
            // Unchecking Add now covers both selected rows, but Multiply@8 is not added a second
            // time and stays ahead of Add.
            add.Enabled = false;

            Assert.Equal(new[] { "Multiply@8", "Add" }, options.ExcludedDllSymbols);
        }
    }
}
