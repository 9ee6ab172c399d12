/*
 * Gets the Equals method of IEquatable<T> closed over the given type, built by closing
 * Types.IEquatableType. It throws if the method cannot be found.
 */
using System;
using System.Reflection;

namespace JaldeBex.Export
{
	internal static class IEquatableMethods
	{
		public static MethodInfo GetEqualsMethod(Type baseType)
		{
			Type interfaceType = Types.IEquatableType.MakeGenericType(new[] { baseType });
			MethodInfo mi = interfaceType.GetMethod("Equals", BindingFlags.Instance | BindingFlags.Public);
			if (mi == null)
				throw new InvalidOperationException("Couldn't get MethodInfo for IEquatable<>.Equals");

			return mi;
		}
	}
}
