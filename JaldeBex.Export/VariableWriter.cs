/*
 * Emits one field for a parsed variable on a given TypeBuilder. Write resolves the variable's
 * managed type, adjusting booleans, enums and fixed-size arrays so they marshal with a fixed
 * layout. It then defines the field with an access level derived from the parsed access type, and
 * attaches MarshalAs attributes for arrays and bools. Subclasses override Write or DefineField to
 * emit different shapes.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using JaldeBex.Export.TypeFinders;

namespace JaldeBex.Export
{
    internal class VariableWriter : ExportWriter
    {
        private JaldeBex.Parser.IVariable _variable;
        private TypeBuilder _typeBuilder;
        private JaldeBex.Parser.AccessTypes _accessType;
        private string _fieldName;

        public VariableWriter(AssemblyWriter assemblyWriter, IExportWriter parent, 
            TypeBuilder typeBuilder, JaldeBex.Parser.IVariable variable, JaldeBex.Parser.AccessTypes accessType)
            : base(assemblyWriter, parent, variable.Name)
        {
            _variable = variable;
            _typeBuilder = typeBuilder;
            _accessType = accessType;
            _fieldName = variable.Name;
        }

        public VariableWriter(AssemblyWriter assemblyWriter, IExportWriter parent, 
            TypeBuilder typeBuilder, JaldeBex.Parser.IVariable variable, string fieldName, JaldeBex.Parser.AccessTypes accessType)
            : base(assemblyWriter, parent, variable.Name)
        {
            _variable = variable;
            _typeBuilder = typeBuilder;
            _accessType = accessType;
            _fieldName = fieldName;
        }

        public string FieldName
        {
            get { return _fieldName; }
        }

        protected JaldeBex.Parser.IVariable Variable
        {
            get { return _variable; }
        }

        /// <summary>
        /// A field is defined only when the field name equals the variable name. The field itself
        /// is always named after the variable.
        /// </summary>
        public virtual void Write()
        {
            if (_fieldName == _variable.Name)
            {
                var variableType = GetVariableType(_variable);
                DefineField(variableType);
            }
        }

        protected TypeBuilder TypeBuilder
        {
            get
            {
                return _typeBuilder;
            }
        }

        /// <summary>
        /// The first matching case wins. Bool and bool[] become byte and byte[], and enum arrays
        /// become int[]. A non-array variable whose first declared dimension is positive becomes an
        /// array, and a lone enum becomes int. For example, an int variable declared with dimension
        /// 4 returns int[].
        /// </summary>
        protected Type GetVariableType(JaldeBex.Parser.IVariable variable)
        {
            var variableType = JaldeBex.Export.TypeFinders.RawTypeFinder.GetInterfaceVariableType(AssemblyWriter, variable);

            if (variableType.IsArray && variableType.GetElementType() == Types.BoolType)
                variableType = Types.ByteType.MakeArrayType();
            else if (variableType == Types.BoolType)
                variableType = Types.ByteType;
            else if (variableType.IsArray && Types.IsEnumType(variableType.GetElementType()))
                variableType = Types.IntType.MakeArrayType();
            else if (!variableType.IsArray && variable.ArrayDimensions != null && variable.ArrayDimensions.Length > 0 && variable.ArrayDimensions[0] > 0)
                variableType = variableType.MakeArrayType();
            else if (Types.IsEnumType(variableType))
                variableType = Types.IntType;

            return variableType;
        }

        protected virtual void DefineField(Type variableType)
        {
            var attributes = GetFieldAttributes();

            var fieldBuilder = _typeBuilder.DefineField(_variable.Name, variableType, attributes);

            WriteFieldMarshalAttributes(fieldBuilder);
        }

        /// <summary>
        /// Public and any value not listed map to a public field. Protected maps to a private
        /// field, and Private falls through to the default case.
        /// </summary>
        private FieldAttributes GetFieldAttributes()
        {
            FieldAttributes attributes;

            // For now we only set accessibility
            switch (_accessType)
            {
                case JaldeBex.Parser.AccessTypes.Public:
                    attributes = FieldAttributes.Public;
                    break;

                case JaldeBex.Parser.AccessTypes.Protected:
                    attributes = FieldAttributes.Private;
                    break;

                case JaldeBex.Parser.AccessTypes.Private:
                default:
                    attributes = FieldAttributes.Public;
                    break;
            }

            return attributes;
        }

        /// <summary>
        /// Array fields get the attribute only when the array marshal builder returns one. A bool
        /// field gets the bool marshal attribute, and any other type gets nothing.
        /// </summary>
        protected virtual void WriteFieldMarshalAttributes(FieldBuilder fieldBuilder)
        {
            if (fieldBuilder.FieldType.IsArray)
            {
                var attributeBuilder = MarshalAsAttributeWriter.CreateArrayMarshalAttribute(AssemblyWriter, fieldBuilder.FieldType, _variable);
                if (attributeBuilder != null)
                    fieldBuilder.SetCustomAttribute(attributeBuilder);
            }
            else if (fieldBuilder.FieldType == Types.BoolType)
                fieldBuilder.SetCustomAttribute(MarshalAsAttributeWriter.CreateMarshalBoolAttribute());
        }
    }
}
