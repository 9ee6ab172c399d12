/*
 * Creates writers for parsed structs, unions, enums and typedefs, including typedefs emitted as
 * delegates, and looks up type writers by name.
 */
using JaldeBex.Parser;

namespace JaldeBex.Export
{
    internal interface ITypeCreator
    {
        StructWriter CreateStruct(IClassStructBase definition);
        StructWriter CreateUnion(IUnion definition);

        EnumWriter CreateEnum(IEnum definition);
        TypedefWriter CreateTypedef(ITypedef definition);
        DelegateWriter CreateTypedefDelegate(ITypedef definition);

        ITypeWriter FindType(string name);
        
        TypeWriterFactory NestedTypes { get; }
    }
}
