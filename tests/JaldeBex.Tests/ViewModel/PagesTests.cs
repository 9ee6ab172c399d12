/*
 * Exercises the smaller pages, each of which writes into a shared options object. The list pages
 * ignore additions that differ only in case, and they move the selection when an item is removed.
 * The constants and enums pages map an export-type index onto the ExportAll flags and split text
 * into one name per line. The header page derives the home directory and include lines, and the
 * export page enables its button only for a usable path.
 */
using System;
using System.IO;
using System.Linq;
using JaldeBex.Tests.TestSupport;
using JaldeBex.Wpf.ViewModel;
using Xunit;

namespace JaldeBex.Tests.ViewModel
{
    public class PagesTests
    {
        [Fact]
        public void Lists_AddOnceIgnoringCaseAndKeepSelectionOnRemove()
        {
            var options = new ViewModelExportOptions();
            var dlls = new DllFilePathsPage(options);
            // "A.DLL" matches "a.dll" without case and is dropped; the page shows file names only,
            // while the options keep the full paths.
            dlls.AddDllFiles(new[] { Path.Combine("d", "a.dll"), Path.Combine("d", "b.dll") });
            dlls.AddDllFile(Path.Combine("d", "A.DLL"));
            Assert.Equal(new[] { "a.dll", "b.dll" }, dlls.DllFilePaths.Select(p => p.FileName));
            Assert.True(options.IsDirty);

            // Removing index 1 of two items moves the selection to 0, the new last item.
            dlls.SelectedDllIndex = 1;
            dlls.RemoveSelectedDllFile();
            Assert.Equal(new[] { Path.Combine("d", "a.dll") }, options.DllFileNames);
            Assert.Equal(0, dlls.SelectedDllIndex);

            var directories = new DirectoriesPage(options);
            // "INC" duplicates "inc" without case, so only "inc" and "lib" are stored.
            directories.AddAdditionalDirectory("inc");
            directories.AddAdditionalDirectory("INC");
            directories.AddAdditionalDirectory("lib");
            directories.SelectedAdditionalDirectoryIndex = 0;
            // Removing index 0 leaves "lib" selected at 0; removing that last item leaves -1,
            // which also disables the remove button.
            directories.RemoveSelectedAdditionalDirectory();
            Assert.Equal(new[] { "lib" }, options.AdditionalIncludeDirectories);
            Assert.Equal(0, directories.SelectedAdditionalDirectoryIndex);
            directories.RemoveSelectedAdditionalDirectory();
            Assert.Equal(-1, directories.SelectedAdditionalDirectoryIndex);
            Assert.False(directories.RemoveDirectoryButtonEnabled);
        }

        [Fact]
        public void ConstantsAndEnums_ExportTypeAndOneNamePerLine()
        {
            var options = new ViewModelExportOptions();
            var constants = new ConstantsPage(options);
            var enums = new EnumsPage(options);
            // The default export type is all constants, so the name box starts disabled.
            Assert.False(constants.ConstantsTextBoxEnabled);

            // Index 1 means named constants only, which clears ExportAllConstants.
            constants.ExportType = 1;
            // The empty line between A and B is skipped, giving two names rather than three.
            constants.SpecifiedConstants = "A" + Environment.NewLine + Environment.NewLine + "B";
            enums.EnumExportType = 1;
            enums.SpecifiedEnums = "E";

            Assert.False(options.ExportAllConstants);
            Assert.True(constants.ConstantsTextBoxEnabled);
            Assert.Equal(new[] { "A", "B" }, options.SpecifiedConstants);
            // a name typed on two lines is stored as typed
            constants.SpecifiedConstants = "A" + Environment.NewLine + "A";
            Assert.Equal(new[] { "A", "A" }, options.SpecifiedConstants);
            Assert.False(options.ExportAllEnums);
            Assert.True(enums.SpecifiedEnumTextBoxEnabled);
            Assert.Equal(new[] { "E" }, options.SpecifiedEnums);
        }

        [Fact]
        public void HeaderFile_FirstSetsHomeDirectoryAndEachAddsInclude()
        {
            string directory = NativeBuild.NewDirectory();
            var options = new ViewModelExportOptions();
            var page = new HeaderFilePage(options);

            // The first header sets HomeDirectory to its folder; the second, in a subfolder,
            // leaves it unchanged.
            page.AddHeaderFile(Path.Combine(directory, "x.h"));
            page.AddHeaderFile(Path.Combine(directory, "sub", "y.h"));

            Assert.Equal(directory, options.HomeDirectory);
            // The contents hold other lines besides the includes, so only the lines starting with
            // an include quote are compared.
            string[] lines = page.HeaderFileContents.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            // Each include uses the bare file name, so sub\y.h yields "y.h" with no folder.
            Assert.Equal(new[] { "#include \"x.h\"", "#include \"y.h\"" }, lines.Where(l => l.StartsWith("#include \"")));
        }

        [Fact]
        public void ExportButton_NeedsDllPathInExistingFolder()
        {
            string directory = NativeBuild.NewDirectory();
            var page = new ExportPage(new ViewModelExportOptions());
            // An empty path keeps the button disabled.
            Assert.False(page.ExportButtonEnabled);

            // The extension check ignores case: "Out.DLL" passes and ".exe" fails, and the folder
            // must already exist.
            page.ExportFilePath = Path.Combine(directory, "Out.DLL");
            Assert.True(page.ExportButtonEnabled);
            page.ExportFilePath = Path.Combine(directory, "Out.exe");
            Assert.False(page.ExportButtonEnabled);
            page.ExportFilePath = Path.Combine(directory, "missing", "Out.dll");
            Assert.False(page.ExportButtonEnabled);
        }
    }
}
