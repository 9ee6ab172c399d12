using System;

namespace JaldeBex.General
{
    /// <summary>
    /// The Visual Studio versions whose C++ library folder can be used; later versions have
    /// higher values.
    /// </summary>
    public enum VisualStudioVersions
    {
        VisualStudio2005 = 0,
        VisualStudio2008 = 1,
    }
}
