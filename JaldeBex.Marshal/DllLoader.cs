using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Dynamically loads DLLs.
	/// </summary>
	class DllLoader
	{
		/// <summary>
		/// LoadLibraryW takes a UTF-16 path, so the name is marshalled as LPWStr.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint="LoadLibraryW")]
		static extern IntPtr LoadLibraryW(
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]string dllName);
		/// <summary>
		/// GetProcAddress takes only ANSI names, hence LPStr. It also finds exported data, which is
		/// how variables are located.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint="GetProcAddress")]
		static extern IntPtr GetProcAddress(IntPtr module, 
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]string procName);
		[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint="FreeLibrary")]
		static extern void FreeLibrary(IntPtr module);

		IntPtr _dllModule;
		string _dllName;

		/// <summary>
		/// The collection of proc addresses.
		/// </summary>
		Dictionary<string, IntPtr> _procAddressCollection = new Dictionary<string, IntPtr>();

		/// <summary>
		/// Initializes a new instance of the <see cref="JaldeBex.Marshal.DllLoader"/> class.
		/// </summary>
		/// <param name="dllName">Dll name.</param>
		public DllLoader(string dllName)
		{
			_dllName = dllName;
			// If the load fails the handle is zero. That is not reported here; lookups then return
			// zero.
			_dllModule = LoadLibraryW(dllName);
		}

		/// <summary>
		/// Finalizer.
		/// </summary>
		~DllLoader()
		{
			// The library stays loaded until this object is finalized, so addresses taken from it
			// stay valid only while the loader is alive.
			if(_dllModule != IntPtr.Zero)
				FreeLibrary(_dllModule);
		}

		/// <summary>
		/// Gets the address of a procedure by specifying it's name.
		/// </summary>
		/// <returns>The address.</returns>
		/// <param name="procName">Procedure name.</param>
		public IntPtr GetAddress(string procName)
		{
			var result = IntPtr.Zero;
			// Results are cached by name, including zero for names that were not found, so a
			// missing export is not looked up again. The dictionary is not locked.
			if(!_procAddressCollection.TryGetValue(procName, out result))
			{
				result = GetProcAddress(_dllModule, procName);
				_procAddressCollection.Add(procName, result);
			}
			return result;
		}

		/// <summary>
		/// Gets the name of the dll.
		/// </summary>
		public string DllName { get { return _dllName; } }
	}
}
