using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace JaldeBex.Export
{
	internal static class UnmanagedFunctionPointerAttributeBuilder
	{
		/// <summary>
		/// Resolved once at type initialisation: the attribute's constructor that takes a
		/// CallingConvention.
		/// </summary>
		private static ConstructorInfo AttributeConstructor = GetAttributeConstructor();

		private static ConstructorInfo GetAttributeConstructor()
		{
			Type type = typeof(UnmanagedFunctionPointerAttribute);
			return type.GetConstructor(new[] { typeof(CallingConvention) });
		}

		public static CustomAttributeBuilder CreateAttributeBuilder(CallingConvention callingConvention)
		{
			// Returns a new builder on every call, carrying the given calling convention, ready to
			// be applied to an emitted type.
			return new CustomAttributeBuilder(AttributeConstructor, new object[] { callingConvention });
		}
	}
}
