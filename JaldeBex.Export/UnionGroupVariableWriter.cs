/*
 * Emits a union member as one blittable value-type field. Write takes the size of the largest
 * member of the parent union. It then defines a sealed, sequential struct of that total size under
 * the internal namespace. The struct holds an alignment field followed by a by-value byte array
 * for the remaining bytes. The field is named after the union's first variable. The writer is
 * built with the variable's own name as the field name, and AddVariable collects further members
 * of the same group.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using JaldeBex.Parser;
using JaldeBex.Export.TypeFinders;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace JaldeBex.Export
{
    internal class UnionGroupVariableWriter : VariableWriter
    {
        private IList<IVariable> _variables = new List<IVariable>();

        public UnionGroupVariableWriter(AssemblyWriter assemblyWriter, IExportWriter parent, 
            System.Reflection.Emit.TypeBuilder typeBuilder, IVariable variable, AccessTypes accessType)
            : base(assemblyWriter, parent, typeBuilder, variable, variable.Name, accessType)
        {
            _variables.Add(variable);
        }

        public void AddVariable(IVariable variable)
        {
            _variables.Add(variable);
        }

        /// <summary>
        /// Throws if the variable's parent is not a union, or if no first variable name can be
        /// found. The field is added to the containing type, not to the new union struct.
        /// </summary>
        public override void Write()
        {
            var unionDefinition = Variable.Parent as IUnion;
            if (unionDefinition == null)
                throw new JaldeBexExportException("Parent is not a union", Variable.Parent);

            var largestVariableSize = LargestVariableSizeFinder.Find(unionDefinition.Members);
            var unionType = CreateUnionType(largestVariableSize);

            var variableName = UnionFirstVariableNameFinder.GetFirstVariableName(Variable.Parent);
            if (String.IsNullOrEmpty(variableName))
                throw new JaldeBexExportException("First variable name is empty", Variable);

            TypeBuilder.DefineField(variableName, unionType, FieldAttributes.Public);
        }

        /// <summary>
        /// Joins the containing type names with underscores, then appends an underscore and the
        /// variable name. Containing types A and B with variable u give "A_B_u".
        /// </summary>
        private string GetUnionStructName()
        {
            var containingTypes = ExportNamespaceNavigator.GetContainingTypes(Variable);
            var builder = new System.Text.StringBuilder();

            foreach (var containingType in containingTypes)
            {
                if (builder.Length > 0)
                    builder.Append('_');

                builder.Append(containingType.Name);
            }

            builder.Append('_');
            builder.Append(Variable.Name);

            return builder.ToString();
        }

        private Type CreateUnionType(int size)
        {
            var parentNamespace = ExportNamespaceNavigator.GetNamespace(Parent);
            var typeName = String.Format("{0}.{1}.{2}", parentNamespace, Constants.InternalNamespaceName, GetUnionStructName());
            // The struct's total size is set directly, so its layout size equals the largest
            // member even if the fields below are smaller.
            var typeBuilder = AssemblyWriter.ModuleBuilder.DefineType(typeName, TypeAttributes.Public | TypeAttributes.SequentialLayout | TypeAttributes.Sealed, Types.ValueType, size);

            var alignment = Parser.StructByteAligner.GetAlignment(Variable.Parent);
            var alignerType = Parser.StructByteAligner.GetAlignerVariableType(alignment);
            if (alignerType == null)
                throw new JaldeBexExportException("Invalid largest variable size", Variable.Parent);

            // align union struct according to the largest size in a group
            typeBuilder.DefineField("padField", alignerType, FieldAttributes.Private);
            // The byte array only covers what is left after the alignment amount. For a largest
            // size of 12 and alignment 4, dataField gets SizeConst 8. If the size equals the
            // alignment, no data field is emitted.
            size -= alignment;

            if (size > 0)
            {
                var dataField = typeBuilder.DefineField("dataField", Types.ByteType.MakeArrayType(), FieldAttributes.Private);

                var constructorInfo = MarshalAsAttributeWriter.MarshalAsAttributeConstructorInfo;
                var constructorArgs = new object[] { UnmanagedType.ByValArray };
                var fields = new FieldInfo[] { MarshalAsAttributeWriter.MarshalAsAttributeSizeConstFieldInfo };
                var fieldValues = new object[] { size };
                var attributeBuilder = new CustomAttributeBuilder(constructorInfo, constructorArgs, fields, fieldValues);

                dataField.SetCustomAttribute(attributeBuilder);
            }

            return typeBuilder.CreateType();
        }
    }
}
