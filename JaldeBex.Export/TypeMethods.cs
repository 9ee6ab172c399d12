/*
 * Looks up the GetTypeFromHandle method on Types.TypeClassType once, at type initialisation, and
 * keeps it in a static field.
 */
using System;
using System.Reflection;
using JaldeBex.Marshal;

namespace JaldeBex.Export
{
	internal static class TypeMethods
	{
		private static MethodInfo GetGetTypeFromHandleMethod()
		{
			MethodInfo mi = Types.TypeClassType.GetMethod("GetTypeFromHandle");
			if (mi == null)
				throw new InvalidOperationException("Cannot get Type::GetTypeFromHandle MethodInfo");

			return mi;
		}

		/// <summary>
		/// A failed lookup throws inside the type initialiser, so it surfaces as a
		/// TypeInitializationException on first use.
		/// </summary>
		public readonly static MethodInfo GetTypeFromHandleMethod = GetGetTypeFromHandleMethod();
	}
}
