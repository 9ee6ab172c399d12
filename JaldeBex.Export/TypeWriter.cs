/*
 * Emits one Reflection.Emit type for a parsed scope and owns the function writers, variable
 * writers and nested-type factory that fill it. Initialise must run first, because it defines the
 * TypeBuilder every other member relies on. Write then emits functions, then variables, then
 * nested structs, and finally bakes the type with CreateType. Derived writers such as the native
 * function class add members through AddFunction and AddVariable. They use the overload-count
 * helpers to number functions that share a name.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Collections.Generic;
using System.Text;

using JaldeBex.Marshal;
using JaldeBex.Parser;
using JaldeBex.Export.TypeFinders;

namespace JaldeBex.Export
{
    // this class needs to manage all the functions defined in this namespace
    // and also the structs. Also it needs to manage multiple functions with the same name (i.e., need to overload it)
    internal abstract class TypeWriter : ExportWriter, ITypeWriter, ITypeCreator
    {
        /// <summary>
        /// Function writers grouped by name, with each list in insertion order. The overload
        /// counters scan these lists, and Write walks them to emit every function.
        /// </summary>
        private Dictionary<string, List<FunctionWriter> > _functions = new Dictionary<string, List<FunctionWriter>>();
        /// <summary>
        /// Keyed by variable name, so AddVariable throws if the same name is added twice.
        /// </summary>
        private Dictionary<string, VariableWriter> _variables = new Dictionary<string, VariableWriter>();
        private TypeBuilder _typeBuilder = null;
        /// <summary>
        /// Stays null until Write has called CreateType. Until then, Type hands out the TypeBuilder
        /// itself.
        /// </summary>
        private Type _type = null;
        private Type _baseType = null;
        private TypeWriterFactory _typeFactory;
        private string _additionalNamespace;
        private TypeAttributes _typeAttributes;
        private int _size;
        /// <summary>
        /// When set, the type is always defined at module level with a flattened name, even if the
        /// parent is a type writer.
        /// </summary>
        private bool _noNestedTypes;
        /// <summary>
        /// If an earlier Write emitted the members but did not reach a finished CreateType, a later
        /// call skips member emission. It repeats only the nested-struct write and CreateType, so
        /// no field or method is defined twice.
        /// </summary>
        private bool _written;

        public TypeWriter(AssemblyWriter assemblyWriter, IExportWriter parent, string name, 
            string additionalNamespace, TypeAttributes attributes, Type baseType)
            : this(assemblyWriter, parent, name, additionalNamespace, attributes, baseType, 0)
        { }

        public TypeWriter(AssemblyWriter assemblyWriter, IExportWriter parent, string name, 
            string additionalNamespace, TypeAttributes attributes, Type baseType, int size)
            : base(assemblyWriter, parent, name)
        {
            _typeFactory = new TypeWriterFactory(this);
            _additionalNamespace = additionalNamespace;
            _typeAttributes = attributes;
            _size = size;
            _baseType = baseType;
        }

        /// <summary>
        /// Only applied when no explicit size is given and the base type is a value type. See
        /// CreateTypeBuilder.
        /// </summary>
        public PackingSize? PackingSize { get; set; }

        protected void SetNoNestedTypes()
        {
            _noNestedTypes = true;
        }

        /// <summary>
        /// A nested type keeps its bare Name. A top-level type gets the parent namespace,
        /// optionally combined with the additional namespace, plus the flattened class name. For
        /// example, writer C under type writers A and B, with _noNestedTypes set, becomes the
        /// namespace combined with "A_B_C".
        /// </summary>
        public virtual void Initialise()
        {
            var nestedName = String.Empty;

            if (!_noNestedTypes && Parent is ITypeWriter)
                nestedName = Name;
            else
            {
                var parentNamespace = ExportNamespaceNavigator.GetNamespace(Parent);
                var className = GetClassName();

                nestedName = String.IsNullOrEmpty(_additionalNamespace) 
                    ? ExportNamespaceNavigator.Combine(parentNamespace, className) 
                    : ExportNamespaceNavigator.Combine(ExportNamespaceNavigator.Combine(parentNamespace, _additionalNamespace), className);
            }

            CreateTypeBuilder(nestedName, _typeAttributes, _baseType, _size);
        }

        public Type Type
        {
            get
            {
                // Callers get the TypeBuilder before Write and the created runtime type
                // afterwards.
                return (_type == null) ? _typeBuilder : _type;
            }
        }

        public TypeBuilder TypeBuilder
        {
            get
            {
                return _typeBuilder;
            }
        }

        public bool IsNestedType
        {
            get
            {
                return Parent is ITypeWriter;
            }
        }

        public TypeWriterFactory NestedTypes
        {
            get
            {
                return _typeFactory;
            }
        }

        public virtual void Write()
        {
            if (_type == null)
            {
                if (!_written)
                {
                    _written = true;

                    // write function
                    foreach (var pair in _functions)
                        foreach (var functionWriter in pair.Value)
                            functionWriter.Write();

                    // write variables
                    foreach (var variableWriter in _variables.Values)
                        variableWriter.Write();
                }

                // this call has to be made first since TypeBuilder.CreateType() will check
                // for missing methods and one of them would be the nested types if not
                // yet written
                _typeFactory.WriteStructsOnly();

                _type = _typeBuilder.CreateType();
            }
        }

        protected void AddFunction(FunctionWriter functionWriter)
        {
            List<FunctionWriter> list = null;
            if (!_functions.TryGetValue(functionWriter.Name, out list))
            {
                list = new List<FunctionWriter>();
                _functions.Add(functionWriter.Name, list);
            }

            list.Add(functionWriter);
        }

        /// <summary>
        /// Counts existing same-name writers whose private parameter lists compare equal. It is
        /// called before AddFunction, so the first writer with a given signature gets 0 and a
        /// second identical one gets 1. A name not yet seen also gives 0.
        /// </summary>
        protected int GetPrivateOverloadCount(FunctionWriter functionWriter)
        {
            List<FunctionWriter> list = null;
            if (_functions.TryGetValue(functionWriter.Name, out list))
            {
                int count = 0;

                foreach (var existingWriter in list)
                {
                    if (FunctionParameterCompare.AreEqual(functionWriter.PrivateFunctionParameters, existingWriter.PrivateFunctionParameters))
                        count++;
                }

                return count;
            }

            return 0;
        }

        protected int GetPublicOverloadCount(FunctionWriter functionWriter)
        {
            List<FunctionWriter> list = null;
            if (_functions.TryGetValue(functionWriter.Name, out list))
            {
                int count = 0;

                foreach (var existingWriter in list)
                {
                    if (FunctionParameterCompare.AreEqual(functionWriter.PublicFunctionParameters, existingWriter.PublicFunctionParameters))
                        count++;
                }

                return count;
            }

            return 0;
        }

        protected void AddVariable(VariableWriter variableWriter)
        {
            _variables.Add(variableWriter.Name, variableWriter);
        }

        /// <summary>
        /// Explicit nonzero size takes precedence and ignores PackingSize. The packing overload is
        /// used only when PackingSize is set and the base type is a value type. Nested types are
        /// defined on the parent's TypeBuilder with attributes converted by
        /// NestedTypeAttributes.Get. Top-level types are defined on the module.
        /// </summary>
        protected TypeBuilder CreateTypeBuilder(string name, TypeAttributes typeAttributes, Type baseType, int size)
        {
            var parent = Parent as ITypeWriter;

            if (!_noNestedTypes && parent != null)
            {
                typeAttributes = NestedTypeAttributes.Get(typeAttributes);

                if (size == 0)
                {
                    if (PackingSize != null && TypeHelpers.IsValueType(baseType))
                    {
                        _typeBuilder = parent.TypeBuilder.DefineNestedType(name, typeAttributes, baseType, PackingSize.Value);
                    }
                    else
                        _typeBuilder = parent.TypeBuilder.DefineNestedType(name, typeAttributes, baseType);
                }
                else
                    _typeBuilder = parent.TypeBuilder.DefineNestedType(name, typeAttributes, baseType, size);
            }
            else
            {
                // top-level type
                if (size == 0)
                {
                    if (PackingSize != null && TypeHelpers.IsValueType(baseType))
                    {
                        _typeBuilder = AssemblyWriter.ModuleBuilder.DefineType(name, typeAttributes, baseType, PackingSize.Value);
                    }
                    else
                        _typeBuilder = AssemblyWriter.ModuleBuilder.DefineType(name, typeAttributes, baseType);
                }
                else
                    _typeBuilder = AssemblyWriter.ModuleBuilder.DefineType(name, typeAttributes, baseType, size);
            }

            return _typeBuilder;
        }

        protected Type BaseType
        {
            get
            {
                return _baseType;
            }
        }

        /// <summary>
        /// Builds a name by joining this writer's Name with the names of every TypeWriter ancestor,
        /// outermost first, separated by underscores. C inside B inside A gives "A_B_C".
        /// </summary>
        private string GetClassName()
        {
            var classNameList = new List<string>();
            classNameList.Add(Name);

            // collect the names of the type writers that contain this one
            for (IExportWriter ancestor = Parent; ancestor != null; ancestor = ancestor.Parent)
            {
                // Ancestors that are not TypeWriter instances, such as namespaces, contribute no
                // name part.
                var writer = ancestor as TypeWriter;
                if (writer != null)
                    classNameList.Add(ancestor.Name);
            }

            // Since 'classNameList' starts with Name, we have to reverse the order of the names
            classNameList.Reverse();

            var classNameBuilder = new StringBuilder();

            bool isFirst = true;
            foreach (var typeName in classNameList)
            {
                if (isFirst)
                    isFirst = false;
                else
                    classNameBuilder.Append("_");

                classNameBuilder.Append(typeName);
            }

            return classNameBuilder.ToString();
        }

        #region ITypeCreator Members

        /// <summary>
        /// The Create and Find members below all delegate to the nested-type factory, which was
        /// built with this writer as its owner.
        /// </summary>
        public StructWriter CreateStruct(IClassStructBase definition)
        {
            return _typeFactory.CreateStruct(definition);
        }

        public StructWriter CreateUnion(IUnion definition)
        {
            return _typeFactory.CreateUnion(definition);
        }

        public EnumWriter CreateEnum(IEnum definition)
        {
            return _typeFactory.CreateEnum(definition);
        }

        public TypedefWriter CreateTypedef(JaldeBex.Parser.ITypedef definition)
        {
            return _typeFactory.CreateTypedef(definition);
        }

        public DelegateWriter CreateTypedefDelegate(JaldeBex.Parser.ITypedef definition)
        {
            return _typeFactory.CreateTypedefDelegate(definition);
        }

        public ITypeWriter FindType(string name)
        {
            return _typeFactory.FindType(name);
        }

        #endregion
    }
}
