namespace CppParser
{
    /// <summary>
    /// Entry points of the parser over preprocessed text held in a ParserMemory. Syntax errors
    /// throw JaldeBex.Parser.ParserException at their position in the text.
    /// </summary>
    public static unsafe class HeaderParser
    {
        /// <summary>
        /// Parses the whole text as the global namespace.
        /// </summary>
        public static NamespaceParser* Parse(ParserMemory memory)
        {
            return new Parser(memory).ParseRoot();
        }

        /// <summary>
        /// Parses one function declaration, such as an undecorated export name
        /// ("int __cdecl ns::Sum(int,int)"); the closing ';' may be missing.
        /// </summary>
        public static FunctionDeclarationParser* ParseFunctionDeclaration(ParserMemory memory)
        {
            return new Parser(memory).ParseFunctionDeclaration();
        }
    }
}
