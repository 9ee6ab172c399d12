using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using JaldeBex.Export.TypeFinders;

namespace JaldeBex.Export
{
    /// <summary>
    /// Writes the class giving access to a DLL's exported variables: a static property for each,
    /// read and written through a DllVariableCollection over the DLL.
    /// </summary>
    internal class NativeVariableClassWriter : TypeWriter
    {
        private string _dllName;
        private FieldBuilder _dllVariablesField;
        /// <summary>
        /// Variables with their DLL symbols; their properties are defined in Write, when the types
        /// they use have been written.
        /// </summary>
        private List<KeyValuePair<JaldeBex.Parser.IVariable, string>> _variables = new List<KeyValuePair<JaldeBex.Parser.IVariable, string>>();
        private bool _propertiesWritten;

        public NativeVariableClassWriter(AssemblyWriter assemblyWriter, IExportWriter parent, string name, string dllName)
            : base(assemblyWriter, parent, name, string.Empty, TypeAttributes, null)
        {
            _dllName = dllName;
        }

        /// <summary>
        /// Adds the static DllVariableCollection field, created by the type initializer with the
        /// DLL's file name (as DllImport gets it).
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();

            _dllVariablesField = TypeBuilder.DefineField("_dllVariables", Types.DllVariableCollectionType,
                FieldAttributes.Private | FieldAttributes.Static | FieldAttributes.InitOnly);

            ConstructorInfo collectionConstructor = Types.DllVariableCollectionType.GetConstructor(new Type[] { Types.StringType });
            if (collectionConstructor == null)
                throw new InvalidOperationException("Couldn't get DllVariableCollection::ctor ConstructorInfo");

            ILGenerator ilGenerator = TypeBuilder.DefineTypeInitializer().GetILGenerator();
            ilGenerator.Emit(OpCodes.Ldstr, Path.GetFileName(_dllName));
            ilGenerator.Emit(OpCodes.Newobj, collectionConstructor);
            ilGenerator.Emit(OpCodes.Stsfld, _dllVariablesField);
            ilGenerator.Emit(OpCodes.Ret);
        }

        public void AddVariable(JaldeBex.Parser.IVariable variable, string symbol)
        {
            _variables.Add(new KeyValuePair<JaldeBex.Parser.IVariable, string>(variable, symbol));
        }

        public override void Write()
        {
            if (!_propertiesWritten)
            {
                _propertiesWritten = true;

                foreach (var pair in _variables)
                    WriteProperty(pair.Key, pair.Value);
            }

            base.Write();
        }

        /// <summary>
        /// A struct held by value is read through a wrapper over the variable's own address and
        /// gets no setter; enums are read and written as ints.
        /// </summary>
        private void WriteProperty(JaldeBex.Parser.IVariable variable, string symbol)
        {
            Type variableType = ConstReferenceToByValueTypeFinder.GetInterfaceVariableType(AssemblyWriter, variable);
            Type accessType = Types.IsEnumType(variableType) ? Types.IntType : variableType;
            bool isStructByValue = VariableType.IsStructPtrType(variable) && VariableType.GetPointerCount(variable) == 0;

            PropertyBuilder propertyBuilder = TypeBuilder.DefineProperty(variable.Name, PropertyAttributes.None, variableType, null);
            MethodAttributes methodAttributes = MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.SpecialName | MethodAttributes.HideBySig;

            MethodBuilder getMethodBuilder = TypeBuilder.DefineMethod(string.Format("get_{0}", variable.Name),
                methodAttributes, CallingConventions.Standard, variableType, Type.EmptyTypes);
            ILGenerator ilGenerator = getMethodBuilder.GetILGenerator();
            ilGenerator.Emit(OpCodes.Ldsfld, _dllVariablesField);
            ilGenerator.Emit(OpCodes.Ldstr, symbol);
            ilGenerator.Emit(OpCodes.Callvirt, isStructByValue
                ? DllVariableCollectionMethods.GetReadStructByValueMethod(variableType)
                : DllVariableCollectionMethods.GetGetMethod(accessType));
            ilGenerator.Emit(OpCodes.Ret);
            propertyBuilder.SetGetMethod(getMethodBuilder);

            if (!isStructByValue)
            {
                MethodInfo setMethod = DllVariableCollectionMethods.GetSetMethod(accessType);
                MethodBuilder setMethodBuilder = TypeBuilder.DefineMethod(string.Format("set_{0}", variable.Name),
                    methodAttributes, CallingConventions.Standard, null, new[] { variableType });
                setMethodBuilder.DefineParameter(1, ParameterAttributes.None, "value");

                ilGenerator = setMethodBuilder.GetILGenerator();
                ilGenerator.Emit(OpCodes.Ldsfld, _dllVariablesField);
                ilGenerator.Emit(OpCodes.Ldstr, symbol);
                ilGenerator.Emit(OpCodes.Ldarg_0);
                ilGenerator.Emit(OpCodes.Callvirt, setMethod);
                // Setting a pinnable value returns its pin, which is not kept.
                if (setMethod.ReturnType != Types.VoidType)
                    ilGenerator.Emit(OpCodes.Pop);
                ilGenerator.Emit(OpCodes.Ret);
                propertyBuilder.SetSetMethod(setMethodBuilder);
            }
        }

        private static TypeAttributes TypeAttributes
        {
            get
            {
                return TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed;
            }
        }
    }
}
