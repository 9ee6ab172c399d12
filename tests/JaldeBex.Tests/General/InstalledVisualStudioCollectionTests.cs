/*
 * Points VS80COMNTOOLS at a fake install in the temp folder. It checks that
 * InstalledVisualStudioCollection lists the 2005 version only once a VC folder exists, and that
 * its include folder is found from the tools path.
 */
using System;
using System.IO;
using JaldeBex.General;
using Xunit;

namespace JaldeBex.Tests.General
{
    /// <summary>
    /// This class shares a collection with other tests that touch the same environment variables,
    /// so xUnit never runs them at the same time.
    /// </summary>
    [Collection("VisualStudioVariables")]
    public class InstalledVisualStudioCollectionTests
    {
        [Fact]
        public void ToolsVariable_GivesIncludeFolderOfItsVC()
        {
            string install = Path.Combine(Path.GetTempPath(), "vs8-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(install, "Common7", "Tools"));
            string old = Environment.GetEnvironmentVariable("VS80COMNTOOLS");
            try
            {
                // Visual Studio sets the variable with a trailing separator
                Environment.SetEnvironmentVariable("VS80COMNTOOLS", Path.Combine(install, "Common7", "Tools") + Path.DirectorySeparatorChar);
                // no VC folder: not an install
                Assert.DoesNotContain(VisualStudioVersions.VisualStudio2005, InstalledVisualStudioCollection.Instance);

                // The VC folder is what makes this an install, and the reads after it need
                // Instance to see the new folder. From tools path install/Common7/Tools/, two
                // levels up gives install, so the include folder is install/VC/include.
                Directory.CreateDirectory(Path.Combine(install, "VC"));
                Assert.Contains(VisualStudioVersions.VisualStudio2005, InstalledVisualStudioCollection.Instance);
                Assert.Equal(Path.Combine(install, "VC", "include"), InstalledVisualStudioCollection.Instance.GetIncludeDirectory(VisualStudioVersions.VisualStudio2005));
            }
            finally
            {
                // Setting the old value back also works when it was null, which removes the
                // variable again.
                Environment.SetEnvironmentVariable("VS80COMNTOOLS", old);
                Directory.Delete(install, true);
            }
        }
    }
}
