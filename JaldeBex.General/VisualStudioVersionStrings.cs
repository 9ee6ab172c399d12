/*
 * Maps each VisualStudioVersions value to its display string and back, so
 * GetVersionForString(GetStringForVersion(v)) gives v again for both known versions.
 */
using System;

namespace JaldeBex.General
{
    /// <summary>
    /// Display strings of the Visual Studio versions. VisualStudio2005String is also the name of
    /// the Windows SDK that comes with Visual Studio 2005 in InstalledWindowsSDKCollection.
    /// </summary>
    public static class VisualStudioVersionStrings
    {
        public const string VisualStudio2005String = "Visual Studio 2005";
        public const string VisualStudio2008String = "Visual Studio 2008";

        public static string GetStringForVersion(VisualStudioVersions version)
        {
            switch (version)
            {
                case VisualStudioVersions.VisualStudio2005:
                    return VisualStudio2005String;
                case VisualStudioVersions.VisualStudio2008:
                    return VisualStudio2008String;
                default:
                    // Reached only by a value cast from an integer outside 0 and 1, for example
                    // (VisualStudioVersions)2.
                    throw new ArgumentException(String.Format("Unknown Visual Studio version {0}", version));
            }
        }

        /// <summary>
        /// The string switch matches exactly and case-sensitively, so "visual studio 2008" throws;
        /// a null string matches no case and also throws ArgumentException.
        /// </summary>
        public static VisualStudioVersions GetVersionForString(string version)
        {
            switch (version)
            {
                case VisualStudio2005String:
                    return VisualStudioVersions.VisualStudio2005;
                case VisualStudio2008String:
                    return VisualStudioVersions.VisualStudio2008;
                default:
                    throw new ArgumentException(String.Format("Unknown Visual Studio version {0}", version));
            }
        }
    }
}
