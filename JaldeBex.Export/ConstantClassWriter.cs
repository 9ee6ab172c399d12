using System.Reflection;
using System.Reflection.Emit;

namespace JaldeBex.Export
{
    /// <summary>
    /// Writes the class holding a namespace's native constants, one literal field for each.
    /// </summary>
    internal class ConstantClassWriter : TypeWriter
    {
        /// <summary>
        /// Like the native functions class, the constants class is public, abstract and sealed.
        /// </summary>
        public ConstantClassWriter(AssemblyWriter assemblyWriter, IExportWriter parent, string name)
            : base(assemblyWriter, parent, name, string.Empty, TypeAttributes, null)
        { }

        /// <summary>
        /// The field takes the type of the parsed value, e.g. int for "#define A 3" and string for
        /// a string literal.
        /// </summary>
        public void AddVariable(JaldeBex.Parser.IVariable variable)
        {
            object value = variable.Value;

            FieldBuilder fieldBuilder = TypeBuilder.DefineField(variable.Name, value.GetType(),
                FieldAttributes.Public | FieldAttributes.Static | FieldAttributes.Literal | FieldAttributes.HasDefault);
            fieldBuilder.SetConstant(value);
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
