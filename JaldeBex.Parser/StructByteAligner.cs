using System;

namespace JaldeBex.Parser
{
    /// <summary>
    /// Byte alignment of definitions inside structures and unions, for the packing in force.
    /// </summary>
    public static class StructByteAligner
    {
        /// <summary>
        /// The alignment of a definition, clamped to the given packing size.
        /// </summary>
        public static int GetAlignment(IDefinition definition, int packingSize)
        {
            StructByteAlignerTypeSwitcher typeSwitcher = new StructByteAlignerTypeSwitcher(packingSize);
            definition.SwitchOnType(typeSwitcher);
            return typeSwitcher.Alignment;
        }

        /// <summary>
        /// The alignment of a definition under the packing of the structure, class or union it is
        /// (or, for a member variable, that holds it); the default packing elsewhere.
        /// </summary>
        public static int GetAlignment(IDefinition definition)
        {
            IDefinition owner = (definition is IVariable) ? definition.Parent : definition;
            int packingSize = ParserConstants.DefaultPackingSize;
            if (owner is IStruct)
                packingSize = ((IStruct)owner).Pack;
            else if (owner is IClass)
                packingSize = ((IClass)owner).Pack;
            else if (owner is IUnion)
                packingSize = ((IUnion)owner).Pack;
            return GetAlignment(definition, packingSize);
        }

        /// <summary>
        /// Rounds a size up to a multiple of the alignment: 5 aligned to 4 gives 8.
        /// </summary>
        public static int GetAlignedSize(int size, int alignment)
        {
            if (alignment <= 1)
                return size;
            return (size + alignment - 1) / alignment * alignment;
        }

        /// <summary>
        /// The primitive type that has the given alignment, or null when none has.
        /// </summary>
        public static System.Type GetAlignerVariableType(int alignment)
        {
            switch (alignment)
            {
                case 1:
                    return typeof(byte);
                case 2:
                    return typeof(short);
                case 4:
                    return typeof(int);
                case 8:
                    return typeof(long);
                default:
                    return null;
            }
        }
    }
}
