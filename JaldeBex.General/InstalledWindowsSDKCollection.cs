using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security;
using Microsoft.Win32;

namespace JaldeBex.General
{
    /// <summary>
    /// The installed Windows SDKs, by version name, each with its include folder, read from the
    /// registry: the SDKs under "Microsoft SDKs\Windows" (e.g. "v6.0A"), and the Platform SDK of
    /// Visual Studio 2005 under the name VisualStudioVersionStrings.VisualStudio2005String. Only
    /// include folders that exist are listed; with no registry entries the collection is empty.
    /// </summary>
    public class InstalledWindowsSDKCollection : IEnumerable<string>
    {
        private const string WindowsSDKsKey = @"Software\Microsoft\Microsoft SDKs\Windows";

        /// <summary>
        /// Read afresh on each access, so SDKs installed since are seen.
        /// </summary>
        public static InstalledWindowsSDKCollection Instance
        {
            get { return new InstalledWindowsSDKCollection(); }
        }

        private InstalledWindowsSDKCollection()
        {
            AddWindowsSDKs();
            AddVS2005SDK();
        }

        /// <summary>
        /// The SDK the registry names as current, or null if it names none or it is not installed.
        /// </summary>
        public string CurrentVersion
        {
            get { return _currentVersion; }
        }

        /// <summary>
        /// The include folder of the SDK version, or null if that version is not installed.
        /// </summary>
        public string this[string version]
        {
            get
            {
                string folder = null;
                if (version != null)
                {
                    _includeDirectories.TryGetValue(version, out folder);
                }
                return folder;
            }
        }

        private void AddWindowsSDKs()
        {
            try
            {
                using (RegistryKey windows = Registry.LocalMachine.OpenSubKey(WindowsSDKsKey))
                {
                    if (windows != null)
                    {
                        foreach (string version in windows.GetSubKeyNames())
                        {
                            using (RegistryKey winsdk = windows.OpenSubKey(version))
                            {
                                string folder = (winsdk != null) ? winsdk.GetValue("InstallationFolder") as String : null;
                                if (!String.IsNullOrEmpty(folder))
                                {
                                    AddSDK(version, Path.Combine(folder, "Include"));
                                }
                            }
                        }

                        string currentVersion = windows.GetValue("CurrentVersion") as String;
                        if (currentVersion != null && _includeDirectories.ContainsKey(currentVersion))
                        {
                            _currentVersion = currentVersion;
                        }
                    }
                }
            }
            catch (SecurityException)
            {
                // Ignore security exceptions
            }
        }

        private void AddVS2005SDK()
        {
            try
            {
                using (RegistryKey setup = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\VisualStudio\SxS\VC7"))
                {
                    if (setup != null)
                    {
                        string parentPath = setup.GetValue("8.0") as string;
                        if (!String.IsNullOrEmpty(parentPath))
                        {
                            AddSDK(VisualStudioVersionStrings.VisualStudio2005String, Path.Combine(parentPath, "PlatformSDK", "include"));
                        }
                    }
                }
            }
            catch (SecurityException)
            {
                // Ignore security exceptions
            }
        }

        private void AddSDK(string version, string includeDirectory)
        {
            if (Directory.Exists(includeDirectory))
            {
                _versions.Add(version);
                _includeDirectories[version] = includeDirectory;
            }
        }

        #region IEnumerable<string> Members

        public IEnumerator<string> GetEnumerator()
        {
            return _versions.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _versions.GetEnumerator();
        }

        #endregion

        private List<string> _versions = new List<string>();
        private Dictionary<string, string> _includeDirectories = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string _currentVersion;
    }
}
