/*
 * Chooses a function's calling convention: the writer options' override when set, otherwise the
 * function's own, which is also used when the writer or its options are null.
 */
using System.Runtime.InteropServices;
using JaldeBex.Parser;

namespace JaldeBex.Export
{
	internal static class CallingConventionInterface
	{
		public static CallingConvention Get(AssemblyWriter writer, IFunction function)
		{
			if (writer == null ||
			    writer.Options == null)
			{
				return function.CallingConvention;
			}

			return writer.Options.CallingConventionOverride ?? function.CallingConvention;
		}
	}
}
