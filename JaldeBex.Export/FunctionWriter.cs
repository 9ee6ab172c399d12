/*
 * Emits one native function into a TypeBuilder as a static P/Invoke method and, when needed, a
 * managed wrapper around it. Two parameter sets are built from the same function: one shaped for
 * the import and one for the public surface. Write compares them. If they match, the import itself
 * is made public. If they differ, the import is made private and a public method is emitted that
 * converts the arguments, calls the import and converts back inside a try/finally. The overload
 * indexes are read only during Write, so they must be set before it.
 */
using System;
using JaldeBex.Parser;
using System.Reflection.Emit;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO;
using JaldeBex.Export.ParameterWriters;

namespace JaldeBex.Export
{
    class FunctionWriter : ExportWriter
    {
        IFunction _function;
        string _dllFileName;
        string _dllSymbol;
        TypeBuilder _typeBuilder;
        int _publicOverloadIndex;
        int _privateOverloadIndex;
        FunctionParameters _pInvokeFunctionParameters;
        FunctionParameters _publicFunctionParameters;
        /// <summary>
        /// Set once Write has finished so later calls emit nothing, instead of defining the same
        /// methods on the TypeBuilder again.
        /// </summary>
        bool _hasWritten;

        public FunctionWriter(AssemblyWriter assemblyWriter, IExportWriter parent, TypeBuilder typeBuilder, IFunction function, string dllFileName, string dllSymbol)
            : base(assemblyWriter, parent, function.Name)
        {
            _function = function;
            _dllFileName = dllFileName;
            _dllSymbol = dllSymbol;
            _typeBuilder = typeBuilder;

            _pInvokeFunctionParameters = new FunctionParameters(AssemblyWriter, new PInvokeFunctionParameterWriter(), _function);
            _publicFunctionParameters = new FunctionParameters(AssemblyWriter, new PublicNativeFunctionParameterWriter(), _function);
        }  

        public void Write()
        {
            if (!_hasWritten)
            {
                // When the two parameter sets differ, callers cannot use the import directly, so
                // it is hidden and a converting wrapper is emitted below.
                bool isPrivate = !FunctionParameterCompare.AreEqual(_pInvokeFunctionParameters, _publicFunctionParameters);

                MethodBuilder methodBuilder = 
                    WritePInvokeFunction(
                        isPrivate, 
                        CallingConventionInterface.Get(AssemblyWriter, _function), 
                        _pInvokeFunctionParameters);

                if (isPrivate)
                {
                    WritePublicFunction(methodBuilder, _publicFunctionParameters, _pInvokeFunctionParameters);
                }

                _hasWritten = true;
            }
        }

        public FunctionParameters PublicFunctionParameters
        {
            get { return _publicFunctionParameters; }
        }

        public FunctionParameters PrivateFunctionParameters
        {
            get { return _pInvokeFunctionParameters; }
        }

        public int PrivateOverloadIndex
        {
            get { return _privateOverloadIndex; }
            set { _privateOverloadIndex = value; }
        }

        public int PublicOverloadIndex
        {
            get { return _publicOverloadIndex; }
            set { _publicOverloadIndex = value; }
        }
   
        /// <summary>
        /// Defines the static extern method carrying the DllImport attribute and returns it so the
        /// wrapper can emit a call to it. The name gets a __N suffix from the overload index that
        /// matches its visibility. For example, Foo with private index 2 becomes Foo__2, while
        /// index 0 leaves Foo unchanged.
        /// </summary>
        MethodBuilder WritePInvokeFunction(bool isPrivate, CallingConvention callingConvention, FunctionParameters pInvokeFunctionParameters)
        {
            MethodAttributes methodAttributes = MethodAttributes.Static | MethodAttributes.HideBySig | MethodAttributes.PinvokeImpl;
            string name = _function.Name;
            if (isPrivate)
            {
                methodAttributes |= MethodAttributes.Private;

                if (_privateOverloadIndex > 0)
                {
                    name = string.Format("{0}__{1}", _function.Name, _privateOverloadIndex);
                }
            }
            else
            {
                methodAttributes |= MethodAttributes.Public;

                // The import is the public method here, so it takes the public overload index.
                if (_publicOverloadIndex > 0)
                {
                    name = string.Format("{0}__{1}", _function.Name, _publicOverloadIndex);
                }
            }

            MethodBuilder methodBuilder = _typeBuilder.DefineMethod(name, methodAttributes, CallingConventions.Standard, pInvokeFunctionParameters.ReturnParameter.Type, pInvokeFunctionParameters.GetParameterTypes());

            Type dllImportAttributeType = typeof(System.Runtime.InteropServices.DllImportAttribute);
            Type[] constructorTypes = new Type[] { typeof(string) };
            System.Reflection.ConstructorInfo dllImportAttributeCtorInfo = dllImportAttributeType.GetConstructor(constructorTypes);

            System.Reflection.FieldInfo[] propertyFields = null;
            object[] constructorArgs = null;

            // Certain calling conventions set the last error
            if (callingConvention == CallingConvention.StdCall ||
                callingConvention == CallingConvention.Winapi)
            {
                // Both branches set the same six fields in the same order and differ only in
                // SetLastError: true for StdCall and Winapi, false for every other convention.
                // EntryPoint is the exported symbol, ExactSpelling stops the runtime from trying
                // A/W-suffixed names, PreserveSig keeps the native return value as the return
                // value, and CharSet is Unicode.
                propertyFields = new FieldInfo[] { 
                    dllImportAttributeType.GetField("EntryPoint"),
                    dllImportAttributeType.GetField("ExactSpelling"), 
                    dllImportAttributeType.GetField("PreserveSig"),
                    dllImportAttributeType.GetField("SetLastError"),
                    dllImportAttributeType.GetField("CallingConvention"), 
                    dllImportAttributeType.GetField("CharSet") 
                };
                // CustomAttributeBuilder pairs these values with propertyFields by position, so
                // the two arrays must stay in the same order.
                constructorArgs = new object[] { _dllSymbol, true, true, true, callingConvention, CharSet.Unicode };
            }
            else
            {
                propertyFields = new FieldInfo[] { 
                    dllImportAttributeType.GetField("EntryPoint"), 
                    dllImportAttributeType.GetField("ExactSpelling"), 
                    dllImportAttributeType.GetField("PreserveSig"),
                    dllImportAttributeType.GetField("SetLastError"),
                    dllImportAttributeType.GetField("CallingConvention"), 
                    dllImportAttributeType.GetField("CharSet") };
                constructorArgs = new object[] { _dllSymbol, true, true, false, callingConvention, CharSet.Unicode };
            }

            // Only the file name of the DLL path is written, so lib/native/foo.dll becomes foo.dll
            // in the attribute.
            CustomAttributeBuilder customAttribBuilder = new CustomAttributeBuilder(dllImportAttributeCtorInfo, new object[] { Path.GetFileName(_dllFileName) }, propertyFields, constructorArgs);
            methodBuilder.SetCustomAttribute(customAttribBuilder);

            // Parameter and return marshalling attributes are attached to the builder once the
            // method has been defined.
            pInvokeFunctionParameters.WriteParameterAttributes(methodBuilder);
            pInvokeFunctionParameters.WriteReturnTypeAttribute(methodBuilder);

            return methodBuilder;
        }

        /// <summary>
        /// Emits the static method with the public signature and the same __N naming. Its access
        /// flags FamANDAssem (2) and Family (4) combine to 6, which is the value of
        /// MethodAttributes.Public.
        /// </summary>
        void WritePublicFunction(MethodBuilder pInvokeFunction, FunctionParameters publicFunctionParameters, FunctionParameters pInvokeFunctionParameters)
        {
            MethodAttributes methodAttributes = MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Static | MethodAttributes.HideBySig;
            string name = _function.Name;
            if (_publicOverloadIndex > 0)
            {
                name = string.Format("{0}__{1}", name, _publicOverloadIndex);
            }

            MethodBuilder methodBuilder = _typeBuilder.DefineMethod(name, methodAttributes, CallingConventions.Standard, publicFunctionParameters.ReturnParameter.Type, publicFunctionParameters.GetParameterTypes());

            publicFunctionParameters.WriteParameterAttributes(methodBuilder);
            publicFunctionParameters.WriteReturnTypeAttribute(methodBuilder);

            ILGenerator iLGenerator = methodBuilder.GetILGenerator();
           
            // The using block opens a try region. On dispose it starts the finally handler, unless
            // ConvertAndCall already has, and then closes the region. The converter is given the
            // block so it can place cleanup code in the finally part.
            using (ILTryCatchFinallyBlock finallyBlock = new ILTryCatchFinallyBlock(iLGenerator))
            {
                // With a trial licence, the message code is emitted first inside the try, ahead of
                // any argument conversion.
                if (AssemblyWriter.Options.TrialLicense)
                {
                    TrialMessageWriter.Write(iLGenerator, Path.GetFileName(AssemblyWriter.Options.AssemblyFileName));
                }

                TypeConversionCodeEmitter.ConvertAndCall(
                    iLGenerator,
                    publicFunctionParameters,
                    pInvokeFunctionParameters,
                    true,
                    finallyBlock,
                    delegate(ILGenerator generator)
                    {
                        generator.Emit(OpCodes.Call, pInvokeFunction);
                    });
            }

            // Ret is emitted after the exception block is closed, because IL does not allow ret
            // inside a protected region or its handler.
            iLGenerator.Emit(OpCodes.Ret); 
        }
    }
}
