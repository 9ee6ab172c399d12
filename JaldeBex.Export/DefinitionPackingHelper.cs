using JaldeBex.Parser;

namespace JaldeBex.Export
{
    /// <summary>
    /// Gives the structure packing a struct, class or union was declared with.
    /// </summary>
    internal static class DefinitionPackingHelper
    {
        /// <summary>
        /// A typedef takes the packing of the type at the end of its chain. Definitions without a
        /// packing, and a packing of 0, give the default.
        /// </summary>
        public static int GetPackingSize(IDefinition definition, int defaultPackingSize)
        {
            ITypedef typedef = definition as ITypedef;
            if (typedef != null)
            {
                definition = VariableType.GetRootTypedefDefinition(typedef).Type.Definition;
            }

            int packingSize = 0;
            if (definition is IStruct)
                packingSize = ((IStruct)definition).Pack;
            else if (definition is IClass)
                packingSize = ((IClass)definition).Pack;
            else if (definition is IUnion)
                packingSize = ((IUnion)definition).Pack;

            return (packingSize > 0) ? packingSize : defaultPackingSize;
        }
    }
}
