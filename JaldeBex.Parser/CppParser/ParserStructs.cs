namespace CppParser
{
    // The parse results that JaldeBex.Parser's ElementLoader reads through pointers. All of them
    // are allocated zeroed in a ParserMemory; flags are 0 or 1, missing parts are null. Every
    // ...StartInScanner member points to a slot holding the char* position in the text where that
    // part starts.

    /// <summary>
    /// The values match CallingConventionConverter; __C is a declaration with no convention
    /// written.
    /// </summary>
    public enum _CallingConvention
    {
        __CDECL = 0,
        __STDCALL = 1,
        __C = 2,
        __FASTCALL = 3,
        __ASM = 4,
        __THISCALL = 5
    }

    public enum ParserElementType
    {
        Variable,
        Function,
        FunctionPointer,
        Namespace,
        ClassOrStruct,
        Union,
        Enum,
        Using,
        PragmaPack,
        Access,
        Define
    }

    public unsafe struct StringRange
    {
        public char* m_pStart;
        public char* m_pEnd;
    }

    /// <summary>
    /// Name (null when unnamed) and start of a definition.
    /// </summary>
    public unsafe struct BasicDefinitionParser
    {
        public StringRange* nameParser;
        public char** startInScanner;
    }

    /// <summary>
    /// One declaration or directive. The member matching elementType is set; a struct, union or
    /// enum with declarators after it also has variableNameParserList.
    /// </summary>
    public unsafe struct ParserElement
    {
        public BasicDefinitionParser basicDefinitionParser;
        public ParserElementType elementType;
        public int isTypedef;
        public int isConst;
        public int isStatic;
        /// <summary>For an access label: the JaldeBex.Parser.AccessTypes value.</summary>
        public int accessType;
        public VariableTypeParser* variableTypeParser;
        public VariableNameParserList* variableNameParserList;
        public FunctionDeclarationParser* functionDeclarationParser;
        public FunctionPointerParser* functionPointerParser;
        public NamespaceParser* namespaceParser;
        public ClassAndStructSectionParser* classAndStructSectionParser;
        public UnionParser* unionParser;
        public EnumParser* enumParser;
        public UsingParser* usingParser;
        public PragmaPackParser* pragmaPackParser;
        /// <summary>For a #define: its body's text (empty when none); the name is in basicDefinitionParser.</summary>
        public StringRange* defineValue;
    }

    public unsafe struct ParserElementList
    {
        public ParserElement* item;
        public ParserElementList* next;
    }

    public unsafe struct NamespaceParser
    {
        public BasicDefinitionParser basicDefinitionParser;
        public StringRange* name;
        public ParserElementList* parserElementList;
    }

    /// <summary>
    /// A class or struct. declarationList holds the members before the first access label, which
    /// have the default access; parserElementList the rest, starting with that label.
    /// </summary>
    public unsafe struct ClassAndStructSectionParser
    {
        public BasicDefinitionParser basicDefinitionParser;
        public int isClass;
        public int isForwardDeclaration;
        public InheritanceParserList* inheritance;
        public ParserElementList* declarationList;
        public ParserElementList* parserElementList;
    }

    public unsafe struct InheritanceParser
    {
        /// <summary>nameParser holds the (qualified) base name.</summary>
        public BasicDefinitionParser basicDefinitionParser;
        public int accessType;
    }

    public unsafe struct InheritanceParserList
    {
        public InheritanceParser* item;
        public InheritanceParserList* next;
    }

    public unsafe struct UnionDetail
    {
        public int isConst;
        /// <summary>Set when the union has no member list.</summary>
        public int isContained;
    }

    /// <summary>
    /// isForwardDeclaration is set for a union with
    /// no body.
    /// </summary>
    public unsafe struct UnionParser
    {
        public BasicDefinitionParser basicDefinitionParser;
        public int isForwardDeclaration;
        public UnionDetail detail;
        public ParserElementList* parserElement;
    }

    public unsafe struct EnumParser
    {
        public BasicDefinitionParser basicDefinitionParser;
        public EnumValueParserList* values;
    }

    public unsafe struct EnumValueParser
    {
        public BasicDefinitionParser basicDefinitionParser;
        public StringRange* name;
        /// <summary>The assigned expression's text, or null.</summary>
        public StringRange* value;
    }

    public unsafe struct EnumValueParserList
    {
        public EnumValueParser* item;
        public EnumValueParserList* next;
    }

    /// <summary>
    /// "using namespace A::B" or "using A::B": usingTypeName holds the qualifier ("A"),
    /// usingTypeParser the last name ("B").
    /// </summary>
    public unsafe struct UsingParser
    {
        public int isUsingNamespace;
        public StringRange* usingTypeName;
        public BasicDefinitionParser* usingTypeParser;
    }

    /// <summary>
    /// #pragma pack(), pack(n), pack(push[, identifier][, n]), pack(pop[, identifier][, n]).
    /// </summary>
    public unsafe struct PragmaPackParser
    {
        public BasicDefinitionParser basicDefinitionParser;
        public int isPush;
        public int isPop;
        public StringRange* identifier;
        public StringRange* value;
    }

    /// <summary>
    /// A function declaration. For a function returning a function pointer, isFunctionPointer is
    /// set, parameters are the function's own, and returnType with paraFunctionPointerParameter
    /// describe the returned pointer. typeName is the qualifier of a qualified name ("ns::Cls").
    /// </summary>
    public unsafe struct FunctionDeclarationParser
    {
        public BasicDefinitionParser basicDefinitionParser;
        public StringRange* typeName;
        public _CallingConvention callingConvention;
        public int isConst;
        public int isVolatile;
        public int isStatic;
        public int isInline;
        public int isConstructor;
        public int isDestructor;
        /// <summary>Set for declarations the loader skips (operators).</summary>
        public int isOperator;
        public int isFunctionPointer;
        public FunctionParameterParser* returnType;
        public FunctionParameterParserList* parameters;
        public FunctionParameterParserList* paraFunctionPointerParameter;
    }

    /// <summary>
    /// A pointer to function: "ret (conv *name[dims])(parameters)". isFunctionPointer and
    /// paraFunctionPointerParameter as in FunctionDeclarationParser, for a returned function
    /// pointer.
    /// </summary>
    public unsafe struct FunctionPointerParser
    {
        public BasicDefinitionParser basicDefinitionParser;
        public StringRange* nameParser;
        public _CallingConvention callingConvention;
        public int isConst;
        public int isFunctionPointer;
        public VariablePointerOrReferenceParserList* pointersAndReferences;
        public char** firstInnerStartInScanner;
        public FunctionParameterParser* returnType;
        public FunctionParameterParserList* parameters;
        public FunctionParameterParserList* paraFunctionPointerParameter;
    }

    /// <summary>
    /// A parameter or a return type (isOut set). A parameter of function pointer type has
    /// functionPointerParser set.
    /// </summary>
    public unsafe struct FunctionParameterParser
    {
        public BasicDefinitionParser basicDefinitionParser;
        public VariableTypeParser* variableTypeParser;
        public StringRange* name;
        public int isConst;
        public int isOut;
        public VariablePointerOrReferenceParserList* pointersAndReferences;
        public int hasOuterParentheses;
        /// <summary>Where array dimensions would start, after the name.</summary>
        public char** firstInnerStartInScanner;
        public StringRange* defaultValue;
        public FunctionPointerParser* functionPointerParser;
    }

    public unsafe struct FunctionParameterParserList
    {
        public FunctionParameterParser* item;
        public FunctionParameterParserList* next;
    }

    /// <summary>
    /// The type part of a declaration. For a built-in type nameParser holds the
    /// JaldeBex.Parser.StandardTypes spelling ("int", "double", "__int64") and TypeName the whole
    /// normalized spelling ("unsigned int"); for a user type both hold the name and
    /// TypeQualifier its qualifier. isNotStandardType is set for a user type name that is no
    /// standard type name, which the loader then reports as unknown unless it is declared. The
    /// loader reads isUnsigned with bound 0 as the unsigned flag and isLong as the long flag
    /// of a standard type.
    /// </summary>
    public unsafe struct VariableTypeParser
    {
        public BasicDefinitionParser basicDefinitionParser;
        public StringRange* nameParser;
        public StringRange* TypeName;
        public StringRange* TypeQualifier;
        public bool UserType;
        public bool Unsigned;
        public bool LongLong;
        public int isConst;
        public int isNotStandardType;
        public int isUnsigned;
        public int bound;
        public int isLong;
        /// <summary>Set for an inline anonymous struct, union or enum type.</summary>
        public char** anonymousStartInScanner;
        public StringRange* anonymousNameParser;
        public VariablePointerOrReferenceParserList* pointersAndReferences;
    }

    /// <summary>
    /// One declarator: "*const name[dims] : bits = value". innerBasicDefinitionParser holds the
    /// name; firstInnerStartInScanner is where array dimensions would start.
    /// </summary>
    public unsafe struct VariableNameParser
    {
        public BasicDefinitionParser basicDefinitionParser;
        public BasicDefinitionParser innerBasicDefinitionParser;
        public int isConstPointer;
        public VariablePointerOrReferenceParserList* pointersAndReferences;
        public int hasOuterParentheses;
        public char** firstInnerStartInScanner;
        public StringRange* bitfield;
        public StringRange* assignment;
    }

    public unsafe struct VariableNameParserList
    {
        public VariableNameParser* item;
        public VariableNameParserList* next;
    }

    /// <summary>
    /// The pointer and reference marks of a declarator in order ("*", "**", "*&amp;"), and
    /// whether a const follows a pointer.
    /// </summary>
    public unsafe struct VariablePointerOrReferenceParserList
    {
        public StringRange* marks;
        public bool IsConst;
    }
}
