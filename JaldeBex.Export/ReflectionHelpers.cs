/*
 * Gets methods, fields and constructors from types that may be generic instantiations over
 * TypeBuilders. When a generic argument is a TypeBuilder not yet created, the member is looked up
 * on the generic definition and mapped back through the static TypeBuilder.GetMethod, GetField or
 * GetConstructor, because such instantiations do not support direct member lookup. Otherwise
 * created TypeBuilders inside the type and its parameter types are first swapped for their created
 * types and the lookup runs on those.
 */
using System;
using System.Reflection;

namespace JaldeBex.Export
{
	internal static class ReflectionHelpers
	{
		public static MethodInfo GetMethod(Type type, string name, BindingFlags flags)
		{
			if (type.IsGenericType)
			{
				Type[] types = type.GetGenericArguments();
				// Only an uncreated TypeBuilder argument forces the definition route; a generic
				// type over created or ordinary types falls through to the direct lookup.
				if (HasTypeBuilderArgument(types))
				{
					MethodInfo methodInfo = Types.GetGenericTypeDefinition(type).GetMethod(name, flags);
					if (methodInfo == null)
						throw new InvalidOperationException(string.Format("Couldn't find method {0} in type {1}", name, type.FullName));

					return System.Reflection.Emit.TypeBuilder.GetMethod(type, methodInfo);
				}
			}

			return GetRealTypeFromCreatedTypeBuilderType(type).GetMethod(name, flags);
		}

		public static FieldInfo GetField(Type type, string name, BindingFlags flags)
		{
			if (type.IsGenericType)
			{
				Type[] types = type.GetGenericArguments();
				if (HasTypeBuilderArgument(types))
				{
					FieldInfo fieldInfo = Types.GetGenericTypeDefinition(type).GetField(name, flags);
					if (fieldInfo == null)
						throw new InvalidOperationException(string.Format("Couldn't find field {0} in type {1}", name, type.FullName));

					return System.Reflection.Emit.TypeBuilder.GetField(type, fieldInfo);
				}
			}

			return GetRealTypeFromCreatedTypeBuilderType(type).GetField(name, flags);
		}

		public static ConstructorInfo GetConstructor(Type type, Type[] parameters, BindingFlags flags)
		{
			if (type.IsGenericType)
			{
				// A single parameter whose FullName equals the type's own is treated as a copy
				// constructor request, for example StructPtr<Foo> asked for a constructor taking
				// StructPtr<Foo>.
				if (parameters.Length == 1 && type.FullName == parameters[0].FullName)
					return GetCopyConstructor(type, flags);

				Type[] types = type.GetGenericArguments();
				if (HasTypeBuilderArgument(types))
				{
					// Rewrites the caller's parameter array in place, replacing instantiated
					// argument types with the definition's generic parameters so that the search
					// on the definition can match.
					ConvertGenericParameters(type, parameters);

					Type genericType = Types.GetGenericTypeDefinition(type);
					ConstructorInfo constructorInfo = genericType.GetConstructor(flags, null, parameters, null);
					if (constructorInfo == null)
						throw new InvalidOperationException(string.Format("Couldn't find constructor for type {0}", type.FullName));

					return System.Reflection.Emit.TypeBuilder.GetConstructor(type, constructorInfo);
				}
			}

			// Also rewrites the caller's array in place; an empty array is left as it is.
			ConvertParametersToRealTypes(parameters);

			Type realType = GetRealTypeFromCreatedTypeBuilderType(type);
			return realType.GetConstructor(flags, null, parameters, null);
		}

		public static ConstructorInfo GetCopyConstructor(Type type, BindingFlags flags)
		{
			if (type.IsGenericType)
			{
				Type[] types = type.GetGenericArguments();
				Type genericType = Types.GetGenericTypeDefinition(type);
				if (HasTypeBuilderArgument(types))
				{

					// On the definition, the copy constructor's parameter is the generic
					// definition type itself.
					ConstructorInfo constructorInfo = genericType.GetConstructor(flags, null, new[]{ genericType}, null);
					if (constructorInfo == null)
						throw new InvalidOperationException(string.Format("Couldn't find constructor for type {0}", type.FullName));

					return System.Reflection.Emit.TypeBuilder.GetConstructor(type, constructorInfo);
				}
			}

			return GetRealTypeFromCreatedTypeBuilderType(type).GetConstructor(flags, null, new[] { GetRealTypeFromCreatedTypeBuilderType(type) }, null);
		}

		/// <summary>
		/// Looks through generic arguments, recursing into nested generic types, for a TypeBuilder
		/// that is not yet created, in any of the arguments.
		/// </summary>
		static bool HasTypeBuilderArgument(Type[] types)
		{
			foreach (Type candidateType in types)
			{
				System.Reflection.Emit.TypeBuilder typeBuilder = candidateType as System.Reflection.Emit.TypeBuilder;
				if (typeBuilder != null && !typeBuilder.IsCreated())
					return true;

				// Recurses so that an uncreated builder nested deeper, as in a generic of a
				// generic of Foo, is still found.
				if (candidateType.IsGenericType && HasTypeBuilderArgument(candidateType.GetGenericArguments()))
					return true;
			}
			return false;
		}

		static Type GetRealTypeFromCreatedTypeBuilderType(Type type)
		{
			// Converts the element type and wraps it again, so an array of a created builder Foo
			// becomes an array of the created Foo, and likewise for a by-ref type.
			if (type.IsArray || type.IsByRef)
			{
				Type elementType = GetRealTypeFromCreatedTypeBuilderType(type.GetElementType());
				if (type.IsArray)
					elementType = elementType.MakeArrayType();

				if (type.IsByRef)
					elementType = elementType.MakeByRefType();

				return elementType;
			}

			if (type.IsGenericType)
			{
				Type genericType = Types.GetGenericTypeDefinition(type);
				// Every generic argument is converted.
				return genericType.MakeGenericType(Array.ConvertAll(type.GetGenericArguments(), GetRealTypeFromCreatedTypeBuilderType));
			}

			System.Reflection.Emit.TypeBuilder typeBuilder = type as System.Reflection.Emit.TypeBuilder;
			// A created builder is replaced by the Type its CreateType returns; an uncreated
			// builder or ordinary type is returned unchanged.
			if (typeBuilder != null && typeBuilder.IsCreated())
					return typeBuilder.CreateType();

			return type;
		}

		static bool ConvertGenericParameters(Type type, Type[] parameters)
		{
			bool modified = false;
			if(type.IsGenericType)
			{
				Type[] genericTypes = type.GetGenericArguments();
				Type[] realGenericTypes = type.GetGenericTypeDefinition().GetGenericArguments();
				// Each parameter is compared by FullName with each generic argument, and with its
				// array and by-ref forms. For StructPtr<Foo> with parameters Foo and Foo[], the
				// parameters become T and T[].
				for(int i = 0; i < parameters.Length; i++)
				{
					for(int j = 0; j < genericTypes.Length; j++)
					{
						if (parameters[i].FullName == genericTypes[j].FullName)
						{
							parameters[i] = realGenericTypes[j];
							modified = true;
						}
						else if (parameters[i].FullName == genericTypes[j].MakeArrayType().FullName)
						{
							parameters[i] = realGenericTypes[j].MakeArrayType();
						}
						else if (parameters[i].FullName == genericTypes[j].MakeByRefType().FullName)
						{
							parameters[i] = realGenericTypes[j].MakeByRefType();
						}
					}
				}
			}
			return modified;
		}

		private static void ConvertParametersToRealTypes(Type[] parameters)
		{
			for (int i = 0; i < parameters.Length; i++)
			{
				// Each element is replaced in place by its converted form.
				parameters[i] = GetRealTypeFromCreatedTypeBuilderType(parameters[i]);
			}
		}
	}
}
