/*
 * Builds a .NET type for one parsed C typedef with Reflection.Emit, in two passes. Initialise runs
 * CreateTypedef(true). That follows the typedef chain to its root definition and picks one of four
 * shapes: a sealed value-type wrapper for standard types and non-pointer enums, a class derived
 * from an array-pointer type for pointer or array typedefs, a StructPtrWriter or UnionPtrWriter
 * for structs with at most one pointer level, or a TypedefDelegateWriter for delegates. Write then
 * runs CreateTypedef(false) once to emit members, and either finishes the builder or drives the
 * child writer. _subType and the builders are set in the first pass and read in the second, so
 * Initialise must run before Write.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using JaldeBex.Export.TypeFinders;
using JaldeBex.General;
using JaldeBex.Marshal;
using JaldeBex.Parser;

namespace JaldeBex.Export
{
    /// <summary>
    /// Keeps per-typedef build state between the two passes. The result lives in _typeBuilder,
    /// _structPtrWriter or _delegateWriter, depending on which shape CreateTypedef chose.
    /// </summary>
    internal class TypedefWriter : ExportWriter, ITypeWriter
    {
        /// <summary>
        /// Parsed typedef being exported; its name becomes the emitted type name and its pointer
        /// count and array size steer every branch below.
        /// </summary>
        private ITypedef _typedef;
        /// <summary>
        /// Stays null until the end of Write, which is how the Type getter tells a finished type
        /// from one still under construction.
        /// </summary>
        private System.Type _type;
        /// <summary>
        /// Set only on the wrapper and array-pointer paths; it stays null when a struct-pointer or
        /// delegate writer carries the result instead.
        /// </summary>
        private System.Reflection.Emit.TypeBuilder _typeBuilder;
        /// <summary>
        /// Value constructor taking one _subType argument; the implicit conversions and the
        /// arithmetic and logical operator writers all emit newobj against it, so it must exist
        /// before they run.
        /// </summary>
        private ConstructorBuilder _constructor;
        /// <summary>
        /// Guards the second-pass CreateTypedef so a repeated Write does not define the same
        /// members twice on the builder.
        /// </summary>
        private bool _typedefCreated;
        /// <summary>
        /// Ensures the struct writer is handed the pointer writer only once, however many times
        /// Write is called.
        /// </summary>
        private bool _writtenStruct;

        public TypedefWriter(AssemblyWriter assemblyWriter, IExportWriter parent, ITypedef typedef)
            : base(assemblyWriter, parent, typedef.Name)
        {
            _typedef = typedef;
        }

        #region Properties

        /// <summary>
        /// Lets other writers refer to this typedef before it is finished: the child pointer or
        /// delegate writer's type comes first, then the unfinished builder, and the created type
        /// once Write has stored it.
        /// </summary>
        public System.Type Type
        {
            get
            {
                if (_type == null)
                {
                    if (_structPtrWriter != null)
                    {
                        return _structPtrWriter.Type;
                    }
                    else if (_delegateWriter != null)
                    {
                        return _delegateWriter.Type;
                    }
                    return _typeBuilder;
                }

                return _type;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// First pass. A struct-pointer writer is created inside CreateTypedef(true), so it is
        /// initialised here right after, in the same pass.
        /// </summary>
        public void Initialise()
        {
            CreateTypedef(true);

            if (_structPtrWriter != null)
            {
                _structPtrWriter.Initialise();
            }            
        }

        /// <summary>
        /// Forwards only when this typedef wraps a struct pointer, because _structWriter is set on
        /// that path alone; for every other shape this does nothing.
        /// </summary>
        public void WriteStructOnly()
        {
            if (_structWriter != null)
            {
                _structWriter.WriteStructOnly();
            }            
        }

        public System.Reflection.Emit.TypeBuilder TypeBuilder => _typeBuilder;

        /// <summary>
        /// Second pass and finish. Members are emitted once, then the type is completed either by
        /// the child writer or by CreateType on the builder.
        /// </summary>
        public void Write()
        {
            if (!_typedefCreated)
            {
                CreateTypedef(false);
                _typedefCreated = true;
            }
  
            if (_structPtrWriter != null)
            {
                if (!_writtenStruct)
                {
                    _writtenStruct = true;
                    // The struct writer receives the pointer writer before the pointer writer's
                    // own Write runs; the flag above keeps a repeated Write from issuing this
                    // again.
                    _structWriter.WriteStructPtr(_structPtrWriter);
                }
                _structPtrWriter.Write();
                _type = _structPtrWriter.Type;
            }
            else if (_delegateWriter != null)
            {
                _delegateWriter.Write();
                _type = _delegateWriter.Type;
            }
            else
            {
                // Completes the emitted type; after this the builder accepts no further
                // definitions, so every member must already have been emitted by
                // CreateTypedef(false).
                _type = _typeBuilder.CreateType();
            }
        }

        /// <summary>
        /// Shared by both passes: `initialise` is true in Initialise and false in Write, and each
        /// Create* helper below branches on it in the same way.
        /// </summary>
        private void CreateTypedef(bool initialise)
        {
            // Follows typedef-of-typedef chains down to the innermost typedef so the decision
            // below is made on the real underlying definition.
            var rootTypedef = VariableType.GetRootTypedefDefinition(_typedef);
            IDefinition typeDefinition = rootTypedef.Type.Definition;
            // For a function pointer the root typedef itself is passed on, so
            // AssemblyWriter.CreateType and the delegate branch receive a typedef rather than the
            // bare function-pointer definition.
            if (typeDefinition is IFunctionPointer)
            {
                typeDefinition = rootTypedef;
            }
            if (typeDefinition is IStandardType standardType)
            {
                // Treat definition as a std type alias
                if (!IsVoidStarType(standardType))
                {
                    // A fixed array size counts like a pointer level, so `typedef int buf[4]` also
                    // becomes an array-pointer type.
                    if (VariableType.GetTypedefPointerCount(_typedef) > 0 || VariableType.GetTypedefArraySize(_typedef) > 0)
                    {
                        // Treat typedef as an array pointer
                        CreateStandardTypeArrayPtrTypedef(StandardTypeCollection.GetType(standardType.Type, standardType.IsLong), initialise);
                        return;
                    }
                }

                CreateStandardTypeTypedef(StandardTypeCollection.GetType(standardType.Type, standardType.IsLong), initialise);
            }
            else
            {
                // Any non-standard definition is resolved to its own writer, and the writer's
                // concrete class chooses the strategy.
                ITypeWriter typeWriter = AssemblyWriter.CreateType(typeDefinition);
                var structWriter = typeWriter as StructWriter;
                var enumWriter = typeWriter as EnumWriter;
                var delegateWriter = typeWriter as DelegateWriter;
                if (structWriter != null)
                {
                    CreateStructPtrTypedef(structWriter, initialise);
                }
                else if (enumWriter != null)  
                {
                    // A pointer to an enum is exported as an array pointer over the enum's type; a
                    // plain enum alias gets a value wrapper with copied constants.
                    if (VariableType.IsPointer(_typedef))
                    {
                        CreateStandardTypeArrayPtrTypedef(enumWriter.Type, initialise);
                    }
                    else
                    {
                        CreateEnumTypeTypedef(enumWriter.Type, initialise);
                    }
                }
                else if (delegateWriter != null)
                {
                    CreateDelegatePtrTypedef(delegateWriter, typeDefinition as ITypedef, initialise);
                }
                else
                {
                    // Only struct, enum and delegate writers are handled; any other writer kind
                    // stops the export here.
                    throw new JaldeBexExportException("Unsupported typedef type", typeDefinition);
                }
            }
        }

        /// <summary>
        /// True only for exactly one pointer level over void; `void**` returns false and is
        /// exported as an array pointer instead.
        /// </summary>
        private bool IsVoidStarType(IStandardType standardType)
        {
            return (VariableType.GetTypedefPointerCount(_typedef) == 1) && (standardType.Type == StandardTypes.VoidType);
        }

        /// <summary>
        /// Pass one fixes _subType and defines the builder; pass two fills it in. In pass two the
        /// field comes first because the constructor stores into it, and the constructor comes
        /// before the conversions and operator writers because they call it.
        /// </summary>
        private void CreateStandardTypeTypedef(System.Type type, bool initialise)
        {
            if (initialise)
            {
                _subType = type;
                // Only reached with pointer levels for the single-level void case that
                // CreateTypedef lets through, so the wrapper stores the address as IntPtr rather
                // than void.
                if ((VariableType.GetTypedefPointerCount(_typedef) > 0) && (type == Types.VoidType))
                {
                    _subType = Types.IntPtrType;
                }

                CreateTypeBuilder();
            }
            else
            {
                FieldBuilder valueField = CreateValueField();
                CreateConstructor(valueField);
                PropertyBuilder valueProperty = CreateValueProperty(valueField);
                CreateImplicitConversionMethods(valueProperty);

                // GetHashCode, Equals and ToString are always emitted; the interface members that
                // follow depend on what the wrapped type itself implements.
                CreateGetHashCodeMethod(valueField);
                CreateEqualsMethod(valueField);
                CreateToStringMethod(valueField);
                if (Types.IsIConvertibleType(valueField.FieldType)) CreateIConvertibleMethods(valueField);

                if (Types.IsIEquatableType(valueField.FieldType)) CreateIEquatableMethods(valueField);
                if (Types.IsIComparableType(valueField.FieldType)) CreateIComparableMethods(valueField);
                // Arithmetic and logical operators are emitted only when the helper accepts the
                // wrapped type; both take _constructor so the emitted operators can wrap their
                // results.
                if (ValueTypedefImplicitMethodWriter.CanWriteArtihmeticMethods(valueField.FieldType))
                    ValueTypedefImplicitMethodWriter.WriteArithmeticOperatorMethods(_typeBuilder, _constructor, valueField.FieldType);
                if (ValueTypedefImplicitMethodWriter.CanWriteLogicalMethods(valueField.FieldType))
                    ValueTypedefImplicitMethodWriter.WriteLogicalOperatorMethods(_typeBuilder, _constructor, valueField.FieldType);
            }
        }

        /// <summary>
        /// An enum alias is a value wrapper like any standard type, plus static copies of the
        /// enum's members added in the second pass.
        /// </summary>
        private void CreateEnumTypeTypedef(System.Type type, bool initialise)
        {
            CreateStandardTypeTypedef(type, initialise);

            if (!initialise)
            {
                CreateEnumTypedefFields(type);
            }
        }

        /// <summary>
        /// Defines the builder either at namespace level or nested inside the parent's builder when
        /// the parent has one. Unpinnable value types get a sealed sequential struct sized like the
        /// wrapped type; anything else becomes a class derived from _subType.
        /// </summary>
        private void CreateTypeBuilder()
        {
            TypeBuilder parentTypeBuilder = NestedTypeBuilder.Get(Parent);
            if (parentTypeBuilder == null)
            {
                string baseNamespace = ExportNamespaceNavigator.GetNamespace(Parent);
                string fullTypeDefName = ExportNamespaceNavigator.Combine(baseNamespace, _typedef.Name);
                // The interfaces declared here use the same Types.Is* checks that
                // CreateStandardTypeTypedef later uses to decide which interface bodies to emit,
                // so the two lists stay in step.
                if (_subType.IsValueType && !Types.IsIPinnableType(_subType))
                { 
                    _typeBuilder = AssemblyWriter.ModuleBuilder.DefineType(fullTypeDefName, TypeAttributes.Public | TypeAttributes.SequentialLayout | TypeAttributes.Sealed | TypeAttributes.BeforeFieldInit, Types.ValueType, SizeOfType.Get(_subType));
                    _typeBuilder.AddInterfaceImplementation(Types.TypedefType.MakeGenericType(_subType));
                    if (Types.IsIConvertibleType(_subType)) _typeBuilder.AddInterfaceImplementation(Types.IConvertibleType);
                    if (Types.IsIEquatableType(_subType)) _typeBuilder.AddInterfaceImplementation(Types.IEquatableType.MakeGenericType(_subType));
                    if (Types.IsIComparableType(_subType)) _typeBuilder.AddInterfaceImplementation(Types.IComparableType);
                    if (Types.IsGenericIComparableType(_subType)) _typeBuilder.AddInterfaceImplementation(Types.IComparableGenericType.MakeGenericType(_subType));
                }
                else
                {
                    // Reference or pinnable types, such as the array-pointer types, are inherited
                    // from, so the typedef gains the base type's members and constructors.
                    _typeBuilder = AssemblyWriter.ModuleBuilder.DefineType(fullTypeDefName, TypeAttributes.Public | TypeAttributes.BeforeFieldInit, _subType);
                }
            }
            else
            {
                if (_subType.IsValueType && !Types.IsIPinnableType(_subType))
                {
                    // Nested wrappers declare the same interfaces as top-level ones, as the
                    // interface bodies emitted in the second pass assume them.
                    _typeBuilder = parentTypeBuilder.DefineNestedType(_typedef.Name, NestedTypeAttributes.Get(TypeAttributes.Public | TypeAttributes.SequentialLayout | TypeAttributes.Sealed | TypeAttributes.BeforeFieldInit), Types.ValueType, SizeOfType.Get(_subType));
                    _typeBuilder.AddInterfaceImplementation(Types.TypedefType.MakeGenericType(_subType));
                    if (Types.IsIConvertibleType(_subType)) _typeBuilder.AddInterfaceImplementation(Types.IConvertibleType);
                    if (Types.IsIEquatableType(_subType)) _typeBuilder.AddInterfaceImplementation(Types.IEquatableType.MakeGenericType(_subType));
                    if (Types.IsIComparableType(_subType)) _typeBuilder.AddInterfaceImplementation(Types.IComparableType);
                    if (Types.IsGenericIComparableType(_subType)) _typeBuilder.AddInterfaceImplementation(Types.IComparableGenericType.MakeGenericType(_subType));
                }
                else
                {
                    _typeBuilder = parentTypeBuilder.DefineNestedType(_typedef.Name, NestedTypeAttributes.Get(TypeAttributes.Public | TypeAttributes.BeforeFieldInit), _subType);
                }
            }
        }

        /// <summary>
        /// Name of the single private field that holds the wrapped value; every emitted accessor,
        /// comparison and interface body reads this field.
        /// </summary>
        private static readonly string ValueFieldName = "_value";

        private FieldBuilder CreateValueField()
        {
            return _typeBuilder.DefineField(ValueFieldName, _subType, FieldAttributes.Private);
        }

        /// <summary>
        /// Read-only Value property whose getter simply loads _value; there is no setter, so the
        /// wrapper's value is fixed at construction.
        /// </summary>
        private PropertyBuilder CreateValueProperty(FieldBuilder valueField)
        {
            PropertyBuilder property = _typeBuilder.DefineProperty(TypedefMethods.ValuePropertyName, PropertyAttributes.None, _subType, System.Type.EmptyTypes);

            MethodBuilder getValue = _typeBuilder.DefineMethod("get_Value",
                MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.SpecialName, CallingConventions.Standard,
                _subType, System.Type.EmptyTypes);
            ILGenerator getGenerator = getValue.GetILGenerator();
            getGenerator.Emit(OpCodes.Ldarg_0);
            getGenerator.Emit(OpCodes.Ldfld, valueField);
            getGenerator.Emit(OpCodes.Ret);

            property.SetGetMethod(getValue);

            return property;
        }

        /// <summary>
        /// Emits three operators: raw value to wrapper, wrapper to raw value, and any ITypedef of
        /// the same raw type to this wrapper.
        /// </summary>
        private void CreateImplicitConversionMethods(PropertyBuilder valueProperty)
        {
            CreateFromStandardTypeImplicitConvertMethod();
            CreateToStandardTypeImplicitConvertMethod(valueProperty);
            CreateFromITypedefImplicitConvertMethod();
        }

        /// <summary>
        /// The emitted body is `this._value = value`; the builder is kept in _constructor for the
        /// conversion methods and operator writers.
        /// </summary>
        private void CreateConstructor(FieldBuilder valueField)
        {
            _constructor = _typeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new System.Type[] { _subType });
            _constructor.DefineParameter(1, ParameterAttributes.None, "value");
            var generator = _constructor.GetILGenerator();
            generator.Emit(OpCodes.Ldarg_0);
            generator.Emit(OpCodes.Ldarg_1);
            generator.Emit(OpCodes.Stfld, valueField);
            generator.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// For a reference-type _subType a null argument returns null before construction; for
        /// value types no test is emitted.
        /// </summary>
        private void CreateFromStandardTypeImplicitConvertMethod()
        {
            MethodBuilder method = _typeBuilder.DefineMethod(Constants.ImplicitConvertMethodName,
                MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.HideBySig | MethodAttributes.SpecialName,
                CallingConventions.Standard, _typeBuilder, new System.Type[] { _subType });
            ILGenerator generator = method.GetILGenerator();
            EmitConvertTestForNullCode(generator, _subType);
            generator.Emit(OpCodes.Ldarg_0);
            generator.Emit(OpCodes.Newobj, _constructor);
            generator.Emit(OpCodes.Ret);
        }

        private void CreateToStandardTypeImplicitConvertMethod(PropertyBuilder valueProperty)
        {
            MethodBuilder method = _typeBuilder.DefineMethod(Constants.ImplicitConvertMethodName,
                MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.HideBySig | MethodAttributes.SpecialName,
                CallingConventions.Standard, _subType, new System.Type[] { _typeBuilder });
            ILGenerator generator = method.GetILGenerator();
            // Loads the argument's address rather than its value, which is what an instance call
            // on a value type expects as `this`.
            generator.Emit(OpCodes.Ldarga_S, 0);
            generator.Emit(OpCodes.Call, valueProperty.GetGetMethod());
            generator.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// Converts from the generic ITypedef interface for the same raw type. A null interface
        /// reference yields a wrapper around default(T); otherwise the interface's Value is
        /// wrapped. Both branches leave one T on the stack for the shared newobj.
        /// </summary>
        private void CreateFromITypedefImplicitConvertMethod()
        {
            System.Type typedefType = Types.TypedefType.MakeGenericType(_subType);
            MethodBuilder method = _typeBuilder.DefineMethod(Constants.ImplicitConvertMethodName,
                MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.HideBySig | MethodAttributes.SpecialName,
                CallingConventions.Standard, _typeBuilder, new System.Type[] { typedefType });
            ILGenerator generator = method.GetILGenerator();
            Label notNullLabel = generator.DefineLabel();
            Label variableSetLabel = generator.DefineLabel();
            generator.Emit(OpCodes.Ldarg_0);
            generator.Emit(OpCodes.Brtrue, notNullLabel);
            var localVariables = new ILLocalVariables();
            const string varName = "value";
            // The local is declared inside the null branch, but IL locals are method-wide, so this
            // placement only affects readability.
            localVariables.AddVariable(generator, _subType, varName);
            localVariables.PushAddressOfVariableOntoStack(generator, varName);
            generator.Emit(OpCodes.Initobj, _subType);
            localVariables.PushVariableValueOntoStack(generator, varName);
            generator.Emit(OpCodes.Br_S, variableSetLabel);
            generator.MarkLabel(notNullLabel);
            generator.Emit(OpCodes.Ldarg_0);
            generator.Emit(OpCodes.Callvirt, ITypedefMethods.GetValuePropertyMethod(typedefType));
            generator.MarkLabel(variableSetLabel);
            generator.Emit(OpCodes.Newobj, _constructor);
            generator.Emit(OpCodes.Ret);
        }

        #region Written When Inheriting By Array Typedef

        #region Constructors

        /// <summary>
        /// Assembly-only constructor taking the base pointer type; it is defined only when the base
        /// is an array or struct pointer, and the base-type conversion is emitted only when it
        /// exists.
        /// </summary>
        private ConstructorBuilder _constructorInternal;
        /// <summary>
        /// The wrapped raw type on the wrapper path, or the parent class on the array-pointer path;
        /// it is reassigned at the start of the second pass on the latter.
        /// </summary>
        private System.Type _subType;
        private ConstructorBuilder _constructorArray;
        private ConstructorBuilder _constructorIntPtr;
        private ConstructorBuilder _constructorDefault;
        private ConstructorBuilder _constructorSize;
        private ConstructorBuilder _constructorValue;
        /// <summary>
        /// Static constructor that fills the copied enum constants on enum wrappers.
        /// </summary>
        private ConstructorBuilder _constructorStatic;
        /// <summary>
        /// Defined only for the byte, wide-char and short pointer types, which are the only ones
        /// given a string constructor and string conversion.
        /// </summary>
        private ConstructorBuilder _constructorString;

        /// <summary>
        /// Counts pointer levels, adding one for a fixed array, and wraps the type once per level.
        /// Struct-pointer types already stand for one level, so one is removed (never below zero);
        /// delegate-pointer types also lose one. Only the innermost level uses the special void,
        /// byte, char and short forms. Example: `int**` gives ArrayPtr&lt;ArrayPtr&lt;int&gt;&gt;,
        /// and `void**` gives ArrayPtr&lt;IntPtr&gt;.
        /// </summary>
        private System.Type GetBaseArrayPtrTypeForStandardType(System.Type type)
        {
            var isVoid = type == Types.VoidType;
            int numberOfPointers = VariableType.GetTypedefPointerCount(_typedef);
            if (VariableType.GetTypedefArraySize(_typedef) > 0)
            {
                ++numberOfPointers;
            }

            if (Types.IsStructPtrType(type)) numberOfPointers = Math.Max(0, numberOfPointers - 1);
            else if (Types.IsDelegatePtrType(type)) --numberOfPointers;

            for (int index = 0; index < numberOfPointers; ++index)
            {
                if (isVoid && index == 0) type = Types.IntPtrType;
                else if (index == 0 && type == Types.ByteType) type = Types.ByteArrayPtrType;
                else if (index == 0 && type == Types.CharType) type = Types.WCharArrayPtrType;
                else if (index == 0 && type == Types.ShortType) type = Types.ShortArrayPtrType;
                else type = Types.ArrayPtrType.MakeGenericType(type);
            }

            return type;
        }

        private System.Type GetBaseTypeForArray()
        {
            ITypedef realType = _typedef;
            IDefinition finalType = null;
            while (realType != null)
            {
                finalType = realType.Type.Definition;
                realType = finalType as ITypedef;
            }
            var typeFinder = new ConstReferenceToByValueTypeFinder();
            System.Type type = typeFinder.FindType(AssemblyWriter, finalType);
            if (type == Types.VoidType) return Types.IntPtrType;
            return type;
        }

        /// <summary>
        /// Reads the parent through Type.BaseType. During the second pass Type is still the
        /// builder, so this is the class chosen in the first pass. The constructor forwards its
        /// single argument to the parent's copy constructor and fails loudly if none is found.
        /// </summary>
        private void CreateInternalIPinnableConstructor()
        {
            if (!Types.IsArrayPtrType(Type.BaseType) && !Types.IsStructPtrType(Type.BaseType)) return;

            _constructorInternal = _typeBuilder.DefineConstructor(MethodAttributes.Assembly | MethodAttributes.HideBySig, CallingConventions.Standard,
                new System.Type[] { Type.BaseType });
            ILGenerator generator = _constructorInternal.GetILGenerator();

            ConstructorInfo constructorInfo = IPinnableMethods.GetCopyConstructor(Type.BaseType);
            if (constructorInfo == null) throw new System.InvalidOperationException("Cannot get parent copy constructor");

            generator.Emit(OpCodes.Ldarg_0);
            generator.Emit(OpCodes.Ldarg_1);
            generator.Emit(OpCodes.Call, constructorInfo);
            generator.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// Mirrors a parent constructor with the same parameter types and forwards every argument
        /// to it; the matching parent constructor must exist or the export throws.
        /// </summary>
        private ConstructorBuilder CreateIPinnableConstructor(System.Type[] types, string[] parameterNames)
        {
            ConstructorInfo constructorInfo = IPinnableMethods.GetConstructor(Type.BaseType, types);
            if (constructorInfo == null) throw new System.InvalidOperationException("Cannot find ArrayPtr<> ConstructorInfo");

            ConstructorBuilder constructorBuilder = _typeBuilder.DefineConstructor(MethodAttributes.Public | MethodAttributes.HideBySig, CallingConventions.Standard, types);
            // Parameter positions are 1-based in DefineParameter; position 0 is the return value.
            for (int index = 0; parameterNames != null && index < parameterNames.Length; ++index)
            {
                constructorBuilder.DefineParameter(1 + index, ParameterAttributes.In, parameterNames[index]);
            }

            ILGenerator generator = constructorBuilder.GetILGenerator();
            // Uses `<=` on purpose: index 0 pushes `this` and indices 1..n push the arguments, so
            // a one-parameter constructor emits ldarg.0 then ldarg.1.
            for (int index = 0; index <= types.Length; ++index)
            {
                ILEmitter.PushArgumentOntoStack(generator, index);
            }

            generator.Emit(OpCodes.Call, constructorInfo);
            generator.Emit(OpCodes.Ret);

            return constructorBuilder;
        }

        /// <summary>
        /// Gets the element type of the pointer base. The three non-generic pointer types map back
        /// to byte, char and short; any other type must be generic, and its first type argument is
        /// used, so ArrayPtr&lt;int&gt; gives int.
        /// </summary>
        private System.Type GetIPinnableValueType()
        {
            if (_subType == Types.ByteArrayPtrType) return Types.ByteType;
            if (_subType == Types.WCharArrayPtrType) return Types.CharType;
            if (_subType == Types.ShortArrayPtrType) return Types.ShortType;
            return _subType.GetGenericArguments()[0];
        }

        /// <summary>
        /// Array of the element type, for example int[] for ArrayPtr&lt;int&gt;, used by the array
        /// constructor and conversion.
        /// </summary>
        private System.Type GetIPinnableArrayType()
        {
            return GetIPinnableValueType().MakeArrayType();
        }

        /// <summary>
        /// Every pointer typedef gets default, array, IntPtr and size constructors; a struct
        /// pointer also gets one taking the struct instance, and the byte, wide-char and short
        /// pointers one taking a string.
        /// </summary>
        private void CreateIPinnableConstructors()
        {
            if (Types.IsArrayPtrType(_subType) || Types.IsStructPtrType(_subType))
            {
                CreateInternalIPinnableConstructor();
            }
            // The default constructor emitted here calls the parent's parameterless constructor.
            _constructorDefault = _typeBuilder.DefineDefaultConstructor(MethodAttributes.Public);
            _constructorArray = CreateIPinnableConstructor(new System.Type[] { GetIPinnableArrayType() }, new string[] { "array" });
            _constructorIntPtr = CreateIPinnableConstructor(new System.Type[] { Types.IntPtrType }, new string[] { "pointer" });
            _constructorSize = CreateIPinnableConstructor(new System.Type[] { Types.IntType }, new string[] { "size" });

            if (Types.IsStructPtrType(_subType)) _constructorValue = CreateIPinnableConstructor(new System.Type[] { GetIPinnableValueType() }, new string[] { "instance" });
            if (_subType == Types.ByteArrayPtrType || _subType == Types.WCharArrayPtrType || _subType == Types.ShortArrayPtrType) _constructorString = CreateIPinnableConstructor(new System.Type[] { Types.StringType }, new string[] { "value" });
        }

        /// <summary>
        /// Array pointers convert implicitly from an element array; struct pointers convert from a
        /// struct instance through the constructor that takes one.
        /// </summary>
        private void CreateIPinnableImplicitConvertToMethod()
        {
            if (Types.IsArrayPtrType(_subType))
            {
                if (_constructorArray != null) CreateIPinnableImplicitConvertToMethod(GetIPinnableArrayType(), _constructorArray);
            }
            else
            {
                CreateIPinnableImplicitConvertToMethod(GetIPinnableValueType(), _constructorValue);
            }
        }

        /// <summary>
        /// Emits `if (arg0 == null) return null;` for reference-type arguments only, so a null
        /// source converts to a null typedef instead of reaching the constructor.
        /// </summary>
        private void EmitConvertTestForNullCode(ILGenerator generator, System.Type type)
        {
            if (!type.IsValueType)
            {
                generator.Emit(OpCodes.Ldarg_0);
                Label label = generator.DefineLabel();
                generator.Emit(OpCodes.Brtrue, label);
                generator.Emit(OpCodes.Ldnull);
                generator.Emit(OpCodes.Ret);
                generator.MarkLabel(label);
            }
        }

        private void CreateIPinnableImplicitConvertToMethod(System.Type convertFromType, ConstructorInfo constructor)
        {
            MethodBuilder method = _typeBuilder.DefineMethod(Constants.ImplicitConvertMethodName,
                MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.HideBySig | MethodAttributes.SpecialName,
                CallingConventions.Standard, _typeBuilder, new System.Type[] { convertFromType });
            var generator = method.GetILGenerator();
            EmitConvertTestForNullCode(generator, convertFromType);
            generator.Emit(OpCodes.Ldarg_0);
            generator.Emit(OpCodes.Newobj, constructor);
            generator.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// Rebuilds the plain base pointer type from the element type, such as ArrayPtr&lt;int&gt;
        /// or StructPtr&lt;S&gt;, and emits a conversion from it into the typedef through the
        /// internal copy constructor. Nothing is emitted when that constructor was not created.
        /// </summary>
        private void CreateBaseTypesImplicitConvertToMethods()
        {
            if (_constructorInternal != null)
            {
                System.Type type = null;
                if (Types.IsArrayPtrType(_subType))
                {
                    var baseType = Types.GetIPinnableBaseType(_subType);
                    if (baseType == Types.ByteType) type = Types.ByteArrayPtrType;
                    else if (baseType == Types.CharType) type = Types.WCharArrayPtrType;
                    else if (baseType == Types.ShortType) type = Types.ShortArrayPtrType;
                    else type = Types.ArrayPtrType.MakeGenericType(baseType);
                }
                else if (Types.IsStructPtrType(_subType)) type = Types.StructPtrType.MakeGenericType(Types.GetIPinnableBaseType(_subType));
                else return;

                MethodBuilder method = _typeBuilder.DefineMethod(Constants.ImplicitConvertMethodName,
                    MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.HideBySig | MethodAttributes.SpecialName,
                    CallingConventions.Standard, _typeBuilder, new System.Type[] { type });
                var generator = method.GetILGenerator();
                EmitConvertTestForNullCode(generator, type);
                generator.Emit(OpCodes.Ldarg_0);
                generator.Emit(OpCodes.Newobj, _constructorInternal);
                generator.Emit(OpCodes.Ret);
            }
        }

        private void CreateIPinnableImplicitConversionMethods()
        {
            CreateIPinnableImplicitConvertToMethod();
            if (_subType == Types.ByteArrayPtrType || _subType == Types.WCharArrayPtrType || _subType == Types.ShortArrayPtrType) CreateStringImplicitConvertMethods();
        }

        #endregion

        /// <summary>
        /// Pass one computes the pointer base class and defines a builder derived from it; pass two
        /// reads that parent back into _subType, then emits constructors before conversions because
        /// the conversions newobj those constructors.
        /// </summary>
        private void CreateStandardTypeArrayPtrTypedef(System.Type type, bool initialise)
        {
            if (initialise)
            {
                _subType = GetBaseArrayPtrTypeForStandardType(type);
                CreateTypeBuilder();
            }
            else
            {
                _subType = Type.BaseType;
                CreateIPinnableConstructors();
                CreateIPinnableImplicitConversionMethods();
                CreateBaseTypesImplicitConvertToMethods();
            }
        }

        #endregion

        #region Written When Inheriting By Struct Pointer Typedef

        /// <summary>
        /// Created in pass one for structs with zero or one pointer level; when set, Type and Write
        /// defer to it entirely.
        /// </summary>
        private StructPtrWriter _structPtrWriter;
        private StructWriter _structWriter;

        /// <summary>
        /// Two or more pointer levels give an array pointer over the struct's pointer type; for
        /// example `S**` loses one level for the struct pointer and becomes ArrayPtr of it.
        /// Otherwise pass one creates a pointer writer named after the typedef, and pass two adds
        /// nothing here.
        /// </summary>
        private void CreateStructPtrTypedef(StructWriter structWriter, bool initialise)
        {
            var pointerCount = VariableType.GetTypedefPointerCount(_typedef);
            if (pointerCount > 1)
            {
                CreateStandardTypeArrayPtrTypedef(structWriter.StructPtrType.Type, initialise);
            }
            else if (initialise)
            {
                _structWriter = structWriter;
                IExportWriter parent = Parent;
                // When the typedef sits inside a struct, the new pointer writer is parented to
                // that struct's pointer writer rather than to the struct writer itself.
                var parentStructWriter = Parent as StructWriter;
                if (parentStructWriter != null) parent = parentStructWriter.StructPtrType;

                if (_structWriter is UnionWriter)
                {
                    _structPtrWriter = new UnionPtrWriter(AssemblyWriter, _typedef.Name, parent, structWriter)
                    {
                        PackingSize = (PackingSize)DefinitionPackingHelper.GetPackingSize(_typedef, ParserConstants.DefaultPackingSize)
                    };
                }
                else
                {
                    _structPtrWriter = new StructPtrWriter(AssemblyWriter, _typedef.Name, parent, structWriter)
                    {
                        PackingSize = (PackingSize)DefinitionPackingHelper.GetPackingSize(_typedef, ParserConstants.DefaultPackingSize)
                    };
                }
            }
        }

        #endregion

        #region Written When Inheriting By Enum Typedef

        /// <summary>
        /// Copies each public static member of the enum onto the wrapper as a static readonly field
        /// of the enum type. The static constructor then loads each member's value as a 32-bit
        /// constant and stores it, pairing fields and values by position.
        /// </summary>
        private void CreateEnumTypedefFields(System.Type type)
        {
            FieldInfo[] enumFields = type.GetFields(BindingFlags.Static | BindingFlags.Public);
            FieldBuilder[] enumValues = new FieldBuilder[enumFields.Length];
            int index = 0;
            foreach (var enumField in enumFields)
            {
                enumValues[index++] = _typeBuilder.DefineField(enumField.Name, type, FieldAttributes.Public | FieldAttributes.Static | FieldAttributes.InitOnly);
            }

            _constructorStatic = _typeBuilder.DefineConstructor(MethodAttributes.Private | MethodAttributes.Static | MethodAttributes.HideBySig | MethodAttributes.SpecialName |
                MethodAttributes.RTSpecialName, CallingConventions.Standard, System.Type.EmptyTypes);
            {
                var generator = _constructorStatic.GetILGenerator();
                index = 0;
                foreach (var enumField in enumFields)
                {
                    generator.Emit(OpCodes.Ldc_I4, (int)enumField.GetValue(null));
                    generator.Emit(OpCodes.Stsfld, enumValues[index++]);
                }
                generator.Emit(OpCodes.Ret);
            }
        }

        /// <summary>
        /// Converts a string through the string constructor, which exists only for the byte,
        /// wide-char and short pointer bases; without it no string conversion is emitted.
        /// </summary>
        private void CreateStringImplicitConvertMethods()
        {
            if (_constructorString != null)
            {
                MethodBuilder method = _typeBuilder.DefineMethod(Constants.ImplicitConvertMethodName,
                    MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.HideBySig | MethodAttributes.SpecialName,
                    CallingConventions.Standard, _typeBuilder, new System.Type[] { Types.StringType });
                var generator = method.GetILGenerator();
                EmitConvertTestForNullCode(generator, _subType);
                generator.Emit(OpCodes.Ldarg_0);
                generator.Emit(OpCodes.Newobj, _constructorString);
                generator.Emit(OpCodes.Ret);
            }
        }

        #endregion

        #region Written When Inheriting By Delegate Typedef

        private TypedefDelegateWriter _delegateWriter;

        /// <summary>
        /// Two or more pointer levels give an array pointer over the delegate type; otherwise pass
        /// one creates a TypedefDelegateWriter under this writer's name, and Write drives it.
        /// </summary>
        private void CreateDelegatePtrTypedef(DelegateWriter delegateWriter, ITypedef typedef, bool initialise)
        {
            var pointerCount = VariableType.GetTypedefPointerCount(_typedef);
            if (pointerCount > 1)
            {
                CreateStandardTypeArrayPtrTypedef(delegateWriter.Type, initialise);
            }
            else if (initialise)
            {
                _delegateWriter = new TypedefDelegateWriter(AssemblyWriter, Parent, delegateWriter, Name);
            }
        }

        #endregion

        #region GetHashCode Method Writer

        /// <summary>
        /// Enum values are boxed and hashed through object's virtual method; other value types are
        /// called through the field's address, which an instance call on a value type needs.
        /// </summary>
        private void CreateGetHashCodeMethod(FieldBuilder valueField)
        {
            MethodBuilder method = _typeBuilder.DefineMethod("GetHashCode", MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig,
                CallingConventions.Standard, Types.IntType, System.Type.EmptyTypes);
            ILGenerator generator = method.GetILGenerator();

            generator.Emit(OpCodes.Ldarg_0);
            if (Types.IsEnumType(valueField.FieldType))
            {
                generator.Emit(OpCodes.Ldfld, valueField);
                generator.Emit(OpCodes.Box, valueField.FieldType);
                generator.Emit(OpCodes.Callvirt, ObjectMethods.GetHashCodeMethodInfo(Types.ObjectType));
            }
            else
            {
                generator.Emit(OpCodes.Ldflda, valueField);
                generator.Emit(OpCodes.Call, ObjectMethods.GetHashCodeMethodInfo(valueField.FieldType));
            }
            generator.Emit(OpCodes.Ret);
        }

        #endregion

        #region 'Equals' Method Writer

        /// <summary>
        /// A null argument is unequal. An enum wrapper equals only another boxed wrapper of the
        /// same type with the same field. Otherwise any ITypedef over the same raw type compares
        /// its Value with ceq, and a boxed raw value of exactly that type goes to the raw type's
        /// Equals. Example, for a wrapper of 5: another wrapper of 5 is equal, a boxed 5 is equal,
        /// and the string "5" is not.
        /// </summary>
        private void CreateEqualsMethod(FieldBuilder valueField)
        {
            MethodBuilder method = _typeBuilder.DefineMethod("Equals", MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig,
                CallingConventions.Standard, Types.BoolType, new System.Type[] { Types.ObjectType });
            method.DefineParameter(1, ParameterAttributes.None, "value");
            ILGenerator generator = method.GetILGenerator();

            var ilVariables = new ILLocalVariables();
            System.Type typedefInterfaceType = Types.TypedefType.MakeGenericType(valueField.FieldType);
            const string argValueVar = "iTypedef";
            bool valueFieldIsEnum = Types.IsEnumType(valueField.FieldType);

            // A null argument is unequal
            Label diffTypesLabel = generator.DefineLabel();
            generator.Emit(OpCodes.Ldarg_1);
            generator.Emit(OpCodes.Brfalse, diffTypesLabel);

            // For enum wrappers the test is whether the argument's runtime type is this wrapper
            // itself, compared by Type reference.
            if (valueFieldIsEnum)
            {
                generator.Emit(OpCodes.Ldarg_1);
                generator.Emit(OpCodes.Call, ObjectMethods.GetTypeMethodInfo(Types.ObjectType));
                generator.Emit(OpCodes.Ldtoken, _typeBuilder);
                generator.Emit(OpCodes.Call, TypeMethods.GetTypeFromHandleMethod);
                generator.Emit(OpCodes.Ceq);
            }
            else
            {
                // The isinst result is stored in a local so the equal-types branch can call Value
                // on it without casting again.
                ilVariables.AddVariable(generator, typedefInterfaceType, argValueVar);

                // Cast to ITypedef
                generator.Emit(OpCodes.Ldarg_1);
                generator.Emit(OpCodes.Isinst, typedefInterfaceType);
                ilVariables.PopVariableValueFromStack(generator, argValueVar);

                // Check if object passed in is a null variable
                ilVariables.PushVariableValueOntoStack(generator, argValueVar);
            }

            Label equalTypesLabel = generator.DefineLabel();
            generator.Emit(OpCodes.Brtrue_S, equalTypesLabel);


            // Test if the object is of the underlying value type
            generator.Emit(OpCodes.Ldarg_1);
            generator.Emit(OpCodes.Call, ObjectMethods.GetTypeMethodInfo(Types.ObjectType));
            generator.Emit(OpCodes.Ldtoken, valueField.FieldType);
            generator.Emit(OpCodes.Call, TypeMethods.GetTypeFromHandleMethod);
            generator.Emit(OpCodes.Ceq);

            generator.Emit(OpCodes.Brfalse_S, diffTypesLabel);

            // types are the same, compare values
            generator.Emit(OpCodes.Ldarg_0);
            if (valueFieldIsEnum)
            {
                generator.Emit(OpCodes.Ldfld, valueField);
                generator.Emit(OpCodes.Box, valueField.FieldType);
                generator.Emit(OpCodes.Ldarg_1);
                generator.Emit(OpCodes.Callvirt, ObjectMethods.GetEqualsMethodInfo(Types.ObjectType));
            }
            else
            {
                generator.Emit(OpCodes.Ldflda, valueField);
                generator.Emit(OpCodes.Ldarg_1);
                generator.Emit(OpCodes.Call, ObjectMethods.GetEqualsMethodInfo(valueField.FieldType));
            }
            generator.Emit(OpCodes.Ret);

            // types are different
            generator.MarkLabel(diffTypesLabel);
            generator.Emit(OpCodes.Ldc_I4_0);
            generator.Emit(OpCodes.Ret);

            // Check if variables are equal
            generator.MarkLabel(equalTypesLabel);
            if (valueFieldIsEnum)
            {
                generator.Emit(OpCodes.Ldarg_0);
                generator.Emit(OpCodes.Ldfld, valueField);
                generator.Emit(OpCodes.Ldarg_1);
                // Unboxing gives the address of the boxed wrapper, so its _value field can be read
                // directly for the comparison.
                generator.Emit(OpCodes.Unbox, _typeBuilder);
                generator.Emit(OpCodes.Ldfld, valueField);
                generator.Emit(OpCodes.Ceq);
                generator.Emit(OpCodes.Ret);
            }
            else
            {
                ilVariables.PushVariableValueOntoStack(generator, argValueVar);
                generator.Emit(OpCodes.Callvirt, TypedefMethods.GetValuePropertyGetMethod(typedefInterfaceType));
                generator.Emit(OpCodes.Ldarg_0);
                generator.Emit(OpCodes.Ldfld, valueField);
                generator.Emit(OpCodes.Ceq);
                generator.Emit(OpCodes.Ret);
            }
        }

        #endregion

        #region ToString Method Writer

        /// <summary>
        /// Same split as GetHashCode: enums box and call object's ToString virtually, and other
        /// value types are called through the field's address.
        /// </summary>
        private void CreateToStringMethod(FieldBuilder valueField)
        {
            MethodBuilder method = _typeBuilder.DefineMethod("ToString", MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig,
                CallingConventions.Standard, Types.StringType, System.Type.EmptyTypes);
            ILGenerator generator = method.GetILGenerator();

            generator.Emit(OpCodes.Ldarg_0);
            if (Types.IsEnumType(valueField.FieldType))
	        {
                generator.Emit(OpCodes.Ldfld, valueField);
                generator.Emit(OpCodes.Box, valueField.FieldType);
                generator.Emit(OpCodes.Callvirt, ObjectMethods.GetToStringMethodInfo(Types.ObjectType));
            }
            else
            {
                generator.Emit(OpCodes.Ldflda, valueField);
                generator.Emit(OpCodes.Call, ObjectMethods.GetToStringMethodInfo(valueField.FieldType));
            }
            generator.Emit(OpCodes.Ret);
        }

        #endregion

        #region IConvertible Interface Writer

        /// <summary>
        /// IConvertible members are emitted as private explicit implementations, each bound to its
        /// interface method by an override record.
        /// </summary>
        private void CreateIConvertibleMethods(FieldBuilder valueField)
        {
            CreateInterfaceMethods(valueField, true, Types.IConvertibleType);
        }

        /// <summary>
        /// Each abstract public instance method of the interface gets a forwarding body on the
        /// wrapper; `privateMethods` chooses explicit private or public implicit implementation.
        /// </summary>
        private void CreateInterfaceMethods(FieldBuilder valueField, bool privateMethods, System.Type interfaceType)
        {
            System.Reflection.MethodInfo[] methodInfoCollection = interfaceType.GetMethods(BindingFlags.Public | BindingFlags.Instance);
            foreach (var methodInfo in methodInfoCollection)
            {
                if (methodInfo.IsAbstract) CreateInterfaceMethod(methodInfo, valueField, privateMethods, interfaceType);
            }
        }

        /// <summary>
        /// Each body boxes _value, casts it to the interface and calls the same interface method
        /// with the caller's arguments. For example, ToInt32(provider) becomes
        /// `((IConvertible)(object)_value).ToInt32(provider)`.
        /// </summary>
        private void CreateInterfaceMethod(System.Reflection.MethodInfo method, FieldBuilder valueField, bool privateMethod, System.Type interfaceType)
        {
            var parameterInfoCollection = method.GetParameters();
            var parameters = new System.Type[parameterInfoCollection.Length];
            int index;
            for (index = 0; index < parameterInfoCollection.Length; ++index)
            {
                parameters[index] = parameterInfoCollection[index].ParameterType;
            }

            MethodBuilder methodBuilder = null;
            if (privateMethod)
            {
                // Convert Methods Are Private In .NET, Declare them as private to match the interface
                methodBuilder = _typeBuilder.DefineMethod(method.Name, MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig |
                    MethodAttributes.VtableLayoutMask, CallingConventions.Standard, method.ReturnType, parameters);
                // Have to define a virtual override reference to the method on the IConvertible interface
                _typeBuilder.DefineMethodOverride(methodBuilder, method);
            }
            else
            {
                methodBuilder = _typeBuilder.DefineMethod(method.Name, MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig |
                    MethodAttributes.VtableLayoutMask, CallingConventions.Standard, method.ReturnType, parameters);
            }
            for (index = 1; index <= parameterInfoCollection.Length; ++index)
            {
                // Parameters are named value1, value2 and so on, in order, because only the types
                // are copied from the interface.
                methodBuilder.DefineParameter(index, ParameterAttributes.None, string.Format("value{0}", index)); // Defining Parameter Names For IntelliSense
            }
            ILGenerator generator = methodBuilder.GetILGenerator();
            generator.Emit(OpCodes.Ldarg_0);
            generator.Emit(OpCodes.Ldfld, valueField);
            generator.Emit(OpCodes.Box, valueField.FieldType);
            generator.Emit(OpCodes.Castclass, interfaceType);
            for (index = 0; index < parameterInfoCollection.Length; ++index)
            {
                ILEmitter.PushArgumentOntoStack(generator, index + 1);
            }
            generator.Emit(OpCodes.Callvirt, method);
            generator.Emit(OpCodes.Ret);
        }

        #endregion

        #region IEquatable Interface Writer

        /// <summary>
        /// IEquatable over the raw type is implemented publicly, and the equality operators are
        /// emitted alongside it.
        /// </summary>
        private void CreateIEquatableMethods(FieldBuilder fieldInfo)
        {
            System.Type interfaceType = Types.IEquatableType.MakeGenericType(fieldInfo.FieldType);
            CreateInterfaceMethods(fieldInfo, false, interfaceType);
            ValueTypedefImplicitMethodWriter.WriteEqualityOperatorMethods(_typeBuilder, _subType);
        }

        #endregion

        #region IComparable Interface Writer

        /// <summary>
        /// The generic IComparable gets a public CompareTo plus comparison operators; the
        /// non-generic one gets a private explicit CompareTo. A raw type offering both gets both.
        /// </summary>
        private void CreateIComparableMethods(FieldBuilder fieldInfo)
        {
            if (Types.IsGenericIComparableType(fieldInfo.FieldType))
            {
                System.Type interfaceType = Types.IComparableGenericType.MakeGenericType(fieldInfo.FieldType);
                CreateInterfaceMethods(fieldInfo, false, interfaceType);
                ValueTypedefImplicitMethodWriter.WriteComparisonOperatorMethods(_typeBuilder, fieldInfo.FieldType);
            }

            if (Types.IsIComparableType(fieldInfo.FieldType)) CreateInterfaceMethods(fieldInfo, true, Types.IComparableType);
        }

        #endregion

        #endregion
    }
}
