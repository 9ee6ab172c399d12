/*
 * Builds, with Reflection.Emit, a public sealed class that derives from the generic struct-pointer
 * base type closed over the container's raw struct type, and gives it typed access to that
 * struct's members. Initialise defines constructors that forward to matching base constructors,
 * then an int indexer, a CreateInstance override and three conversion methods, all of which reuse
 * the constructor builders stored in fields by CreateConstructors. CreateVariable and
 * CreateBitfieldVariable then add one property per member. The property's IL passes a byte offset
 * fixed at generation time, plus a bit position and width for bitfields, to helper methods that
 * reflection finds on the base type. Write forwards to the base writer at most once.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using JaldeBex.Parser;

namespace JaldeBex.Export
{
	internal class StructPtrWriter : TypeWriter
	{
		/// <summary>
		/// The generated class takes its name from the container, which must also be an
		/// IExportWriter, or GetClassName throws.
		/// </summary>
		public StructPtrWriter(AssemblyWriter assemblyWriter, IExportWriter parent, ITypeWriter container)
			: this(assemblyWriter, GetClassName(container), parent, container) { }

		/// <summary>
		/// The base type given here is the struct-pointer generic closed over the container's raw
		/// struct type, so every reflection lookup on BaseType below targets that closed type.
		/// </summary>
		public StructPtrWriter(AssemblyWriter assemblyWriter, string name, IExportWriter parent, ITypeWriter container) :
			base(
				assemblyWriter,
				parent,
				name,
				string.Empty,
				TypeAttributes,
				Types.StructPtrType.MakeGenericType(container.Type))
		{
			_container = container;
		}

		/// <summary>
		/// CreateConstructors must run before the other Create calls, because the indexer,
		/// CreateInstance and conversion methods emit Newobj against the stored constructor
		/// builders, which are null until then.
		/// </summary>
		public override void Initialise()
		{
			base.Initialise();
			CreateConstructors(_container.Type);
			CreateIndexer(_container.Type);
			CreateCreateInstanceMethod();
			CreateImplicitConvertMethod();
			CreateImplicitConvertFromBaseMethod();
			CreateImplicitConvertFromIntPtrMethod();
		}

		/// <summary>
		/// Calls made before Types.IsDeclaringTypeCreated reports true do nothing and leave
		/// _written false, so a later call can still write; once written, further calls are no-ops.
		/// </summary>
		public override void Write()
		{
			if (Types.IsDeclaringTypeCreated(TypeBuilder) && !_written)
			{
				_written = true;
				base.Write();
			}
		}

		/// <summary>
		/// Convenience overload for a member that starts exactly at its struct field, so no extra
		/// offset is added.
		/// </summary>
		public void CreateVariable(IVariable variable, AccessTypes accessType, string fieldName)
		{
			CreateVariable(variable, fieldName, accessType, 0);
		}

		/// <summary>
		/// The property type comes from the const-reference-to-by-value finder, while the raw type
		/// decides which read and write helpers are chosen and which typedef constructor wraps a
		/// bitfield value.
		/// </summary>
		public void CreateVariable(IVariable variable, string fieldName, AccessTypes accessType, int offsetFromField)
		{
			Type variableType =
				TypeFinders.ConstReferenceToByValueTypeFinder.GetInterfaceVariableType(AssemblyWriter, variable);
			FieldInfo baseStructField = ReflectionHelpers.GetField(_container.Type, fieldName,
				BindingFlags.Public | BindingFlags.Instance);

			Type rawVariableType = null;
			bool isAnonTypedefParent = VariableType.IsAnonymousTypeDefinition(variable.Parent);
			// The struct's own field type is used when it exists, but a missing field or an
			// anonymous typedef parent falls back to the raw type finder, since the field type
			// cannot stand in there.
			if (baseStructField == null || isAnonTypedefParent)
			{
				rawVariableType = TypeFinders.RawTypeFinder.GetInterfaceVariableType(AssemblyWriter, variable);
			}
			else
			{
				rawVariableType = baseStructField.FieldType;
			}

			// if typedef is anon, cross fingers.

			CreatePublicProperty(variable, variableType, rawVariableType, baseStructField, accessType, offsetFromField, 0);
		}

		private static string GetClassName(ITypeWriter typeWriter)
		{
			var result = typeWriter as IExportWriter;
			if (result == null)
			{
				throw new InvalidOperationException("TypeWriter should be an IExportWriter");
			}

			return result.Name;
		}

		/// <summary>
		/// All named bitfield members share the first named member's struct field, and each reads
		/// at the running bit position within it; for widths 3, unnamed 2 and 4, the named members
		/// sit at bits 0 and 5.
		/// </summary>
		public void CreateBitfieldVariable(IEnumerable<IVariable> variables, AccessTypes accessType)
		{
			FieldInfo baseStructField = null;
			int bitfieldOffset = 0;
			foreach (IVariable variable in variables)
			{
				// Unnamed members get no property, but the position still advances past their
				// width, so they act as padding.
				if (!string.IsNullOrEmpty(variable.Name))
				{
					if (baseStructField == null)
					{
						baseStructField = _container.Type.GetField(variable.Name);
					}

					Type variableType =
					TypeFinders.ConstReferenceToByValueTypeFinder.GetInterfaceVariableType(AssemblyWriter, variable);
					CreatePublicProperty(variable, variableType, baseStructField.FieldType, baseStructField, accessType, 0, bitfieldOffset);
				}

				// A member with a null Bitfield adds nothing to the position.
				bitfieldOffset = bitfieldOffset + (variable.Bitfield ?? 0);
			}
		}

		public FunctionWriter CreateFunction(IFunction function)
		{
			return null;
		}

		private static Type GetParentClass(Type rawStructType)
		{
			return Types.StructPtrType.MakeGenericType(rawStructType);
		}

		/// <summary>
		/// BeforeFieldInit lets the runtime run the static initialiser at any time before the first
		/// static field access, not strictly at first use.
		/// </summary>
		private static TypeAttributes TypeAttributes
		{
			get { return TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.BeforeFieldInit; }
		}

		/// <summary>
		/// The property is read-only when the setter builder returns null, as it does for array and
		/// embedded-struct members.
		/// </summary>
		private void CreatePublicProperty(IVariable variable, Type variableType, Type rawVariableType, FieldInfo baseStructField, AccessTypes accessType, int offsetFromField, int bitfieldOffset)
		{
			PropertyBuilder propertyBuilder = TypeBuilder.DefineProperty(variable.Name, PropertyAttributes.None,
				variableType, null);

			MethodBuilder publicPropertyGetMethodBuilder =
				CreatePublicPropertyGetMethod(variable, variableType, rawVariableType, baseStructField, accessType, offsetFromField, bitfieldOffset);
			propertyBuilder.SetGetMethod(publicPropertyGetMethodBuilder);

			MethodBuilder publicPropertySetMethodBuilder =
				CreatePublicPropertySetMethod(variable, variableType, rawVariableType, baseStructField, accessType, offsetFromField, bitfieldOffset);
			if (publicPropertySetMethodBuilder != null)
			{
				publicPropertySetMethodBuilder.DefineParameter(1, ParameterAttributes.None, "value");
				propertyBuilder.SetSetMethod(publicPropertySetMethodBuilder);
			}
		}

		private MethodBuilder CreatePublicPropertyGetMethod(IVariable variable, Type variableType, Type rawVariableType,
			FieldInfo baseStructField, AccessTypes accessType, int offsetFromField, int bitfieldOffset)
		{
			// The access type supplies the visibility bits; SpecialName and HideBySig match what
			// C# emits for property accessors.
			MethodAttributes methodAttributes = AccessTypesMethodAttributeTranslator.GetMethodAttribute(accessType) |
											   MethodAttributes.SpecialName | MethodAttributes.HideBySig;
			MethodBuilder methodBuilder = TypeBuilder.DefineMethod(string.Format("get_{0}", variable.Name),
				methodAttributes, CallingConventions.Standard, variableType, Type.EmptyTypes);
			WritePublicPropertyGetMethodCode(methodBuilder.GetILGenerator(), variable, variableType, rawVariableType, baseStructField, offsetFromField, bitfieldOffset);
			return methodBuilder;
		}

		private MethodBuilder CreatePublicPropertySetMethod(IVariable variable, Type variableType, Type rawVariableType,
			FieldInfo baseStructField, AccessTypes accessType, int offsetFromField, int bitfieldOffset)
		{
			// Array members and struct-pointer members whose raw type is not IntPtr, meaning a
			// struct held inline, get no setter; only struct pointers stored as an IntPtr can be
			// reassigned.
			if (VariableType.GetArraySize(variable) > 0 ||
				VariableType.GetTypedefArraySize(variable.Type.Definition as ITypedef) > 0 ||
				(Types.IsStructPtrType(variableType) && rawVariableType != Types.IntPtrType))
			{
				return null;
			}

			MethodAttributes methodAttributes = AccessTypesMethodAttributeTranslator.GetMethodAttribute(accessType) |
											   MethodAttributes.SpecialName | MethodAttributes.HideBySig;

			MethodBuilder methodBuilder = TypeBuilder.DefineMethod(string.Format("set_{0}", variable.Name),
				methodAttributes, CallingConventions.Standard, null, new[] { variableType });
			WritePublicPropertySetMethodCode(methodBuilder.GetILGenerator(), variable, variableType, rawVariableType, baseStructField, offsetFromField, bitfieldOffset);
			return methodBuilder;
		}

		private MethodInfo PinMethodInfo
		{
			get
			{
				// Each of these lookup properties searches BaseType anew on every access and
				// throws InvalidOperationException when the member is absent, so the base type
				// must provide each named helper.
				MethodInfo pinMethod = ReflectionHelpers.GetMethod(BaseType, "Pin", BindingFlags.Instance | BindingFlags.Public);
				if (pinMethod == null)
				{
					throw new InvalidOperationException("Cannot get_Pointer MethodInfo");
				}

				return pinMethod;
			}
		}

		private FieldInfo SizeOfStructField
		{
			get
			{
				FieldInfo sizeOfStructFieldInfo = ReflectionHelpers.GetField(BaseType, "SizeOfStruct", BindingFlags.Static | BindingFlags.NonPublic);
				if (sizeOfStructFieldInfo == null)
				{
					throw new InvalidOperationException("Cannot get StructPtr<>::SizeOfStruct FieldInfo");
				}

				return sizeOfStructFieldInfo;
			}
		}

		private MethodInfo GetFieldOffsetMethodInfo
		{
			get
			{
				MethodInfo methodInfo = ReflectionHelpers.GetMethod(BaseType, "GetFieldOffset", BindingFlags.Static | BindingFlags.NonPublic);
				if (methodInfo == null)
				{
					throw new InvalidOperationException("Cannot get StructPtr<>::GetFieldOffset MethodInfo");
				}

				return methodInfo;
			}
		}

		private MethodInfo GetPinnableFromIntPtrFieldMethodInfo
		{
			get
			{
				MethodInfo methodInfo = ReflectionHelpers.GetMethod(BaseType, "GetPinnableFromIntPtrField", BindingFlags.Instance | BindingFlags.NonPublic);
				if (methodInfo == null)
				{
					throw new InvalidOperationException("Cannot get StructPtr<>::GetPinnableFromIntPtrField MethodInfo");
				}

				return methodInfo;
			}
		}

		private MethodInfo GetPinnableFromFieldMethodInfo
		{
			get
			{
				MethodInfo methodInfo = ReflectionHelpers.GetMethod(BaseType, "GetPinnableFromField", BindingFlags.Instance | BindingFlags.NonPublic);
				if (methodInfo == null)
				{
					throw new InvalidOperationException("Cannot get StructPtr<>::GetPinnableFromField MethodInfo");
				}

				return methodInfo;
			}
		}

		/// <summary>
		/// The offset is computed once here and baked into the IL as a constant, so it reflects the
		/// raw struct's layout at generation time; for a field marked FieldOffset(8) with
		/// offsetFromField 4 the result is 12.
		/// </summary>
		protected virtual long GetFieldOffset(Type type, FieldInfo field, int offsetFromField)
		{
			object[] attrs = field.GetCustomAttributes(Types.FieldOffsetAttributeType, false);

			// Without an explicit FieldOffsetAttribute, Marshal.OffsetOf supplies the field's
			// unmanaged (marshalled) offset, which can differ from its managed position.
			if (attrs == null || attrs.Length == 0)
			{
				return System.Runtime.InteropServices.Marshal.OffsetOf(type, field.Name).ToInt64() + offsetFromField;
			}

			var fieldOffset = attrs[0] as FieldOffsetAttribute;
			return (long)fieldOffset.Value + offsetFromField;
		}

		private void WritePublicPropertyGetMethodCode(ILGenerator ilGenerator, IVariable variable, Type variableType,
			Type rawVariableType, FieldInfo baseStructField, int offsetFromField, int bitfieldOffset)
		{
			// Array members, whether declared as arrays or through an array typedef, are returned
			// as a pinnable view over the field's memory rather than as a copied value.
			if (VariableType.GetTypedefArraySize(variable.Type.Definition as ITypedef) > 0 ||
				VariableType.GetArraySize(variable) > 0)
			{
				ilGenerator.Emit(OpCodes.Ldarg_0);
				ilGenerator.Emit(OpCodes.Ldc_I8,
					GetFieldOffset(_container.Type, baseStructField, offsetFromField));
				ilGenerator.Emit(OpCodes.Call, GetPinnableFromFieldMethodInfo.MakeGenericMethod(variableType));
			}
			else
			{
				// The bitfield reader receives this, the field's byte offset, the bit position and
				// the width, and the read method is chosen by the raw type so it returns the raw
				// integer.
				if (variable.Bitfield != null)
				{
					ilGenerator.Emit(OpCodes.Ldarg_0);
					ilGenerator.Emit(OpCodes.Ldc_I8,
						GetFieldOffset(_container.Type, baseStructField, offsetFromField));
					ilGenerator.Emit(OpCodes.Ldc_I4, bitfieldOffset);
					ilGenerator.Emit(OpCodes.Ldc_I4, variable.Bitfield.Value);
					ilGenerator.Emit(OpCodes.Call, StructPtrMethods.GetReadFromBitfieldMethod(BaseType, rawVariableType));

					// if the variable type is an ITypedef, create a new instance of the typedef from the raw type
					if (Types.IsTypedefType(variableType))
					{
						// A typedef property must expose a constructor that takes the raw type;
						// the Newobj wraps the raw value left on the stack.
						ConstructorInfo constructorInfo = variableType.GetConstructor(new[] { rawVariableType });
						if (constructorInfo == null)
						{
							throw new InvalidOperationException("Couldn't find Typedef constructor");
						}
						ilGenerator.Emit(OpCodes.Newobj, constructorInfo);
					}
				}
				else if (Types.IsIPinnableType(variableType))
				{
					// When the struct field stores an IntPtr, the IntPtr-field helper is used
					// instead of the helper that reads the field's memory in place.
					if (rawVariableType == Types.IntPtrType)
					{
						ilGenerator.Emit(OpCodes.Ldarg_0);
						ilGenerator.Emit(OpCodes.Ldc_I8,
							GetFieldOffset(_container.Type, baseStructField, offsetFromField));
						ilGenerator.Emit(OpCodes.Call,
							GetPinnableFromIntPtrFieldMethodInfo.MakeGenericMethod(variableType));
					}
					else
					{
						ilGenerator.Emit(OpCodes.Ldarg_0);
						ilGenerator.Emit(OpCodes.Ldc_I8,
							GetFieldOffset(_container.Type, baseStructField, offsetFromField));
						ilGenerator.Emit(OpCodes.Call, GetPinnableFromFieldMethodInfo.MakeGenericMethod(variableType));
					}
				}
				else
				{
					// Plain members use a read helper selected by the base type and the property
					// type, so the helper returns the property type directly.
					ilGenerator.Emit(OpCodes.Ldarg_0);
					ilGenerator.Emit(OpCodes.Ldc_I8,
						GetFieldOffset(_container.Type, baseStructField, offsetFromField));
					ilGenerator.Emit(OpCodes.Call,
						StructPtrMethods.GetReadFromFieldMethod(BaseType, variableType));
				}
			}

			// Each branch leaves exactly one value of the property type on the stack for this
			// return.
			ilGenerator.Emit(OpCodes.Ret);
		}

		private MethodInfo SetArrayAtFieldOffsetMethodInfo
		{
			get
			{
				MethodInfo methodInfo = ReflectionHelpers.GetMethod(BaseType, "SetArrayAtFieldOffset", BindingFlags.Instance | BindingFlags.NonPublic);
				if (methodInfo == null)
				{
					throw new InvalidOperationException("Cannot get StructPtr::GetArrayAtFieldOffset MethodInfo");
				}

				return methodInfo;
			}
		}

		private MethodInfo SetPinnableToIntPtrField
		{
			get
			{
				MethodInfo methodInfo = ReflectionHelpers.GetMethod(BaseType, "SetPinnableToIntPtrField", BindingFlags.Instance | BindingFlags.NonPublic);
				if (methodInfo == null)
				{
					throw new InvalidOperationException("Cannot get StructPtr<>::SetPinnableToIntPtrField MethodInfo");
				}

				return methodInfo;
			}
		}

		private void WritePublicPropertySetMethodCode(ILGenerator ilGenerator, IVariable variable, Type variableType,
			Type rawVariableType, FieldInfo baseStructField, int offsetFromField, int bitfieldOffset)
		{
			// The bitfield writer takes the value before the offset, unlike the plain field writer
			// below, which takes the offset first; the push order must match each helper's
			// parameter order.
			if (variable.Bitfield != null)
			{
				ilGenerator.Emit(OpCodes.Ldarg_0);
				// if the variable type is an ITypedef, set the value from the 'Value' property
				if (Types.IsTypedefType(variableType))
				{
					// Ldarga passes the argument's address, which a call to an instance getter on
					// a value-type argument requires; the typedef's raw Value is what gets
					// written.
					ilGenerator.Emit(OpCodes.Ldarga_S, (byte)1);
					MethodInfo valueMethodInfo = variableType.GetMethod("get_Value", BindingFlags.Public | BindingFlags.Instance);
					if (valueMethodInfo == null)
					{
						throw new InvalidOperationException("Couldn't find ITypedef::get_Value MethodInfo");
					}

					ilGenerator.Emit(OpCodes.Call, valueMethodInfo);
				}
				else
				{
					ilGenerator.Emit(OpCodes.Ldarg_1);
				}
				// The bit position and width match the getter's, so a write goes back into the
				// same bits that the read takes them from.
				ilGenerator.Emit(OpCodes.Ldc_I8,
					GetFieldOffset(_container.Type, baseStructField, offsetFromField));
				ilGenerator.Emit(OpCodes.Ldc_I4, bitfieldOffset);
				ilGenerator.Emit(OpCodes.Ldc_I4, variable.Bitfield.Value);
				ilGenerator.Emit(OpCodes.Call, StructPtrMethods.GetWriteToBitfieldMethod(BaseType, rawVariableType));
			}
			else if (Types.IsIPinnableType(variableType))
			{
				// Pinnable values are always written through the IntPtr-field helper, which takes
				// this, the offset and the value.
				ilGenerator.Emit(OpCodes.Ldarg_0);
				ilGenerator.Emit(OpCodes.Ldc_I8,
					GetFieldOffset(_container.Type, baseStructField, offsetFromField));
				ilGenerator.Emit(OpCodes.Ldarg_1);
				// The cast makes the argument match the helper's parameter type; an argument that
				// is not an IPinnable throws InvalidCastException here at run time.
				ilGenerator.Emit(OpCodes.Castclass, Types.IPinnableType);
				ilGenerator.Emit(OpCodes.Call, SetPinnableToIntPtrField);
			}
			else
			{
				// Plain members use a write helper selected by the base type and the property
				// type.
				ilGenerator.Emit(OpCodes.Ldarg_0);
				ilGenerator.Emit(OpCodes.Ldc_I8,
					GetFieldOffset(_container.Type, baseStructField, offsetFromField));
				ilGenerator.Emit(OpCodes.Ldarg_1);
				ilGenerator.Emit(OpCodes.Call,
					StructPtrMethods.GetWriteToFieldMethod(BaseType, variableType));
			}

			ilGenerator.Emit(OpCodes.Ret);
		}

		/// <summary>
		/// Each constructor forwards its single argument to the base constructor with the same
		/// parameter type; the results are stored for later Newobj calls, and the copy constructor
		/// stays internal to the assembly.
		/// </summary>
		private void CreateConstructors(Type rawStructType)
		{
			_defaultConstructor = CreateConstructor(null);
			_byValueConstructor = CreateConstructor(rawStructType);
			_byIntPtrConstructor = CreateConstructor(Types.IntPtrType);
			_byArrayConstructor = CreateConstructor(rawStructType.MakeArrayType());
			_byArraySizeConstructor = CreateConstructor(Types.IntType, "arraySize");
			_copyConstructor = CreateInternalConstructor(BaseType, "other");
		}

		/// <summary>
		/// FamANDAssem (2) combined with Family (4) gives 6, which is MethodAttributes.Public, so
		/// these constructors are public; the base constructor must also be public.
		/// </summary>
		private ConstructorInfo CreateConstructor(Type parameterType)
		{
			return CreateConstructor(parameterType, "value", BindingFlags.Public | BindingFlags.Instance,
				MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig);
		}

		/// <summary>
		/// Same as the overload above, but with a chosen parameter name; it is used for the
		/// array-size constructor.
		/// </summary>
		private ConstructorInfo CreateConstructor(Type parameterType, string parameterName)
		{
			return CreateConstructor(parameterType, parameterName, BindingFlags.Public | BindingFlags.Instance,
				MethodAttributes.Public);
		}

		/// <summary>
		/// The base constructor is looked up among non-public ones, and the new constructor is
		/// visible only inside the generated assembly.
		/// </summary>
		private ConstructorInfo CreateInternalConstructor(Type parameterType, string parameterName)
		{
			return CreateConstructor(parameterType, parameterName, BindingFlags.NonPublic | BindingFlags.Instance,
				MethodAttributes.Assembly);
		}

		/// <summary>
		/// Both paths emit the same three-instruction body, which loads this, calls the base
		/// constructor and returns; the overload with a parameter also loads that argument before
		/// the call.
		/// </summary>
		private ConstructorInfo CreateConstructor(Type parameterType, string name, BindingFlags bindingFlags,
			MethodAttributes methodAttributes)
		{
			ConstructorInfo constructorInfo = null;
			ConstructorBuilder constructorBuilder = null;
			if (parameterType == null)
			{
				// Emitted by hand: Mono's DefineDefaultConstructor cannot look up the constructor of
				// a generic base over a type that is still being built.
				constructorInfo = ReflectionHelpers.GetConstructor(BaseType, Type.EmptyTypes, bindingFlags);
				constructorBuilder = TypeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, Type.EmptyTypes);
				ILGenerator ilGenerator = constructorBuilder.GetILGenerator();
				ilGenerator.Emit(OpCodes.Ldarg_0);
				ilGenerator.Emit(OpCodes.Call, constructorInfo);
				ilGenerator.Emit(OpCodes.Ret);
			}
			else
			{
				// The base constructor must take exactly this one parameter type; the visibility
				// flags passed in decide whether public or non-public constructors are searched.
				constructorInfo = ReflectionHelpers.GetConstructor(BaseType, new[] { parameterType }, bindingFlags);

				constructorBuilder = TypeBuilder.DefineConstructor(methodAttributes, CallingConventions.Standard,
					new[] { parameterType });
				ILGenerator ilGenerator = constructorBuilder.GetILGenerator();
				ilGenerator.Emit(OpCodes.Ldarg_0);
				if (parameterType != null)
				{
					ilGenerator.Emit(OpCodes.Ldarg_1);
				}
				ilGenerator.Emit(OpCodes.Call, constructorInfo);
				ilGenerator.Emit(OpCodes.Ret);
				if (parameterType != null)
				{
					constructorBuilder.DefineParameter(1, ParameterAttributes.None, name);
				}
			}

			return constructorBuilder;
		}

		private ConstructorInfo CreateConstructor(Type parameterType1, Type parameterType2)
		{
			ConstructorInfo constructorInfo = ReflectionHelpers.GetConstructor(BaseType, new[] { parameterType1, parameterType2 },
				BindingFlags.NonPublic | BindingFlags.Instance);

			ConstructorBuilder constructorBuilder = TypeBuilder.DefineConstructor(MethodAttributes.Family,
				CallingConventions.Standard, new[] { parameterType1, parameterType2 });
			ILGenerator ilGenerator = constructorBuilder.GetILGenerator();
			ilGenerator.Emit(OpCodes.Ldarg_0);
			ilGenerator.Emit(OpCodes.Ldarg_1);
			ilGenerator.Emit(OpCodes.Ldarg_2);
			ilGenerator.Emit(OpCodes.Call, constructorInfo);
			ilGenerator.Emit(OpCodes.Ret);
			constructorBuilder.DefineParameter(1, ParameterAttributes.None, "array");
			constructorBuilder.DefineParameter(2, ParameterAttributes.None, "index");

			return constructorBuilder;
		}

		private void CreateVirtualOverrides(Type rawStructType)
		{
			WriteCreateByValueOverride(rawStructType);
			WriteCreateByIntPtrOverride();
		}

		private void WriteCreateByIntPtrOverride()
		{
			MethodBuilder methodBuilder = TypeBuilder.DefineMethod(Constants.StructPtrCreateAbstractMethodName,
				MethodAttributes.Family | MethodAttributes.Virtual, CallingConventions.Standard, BaseType,
				new[] { Types.IntPtrType });
			ILGenerator ilGenerator = methodBuilder.GetILGenerator();

			ilGenerator.Emit(OpCodes.Ldarg_1);
			ilGenerator.Emit(OpCodes.Newobj, _byIntPtrConstructor);
			ilGenerator.Emit(OpCodes.Ret);
		}

		private void WriteCreateByValueOverride(Type rawStructType)
		{
			MethodBuilder methodBuilder = TypeBuilder.DefineMethod(Constants.StructPtrCreateAbstractMethodName,
				MethodAttributes.Family | MethodAttributes.Virtual, CallingConventions.Standard, BaseType,
				new[] { rawStructType });
			ILGenerator ilGenerator = methodBuilder.GetILGenerator();

			ilGenerator.Emit(OpCodes.Ldarg_1);
			ilGenerator.Emit(OpCodes.Newobj, _byValueConstructor);
			ilGenerator.Emit(OpCodes.Ret);
		}

		/// <summary>
		/// The indexer returns the generated type itself and has only a getter;
		/// DefaultMemberAttribute naming it is what lets C# treat it as an indexer.
		/// </summary>
		private void CreateIndexer(Type rawStructType)
		{
			PropertyBuilder propertyBuilder = TypeBuilder.DefineProperty(Constants.IndexerPropertyName,
				PropertyAttributes.SpecialName, TypeBuilder, new[] { Types.IntType });

			MethodBuilder indexerGetMethodBuilder = CreateIndexerGetMethod(rawStructType);
			propertyBuilder.SetGetMethod(indexerGetMethodBuilder);

			ConstructorInfo defaultMemberAttrConstructor =
				Types.DefaultMemberAttributeType.GetConstructor(new[] { Types.StringType });
			var defaultMemberAttrCustomAttrBuilder =
				new CustomAttributeBuilder(defaultMemberAttrConstructor, new object[] { Constants.IndexerPropertyName });
			TypeBuilder.SetCustomAttribute(defaultMemberAttrCustomAttrBuilder);
		}

		private void EmitSizeOfStructCode(ILGenerator ilGenerator, Type rawStructType)
		{
			ilGenerator.Emit(OpCodes.Ldsfld, SizeOfStructField);
		}

		private MethodInfo GetAtIndexMethodInfo
		{
			get
			{
				MethodInfo getAtIndexMethodInfo = ReflectionHelpers.GetMethod(BaseType, "GetAtIndex", BindingFlags.Instance | BindingFlags.NonPublic);
				if (getAtIndexMethodInfo == null)
				{
					throw new InvalidOperationException("Cannot obtain StructPtr<>GetAtIndex MethodInfo");
				}

				return getAtIndexMethodInfo;
			}
		}

		/// <summary>
		/// The getter calls the base GetAtIndex on this with the index, then narrows the result to
		/// the generated type; its attributes again add up to Public.
		/// </summary>
		private MethodBuilder CreateIndexerGetMethod(Type rawStructType)
		{
			MethodAttributes indexerGetMethodAttributes = MethodAttributes.FamANDAssem | MethodAttributes.Family |
														  MethodAttributes.HideBySig | MethodAttributes.SpecialName;
			MethodBuilder methodBuilder = TypeBuilder.DefineMethod(Constants.IndexerPropertyGetMethodName,
				indexerGetMethodAttributes,
				CallingConventions.Standard, TypeBuilder,
				new[] { Types.IntType });

			methodBuilder.DefineParameter(1, ParameterAttributes.None, "index");

			ILGenerator ilGenerator = methodBuilder.GetILGenerator();

			ilGenerator.Emit(OpCodes.Ldarg_0);
			ilGenerator.Emit(OpCodes.Ldarg_1);
			ilGenerator.Emit(OpCodes.Call, GetAtIndexMethodInfo);
			// If GetAtIndex returns an object that is not this generated type, the cast throws
			// InvalidCastException at run time.
			ilGenerator.Emit(OpCodes.Castclass, TypeBuilder);
			ilGenerator.Emit(OpCodes.Ret);

			return methodBuilder;
		}

		/// <summary>
		/// Being virtual without NewSlot, this method overrides a base virtual with the same name
		/// and signature, if one exists, and builds a new instance of this type from the pointer.
		/// </summary>
		private void CreateCreateInstanceMethod()
		{
			MethodBuilder methodBuilder = TypeBuilder.DefineMethod(Constants.StructPtrCreateInstanceMethodName,
				MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig,
				CallingConventions.Standard, TypeBuilder.BaseType, new[] { Types.IntPtrType });
			methodBuilder.DefineParameter(1, ParameterAttributes.None, "pointer");
			ILGenerator ilGenerator = methodBuilder.GetILGenerator();

			ilGenerator.Emit(OpCodes.Ldarg_1);
			ilGenerator.Emit(OpCodes.Newobj, _byIntPtrConstructor);
			ilGenerator.Emit(OpCodes.Ret);
		}

		/// <summary>
		/// A public static method, because 2|4 is Public, that wraps a raw struct value through the
		/// by-value constructor; all three conversion methods share the name from
		/// Constants.ImplicitConvertMethodName and differ only in parameter type.
		/// </summary>
		private void CreateImplicitConvertMethod()
		{
			MethodAttributes convertMethodAttributes = MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Static |
													   MethodAttributes.HideBySig | MethodAttributes.SpecialName;
			MethodBuilder methodBuilder = TypeBuilder.DefineMethod(Constants.ImplicitConvertMethodName, convertMethodAttributes,
				CallingConventions.Standard, TypeBuilder,
				new[] { _container.Type });

			methodBuilder.DefineParameter(1, ParameterAttributes.None, "value");

			ILGenerator ilGenerator = methodBuilder.GetILGenerator();

			// In a static method argument 0 is the value itself, because there is no this.
			ilGenerator.Emit(OpCodes.Ldarg_0);
			ilGenerator.Emit(OpCodes.Newobj, _byValueConstructor);
			ilGenerator.Emit(OpCodes.Ret);
		}

		/// <summary>
		/// Converts an instance typed as the base struct pointer into this type through the
		/// internal copy constructor.
		/// </summary>
		private void CreateImplicitConvertFromBaseMethod()
		{
			MethodAttributes convertMethodAttributes = MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Static |
													   MethodAttributes.HideBySig | MethodAttributes.SpecialName;
			MethodBuilder methodBuilder = TypeBuilder.DefineMethod(Constants.ImplicitConvertMethodName, convertMethodAttributes,
				CallingConventions.Standard, TypeBuilder,
				new[] { BaseType });

			methodBuilder.DefineParameter(1, ParameterAttributes.None, "value");

			ILGenerator ilGenerator = methodBuilder.GetILGenerator();

			ilGenerator.Emit(OpCodes.Ldarg_0);
			ilGenerator.Emit(OpCodes.Newobj, _copyConstructor);
			ilGenerator.Emit(OpCodes.Ret);
		}

		/// <summary>
		/// Wraps a raw pointer through the IntPtr constructor, the same constructor CreateInstance
		/// uses.
		/// </summary>
		private void CreateImplicitConvertFromIntPtrMethod()
		{
			MethodAttributes convertMethodAttributes = MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Static |
													   MethodAttributes.HideBySig | MethodAttributes.SpecialName;
			MethodBuilder methodBuilder = TypeBuilder.DefineMethod(Constants.ImplicitConvertMethodName, convertMethodAttributes,
				CallingConventions.Standard, TypeBuilder,
				new[] { Types.IntPtrType });

			methodBuilder.DefineParameter(1, ParameterAttributes.None, "value");

			ILGenerator ilGenerator = methodBuilder.GetILGenerator();

			ilGenerator.Emit(OpCodes.Ldarg_0);
			ilGenerator.Emit(OpCodes.Newobj, _byIntPtrConstructor);
			ilGenerator.Emit(OpCodes.Ret);
		}

		/// <summary>
		/// The type writer for the raw struct; its Type is both the generic argument of the base
		/// type and the source of field offsets.
		/// </summary>
		private ITypeWriter _container;
		/// <summary>
		/// These constructor fields are null until CreateConstructors runs.
		/// </summary>
		private ConstructorInfo _defaultConstructor;
		private ConstructorInfo _byValueConstructor;
		private ConstructorInfo _byIntPtrConstructor;
		private ConstructorInfo _byArrayConstructor;
		private ConstructorInfo _byArraySizeConstructor;
		private ConstructorInfo _copyConstructor;
		/// <summary>
		/// Set by Write so the base writer runs only once.
		/// </summary>
		private bool _written;
	}
}
