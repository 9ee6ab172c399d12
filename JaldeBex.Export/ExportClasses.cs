/*
 * Helpers that emit types and IL while exporting parsed definitions into a dynamic assembly.
 * UnionVariableWriter places each union member at offset 0 and records its byte size.
 * NestedTypeBuilder and EnumWriter choose the builder that a nested type hangs off, and a struct
 * parent is redirected to its StructPtrType builder. EnumWriter builds an enum in two phases: the
 * literal members are added on the first Write, and the runtime type is created only once
 * Types.IsDeclaringTypeCreated allows it. ILEmitter wraps ILGenerator with helpers that pick the
 * shortest argument and local opcode forms and emit an ArgumentException throw.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using JaldeBex.Parser;

namespace JaldeBex.Export
{
	/// <summary>
	/// Field writer for union members; besides the base field handling it tracks Size, the member's
	/// byte size, which callers can read after DefineField has run.
	/// </summary>
	internal class UnionVariableWriter : VariableWriter
	{
		private	int		_size;
		
		public UnionVariableWriter(AssemblyWriter assemblyWriter, IExportWriter parent, TypeBuilder typeBuilder, IVariable variable, AccessTypes accessType) : base(assemblyWriter, parent, typeBuilder, variable, accessType)
		{
		}
		
		/// <summary>
		/// Stays zero until DefineField has run.
		/// </summary>
		public int Size
		{
			get { return _size; }
		}
		
		protected override void WriteFieldMarshalAttributes(FieldBuilder fieldBuilder)
		{
			base.WriteFieldMarshalAttributes(fieldBuilder);
			
			// Added after the base marshal attributes so every member of the union starts at
			// offset 0 and the members overlap.
			fieldBuilder.SetCustomAttribute (MarshalAsAttributeWriter.CreateFieldOffsetAttribute(0));
		}
		
		/// <summary>
		/// Only computes the byte size: for an array the per-element size is multiplied by the
		/// total element count from VariableType.GetArraySize. Example: an element size of 4 with a
		/// total array size of 10 gives _size 40, while a total of 0 or less leaves the single
		/// element size.
		/// </summary>
		protected override void DefineField(Type variableType)
		{
			// Arrays are measured by their element type; the element count is applied below.
			if (variableType.IsArray)
			{
				_size = Marshal.SizeOfType.Get (variableType.GetElementType());
			}
			else
			{
				_size = Marshal.SizeOfType.Get (variableType);
			}
			
			int totalArraySize = VariableType.GetArraySize(Variable);
			if (totalArraySize > 0)
			{
				_size *= totalArraySize;
			}
		}
	}
	
	/// <summary>
	/// Resolves the builder that an exporter's nested types are defined on. It returns null when
	/// the exporter is not a TypeWriter, the StructPtrType builder for a StructWriter, and the
	/// TypeWriter's own builder otherwise.
	/// </summary>
	internal static class NestedTypeBuilder
	{
		public static TypeBuilder Get(IExportWriter exportWriter)
		{
			TypeWriter typeWriter = exportWriter as TypeWriter;
			
			if (typeWriter == null)
			{
				return null;
			}
			
			StructWriter structWriter = typeWriter as StructWriter;
			
			if (structWriter == null)
			{
				return typeWriter.TypeBuilder;
			}
			return structWriter.StructPtrType.TypeBuilder;
		}
	}
	
	/// <summary>
	/// Emits an enum type whose literal members come from the parsed IEnum; the constructor defines
	/// the type and Write fills it and creates it.
	/// </summary>
	internal class EnumWriter : ExportWriter, ITypeWriter
	{
		private		IEnum					_enum;
		private		TypeBuilder				_enumBuilder;
		private		TypeBuilder				_parentBuilder;
		private		System.Type				_type;
		private		bool							_written;
		
		public EnumWriter(AssemblyWriter assemblyWriter, IExportWriter parent, IEnum definition, TypeAttributes attributes) : base(assemblyWriter, parent, definition.Name)
		{
			_enum = definition;
			// With no TypeWriter parent the enum becomes a top-level type named with the parent's
			// namespace. Otherwise it is nested, and a struct parent nests it in the StructPtrType
			// builder, which must already exist or construction throws.
			TypeWriter typeWriter = parent as TypeWriter;
			
			if (typeWriter == null)
			{
				string nameSpace = ExportNamespaceNavigator.GetNamespace (parent);
				
				string qualifiedEnumName = ExportNamespaceNavigator.Combine (nameSpace, Name);
				
				_enumBuilder = AssemblyWriter.ModuleBuilder.DefineType (qualifiedEnumName, attributes | TypeAttributes.Sealed | TypeAttributes.AutoClass, Types.EnumType);
			}
			else
			{
				StructWriter structWriter = typeWriter as StructWriter;
				
				if (structWriter == null)
				{
					_parentBuilder = typeWriter.TypeBuilder;
				}
				else
				{
					if (structWriter.StructPtrType == null)
					{
						throw new JaldeBexExportException ("StructPtrWriter has not been created", definition);
					}
					
					_parentBuilder = structWriter.StructPtrType.TypeBuilder;
				}
				
				_enumBuilder = _parentBuilder.DefineNestedType (Name, NestedTypeAttributes.Get(attributes | TypeAttributes.Sealed | TypeAttributes.AutoClass), Types.EnumType);
			}

			// An enum type carries an instance field named value__, marked SpecialName, that holds
			// the underlying value; here it is Types.IntType, and the literal constants set in
			// Write must match it.
			_enumBuilder.DefineField ("value__", Types.IntType, FieldAttributes.Private | FieldAttributes.SpecialName);
		}
		
		/// <summary>
		/// Returns the unfinished TypeBuilder until CreateType has succeeded, then the created
		/// runtime type, so callers can reference the enum before it is complete.
		/// </summary>
		public virtual System.Type Type
		{
			get 
			{
				if (_type == null)
				{
					return _enumBuilder;
				}

				return _type;
			}
		}
		
		public TypeBuilder TypeBuilder
		{
			get { return _enumBuilder; }
		}
		
		/// <summary>
		/// Can be called repeatedly: _written keeps the members from being defined twice, and
		/// creation is retried on each call until Types.IsDeclaringTypeCreated reports true for the
		/// builder. Once _type is set the method does nothing.
		/// </summary>
		public virtual void Write()
		{
			if (_type == null)
			{
				if (!_written)
				{
					_written = true;
					
					foreach (IEnumValue value in _enum.Members)
					{
						// Each member is a public static literal field typed as the enum itself,
						// holding IntValue as its constant.
						FieldBuilder fieldBuilder = _enumBuilder.DefineField (value.Name, _enumBuilder, FieldAttributes.Literal | FieldAttributes.Public | FieldAttributes.Static);
						fieldBuilder.SetConstant (value.IntValue);
					}
				}

				if (Types.IsDeclaringTypeCreated(_enumBuilder))
				{
					_type = _enumBuilder.CreateType();
				}
			}
		}
	}
	
	/// <summary>
	/// Index-based helpers pick the shortest encoding: dedicated opcodes for 0 to 3 where they
	/// exist, the _S form with a byte operand up to 255, and the full form above that.
	/// </summary>
	internal static class ILEmitter
	{
		private static ConstructorInfo GetArgumentExceptionConstructorInfo()
		{
			ConstructorInfo argumentExceptionConstructorInfo = typeof(ArgumentException).GetConstructor (new Type[] {typeof(string), typeof(string)});
			
			if (argumentExceptionConstructorInfo == null)
			{
				throw new InvalidOperationException ("Couldn't get ArgumentException::ctor ConstructorInfo");
			}
			return argumentExceptionConstructorInfo;
		}
		
		/// <summary>
		/// Looked up once when the class is first initialized; if the two-string constructor is not
		/// found, the InvalidOperationException surfaces through that initialization.
		/// </summary>
		private static readonly ConstructorInfo ArgumentExceptionConstructorInfo = GetArgumentExceptionConstructorInfo();
		
		/// <summary>
		/// Example: index 2 emits Ldarg_2, 10 emits Ldarg_S 10 and 300 emits Ldarg 300. A negative
		/// index makes Convert.ToByte throw OverflowException.
		/// </summary>
		public static void PushArgumentOntoStack (ILGenerator ilGenerator, int index)
		{
			switch (index)
			{
			case 0:
				ilGenerator.Emit (OpCodes.Ldarg_0);
				break;
			case 1:
				ilGenerator.Emit (OpCodes.Ldarg_1);
				break;
			case 2:
				ilGenerator.Emit (OpCodes.Ldarg_2);
				break;
			case 3:
				ilGenerator.Emit (OpCodes.Ldarg_3);
				break;
			default:
				if (index <= 255)
				{
					ilGenerator.Emit (OpCodes.Ldarg_S, Convert.ToByte(index));
				}
				else
				{
					ilGenerator.Emit (OpCodes.Ldarg, index);
				}
				break;
			}
		}

		/// <summary>
		/// Ldarga has no dedicated opcodes for 0 to 3, so only the _S and full forms are used.
		/// </summary>
		public static void PushArgumentAddressOntoStack(ILGenerator ilGenerator, int index)
		{
			if (index <= 255)
			{
				ilGenerator.Emit (OpCodes.Ldarga_S, Convert.ToByte(index));
			}
			else
			{
				ilGenerator.Emit (OpCodes.Ldarga, index);
			}
		}
		
		public static void CallMethod (ILGenerator ilGenerator, MethodInfo info)
		{
			ilGenerator.Emit (OpCodes.Call, info);
		}
		
		public static void Return (ILGenerator generator)
		{
			generator.Emit (OpCodes.Ret);
		}
		
		public static LocalBuilder DeclareLocalVariable (ILGenerator generator, Type type, string name)
		{
			return generator.DeclareLocal (type);
		}

		/// <summary>
		/// Pops the value on top of the evaluation stack into the local at index, using the same
		/// size bands as PushArgumentOntoStack.
		/// </summary>
		public static void PopLocalVariableValueFromStack (ILGenerator generator, int index)
		{
			switch (index)
			{
			case 0:
				generator.Emit (OpCodes.Stloc_0);
				break;
			case 1:
				generator.Emit (OpCodes.Stloc_1);
				break;
			case 2:
				generator.Emit (OpCodes.Stloc_2);
				break;
			case 3:
				generator.Emit (OpCodes.Stloc_3);
				break;
			default:
				if (index <= 255)
				{
					generator.Emit (OpCodes.Stloc_S, Convert.ToByte(index));
				}
				else
				{
					generator.Emit (OpCodes.Stloc, index);
				}
				break;
			}
		}
		
		public static void PushLocalVariableValueOntoStack (ILGenerator generator, int index)
		{
			switch (index)
			{
			case 0:
				generator.Emit (OpCodes.Ldloc_0);
				break;
			case 1:
				generator.Emit (OpCodes.Ldloc_1);
				break;
			case 2:
				generator.Emit (OpCodes.Ldloc_2);
				break;
			case 3:
				generator.Emit (OpCodes.Ldloc_3);
				break;
			default:
				if (index <= 255)
				{
					generator.Emit (OpCodes.Ldloc_S, Convert.ToByte(index));
				}
				else
				{
					generator.Emit (OpCodes.Ldloc, index);
				}
				break;
			}
		}
		
		public static void PushLocalVariableAddressOntoStack (ILGenerator generator, int index)
		{
			if (index <= 255)
			{
				generator.Emit (OpCodes.Ldloca_S, Convert.ToByte(index));
			}
			else
			{
				generator.Emit (OpCodes.Ldloca, index);
			}
		}

		/// <summary>
		/// Chooses the indirect load by the type's simple Name, not by identity. Only the six
		/// listed names get typed loads, with Boolean read as a signed byte, and every other name,
		/// value types included, uses Ldind_Ref. The address must already be on the stack.
		/// </summary>
		public static void DereferenceAddressOnStack (ILGenerator generator, Type type)
		{
			switch (type.Name)
			{
			case "Boolean": generator.Emit(OpCodes.Ldind_I1); break;
			case "Int16"  : generator.Emit(OpCodes.Ldind_I2); break;
			case "Int32"  : generator.Emit(OpCodes.Ldind_I4); break;
			case "Int64"  : generator.Emit(OpCodes.Ldind_I8); break;
			case "Single" : generator.Emit(OpCodes.Ldind_R4); break;
			case "Double" : generator.Emit(OpCodes.Ldind_R8); break;
			default: generator.Emit(OpCodes.Ldind_Ref); break;
			}
		}
		
		/// <summary>
		/// Mirrors DereferenceAddressOnStack: it expects the address and then the value on the
		/// stack, and the same name matching applies.
		/// </summary>
		public static void StoreIntoAddressOnStack (ILGenerator generator, Type type)
		{
			switch (type.Name)
			{
			case "Boolean": generator.Emit(OpCodes.Stind_I1); break;
			case "Int16"  : generator.Emit(OpCodes.Stind_I2); break;
			case "Int32"  : generator.Emit(OpCodes.Stind_I4); break;
			case "Int64"  : generator.Emit(OpCodes.Stind_I8); break;
			case "Single" : generator.Emit(OpCodes.Stind_R4); break;
			case "Double" : generator.Emit(OpCodes.Stind_R8); break;
			default: generator.Emit(OpCodes.Stind_Ref); break;
			}
		}
		
		/// <summary>
		/// Pushes the message and then the argument name, matching the (message, paramName) order
		/// of the cached constructor; Newobj consumes both and Throw raises the new exception.
		/// </summary>
		public static void EmitThrowArgumentException (ILGenerator generator, string message, string argument)
		{
			generator.Emit (OpCodes.Ldstr, message);
			generator.Emit (OpCodes.Ldstr, argument);
			generator.Emit (OpCodes.Newobj, ArgumentExceptionConstructorInfo);
			generator.Emit (OpCodes.Throw);
		}
	}
}
