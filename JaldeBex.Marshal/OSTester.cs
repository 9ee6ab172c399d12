using System;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Tests the OS dotnet framework compatibility.
	/// </summary>
	static class OSTester
	{
		/// <summary>
		/// Tests if the OS is full dot .NET.
		/// </summary>
		public static bool IsFullDotNetMachine()
		{
			// Any platform except these three counts as full .NET.
			return Environment.OSVersion.Platform != PlatformID.WinCE &&
				Environment.OSVersion.Platform != PlatformID.Xbox &&
				Environment.OSVersion.Platform != PlatformID.Win32S;
		}
	}
}
