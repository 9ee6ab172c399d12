/*
 * Checks how the options page builds its Visual Studio and Windows SDK choices from the
 * VS80COMNTOOLS and VS90COMNTOOLS variables. The test points both variables at a fake install
 * tree, and in a finally block it restores the old values and deletes the tree. Environment
 * variables are shared by the whole process. For that reason the collection below turns off
 * parallel runs, so no other test sees the changed values.
 */
using System;
using System.IO;
using JaldeBex.General;
using JaldeBex.Tests.TestSupport;
using JaldeBex.Wpf.ViewModel;
using Xunit;

namespace JaldeBex.Tests.ViewModel
{
    /// <summary>
    /// Tests that set the Visual Studio variables run alone, after the parallel ones.
    /// </summary>
    [CollectionDefinition("VisualStudioVariables", DisableParallelization = true)]
    public class VisualStudioVariablesCollection
    {
    }

    [Collection("VisualStudioVariables")]
    public class OptionsPageTests
    {
        [Fact]
        public void VisualStudio2005_TakesOnlyItsOwnWindowsSDK()
        {
            string install = NativeBuild.NewDirectory();
            string old80 = Environment.GetEnvironmentVariable("VS80COMNTOOLS");
            string old90 = Environment.GetEnvironmentVariable("VS90COMNTOOLS");
            try
            {
                // For version "8" this sets VS80COMNTOOLS to install\8\Common7\Tools\ with the
                // trailing separator, next to an install\8\VC folder; "9" does the same for
                // VS90COMNTOOLS.
                foreach (string version in new[] { "8", "9" })
                {
                    Directory.CreateDirectory(Path.Combine(install, version, "Common7", "Tools"));
                    Directory.CreateDirectory(Path.Combine(install, version, "VC"));
                    Environment.SetEnvironmentVariable("VS" + version + "0COMNTOOLS", Path.Combine(install, version, "Common7", "Tools") + Path.DirectorySeparatorChar);
                }
                var options = new ViewModelExportOptions();
                var page = new OptionsPage(options);
                // With both variables set, the combo lists 2005 and 2008 in that order.
                Assert.Equal(new[] { VisualStudioVersionStrings.VisualStudio2005String, VisualStudioVersionStrings.VisualStudio2008String }, page.VisualStudioVersionComboBoxItems);
                // Index 1 (2008) is the initial selection, and its SDK combo is open for choice.
                Assert.Equal(1, page.SelectedVisualStudioVersion);
                Assert.True(page.WindowsSDKComboBoxEnabled);

                // Choosing 2005 pins the SDK to the 2005 entry. That entry becomes the only item
                // and the combo is locked, and the change marks the options dirty.
                page.SelectedVisualStudioVersion = 0;
                Assert.Equal(VisualStudioVersions.VisualStudio2005, options.VisualStudioVersion);
                Assert.Equal(VisualStudioVersionStrings.VisualStudio2005String, options.WindowsSDKVersion);
                Assert.Equal(new[] { VisualStudioVersionStrings.VisualStudio2005String }, page.WindowsSDKComboBoxItems);
                Assert.Equal(0, page.SelectedWindowsSDK);
                Assert.False(page.WindowsSDKComboBoxEnabled);
                Assert.True(options.IsDirty);

                // leaving 2005 drops its SDK for the current one (none in an empty registry)
                page.SelectedVisualStudioVersion = 1;
                Assert.Equal(InstalledWindowsSDKCollection.Instance.CurrentVersion, options.WindowsSDKVersion);
                Assert.DoesNotContain(VisualStudioVersionStrings.VisualStudio2005String, page.WindowsSDKComboBoxItems);
                Assert.True(page.WindowsSDKComboBoxEnabled);
            }
            finally
            {
                // Restoring null removes a variable that was unset before the test.
                Environment.SetEnvironmentVariable("VS80COMNTOOLS", old80);
                Environment.SetEnvironmentVariable("VS90COMNTOOLS", old90);
                Directory.Delete(install, true);
            }
        }
    }
}
