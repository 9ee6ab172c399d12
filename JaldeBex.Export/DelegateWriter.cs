/*
 * Turns a parsed typedef of a native function pointer into emitted types. It builds a public
 * multicast delegate with public-facing parameter types. It also builds a wrapper class, deriving
 * from the pointer base type, that nests a second delegate with P/Invoke parameter types. The
 * wrapper holds one of each delegate and two bridging methods, Invoke and InvokeInternal, which
 * convert arguments between the two shapes and forward the call across. Its constructors either
 * wrap an existing native function pointer, or wrap a managed delegate and publish a native
 * pointer for it. Type builders are defined at construction, InitialiseParameters must run before
 * Write, and Write emits everything once the declaring type exists.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Security;
using JaldeBex.Export.ParameterWriters;
using JaldeBex.Marshal;
using JaldeBex.Parser;

namespace JaldeBex.Export
{
    internal class DelegateWriter
        : ExportWriter, ITypeWriter
    {
        /// <summary>
        /// These are public virtual methods whose bodies the runtime supplies. VtableLayoutMask has
        /// the same value as NewSlot, so each method takes a new vtable slot instead of overriding
        /// a base one.
        /// </summary>
        private static readonly MethodAttributes DelegateMethodAttributes = MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.Virtual | MethodAttributes.VtableLayoutMask;
        private readonly ITypedef _typedef;
        private readonly IFunctionPointer _functionPointer;

        /// <summary>
        /// The public delegate type, named with the delegate suffix. _publicDelegateType holds its
        /// created form once CreateDelegate has run, before the wrapper class is finished.
        /// </summary>
        private TypeBuilder _publicDelegateTypeBuilder;
        private Type _publicDelegateType;
        private ConstructorBuilder _publicDelegateConstructorBuilder;
        private MethodBuilder _publicDelegateInvokeMethodBuilder;

        /// <summary>
        /// Builders for the wrapper class and for the delegate nested in it, which uses P/Invoke
        /// parameter types. The two field builders hold one instance of each delegate per wrapper
        /// object.
        /// </summary>
        private TypeBuilder _delegatePtrClassTypeBuilder;
        private TypeBuilder _privateDelegateTypeBuilder;
        private Type _privateDelegateType;
        private ConstructorBuilder _privateDelegateConstructorBuilder;
        private MethodBuilder _privateDelegateInvokeMethodBuilder;
        private FieldBuilder _nativeDelegateFieldBuilder;
        private FieldBuilder _managedDelegateFieldBuilder;

        /// <summary>
        /// InvokeInternal goes from the native shape to the public delegate, and Invoke goes from
        /// the public shape to the native delegate. Both must be defined before the constructors,
        /// which bind delegates to them with ldftn.
        /// </summary>
        private MethodBuilder _pinvokeToManagedMethodInfo;
        private MethodBuilder _managedToPInvokeMethodInfo;

        /// <summary>
        /// A protected constructor that copies both delegate fields from another wrapper, exposed
        /// through CopyConstructor.
        /// </summary>
        private ConstructorBuilder _copyConstructor;

        /// <summary>
        /// Set only by Write. Once it is non-null, the types are finished and Write does nothing.
        /// </summary>
        private Type _type;

        /// <summary>
        /// Both are built by InitialiseParameters from the same function pointer but with different
        /// parameter writers: P/Invoke shapes for the native side, public shapes for the public
        /// side.
        /// </summary>
        private FunctionParameters _pInvokeFunctionParameters;
        private FunctionParameters _publicInterfaceFunctionParameters;

        /// <summary>
        /// Defines both type builders right away, so Type and TypeBuilder are usable before
        /// anything is emitted. Throws JaldeBexExportException when the typedef's definition is not
        /// a function pointer.
        /// </summary>
        public DelegateWriter(AssemblyWriter assemblyWriter, IExportWriter parent, ITypedef typedef, string name)
            : base(assemblyWriter, parent, name)
        {
            _typedef = typedef;
            _functionPointer = typedef.Type.Definition as IFunctionPointer;
            if (_functionPointer == null)
                throw new JaldeBexExportException("Typedef is not a function pointer", typedef);
            CreateDelegateTypeBuilder();
            CreateDelegatePtrClassTypeBuilder();
        }

        /// <summary>
        /// Uses the typedef's own name for the wrapper class.
        /// </summary>
        public DelegateWriter(AssemblyWriter assemblyWriter, IExportWriter parent, ITypedef typedef)
            : this(assemblyWriter, parent, typedef, typedef.Name)
        {
        }

        #region IDelegateWriter Members

        /// <summary>
        /// Null until Write has emitted the wrapper members.
        /// </summary>
        public ConstructorInfo CopyConstructor
        {
            get { return _copyConstructor; }
        }

        /// <summary>
        /// Null until CreateDelegate runs within Write.
        /// </summary>
        public Type PublicDelegateType
        {
            get { return _publicDelegateType; }
        }

        /// <summary>
        /// Must be called before Write, since CreateDelegate and every bridging method read both
        /// parameter sets; without it they would be null.
        /// </summary>
        public void InitialiseParameters()
        {
            _pInvokeFunctionParameters = GetPInvokeFunctionParameters();
            _publicInterfaceFunctionParameters = GetPublicInterfaceFunctionParameters();
        }

        #endregion

        #region ITypeWriter Members

        public Type Type
        {
            get
            { 
                // Before Write this returns the unfinished wrapper builder, falling back to the
                // public delegate builder only if no wrapper builder exists. After Write it
                // returns the created wrapper type.
                return _type ?? (_delegatePtrClassTypeBuilder != null
                                 ? _delegatePtrClassTypeBuilder
                                 : _publicDelegateTypeBuilder);
            }
        }

        public TypeBuilder TypeBuilder
        {
            get
            { 
                // The same builder Type reports before Write; Write uses it to check whether the
                // declaring type exists.
                return _delegatePtrClassTypeBuilder ?? _publicDelegateTypeBuilder;
            }
        }

        public void Write()
        {
            // Does nothing once written, or while Types.IsDeclaringTypeCreated reports false, so a
            // later call can finish the job. The public delegate is finished first, and _type ends
            // as the wrapper class.
            if (_type == null && Types.IsDeclaringTypeCreated(TypeBuilder))
            {
                CreateDelegate();
                _type = _publicDelegateTypeBuilder.CreateType();
                if (_delegatePtrClassTypeBuilder != null)
                {
                    _type = _delegatePtrClassTypeBuilder.CreateType();
                }
            }
        }

        #endregion

        /// <summary>
        /// For a typedef named Callback this gives Callback followed by Constants.DelegateSuffix,
        /// which keeps the public delegate apart from the wrapper class that takes the bare name.
        /// </summary>
        private string GetDelegateName(string name)
        {
            return string.Format("{0}{1}", name, Constants.DelegateSuffix);
        }

        private void CreateDelegateTypeBuilder()
        {
            // A null result means Parent has no type builder to nest in, so the delegate becomes a
            // top-level type in Parent's namespace. Otherwise it is nested inside the parent's
            // builder with nested visibility flags.
            var parentTypeBuilder = NestedTypeBuilder.Get(Parent);

            if (parentTypeBuilder == null)
            { 
                var namespaceString = ExportNamespaceNavigator.GetNamespace(Parent);

                var fullDelegateName = ExportNamespaceNavigator.Combine(
                    namespaceString,
                    GetDelegateName(Name)
                    );

                _publicDelegateTypeBuilder = AssemblyWriter.ModuleBuilder.DefineType(
                    fullDelegateName,
                    TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass,
                    Types.MulticastDelegateType);
            }
            else
            {
                var typeAttributes = NestedTypeAttributes.Get(TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass);
                _publicDelegateTypeBuilder = parentTypeBuilder.DefineNestedType(
                    GetDelegateName(Name),
                    typeAttributes,
                    Types.MulticastDelegateType
                    );
            }
            
            // Native code calling through this delegate's pointer uses the calling convention read
            // from the function pointer.
            var unmanagedFunctionPointerAttribute = UnmanagedFunctionPointerAttributeBuilder.CreateAttributeBuilder(
                    CallingConventionInterface.Get(AssemblyWriter, _functionPointer));

            _publicDelegateTypeBuilder.SetCustomAttribute(unmanagedFunctionPointerAttribute);
        }

        private FunctionParameters GetPInvokeFunctionParameters()
        {
            // Uses the same function pointer with P/Invoke-shaped parameter types, for the nested
            // native delegate and InvokeInternal.
            var functionParameterWriter = new PInvokeFunctionParameterWriter();
            return new FunctionParameters(AssemblyWriter, functionParameterWriter, _functionPointer);
        }

        private FunctionParameters GetPublicInterfaceFunctionParameters()
        {
            // Uses public-facing parameter types, for the public delegate and the wrapper's
            // Invoke.
            var functionParameterWriter = new PublicNativeFunctionParameterWriter();
            return new FunctionParameters(AssemblyWriter, functionParameterWriter, _functionPointer);            
        }

        private void WriteBeginInvokeMethod(TypeBuilder typeBuilder, FunctionParameters parameters)
        {
            // BeginInvoke is declared with exactly the function's parameter types and an
            // IAsyncResult result.
            var parameterTypes = parameters.GetParameterTypes();  
            var methodBuilder = typeBuilder.DefineMethod(
                "BeginInvoke", 
                DelegateMethodAttributes,
                CallingConventions.Standard,
                typeof(IAsyncResult),
                parameterTypes);

            // Delegate members carry the Runtime implementation flag, which makes the runtime
            // supply their bodies, so no IL is emitted for them.
            if (typeBuilder.BaseType == Types.MulticastDelegateType)
                methodBuilder.SetImplementationFlags(MethodImplAttributes.Runtime);

            parameters.WriteParameterAttributes(methodBuilder);
        }

        /// <summary>
        /// Invoke is the method every call through the delegate reaches. Its return and parameter
        /// types come from the parameter set, so the two delegates differ only in these shapes.
        /// </summary>
        private MethodBuilder WriteInvokeMethod(TypeBuilder typeBuilder, FunctionParameters parameters)
        {
            var parameterTypes = parameters.GetParameterTypes();
            var methodBuilder = typeBuilder.DefineMethod(
                "Invoke",
                DelegateMethodAttributes,
                CallingConventions.Standard,               
                parameters.ReturnParameter.Type,
                parameterTypes);

            if (typeBuilder.BaseType == Types.MulticastDelegateType)
                methodBuilder.SetImplementationFlags(MethodImplAttributes.Runtime);

            // Marshalling attributes for the return value and each parameter go on Invoke, where
            // the runtime reads them when a delegate crosses to native code.
            parameters.WriteReturnTypeAttribute(methodBuilder);
            parameters.WriteParameterAttributes(methodBuilder);

            return methodBuilder;
        }

        /// <summary>
        /// Emits the standard delegate members in one pass. The constructor and Invoke are handed
        /// back because the wrapper class later emits newobj and call against them.
        /// </summary>
        private void WriteDelegateMethods(
            TypeBuilder typeBuilder, 
            FunctionParameters parameters,
            out ConstructorBuilder constructor,
            out MethodBuilder invokeMethod
            )
        {
            constructor = WriteDelegateConstructor(typeBuilder);
            WriteBeginInvokeMethod(typeBuilder, parameters);
            WriteEndInvokeMethod(typeBuilder, parameters);
            invokeMethod = WriteInvokeMethod(typeBuilder, parameters);
        }

        /// <summary>
        /// EndInvoke takes only the IAsyncResult and returns the function's return type, so it gets
        /// the return attribute but no parameter attributes.
        /// </summary>
        private void WriteEndInvokeMethod(TypeBuilder typeBuilder, FunctionParameters parameters)
        {
            var methodBuilder = typeBuilder.DefineMethod(
                "EndInvoke",
                DelegateMethodAttributes,
                CallingConventions.Standard,                 
                parameters.ReturnParameter.Type,
                new Type []{typeof(IAsyncResult)});

            if (typeBuilder.BaseType == Types.MulticastDelegateType)
                methodBuilder.SetImplementationFlags(MethodImplAttributes.Runtime);

            parameters.WriteReturnTypeAttribute(methodBuilder);
        }

        private ConstructorBuilder WriteDelegateConstructor(TypeBuilder typeBuilder)
        {
            // FamANDAssem and Family together equal the Public access value. The (object, IntPtr)
            // signature is the target-and-method-pointer pair that ldarg plus ldftn put on the
            // stack for newobj.
            var constructorAttributes = 
                MethodAttributes.FamANDAssem |
                MethodAttributes.Family | 
                MethodAttributes.HideBySig | 
                MethodAttributes.SpecialName | 
                MethodAttributes.RTSpecialName;

            var constructor = typeBuilder.DefineConstructor(
                constructorAttributes,
                CallingConventions.Standard,
                new []{typeof(object), typeof(IntPtr)});

            constructor.SetImplementationFlags(MethodImplAttributes.Runtime);

            return constructor;
        }

        private void CreateDelegate()
        {
            // The public delegate is created here, before the wrapper members are emitted; those
            // members refer to its constructor and Invoke builders.
            WriteDelegateMethods(
                _publicDelegateTypeBuilder, 
                _publicInterfaceFunctionParameters,
                out _publicDelegateConstructorBuilder,
                out _publicDelegateInvokeMethodBuilder
                );
            
            _publicDelegateType = _publicDelegateTypeBuilder.CreateType();

            WriteDelegatePtrClass(_publicInterfaceFunctionParameters, _pInvokeFunctionParameters);
        }

        /// <summary>
        /// Order matters here. The nested delegate type must exist before the fields typed with it,
        /// the fields before the bridging methods that load them, and the bridging methods before
        /// the constructors that take their addresses with ldftn.
        /// </summary>
        private void WriteDelegatePtrClass(FunctionParameters publicInterfaceFunctionParameters, FunctionParameters pInvokeFunctionParameters)
        {            
            CreateDelegatePtrClassNativeDelegateType(pInvokeFunctionParameters);
            CreateDelegatePtrClassDelegateFields();
            CreateDelegatePtrClassConversionMethods(pInvokeFunctionParameters, publicInterfaceFunctionParameters);
            CreateDelegatePtrClassConstructors();
        }

        private void CreateDelegatePtrClassTypeBuilder()
        {
          // Mirrors CreateDelegateTypeBuilder but uses the bare name and derives from the pointer
          // base type; this wrapper is the type that Type reports.
          var parentTypeBuilder = NestedTypeBuilder.Get(Parent);
            
            if (parentTypeBuilder == null)
            { 
                var namespaceString = ExportNamespaceNavigator.GetNamespace(Parent);

                var fullDelegateName = ExportNamespaceNavigator.Combine(
                    namespaceString,
                    Name
                    );

                _delegatePtrClassTypeBuilder = AssemblyWriter.ModuleBuilder.DefineType(
                    fullDelegateName,
                    TypeAttributes.Public | TypeAttributes.BeforeFieldInit,
                    Types.DelegatePtrType);
            }
            else
            {
                var typeAttributes = NestedTypeAttributes.Get(TypeAttributes.Public | TypeAttributes.BeforeFieldInit);
                _delegatePtrClassTypeBuilder = parentTypeBuilder.DefineNestedType(
                    Name,
                    typeAttributes,
                    Types.DelegatePtrType
                    );
            }
        }

        private void CreateDelegatePtrClassNativeDelegateType(FunctionParameters pInvokeFunctionParameters)
        {
            // The nested native delegate reuses the wrapper's name, and nesting keeps the two
            // names apart.
            _privateDelegateTypeBuilder = _delegatePtrClassTypeBuilder.DefineNestedType(
                        Name,
                        TypeAttributes.Public | TypeAttributes.NestedPublic | TypeAttributes.Sealed | TypeAttributes.AutoClass,
                        Types.MulticastDelegateType);

            // Gets the same calling convention as the public delegate, since this is the delegate
            // converted to and from a native pointer.
            var unmanagedFunctionPointerAttribute = UnmanagedFunctionPointerAttributeBuilder.CreateAttributeBuilder(
                    CallingConventionInterface.Get(AssemblyWriter, _functionPointer));

            _privateDelegateTypeBuilder.SetCustomAttribute(unmanagedFunctionPointerAttribute);           
            
            WriteDelegateMethods(
                _privateDelegateTypeBuilder, 
                pInvokeFunctionParameters, 
                out _privateDelegateConstructorBuilder,
                out _privateDelegateInvokeMethodBuilder
                );

            _privateDelegateType = _privateDelegateTypeBuilder.CreateType();
        }

        private void CreateDelegatePtrClassDelegateFields()
        {
            // The managed field is typed with the public delegate and the native field with the
            // nested P/Invoke delegate. Holding the native delegate in a field keeps it reachable
            // as long as the wrapper is, which a pointer from
            // Marshal.GetFunctionPointerForDelegate depends on.
            _managedDelegateFieldBuilder = _delegatePtrClassTypeBuilder.DefineField(
                "_managedDelegate",
                _publicDelegateTypeBuilder,
                FieldAttributes.Private
                );
            _nativeDelegateFieldBuilder = _delegatePtrClassTypeBuilder.DefineField(
                "_nativeDelegate",
                _privateDelegateTypeBuilder,
                FieldAttributes.Private
                );
        }

        private void CreateDelegatePtrClassConstructors()
        {            
            // Two constructors wrap an existing native pointer, two wrap a managed delegate, and
            // one copies another wrapper.
            CreateDelegatePtrClassIntPtrConstructor();
            CreateDelegatePtrClassDelegateConstructor();
            CreateDelegatePtrClassCopyConstructor();
        }

        private void EmitCreatePInvokeMethodDelegateFieldInstanceForIntPtrConstructor(ILGenerator generator)
        {

            // _nativeDelegate = (NativeDelegate)Marshal.GetDelegateForFunctionPointer(pointer, typeof(NativeDelegate));
            generator.Emit(OpCodes.Ldarg_0); //this 

            generator.Emit(OpCodes.Ldarg_1); //pointer
            generator.Emit(OpCodes.Ldtoken, _privateDelegateTypeBuilder); //typeof(NativeDelegate)
            generator.Emit(OpCodes.Call, TypeMethods.GetTypeFromHandleMethod);
            // The marshal call consumes the pointer and the Type and leaves a Delegate, which
            // castclass narrows to the nested type so that stfld on this accepts it.
            generator.Emit(OpCodes.Call, MarshalMethods.DelegateForFunctionPointerMethod);
            generator.Emit(OpCodes.Castclass, _privateDelegateTypeBuilder);

            generator.Emit(OpCodes.Stfld, _nativeDelegateFieldBuilder);
        }

        /// <summary>
        /// Binds a new native delegate to this.InvokeInternal. Newobj consumes the target object
        /// and the ldftn method pointer, so native code calling the published pointer reaches
        /// InvokeInternal on this instance.
        /// </summary>
        private void EmitCreatePInvokeMethodDelegateFieldInstanceForDelegateConstructor(ILGenerator generator)
        {            
            generator.Emit(OpCodes.Ldarg_0); //this 

            generator.Emit(OpCodes.Ldarg_0); //this
            generator.Emit(OpCodes.Ldftn, _pinvokeToManagedMethodInfo);

            generator.Emit(OpCodes.Newobj, _privateDelegateConstructorBuilder);
            
            generator.Emit(OpCodes.Stfld, _nativeDelegateFieldBuilder);
        }

        private void EmitCreatePublicMethodDelegateFieldInstanceForIntPtrConstructor(ILGenerator generator)
        {
            // _managedDelegate = new ManagedDelegate(this.Invoke);           
            generator.Emit(OpCodes.Ldarg_0); //this
            generator.Emit(OpCodes.Ldarg_0); //this
            // This Invoke is the wrapper's own bridging method, which forwards through
            // _nativeDelegate, so managed callers of the public delegate end up in the native
            // function.
            generator.Emit(OpCodes.Ldftn, _managedToPInvokeMethodInfo);
            generator.Emit(OpCodes.Newobj, _publicDelegateConstructorBuilder);
            
            generator.Emit(OpCodes.Stfld, _managedDelegateFieldBuilder);
        }

        private void EmitCreatePublicMethodDelegateFieldInstanceForDelegateConstructor(ILGenerator generator)
        {            
            // The caller's delegate is stored as the call target that InvokeInternal forwards to.
            generator.Emit(OpCodes.Ldarg_0); //this
            generator.Emit(OpCodes.Ldarg_1); //delegateInstance
            generator.Emit(OpCodes.Stfld, _managedDelegateFieldBuilder);
        }

        /// <summary>
        /// Leaves this._nativeDelegate on the stack as the argument for
        /// Marshal.GetFunctionPointerForDelegate.
        /// </summary>
        private void EmitGetNativeMethodDelegateFieldValue(ILGenerator generator)
        {
            generator.Emit(OpCodes.Ldarg_0); //this
            generator.Emit(OpCodes.Ldfld, _nativeDelegateFieldBuilder);
        }

        private void CreateDelegatePtrClassIntPtrConstructor()
        {
            // public <this>(IntPtr pointer, bool accumulatePins) 
            //    : base(pointer, accumulatePins)
            // {
            //     _nativeDelegate = (NativeDelegate)Marshal.GetDelegateForFunctionPointer(pointer, typeof(NativeDelegate));
            //     _managedDelegate = new ManagedDelegate(this.Invoke);           
            // } 

            var constructor = _delegatePtrClassTypeBuilder.DefineConstructor(
                MethodAttributes.Public,
                CallingConventions.Standard,
                new Type [] { Types.IntPtrType, Types.BoolType}
                );

            constructor.DefineParameter(1, ParameterAttributes.None, "pointer");
            constructor.DefineParameter(2, ParameterAttributes.None, "accumulatePins");

            var generator = constructor.GetILGenerator();

            // first call the base class base(intPtr, accumulate)
            generator.Emit(OpCodes.Ldarg_0); //this       
            generator.Emit(OpCodes.Ldarg_1); //intPtr
            generator.Emit(OpCodes.Ldarg_2); //accumulate
            // The base constructor taking the accumulate flag runs before either delegate field is
            // assigned.
            generator.Emit(OpCodes.Call, DelegatePtrMethods.IntPtrWithAccumulateConstructor);
                        
            EmitCreatePInvokeMethodDelegateFieldInstanceForIntPtrConstructor(generator);
            EmitCreatePublicMethodDelegateFieldInstanceForIntPtrConstructor(generator);

            generator.Emit(OpCodes.Ret);

            //Now create the constructor without accumulate pins.
            var constructorWithNoAccumulate = _delegatePtrClassTypeBuilder.DefineConstructor(
            MethodAttributes.Public,
            CallingConventions.Standard,
            new Type[] { Types.IntPtrType}
            );

            constructorWithNoAccumulate.DefineParameter(1, ParameterAttributes.None, "pointer");

            generator = constructorWithNoAccumulate.GetILGenerator();

            // first call the base class base(intPtr)
            generator.Emit(OpCodes.Ldarg_0); //this       
            generator.Emit(OpCodes.Ldarg_1); //intPtr
            // The body is the same as above except for the base constructor, which takes no
            // accumulate flag.
            generator.Emit(OpCodes.Call, DelegatePtrMethods.IntPtrConstructor);

            EmitCreatePInvokeMethodDelegateFieldInstanceForIntPtrConstructor(generator);
            EmitCreatePublicMethodDelegateFieldInstanceForIntPtrConstructor(generator);

            generator.Emit(OpCodes.Ret);
        }


        /// <summary>
        /// Wraps a managed delegate. The pointer published for native code comes from the native
        /// delegate bound to InvokeInternal, not from the caller's delegate, so native calls pass
        /// through the argument conversion.
        /// </summary>
        private void CreateDelegatePtrClassDelegateConstructor()
        {
            var constructor = _delegatePtrClassTypeBuilder.DefineConstructor(
                MethodAttributes.Public,
                CallingConventions.Standard,
                new Type [] { _publicDelegateTypeBuilder}
                );

            constructor.DefineParameter(1, ParameterAttributes.None, "delegateInstance");

            var generator = constructor.GetILGenerator();
            
            // Ldarg_0 only passes this to the parameterless base constructor.
            generator.Emit(OpCodes.Ldarg_0); //base(this);
            generator.Emit(OpCodes.Call, DelegatePtrMethods.DefaultConstructor);
            
            EmitCreatePInvokeMethodDelegateFieldInstanceForDelegateConstructor(generator);            
            EmitCreatePublicMethodDelegateFieldInstanceForDelegateConstructor(generator);

            // Pointer = Marshal.FunctionPointerForDelegate(_nativeDelegate);
            generator.Emit(OpCodes.Ldarg_0); //this
            EmitGetNativeMethodDelegateFieldValue(generator);
            // The stack holds this and the native delegate. The marshal call turns the delegate
            // into an IntPtr, and the Pointer setter then consumes this and that IntPtr.
            generator.Emit(OpCodes.Call, MarshalMethods.FunctionPointerForDelegateMethod);
            generator.Emit(OpCodes.Call, DelegatePtrMethods.PointerPropertySet);
            
            generator.Emit(OpCodes.Ret);

            //Also allow accumulate pins to be passed.
            var constructorWithAccumulatePins = _delegatePtrClassTypeBuilder.DefineConstructor(
                MethodAttributes.Public,
                CallingConventions.Standard,
                new Type[] { _publicDelegateTypeBuilder , Types.BoolType}
                );

            constructorWithAccumulatePins.DefineParameter(1, ParameterAttributes.None, "delegateInstance");
            constructorWithAccumulatePins.DefineParameter(2, ParameterAttributes.None, "accumulatePins");

            var generatorWithAccumulatePins = constructorWithAccumulatePins.GetILGenerator();

            generatorWithAccumulatePins.Emit(OpCodes.Ldarg_0); //base(this);
            // The bool is the second parameter, passed through to the base constructor with the
            // accumulate flag; delegateInstance stays argument 1 for the field store.
            generatorWithAccumulatePins.Emit(OpCodes.Ldarg_2);
            generatorWithAccumulatePins.Emit(OpCodes.Call, DelegatePtrMethods.DefaultConstructorWithAccumulate);

            EmitCreatePInvokeMethodDelegateFieldInstanceForDelegateConstructor(generatorWithAccumulatePins);
            EmitCreatePublicMethodDelegateFieldInstanceForDelegateConstructor(generatorWithAccumulatePins);

            // Pointer = Marshal.FunctionPointerForDelegate(_nativeDelegate);
            generatorWithAccumulatePins.Emit(OpCodes.Ldarg_0); //this
            EmitGetNativeMethodDelegateFieldValue(generatorWithAccumulatePins);
            generatorWithAccumulatePins.Emit(OpCodes.Call, MarshalMethods.FunctionPointerForDelegateMethod);
            generatorWithAccumulatePins.Emit(OpCodes.Call, DelegatePtrMethods.PointerPropertySet);

            generatorWithAccumulatePins.Emit(OpCodes.Ret);

        }

        /// <summary>
        /// Copies the managed and native delegate references from the source wrapper, argument 1,
        /// so the copy and the source share both delegates. Pointer is then recomputed from the
        /// copied native delegate.
        /// </summary>
        private void CreateDelegatePtrClassCopyConstructor()
        {
            _copyConstructor = _delegatePtrClassTypeBuilder.DefineConstructor(
                MethodAttributes.Family | MethodAttributes.HideBySig,
                CallingConventions.Standard,
                new Type[] { _delegatePtrClassTypeBuilder }
                );

            var generator = _copyConstructor.GetILGenerator();
            
            generator.Emit(OpCodes.Ldarg_0); //base();
            generator.Emit(OpCodes.Call, DelegatePtrMethods.DefaultConstructor);
            
            generator.Emit(OpCodes.Ldarg_0);
            generator.Emit(OpCodes.Ldarg_1);
            generator.Emit(OpCodes.Ldfld, _managedDelegateFieldBuilder);
            generator.Emit(OpCodes.Stfld, _managedDelegateFieldBuilder);

            generator.Emit(OpCodes.Ldarg_0);
            generator.Emit(OpCodes.Ldarg_1);
            generator.Emit(OpCodes.Ldfld, _nativeDelegateFieldBuilder);
            generator.Emit(OpCodes.Stfld, _nativeDelegateFieldBuilder);

            // Pointer = Marshal.FunctionPointerForDelegate(_nativeDelegate);
            generator.Emit(OpCodes.Ldarg_0); //this
            EmitGetNativeMethodDelegateFieldValue(generator);
            generator.Emit(OpCodes.Call, MarshalMethods.FunctionPointerForDelegateMethod);
            generator.Emit(OpCodes.Call, DelegatePtrMethods.PointerPropertySet);
            
            generator.Emit(OpCodes.Ret);
        }

        private void CreateDelegatePtrClassConversionMethods(
            FunctionParameters pInvokeMethodParameters, 
            FunctionParameters publicInterfaceFunctionParameters
            )
        {
            CreatePInvokeToPublicInterfaceMethod(pInvokeMethodParameters, publicInterfaceFunctionParameters);
            CreatePublicInterfaceToPInvokeMethod(pInvokeMethodParameters, publicInterfaceFunctionParameters);
        }

        private void CreatePInvokeToPublicInterfaceMethod(
            FunctionParameters pInvokeMethodParameters,
            FunctionParameters publicInterfaceFunctionParameters
            )
        {
            // Has the P/Invoke signature because the nested native delegate is bound to it. Being
            // private, it is reached through that delegate rather than called by name.
            _pinvokeToManagedMethodInfo = _delegatePtrClassTypeBuilder.DefineMethod(
                "InvokeInternal",
                MethodAttributes.Private | MethodAttributes.HideBySig,
                CallingConventions.Standard,
                pInvokeMethodParameters.ReturnParameter.Type,
                pInvokeMethodParameters.GetParameterTypes()
                );

            pInvokeMethodParameters.WriteParameterAttributes(_pinvokeToManagedMethodInfo);
            pInvokeMethodParameters.WriteReturnTypeAttribute(_pinvokeToManagedMethodInfo);
            
            var generator = _pinvokeToManagedMethodInfo.GetILGenerator();
            {                
                generator.Emit(OpCodes.Ldarg_0); //this
                // The base type's ReleasePins is called before the protected region starts.
                generator.Emit(OpCodes.Call, DelegatePtrMethods.ReleasePins);

                using (var exceptionBlock = new ILTryCatchFinallyBlock(generator))
                {                              
                    // The managed delegate is pushed first so it is the call target once
                    // ConvertAndCall has placed the converted arguments.
                    generator.Emit(OpCodes.Ldarg_0); //this
                    generator.Emit(OpCodes.Ldfld, _managedDelegateFieldBuilder);
                    
                    // Converts from the P/Invoke parameter shapes to the public ones inside the
                    // try/catch/finally wrapper, then emits the call to the public delegate's
                    // Invoke.
                    TypeConversionCodeEmitter.ConvertAndCall(
                        generator,
                        pInvokeMethodParameters,
                        publicInterfaceFunctionParameters,                        
                        false,
                        exceptionBlock,
                        x => x.Emit(OpCodes.Call, _publicDelegateInvokeMethodBuilder)
                        );
                }

                // Ret comes after the using scope, since IL does not allow ret inside a protected
                // region.
                generator.Emit(OpCodes.Ret);                
            }
        }                

        private void CreatePublicInterfaceToPInvokeMethod(            
            FunctionParameters pInvokeMethodParameters,
            FunctionParameters publicInterfaceFunctionParameters
            )
        {
            // Has the public signature. FamANDAssem combined with Family equals Public access, so
            // managed code can call it directly as well as through _managedDelegate.
            _managedToPInvokeMethodInfo = _delegatePtrClassTypeBuilder.DefineMethod(
                "Invoke",
                MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig,
                CallingConventions.Standard,
                publicInterfaceFunctionParameters.ReturnParameter.Type,
                publicInterfaceFunctionParameters.GetParameterTypes()
                );

            publicInterfaceFunctionParameters.WriteParameterAttributes(_managedToPInvokeMethodInfo);
            publicInterfaceFunctionParameters.WriteReturnTypeAttribute(_managedToPInvokeMethodInfo);

            var generator = _managedToPInvokeMethodInfo.GetILGenerator();
            {  
                generator.Emit(OpCodes.Ldarg_0); //this
                generator.Emit(OpCodes.Call, DelegatePtrMethods.ReleasePins);

                using (var exceptionBlock = new ILTryCatchFinallyBlock(generator))
                {                
                    generator.Emit(OpCodes.Ldarg_0); //this
                    // The native delegate is the target, and calling its Invoke is how the call is
                    // marshalled to the native function.
                    generator.Emit(OpCodes.Ldfld, _nativeDelegateFieldBuilder);
                    
                    // The same conversion emitter runs in the opposite direction, from public
                    // shapes to P/Invoke shapes.
                    TypeConversionCodeEmitter.ConvertAndCall(
                        generator,
                        publicInterfaceFunctionParameters,
                        pInvokeMethodParameters,
                        false,                        
                        exceptionBlock,
                        x => x.Emit(OpCodes.Call, _privateDelegateInvokeMethodBuilder)
                        );
                }

                // As in InvokeInternal, the return is emitted outside the protected region.
                generator.Emit(OpCodes.Ret);
            }
        }
    }
}
