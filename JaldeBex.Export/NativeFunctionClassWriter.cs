/*
 * Emits the class that holds native function wrappers. CreateFunction builds a FunctionWriter
 * against this class's TypeBuilder and works out its overload indices from the same-name functions
 * already held. Only after that does it register the writer, so the new writer never counts
 * itself.
 */
using System.Reflection;

namespace JaldeBex.Export
{
    internal class NativeFunctionClassWriter : TypeWriter
    {
        public NativeFunctionClassWriter(AssemblyWriter assemblyWriter, IExportWriter parent, string name)
            : base(assemblyWriter, parent, name, string.Empty, TypeAttributes, null)
        { }

        public FunctionWriter CreateFunction(JaldeBex.Parser.IFunction function, string dllFileName, string dllSymbol)
        {
            var functionWriter = new FunctionWriter(AssemblyWriter, this, TypeBuilder, function, dllFileName, dllSymbol);
            functionWriter.PrivateOverloadIndex = this.GetPrivateOverloadCount(functionWriter);
            functionWriter.PublicOverloadIndex = this.GetPublicOverloadCount(functionWriter);

            AddFunction(functionWriter);

            return functionWriter;
        }

        private static TypeAttributes TypeAttributes
        {
            get
            {
                // Abstract plus Sealed is how a C# static class appears in metadata, so the
                // emitted class can be neither created nor derived from.
                return TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed;
            }
        }
    }
}
