/*
 * Maps parsed variable types to the .NET types used in generated signatures. TypeFinderBase
 * resolves the base definition, creating user types through AssemblyWriter.CreateType, and then
 * layers array, pointer and reference forms through abstract hooks. InterfaceTypeFinder and
 * ConstReferenceToByValueTypeFinder fill those hooks differently for interface signatures.
 * VariableKindTypeFinderBase instead dispatches on the variable's kind, and RawTypeFinder uses
 * that to turn pointers, delegates and void into IntPtr, bool into byte and enums into int. The
 * finders hold no state, and each static GetInterfaceVariableType helper builds a fresh finder per
 * call.
 */
using System;
using System.Reflection.Emit;

namespace JaldeBex.Export.TypeFinders
{
	internal abstract class TypeFinderBase : ITypeFinder
	{
		protected TypeFinderBase()
		{
		}
		
		protected abstract Type GetPointerType (AssemblyWriter assemblyWriter, Type type, Parser.IVariable variable, bool first);
		protected abstract Type GetArrayType (AssemblyWriter assemblyWriter, Parser.IVariable variable, Type type);
		protected abstract Type GetByRefType (Parser.IVariable variable, Type type);
		protected abstract Type GetUserDefinedType (StructWriter structWriter);

		/// <summary>
		/// Non-struct user types return their writer's Type at once, while struct writers go
		/// through GetUserDefinedType so each finder chooses between the struct and its
		/// StructPtrType. Standard types come from StandardTypeCollection, keyed by type and
		/// IsLong. A null result from either path throws InvalidOperationException.
		/// </summary>
		public virtual Type FindType (AssemblyWriter assemblyWriter, Parser.IDefinition type)
		{
			Parser.IStandardType standardType = type as Parser.IStandardType;
			
			Type backingType = null;

			if (standardType == null)
			{
				ITypeWriter userType = assemblyWriter.CreateType (type);
				
				if (userType == null)
				{
					throw new System.InvalidOperationException (string.Format("Unable to create user defined type {0}", type.Name));
				}
				
				StructWriter structWriter = userType as StructWriter;
				
				if (structWriter == null)
				{
					return userType.Type;
				}
				
				backingType = GetUserDefinedType (structWriter);
			}
			else
			{
				backingType = StandardTypeCollection.GetType(standardType.Type, standardType.IsLong);
			}
			
			if (backingType == null)
			{
				throw new System.InvalidOperationException (string.Format("Unable to find type {0}", type.Name));
			}

			return backingType;
		}
		
		/// <summary>
		/// Builds the type in a fixed order: base type, array, pointer levels, then reference, so a
		/// reference always wraps the rest. The first flag tells GetPointerType whether the current
		/// '*' is the outermost indirection of the underlying type. It is cleared when the array
		/// step has already produced an IPinnable type or when the typedef itself contributes
		/// pointers.
		/// </summary>
		public virtual Type GetVariableType (AssemblyWriter assemblyWriter, Parser.IVariable variable)
		{
			Type variableType = FindType (assemblyWriter, variable.Type.Definition);
			string pointersAndReferences = variable.PointersAndReferences;
			
			bool first = true;
			
			if (VariableType.IsArray(variable))
			{
				variableType = GetArrayType(assemblyWriter, variable, variableType);
				
				if (Types.IsIPinnableType (variableType))
				{
					first = false;
				}
			}
			
			if (VariableType.IsTypedefType(variable))
			{
				Parser.ITypedef typedef = variable.Type.Definition as Parser.ITypedef;
				
				if (VariableType.GetTypedefPointerCount(typedef) > 0)
				{
					first = false;
				}
			}
			
			int pointerCount = VariableType.GetPointerCount(variable);
			
			// Only '*' characters among the first pointerCount characters of PointersAndReferences
			// add a level, so that string must be at least that long. Example: int** calls
			// GetPointerType twice, with first true only on the first call.
			for (int pindex = 0; pindex < pointerCount; pindex++)
			{
				if (pointersAndReferences[pindex] == '*')
				{
					variableType = GetPointerType (assemblyWriter, variableType, variable, first);
					first = false;
				}
			}
			
			if (VariableType.IsReference(variable))
			{
				variableType = GetByRefType(variable, variableType);
			}
			
			return variableType;
		}
	}
	
	internal abstract class InterfaceTypeFinderBase : TypeFinderBase
	{
		protected InterfaceTypeFinderBase()
		{
		}
		
		/// <summary>
		/// For an IPinnable variable, the first pointer level is absorbed into the user type itself
		/// (the struct's StructPtrType or the writer's Type), and the incoming type is ignored.
		/// Otherwise a void type becomes IntPtr and any other type is wrapped by
		/// MarshalClassTypes.GetArrayPtrType.
		/// </summary>
		protected override Type GetPointerType (AssemblyWriter assemblyWriter, Type type, Parser.IVariable variable, bool first)
		{
			if (VariableType.IsIPinnableType(variable))
			{
				if (first)
				{
					ITypeWriter typeWriter = assemblyWriter.CreateType (variable.Type.Definition);
					StructWriter structTypeWriter = typeWriter as StructWriter;
					
					if (structTypeWriter != null)
					{
						return structTypeWriter.StructPtrType.Type;
					}
					else
					{
						return typeWriter.Type;
					}
				}
			}

			if (type == Types.VoidType)
			{
				return Types.IntPtrType;
			}

			return MarshalClassTypes.GetArrayPtrType (variable, type);
		}

		/// <summary>
		/// Struct-pointer variables keep their type unchanged as arrays, whether directly or
		/// through a typedef whose root is one; other arrays are wrapped by
		/// MarshalClassTypes.GetArrayPtrType.
		/// </summary>
		protected override Type GetArrayType (AssemblyWriter assemblyWriter, Parser.IVariable variable, Type type)
		{
			if (VariableType.IsStructPtrType (variable))
			{
				return type;
			}
			
			if (VariableType.IsTypedefType (variable) && VariableType.IsStructPtrType (VariableType.GetRootTypedefDefinition(variable.Type.Definition as Parser.ITypedef)))
			{
				return type;
			}
			
			return MarshalClassTypes.GetArrayPtrType (variable, type);
		}
	}
	
	/// <summary>
	/// Finder for interface signatures: arrays always become IntPtr, structs use the struct
	/// writer's own Type, and every reference is passed by ref.
	/// </summary>
	internal class InterfaceTypeFinder : InterfaceTypeFinderBase
	{
		public InterfaceTypeFinder()
		{
		}
		
		/// <summary>
		/// Post-processes the base result. A typedef of a struct pointer, with no pointers on
		/// either the variable or the typedef, is replaced by Types.GetStructTypedefBaseType, and
		/// by-ref is restored for references. Any IPinnable result becomes IntPtr, and stays by-ref
		/// if the result was by-ref.
		/// </summary>
		public override Type GetVariableType (AssemblyWriter assemblyWriter, Parser.IVariable variable)
		{
			Type variableType = base.GetVariableType (assemblyWriter, variable);
			
			if (VariableType.IsTypedefType(variable))
			{
				Parser.ITypedef typedef = variable.Type.Definition as Parser.ITypedef;
				
				if ((VariableType.GetPointerCount(variable) == 0) && (VariableType.GetTypedefPointerCount(typedef) == 0) && Types.IsStructPtrType (variableType))
				{
					variableType = Types.GetStructTypedefBaseType (variableType);
					
					if (VariableType.IsReference(variable))
					{
						variableType = variableType.MakeByRefType();
					}
					
					return variableType;
				}
			}
			
			if (Types.IsIPinnableType (variableType))
			{
				if (variableType.IsByRef)
				{
					return Types.IntPtrType.MakeByRefType();
				}
				return Types.IntPtrType;
			}

			return variableType;
		}

		protected override Type GetArrayType (AssemblyWriter assemblyWriter, Parser.IVariable variable, Type type)
		{
			return Types.IntPtrType;
		}

		protected override Type GetUserDefinedType (StructWriter structWriter)
		{
			return structWriter.Type;
		}

		protected override Type GetByRefType (Parser.IVariable variable, Type type)
		{
			return type.MakeByRefType();
		}

		public static System.Type GetInterfaceVariableType(AssemblyWriter assemblyWriter, Parser.IVariable variable)
		{
			ITypeFinder typeFinder = new InterfaceTypeFinder();
			
			return typeFinder.GetVariableType (assemblyWriter, variable);
		}
	}
	
	/// <summary>
	/// Handles pointers and arrays like InterfaceTypeFinder, but structs resolve to their
	/// StructPtrType and const references are passed by value. It keeps
	/// TypeFinderBase.GetVariableType, so IPinnable results are not turned into IntPtr.
	/// </summary>
	internal class ConstReferenceToByValueTypeFinder : InterfaceTypeFinderBase
	{
		public ConstReferenceToByValueTypeFinder()
		{
		}
		
		protected override Type GetUserDefinedType (StructWriter structWriter)
		{
			return structWriter.StructPtrType.Type;
		}

		protected override Type GetByRefType (Parser.IVariable variable, Type type)
		{
			// Example: a resolved type T stays T for a const reference and becomes T by ref
			// otherwise.
			if (VariableType.IsConst(variable))
			{
				return type;
			}
			return type.MakeByRefType();
		}
		
		public static System.Type GetInterfaceVariableType(AssemblyWriter assemblyWriter, Parser.IVariable variable)
		{
			ITypeFinder typeFinder = new ConstReferenceToByValueTypeFinder();
			
			return typeFinder.GetVariableType (assemblyWriter, variable);
		}
	}
	
	/// <summary>
	/// Dispatches on the variable's kind in a fixed order: standard, enum, struct pointer,
	/// delegate, typedef. The first match wins, so a variable that passes several checks is handled
	/// by the earlier one. Pointer count, reference flag and array size are computed once and
	/// passed to each hook.
	/// </summary>
	internal abstract class VariableKindTypeFinderBase : ITypeFinder
	{
		protected VariableKindTypeFinderBase()
		{
		}

		#region ITypeFinder Members
		
		public Type GetVariableType(AssemblyWriter assemblyWriter, Parser.IVariable variable)
		{
			int pointerCount = VariableType.GetPointerCount (variable);
			bool isReference = VariableType.IsReference (variable);
			int arrayDimensions = VariableType.GetArraySize (variable);
			
			if (VariableType.IsStandardType(variable))
			{
				return GetStandardType (assemblyWriter, variable, pointerCount, isReference, arrayDimensions);
			}
			
			if (VariableType.IsEnumType(variable))
			{
				return GetEnumType (assemblyWriter, variable, pointerCount, isReference, arrayDimensions);
			}
			
			if (VariableType.IsStructPtrType(variable))
			{
				return GetStructPtrType (assemblyWriter, variable, pointerCount, isReference, arrayDimensions);
			}
			
			if (VariableType.IsDelegateType(variable))
			{
				return GetDelegateType (assemblyWriter, variable, pointerCount, isReference, arrayDimensions);
			}
			
			if (VariableType.IsTypedefType(variable))
			{
				return GetTypedefType (assemblyWriter, variable, pointerCount, isReference, arrayDimensions);
			}

			// Any other kind throws InvalidOperationException naming the definition.
			throw new InvalidOperationException (string.Format ("Unsupported type {0}", variable.Type.Definition.Name));
		}
		
		#endregion
		
		protected abstract Type GetStandardType (AssemblyWriter assemblyWriter, Parser.IVariable variable, int pointerCount, bool isReference, int arrayDimensions);
		protected abstract Type GetEnumType (AssemblyWriter assemblyWriter, Parser.IVariable variable, int pointerCount, bool isReference, int arrayDimensions);
		protected abstract Type GetStructPtrType (AssemblyWriter assemblyWriter, Parser.IVariable variable, int pointerCount, bool isReference, int arrayDimensions);
		protected abstract Type GetDelegateType (AssemblyWriter assemblyWriter, Parser.IVariable variable, int pointerCount, bool isReference, int arrayDimensions);
		protected abstract Type GetTypedefType (AssemblyWriter assemblyWriter, Parser.IVariable variable, int pointerCount, bool isReference, int arrayDimensions);
		
		protected ITypeWriter GetTypeWriter (AssemblyWriter assemblyWriter, Parser.IDefinition type)
		{
			ITypeWriter typeWriter = assemblyWriter.CreateType(type);
			
			if (typeWriter == null)
			{
				throw new JaldeBexExportException (string.Format("Unable to create user defined type {0}", type.Name), type);
			}
			
			return typeWriter;
		}
		
		protected Type GetStandardType (Parser.IDefinition type)
		{
			Parser.IStandardType standardType = type as Parser.IStandardType;
			
			if (standardType == null)
			{
				throw new ArgumentException ("Type is not a standard type", "type");
			}
			
			return StandardTypeCollection.GetType(standardType.Type, standardType.IsLong);
		}
		
		/// <summary>
		/// Wraps the base type once per pointer level in Types.ArrayPtrType. Example: pointerCount
		/// 2 over T closes the generic over T and then over that result, while 0 returns T
		/// unchanged.
		/// </summary>
		protected Type GetArrayPtrType (Type baseType, int pointerCount)
		{
			Type arrayType = baseType;
			
			for (int index = 0; index < pointerCount; index++)
			{
				arrayType = Types.ArrayPtrType.MakeGenericType (new Type[] {arrayType});
			}
			
			return arrayType;
		}
		
		/// <summary>
		/// Any positive array size yields a single-dimension array T[]; the size value itself is
		/// not encoded in the type.
		/// </summary>
		protected Type MakeArrayType (Type baseType, int arrayDimensions)
		{
			if (arrayDimensions > 0)
			{
				return baseType.MakeArrayType();
			}
			
			return baseType;
		}
		
		protected Type MakeReferenceType (Type baseType, bool isReference)
		{
			if (isReference)
			{
				return baseType.MakeByRefType();
			}
			
			return baseType;
		}
	}
	
	internal class RawTypeFinder : VariableKindTypeFinderBase
	{
		/// <summary>
		/// Example: void* arrives with pointerCount 1, is reduced to 0 and returns IntPtr, while
		/// void** keeps one level and returns IntPtr through the pointer branch. A plain bool
		/// becomes byte, and a bool array becomes byte[].
		/// </summary>
		protected override Type GetStandardType (AssemblyWriter assemblyWriter, Parser.IVariable variable, int pointerCount, bool isReference, int arrayDimensions)
		{
			Type variableType = GetStandardType (variable.Type.Definition);
			
			if (variableType == Types.BoolType)
			{
				variableType = Types.ByteType;
			}
			else if (variableType == Types.VoidType)
			{
				// Since void is treated like bool (a standard type) it will only indicate one level
				// of indirection. Since a void pointer is bascially an intPtr we will take away a level of indirection
				// before we move on.
				
				pointerCount--;
				
				if (pointerCount < 0)
				{
					pointerCount = 0;
				}
				
				variableType = Types.IntPtrType;
			}
			
			// We ignore arrayDimensions for standard types because if its a pointer it will always
			// just be an intPtr and if its not a pointer its value type which we don't care about.
			if (pointerCount > 0)
			{
				return MakeReferenceType (Types.IntPtrType, isReference);
			}
			
			variableType = MakeArrayType (variableType, arrayDimensions);
			variableType = MakeReferenceType (variableType, isReference);
			
			return variableType;
		}

		/// <summary>
		/// Enums are exchanged as int, and any pointer to an enum becomes IntPtr.
		/// </summary>
		protected override Type GetEnumType (AssemblyWriter assemblyWriter, Parser.IVariable variable, int pointerCount, bool isReference, int arrayDimensions)
		{
			if (pointerCount > 0)
			{
				return MakeReferenceType (Types.IntPtrType, isReference);
			}

			Type variableType = Types.IntType;
			variableType = MakeArrayType (variableType, arrayDimensions);
			variableType = MakeReferenceType (variableType, isReference);

			return variableType;
		}

		protected override Type GetStructPtrType (AssemblyWriter assemblyWriter, Parser.IVariable variable, int pointerCount, bool isReference, int arrayDimensions)
		{
			if (pointerCount > 0)
			{
				return MakeReferenceType (Types.IntPtrType, isReference);
			}

			// GetTypeWriter runs, and throws for a struct that cannot be created, even when the
			// array branch below replaces the type with byte. Example: a struct array becomes
			// byte[].
			ITypeWriter structTypeWriter = GetTypeWriter (assemblyWriter, variable.Type.Definition);
	
			Type variableType = structTypeWriter.Type;
			
			// As with standard types ignore array dimensions > 1 because with no levels of indirection its a value type.
			// So if we're here we know its just gonna be 1 if there is an array.
			if (arrayDimensions > 0)
			{
				variableType = Types.ByteType;
			}
			
			variableType = MakeArrayType (variableType, arrayDimensions);
			variableType = MakeReferenceType (variableType, isReference);

			return variableType;
		}

		/// <summary>
		/// Delegates are always IntPtr-based. More than one indirection returns a plain IntPtr (by
		/// ref for a reference); otherwise arrays and references apply, so a delegate array becomes
		/// IntPtr[].
		/// </summary>
		protected override Type GetDelegateType (AssemblyWriter assemblyWriter, Parser.IVariable variable, int pointerCount, bool isReference, int arrayDimensions)
		{
			Type variableType = Types.IntPtrType;
			
			// We currently don't support pointers to delegates, so more than one level of indirection is just an IntPtr.
			if (pointerCount > 1)
			{
				return MakeReferenceType (variableType, isReference);
			}
			
			variableType = MakeArrayType (variableType, arrayDimensions);
			variableType = MakeReferenceType (variableType, isReference);
			
			return variableType;
		}

		/// <summary>
		/// Example: if GetTypedefPointerCount reports 1 and the root is void, a variable with no
		/// pointers has totalPointers 0 + 1 - 1 = 0, so it recurses on the root typedef. One more
		/// '*' on the variable makes it IntPtr.
		/// </summary>
		protected override Type GetTypedefType (AssemblyWriter assemblyWriter, Parser.IVariable variable, int pointerCount, bool isReference, int arrayDimensions)
		{
			Parser.ITypedef typedef = variable.Type.Definition as Parser.ITypedef;
			if (typedef == null)
			{
				throw new InvalidOperationException ("Variable is not an ITypedef");
			}
			
			// Work out the base type of this typedef
			Parser.ITypedef rootTypedef = VariableType.GetRootTypedefDefinition (typedef);
			
			// Work out the total indirection
			int totalPointers = pointerCount + VariableType.GetTypedefPointerCount (typedef);

			// The base type might be a void typedef in which case we have to take away one level of indirection.
			Parser.IStandardType rootStandardType;
			if (VariableType.IsStandardType(rootTypedef))
			{
				rootStandardType = rootTypedef.Type.Definition as Parser.IStandardType;
				if (rootStandardType.Type == Parser.StandardTypes.VoidType)
				{
					totalPointers--;
				}
			}

			// Don't support pointers to pointers	
			if (totalPointers > 0)
			{
				return MakeReferenceType (Types.IntPtrType, isReference);
			}
		
			// Recursing through GetVariableType with the root typedef lets the root's own kind
			// decide the element type before the variable's array size and reference flag are
			// applied.
			Type variableType = GetVariableType (assemblyWriter, rootTypedef);
			variableType = MakeArrayType (variableType, arrayDimensions);
			variableType = MakeReferenceType (variableType, isReference);
			
			return variableType;
		}

		public static System.Type GetInterfaceVariableType(AssemblyWriter assemblyWriter, Parser.IVariable variable)
		{
			ITypeFinder typeFinder = new RawTypeFinder();
			
			return typeFinder.GetVariableType (assemblyWriter, variable);
		}
	}
}
