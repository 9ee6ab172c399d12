/*
 * Checks the options object's dirty tracking and change events, saving and loading a project file,
 * New, and a load that fails. Setters count as changes only when the value really differs: DLL
 * file names compare without case and symbol names with case. Save and Load both leave the object
 * clean, and Load replaces every field with the file's values. A failed load leaves the fields and
 * the dirty flag as they were.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JaldeBex.Tests.TestSupport;
using JaldeBex.Wpf.ViewModel;
using Xunit;

namespace JaldeBex.Tests.ViewModel
{
    public class ViewModelExportOptionsTests
    {
        [Fact]
        public void Setters_MarkDirtyOnlyOnRealChange()
        {
            var options = new ViewModelExportOptions();
            int dirtyChanged = 0, dllFilesChanged = 0;
            options.DirtyChanged += (s, e) => dirtyChanged++;
            options.DllFilesChanged += (s, e) => dllFilesChanged++;

            // Assigning the current value is no change, so the object stays clean.
            options.Version = options.Version;
            Assert.False(options.IsDirty);

            options.DllFileNames = new List<string> { "a.dll" };
            options.Company = "c";
            Assert.True(options.IsDirty);
            // Two changes raise DirtyChanged once, so the event follows the clean-to-dirty switch
            // rather than each setter.
            Assert.Equal(1, dirtyChanged);
            Assert.Equal(1, dllFilesChanged);

            options.ClearDirty();
            // file names compare without case, symbol names with it
            options.DllFileNames = new List<string> { "A.DLL" };
            Assert.False(options.IsDirty);
            // A case-only change to the file list raises no DllFilesChanged either.
            Assert.Equal(1, dllFilesChanged);
            options.ExcludedDllSymbols = new List<string> { "x" };
            options.ClearDirty();
            options.ExcludedDllSymbols = new List<string> { "X" };
            Assert.True(options.IsDirty);
        }

        [Fact]
        public void ProjectFile_SavedAndLoadedThroughOptionsSerialiser()
        {
            string file = Path.Combine(NativeBuild.NewDirectory(), "p.jaldebexprj");
            var options = new ViewModelExportOptions();
            options.DllFileNames = new List<string> { "a.dll", "b.dll" };
            options.HomeDirectory = "home";
            options.ExportAllEnums = false;
            options.SpecifiedEnums = new List<string> { "E1" };

            // Saving clears the dirty flag.
            options.Save(file);
            Assert.False(options.IsDirty);

            var loaded = new ViewModelExportOptions();
            // Company is set here only to show that Load overwrites unsaved values; it comes back
            // as "" from the file.
            loaded.Company = "unsaved";
            loaded.Load(file);
            Assert.False(loaded.IsDirty);
            Assert.Equal(new[] { "a.dll", "b.dll" }, loaded.DllFileNames);
            Assert.Equal("home", loaded.HomeDirectory);
            Assert.False(loaded.ExportAllEnums);
            Assert.Equal(new[] { "E1" }, loaded.SpecifiedEnums);
            // The default header template written by Save reads back unchanged.
            Assert.Equal(options.SourceHeaderFileContents, loaded.SourceHeaderFileContents);
            Assert.Equal("", loaded.Company);

            // New drops the project and seeds the header template again, clean
            loaded.SourceHeaderFileContents = "";
            loaded.New();
            Assert.False(loaded.IsDirty);
            Assert.Empty(loaded.DllFileNames);
            Assert.Contains("#include <windows.h>", loaded.SourceHeaderFileContents);
        }

        [Fact]
        public void Load_MissingFileThrowsViewModelExceptionAndKeepsOptions()
        {
            var options = new ViewModelExportOptions();
            options.Company = "kept";

            // A missing file throws ViewModelException before any option changes, so Company stays
            // "kept" and the object stays dirty.
            Assert.Throws<ViewModelException>(() => options.Load(Path.Combine(NativeBuild.NewDirectory(), "none.jaldebexprj")));
            Assert.Equal("kept", options.Company);
            Assert.True(options.IsDirty);
        }
    }
}
