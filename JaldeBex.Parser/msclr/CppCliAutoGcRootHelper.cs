/*
 * CppCliAutoGcRootHelper lets unmanaged memory keep a managed object reachable by storing a
 * GCHandle as a raw pointer. Copying allocates a fresh handle to the same target, so each copy
 * owns its own handle and must be freed with DeleteMethod on its own.
 */
namespace msclr
{
using System;

internal unsafe struct CppCliAutoGcRootHelper
{
	public static void CopyConstruct(msclr.CppCliAutoGcRootHelper *lpThis, msclr.CppCliAutoGcRootHelper *previous)
	{
		IntPtr ptrHandle = new IntPtr(previous->mPointer);
		System.Runtime.InteropServices.GCHandle originalHandle = (System.Runtime.InteropServices.GCHandle) ptrHandle;

		// A separate handle means that freeing one copy leaves the other valid.
		IntPtr ptrNew = System.Runtime.InteropServices.GCHandle.ToIntPtr(System.Runtime.InteropServices.GCHandle.Alloc(originalHandle.Target));
		lpThis->mPointer = ptrNew.ToPointer();
	}

	public static void DeleteMethod(msclr.CppCliAutoGcRootHelper *lpThis)
	{
		IntPtr ptr = new IntPtr(lpThis->mPointer);
		System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle) ptr;
		handle.Free();
		// Clearing the pointer after Free leaves no freed handle value behind.
		lpThis->mPointer = null;
	}

	private void* mPointer;
}
}
