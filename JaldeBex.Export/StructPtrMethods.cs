/*
 * Picks the non-public instance methods on a struct pointer class type that read or write a field
 * of a given managed type, or a bitfield of a given size, and gets its public ToStruct method and
 * constructors. Every lookup goes through ReflectionHelpers, so it also works while the pointer
 * type is still under construction. Every method here throws InvalidOperationException when
 * nothing is found instead of returning null.
 */
using System;
using System.Reflection;
using JaldeBex.Marshal;

namespace JaldeBex.Export
{
	internal static class StructPtrMethods
	{
		/// <summary>
		/// Primitive types are matched by exact Type equality against Types, in order; enums then
		/// get a generic method closed over the enum type, and any other type falls to the generic
		/// struct reader. For example Types.IntType selects ReadInt32FromField.
		/// </summary>
		public static MethodInfo GetReadFromFieldMethod(Type structPtrClassType, Type variableType)
		{
			MethodInfo method;
			if (variableType == Types.BoolType)
			{
				method = ReflectionHelpers.GetMethod(structPtrClassType, "ReadBoolFromField", BindingFlags.Instance | BindingFlags.NonPublic);
			}
			else if (variableType == Types.ByteType)
			{
				method = ReflectionHelpers.GetMethod(structPtrClassType, "ReadByteFromField", BindingFlags.Instance | BindingFlags.NonPublic);
			}
			else if (variableType == Types.ShortType)
			{
				method = ReflectionHelpers.GetMethod(structPtrClassType, "ReadInt16FromField", BindingFlags.Instance | BindingFlags.NonPublic);
			}
			else if (variableType == Types.CharType)
			{
				method = ReflectionHelpers.GetMethod(structPtrClassType, "ReadCharFromField", BindingFlags.Instance | BindingFlags.NonPublic);
			}
			else if (variableType == Types.IntType)
			{
				method = ReflectionHelpers.GetMethod(structPtrClassType, "ReadInt32FromField", BindingFlags.Instance | BindingFlags.NonPublic);
			}
			else if (variableType == Types.LongType)
			{
				method = ReflectionHelpers.GetMethod(structPtrClassType, "ReadInt64FromField", BindingFlags.Instance | BindingFlags.NonPublic);
			}
			else if (variableType == Types.DoubleType)
			{
				method = ReflectionHelpers.GetMethod(structPtrClassType, "ReadDoubleFromField", BindingFlags.Instance | BindingFlags.NonPublic);
			}
			else if (variableType == Types.IntPtrType)
			{
				method = ReflectionHelpers.GetMethod(structPtrClassType, "ReadIntPtrFromField", BindingFlags.Instance | BindingFlags.NonPublic);
			}
			else if (Types.IsEnumType(variableType))
			{
				// The enum reader is generic, so it is closed over the actual enum type.
				method = ReflectionHelpers.GetMethod(structPtrClassType, "ReadEnumFromField", BindingFlags.Instance | BindingFlags.NonPublic);
				method = method.MakeGenericMethod(new[] { variableType });
			}
			else
			{
				// Any type not matched above, struct or otherwise, is read through this generic
				// method closed over that type.
				method = ReflectionHelpers.GetMethod(structPtrClassType, "ReadStructFromField", BindingFlags.Instance | BindingFlags.NonPublic);
				if (method != null)
				{
					method = method.MakeGenericMethod(new[] { variableType });
				}
			}

			if (method == null)
			{
				throw new InvalidOperationException(string.Format("Couldn't find Read method for type {0}", variableType.Name));
			}
			return method;
		}

		/// <summary>
		/// Uses the same type order as GetReadFromFieldMethod, so reads and writes of one field
		/// pick matching method pairs, such as ReadDoubleFromField and WriteDoubleToField.
		/// </summary>
		public static MethodInfo GetWriteToFieldMethod(Type structPtrClassType, Type variableType)
		{
			MethodInfo method;
			if (variableType == Types.BoolType)
			{
				method = ReflectionHelpers.GetMethod(structPtrClassType, "WriteBoolToField", BindingFlags.Instance | BindingFlags.NonPublic);
			}
			else if (variableType == Types.ByteType)
			{
				method = ReflectionHelpers.GetMethod(structPtrClassType, "WriteByteToField", BindingFlags.Instance | BindingFlags.NonPublic);
			}
			else if (variableType == Types.ShortType)
			{
				method = ReflectionHelpers.GetMethod(structPtrClassType, "WriteInt16ToField", BindingFlags.Instance | BindingFlags.NonPublic);
			}
			else if (variableType == Types.CharType)
			{
				method = ReflectionHelpers.GetMethod(structPtrClassType, "WriteCharToField", BindingFlags.Instance | BindingFlags.NonPublic);
			}
			else if (variableType == Types.IntType)
			{
				method = ReflectionHelpers.GetMethod(structPtrClassType, "WriteInt32ToField", BindingFlags.Instance | BindingFlags.NonPublic);
			}
			else if (variableType == Types.LongType)
			{
				method = ReflectionHelpers.GetMethod(structPtrClassType, "WriteInt64ToField", BindingFlags.Instance | BindingFlags.NonPublic);
			}
			else if (variableType == Types.DoubleType)
			{
				method = ReflectionHelpers.GetMethod(structPtrClassType, "WriteDoubleToField", BindingFlags.Instance | BindingFlags.NonPublic);
			}
			else if (variableType == Types.IntPtrType)
			{
				method = ReflectionHelpers.GetMethod(structPtrClassType, "WriteIntPtrToField", BindingFlags.Instance | BindingFlags.NonPublic);
			}
			else if (Types.IsEnumType(variableType))
			{
				method = ReflectionHelpers.GetMethod(structPtrClassType, "WriteEnumToField", BindingFlags.Instance | BindingFlags.NonPublic);
				method = method.MakeGenericMethod(new[] { variableType });
			}
			else
			{
				method = ReflectionHelpers.GetMethod(structPtrClassType, "WriteStructToField", BindingFlags.Instance | BindingFlags.NonPublic);
				if (method != null)
				{
					method = method.MakeGenericMethod(new[] { variableType });
				}
			}

			if (method == null)
			{
				throw new InvalidOperationException(string.Format("Couldn't find Read method for type {0}", variableType.Name));
			}

			return method;
		}

		public static MethodInfo ToStructMethodInfo(Type structPtrType)
		{
			// Returns the public instance ToStruct method, found on the definition when the
			// pointer type is generic over an uncreated builder.
			MethodInfo mi = ReflectionHelpers.GetMethod(structPtrType, "ToStruct", BindingFlags.Instance | BindingFlags.Public);

			if (mi == null)
				throw new InvalidOperationException("Couldn't get StructPtr<>::ToStruct MethodInfo");

			return mi;
		}

		public static ConstructorInfo ConstructorInfo(Type structPtrType)
		{
			// Looks up the public parameterless constructor.
			ConstructorInfo constructor = ReflectionHelpers.GetConstructor(structPtrType, Type.EmptyTypes, BindingFlags.Instance | BindingFlags.Public);

			if (constructor == null)
				throw new InvalidOperationException("Couldn't get StructPtr<>::ctor ConstructorInfo");

			return constructor;
		}

		public static ConstructorInfo ConstructorInfo(Type structPtrType, Type parameter)
		{
			// When parameter is the pointer type itself, ReflectionHelpers routes the lookup to
			// the copy constructor.
			ConstructorInfo constructor = ReflectionHelpers.GetConstructor(structPtrType, new[] { parameter }, BindingFlags.Instance | BindingFlags.Public);

			if (constructor == null)
				throw new InvalidOperationException("Couldn't get StructPtr<>::ctor ConstructorInfo");

			return constructor;
		}

		public static MethodInfo GetReadFromBitfieldMethod(Type structPtrClassType, Type fieldType)
		{
			MethodInfo method = null;
			// The reader is chosen by the field type's byte size, not by the type itself, so any
			// type whose size is reported as 4 uses ReadInt32FromBitfield. Sizes other than 1, 2,
			// 4 and 8 throw.
			switch (SizeOfType.Get(fieldType))
			{
				case 1:
					method = ReflectionHelpers.GetMethod(structPtrClassType, "ReadByteFromBitfield", BindingFlags.Instance | BindingFlags.NonPublic);
					break;
				case 2:
					method = ReflectionHelpers.GetMethod(structPtrClassType, "ReadInt16FromBitfield", BindingFlags.Instance | BindingFlags.NonPublic);
					break;
				case 4:
					method = ReflectionHelpers.GetMethod(structPtrClassType, "ReadInt32FromBitfield", BindingFlags.Instance | BindingFlags.NonPublic);
					break;
				case 8:
					method = ReflectionHelpers.GetMethod(structPtrClassType, "ReadInt64FromBitfield", BindingFlags.Instance | BindingFlags.NonPublic);
					break;
				default:
					throw new InvalidOperationException(string.Format("Invalid type for bitfield : {0}", fieldType.FullName));
			}

			if (method == null)
			{
				throw new InvalidOperationException(string.Format("Couldn't get bitfield read method for type : {0}", fieldType.FullName));
			}
			return method;
		}

		public static MethodInfo GetWriteToBitfieldMethod(Type structPtrClassType, Type fieldType)
		{
			MethodInfo method = null;
			// Uses the same size table as the read lookup, so a bitfield reads and writes through
			// methods of the same width.
			switch (SizeOfType.Get(fieldType))
			{
				
				case 1:
					method = ReflectionHelpers.GetMethod(structPtrClassType, "WriteByteToBitfield", BindingFlags.Instance | BindingFlags.NonPublic);
					break;
				case 2:
					method = ReflectionHelpers.GetMethod(structPtrClassType, "WriteInt16ToBitfield", BindingFlags.Instance | BindingFlags.NonPublic);
					break;
				case 4:
					method = ReflectionHelpers.GetMethod(structPtrClassType, "WriteInt32ToBitfield", BindingFlags.Instance | BindingFlags.NonPublic);
					break;
				case 8:
					method = ReflectionHelpers.GetMethod(structPtrClassType, "WriteInt64ToBitfield", BindingFlags.Instance | BindingFlags.NonPublic);
					break;
				default:
					throw new InvalidOperationException(string.Format("Invalid type for bitfield : {0}", fieldType.FullName));
			}

			if (method == null)
			{
				throw new InvalidOperationException(string.Format("Couldn't get bitfield write method for type : {0}", fieldType.FullName));
			}
			return method;
		}
	}
}
