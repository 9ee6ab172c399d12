using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace JaldeBex.General
{
    /// <summary>
    /// The installed Visual Studio versions, oldest first. Visual Studio sets VS80COMNTOOLS
    /// (2005) and VS90COMNTOOLS (2008) to its "...\Common7\Tools\" folder; the C++ folder of that
    /// install is "...\VC", and a version counts as installed only if that folder exists.
    /// </summary>
    public class InstalledVisualStudioCollection : IEnumerable<VisualStudioVersions>
    {
        /// <summary>
        /// Read afresh on each access, so the environment as it is now is seen.
        /// </summary>
        public static InstalledVisualStudioCollection Instance
        {
            get { return new InstalledVisualStudioCollection(); }
        }

        private InstalledVisualStudioCollection()
        {
            AddVersion(VisualStudioVersions.VisualStudio2005, "VS80COMNTOOLS");
            AddVersion(VisualStudioVersions.VisualStudio2008, "VS90COMNTOOLS");
        }

        /// <summary>
        /// The newest installed version; Visual Studio 2008 when none is installed.
        /// </summary>
        public VisualStudioVersions LatestVersion
        {
            get
            {
                return (_vcDirectories.Count > 0) ? _vcDirectories.Keys[_vcDirectories.Count - 1] : VisualStudioVersions.VisualStudio2008;
            }
        }

        /// <summary>
        /// The C++ library include folder ("...\VC\include") of the version, or null if that version
        /// is not installed.
        /// </summary>
        public string GetIncludeDirectory(VisualStudioVersions version)
        {
            string vcDirectory;
            if (_vcDirectories.TryGetValue(version, out vcDirectory))
            {
                return Path.Combine(vcDirectory, "include");
            }
            return null;
        }

        private void AddVersion(VisualStudioVersions version, string toolsVariable)
        {
            string toolsDirectory = Environment.GetEnvironmentVariable(toolsVariable);
            if (String.IsNullOrEmpty(toolsDirectory))
            {
                return;
            }

            try
            {
                // ...\Common7\Tools\ -> ...\Common7 -> the install folder
                string common7Directory = Path.GetDirectoryName(FilePathValidator.RemoveLastBackslashIfExists(toolsDirectory));
                string installDirectory = Path.GetDirectoryName(common7Directory);
                if (!String.IsNullOrEmpty(installDirectory))
                {
                    string vcDirectory = Path.Combine(installDirectory, "VC");
                    if (Directory.Exists(vcDirectory))
                    {
                        _vcDirectories.Add(version, vcDirectory);
                    }
                }
            }
            catch (ArgumentException)
            {
                // A value with invalid path characters is not an install
            }
        }

        #region IEnumerable<VisualStudioVersions> Members

        public IEnumerator<VisualStudioVersions> GetEnumerator()
        {
            return _vcDirectories.Keys.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _vcDirectories.Keys.GetEnumerator();
        }

        #endregion

        private SortedList<VisualStudioVersions, string> _vcDirectories = new SortedList<VisualStudioVersions, string>();
    }
}
