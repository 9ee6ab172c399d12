/*
 * FunctionPointer is a Function in which only the name, constness and calling convention are
 * chosen; the virtual, pure, inline, constructor, destructor and templated flags are all false.
 */
namespace JaldeBex.Parser
{
using System;


internal class FunctionPointer : Function, IFunctionPointer
{
	public FunctionPointer(IDefinition parent, string name, bool isConst, System.Runtime.InteropServices.CallingConvention callingConvention, IntPtr definitionStart) : base(parent, name, isConst, false, false, false, false, false, false, callingConvention, definitionStart)
	{
	}
}
	
}
