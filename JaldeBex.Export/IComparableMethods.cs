/*
 * Looks up CompareTo on IComparable<T> closed over the given type through
 * Types.IComparableGenericType, and throws InvalidOperationException if reflection finds no public
 * instance method.
 */
using System;
using System.Reflection;

namespace JaldeBex.Export
{
	internal static class IComparableMethods

	{
		public static MethodInfo GetCompareMethod (Type baseType)
		{
			Type iComparableType = Types.IComparableGenericType.MakeGenericType (new Type[] {baseType});
			
			MethodInfo compareMethod = iComparableType.GetMethod ("CompareTo", BindingFlags.Public | BindingFlags.Instance);
			
			if (compareMethod == null)
			{
				throw new InvalidOperationException ("Couldn't get MethodInfo for IComparable<>.CompareTo");
			}
			
			return compareMethod;
		}
	}
}
