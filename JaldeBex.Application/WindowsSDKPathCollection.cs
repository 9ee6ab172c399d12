/*
 * Builds a list of include directories from the local machine registry when the collection is
 * constructed, then answers lookups against that list. The Windows SDK path is added before the
 * Visual C++ paths, so enumeration and GetDirectoryForFile search in that order. AddPath keeps a
 * path only if the directory exists, and registry security exceptions are swallowed, so the list
 * can be empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using System.Security;

namespace JaldeBex.Application
{
    public class WindowsSDKPathCollection : IEnumerable<string>
    {
        private List<String> _paths;

        public WindowsSDKPathCollection()
        {
            _paths = new List<string>();

            AddVS2008SDKPaths();
            AddVS2005SDKPaths();
        }

        public int Count { get { return _paths.Count; } }

        /// <summary>
        /// Compares the whole string while ignoring case, so "c:\sdk\include" matches
        /// "C:\SDK\Include". Paths are not normalised, so a trailing separator makes two otherwise
        /// equal paths differ.
        /// </summary>
        public bool Contains(string path)
        {
            foreach (String p in _paths)
            {
                if (0 == String.Compare(path, p, true))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For a bare name such as "windows.h", each listed directory is probed in list order and
        /// the first one holding the file is returned. For a name that has a directory part, that
        /// directory is returned only if it is itself in the list. Both cases return an empty
        /// string when nothing matches.
        /// </summary>
        public string GetDirectoryForFile(string filename)
        {
            string directory = Path.GetDirectoryName(filename);
            if (String.IsNullOrEmpty(directory))
            {
                foreach (string path in _paths)
                {
                    if (File.Exists(Path.Combine(path, filename)))
                    {
                        return path;
                    }
                }
                return string.Empty;
            }
            else
            {
                return (Contains(directory)) ? directory : string.Empty;
            }
        }

        #region SDK Paths Detection
        // Add all installed Visual C++ include paths
        private void AddVS2005SDKPaths()
		{
            try
			{
				using (RegistryKey setup = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\VisualStudio\SxS\VC7"))
				{
                    if (setup != null)	// VC 6 and VC 8 use Setup\VC instead
					{
						List<string> valueNames = new List<string>(setup.GetValueNames());
						// Sorting and then reversing visits the value names in descending string
						// order, so "9.0" comes before "8.0" and its paths are listed first. The
						// order is by string, not by number.
						valueNames.Sort();
						valueNames.Reverse();
						foreach (string valueName in valueNames)
						{
							string parentPath = setup.GetValue(valueName) as string;
							if (!String.IsNullOrEmpty(parentPath))
							{
								// Each install folder adds two candidate directories, and each is
								// kept only if it exists.
								AddPath(Path.Combine(parentPath, @"include"));
								AddPath(Path.Combine(parentPath, @"PlatformSDK\include"));
							}
						}
					}
				}
			}
			catch(System.Security.SecurityException)
			{
			}
		}

        // Returns the VS2008 SDK version, if it's installed
        private String GetCurrentVS2008SDKVersion()
        {
            // Stays null if the key or the CurrentVersion value is missing, if the value is not a
            // string, or if access is denied.
            string result = null;

            try
            {
                using (RegistryKey windows = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Microsoft SDKs\Windows"))
                {
                    if (windows != null)
                    {
                        result = windows.GetValue("CurrentVersion") as String;                 
                    }
                }
            }
            catch (SecurityException)
            {
                // Ignore security exceptions 
            }

            return result;
        }

        private void AddVS2008SDKPaths()
        {
            try
            {
                string currentVersion = GetCurrentVS2008SDKVersion();
                if (!String.IsNullOrEmpty(currentVersion))
                {
                    // Get the installation folder
                    using (RegistryKey winsdk = Registry.LocalMachine.OpenSubKey(String.Format(@"Software\Microsoft\Microsoft SDKs\Windows\{0}", currentVersion)))
                    {
                        if (winsdk != null)
                        {
                            string folder = winsdk.GetValue("InstallationFolder") as String;
                            if (!String.IsNullOrEmpty(folder))
                            {
                                AddPath(Path.Combine(folder, @"Include"));
                            }
                        }
                    }
                }
            }
            catch(SecurityException)
            {
                // Ignore security exceptions 
            }
        }

        private void AddPath(string path)
        {
            // Existence is checked only once, here. A directory deleted later stays in the list,
            // and duplicates are not filtered out.
            if(Directory.Exists(path))
            {
                _paths.Add(path);
            }
        }
        #endregion

        #region IEnumerable<string> Members

        public IEnumerator<string> GetEnumerator()
        {
            return _paths.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _paths.GetEnumerator();
        }

        #endregion
    }
}
