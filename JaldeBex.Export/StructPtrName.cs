using JaldeBex.Parser;

namespace JaldeBex.Export
{
    /// <summary>
    /// Returns the pointer type name of a class or structure.
    /// </summary>
    static class StructPtrName
    {
        /// <summary>
        /// For example a struct named POINT yields POINTPtr.
        /// </summary>
        public static string GetName(IClassStructBase definition)
        {
            return GetName(definition.Name);
        }

        public static string GetName(string structName)
        {
            return string.Format("{0}Ptr", structName);
        }
    }
}
