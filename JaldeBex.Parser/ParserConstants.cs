namespace JaldeBex.Parser
{
    public static class ParserConstants
    {
        /// <summary>
        /// The structure packing in force when no #pragma pack says otherwise (the compiler's
        /// default of 8, as TypeBuilder starts with).
        /// </summary>
        public const int DefaultPackingSize = 8;
    }
}
