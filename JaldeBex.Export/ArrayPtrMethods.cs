/*
 * Finds the static CreateFrom method on a closed ArrayPtr<> type that takes one array parameter,
 * and closes it over the element type given in from. It throws if the type is not an ArrayPtr<> or
 * if no such method exists.
 */
using System;
using System.Linq;
using System.Reflection;

namespace JaldeBex.Export
{
	internal static class ArrayPtrMethods
	{
		public static MethodInfo GetCreateFromArray(Type arrayPtrType, Type from)
		{
			if(!Types.IsArrayPtrType(arrayPtrType))
				throw new ArgumentException("Type is not an ArrayPtr<> type", "arrayPtrType");

			MethodInfo mi = null;
			// The first public static method named CreateFrom with exactly one array parameter
			// wins. It must be a generic method definition, or MakeGenericMethod throws.
			foreach (MethodInfo candidateMethod in arrayPtrType.GetMethods(BindingFlags.Static | BindingFlags.Public))
			{
				if (candidateMethod.Name == "CreateFrom")
				{
					ParameterInfo[] parameters = candidateMethod.GetParameters();
					if (parameters.Length == 1)
					{
						ParameterInfo parameter = parameters[0];
						if (parameter.ParameterType.IsArray)
						{
							mi = candidateMethod.MakeGenericMethod(new[] { from });
							break;
						}
					}
				}
			}

			if (mi == null)
				throw new InvalidOperationException("Cannot get ArrayPtr<>::CreateFrom MethodInfo");

			return mi;
		}
	}
}
