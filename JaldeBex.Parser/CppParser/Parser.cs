/*
 * Turns preprocessed C/C++ header text into trees of parser structs allocated in a ParserMemory.
 * The constructor tokenizes the whole text once into mTokens, which always ends with an End token.
 * Parsing then moves mIndex through that list by recursive descent. ParseElement dispatches on the
 * current token; a declaration goes through ParseSpecifiers and then one ParseDeclarator for each
 * name, and each declarator becomes a function, function-pointer or variable element. Sibling
 * elements are gathered in managed lists and only turned into linked Node lists by MakeList once a
 * scope is done. mElements is the one piece of state shared across calls: parameters use it to add
 * forward declarations to the enclosing declaration's list.
 */
using System;
using System.Collections.Generic;
using JaldeBex.Parser;

namespace CppParser
{
    /// <summary>
    /// Scanner and recursive-descent parser over preprocessed C/C++ header text. It builds the
    /// parser structs in the text's ParserMemory. Function bodies, initializer lists, templates,
    /// friends, __declspec(...) and # lines other than #pragma pack and #define are skipped.
    /// </summary>
    internal unsafe sealed class Parser
    {
        private enum TokenKind
        {
            End,
            Identifier,
            Number,
            Literal,
            Punctuator,
            PragmaPack,
            Define
        }

        /// <summary>
        /// Start and End point into the text, and End is exclusive.
        /// </summary>
        private struct Token
        {
            public char* Start;
            public char* End;
            public TokenKind Kind;
        }

        /// <summary>
        /// The specifiers of a declaration, before its declarators.
        /// </summary>
        private sealed class Specifiers
        {
            public bool IsTypedef;
            public bool IsStatic;
            public bool IsInline;
            public bool IsConst;
            /// <summary>
            /// __C stands for "no convention written". Convention() treats it as unset when it
            /// picks among specifiers and declarators.
            /// </summary>
            public _CallingConvention CallingConvention = _CallingConvention.__C;
            /// <summary>
            /// Stays null when no type is named, as for constructors, destructors and unnamed
            /// struct, union or enum definitions.
            /// </summary>
            public VariableTypeParser* Type;
            /// <summary>An unnamed struct, union or enum defined in the declaration.</summary>
            public ParserElement* AnonymousType;
        }

        /// <summary>
        /// One declarator, e.g. "*const name[4]" or "(__stdcall *name)(int)".
        /// </summary>
        private sealed class Declarator
        {
            public char* Start;
            /// <summary>
            /// The '*' and '&amp;' marks in written order; "**p" gives "**".
            /// </summary>
            public string Marks = String.Empty;
            /// <summary>
            /// Set only by a const that follows at least one mark, as in "* const p"; a const
            /// before any mark is a specifier instead.
            /// </summary>
            public bool IsConstPointer;
            public _CallingConvention CallingConvention = _CallingConvention.__C;
            /// <summary>
            /// The parenthesised declarator, e.g. "*fp" in "(*fp)(int)".
            /// </summary>
            public Declarator Inner;
            public StringRange* Name;
            public StringRange* Qualifier;
            public bool IsDestructor;
            public bool IsOperator;
            /// <summary>
            /// Where the name or the inner parentheses end, which is where any "[n]" bounds start.
            /// It is stored as firstInnerStartInScanner.
            /// </summary>
            public char* AfterName;
            public FunctionParameterParserList* Parameters;
            /// <summary>
            /// Tells functions apart from variables. Parameters alone cannot do this, because "()"
            /// and "(void)" give a null list.
            /// </summary>
            public bool HasParameters;
            public bool IsConst;
            public bool IsVolatile;
            /// <summary>
            /// Set by Flatten when the name was wrapped in parentheses without parameters, as in
            /// "(*p)[4]".
            /// </summary>
            public bool HasOuterParentheses;
        }

        private struct Node
        {
            public void* item;
            public Node* next;
        }

        /// <summary>
        /// Words that BuiltInType combines into one type. A declaration may use several of them,
        /// such as "unsigned long int".
        /// </summary>
        private static readonly HashSet<string> BuiltInTypes = new HashSet<string>
        {
            "signed", "unsigned", "short", "long", "int", "char", "float", "double", "void", "bool",
            "wchar_t", "__int8", "__int16", "__int32", "__int64"
        };

        /// <summary>
        /// Words skipped wherever specifiers or declarator marks are read. A volatile after a
        /// parameter list is still recorded, because ParseDeclarator checks for it before skipping.
        /// </summary>
        private static readonly HashSet<string> IgnoredWords = new HashSet<string>
        {
            "extern", "register", "mutable", "explicit", "virtual", "volatile", "typename", "__w64",
            "__unaligned", "__restrict", "__ptr32", "__ptr64"
        };

        private readonly ParserMemory mMemory;
        private readonly List<Token> mTokens = new List<Token>();
        /// <summary>
        /// Index of the current token. Peek clamps any offset past the end to the End token.
        /// </summary>
        private int mIndex;
        /// <summary>
        /// Where the declaration being read adds its elements, and its parameters their
        /// forward declarations.
        /// </summary>
        private List<IntPtr> mElements;

        public Parser(ParserMemory memory)
        {
            mMemory = memory;
            // The whole text is tokenized up front, so the parse methods only move mIndex and
            // never rescan characters.
            Scan(memory.Start, memory.End);
        }

        public NamespaceParser* ParseRoot()
        {
            // The root namespace starts at the beginning of the text and has no name. An empty
            // text gives a root whose element list is null.
            NamespaceParser* root = mMemory.New<NamespaceParser>();
            root->basicDefinitionParser.startInScanner = mMemory.Position(mMemory.Start);
            List<IntPtr> elements = new List<IntPtr>();
            while (Current.Kind != TokenKind.End)
            {
                ParseElement(elements, null);
            }
            root->parserElementList = (ParserElementList*) MakeList(elements);
            return root;
        }

        /// <summary>
        /// An undecorated declaration may start with an access label ("public: ") and leaves
        /// out the return type of constructors and destructors.
        /// </summary>
        public FunctionDeclarationParser* ParseFunctionDeclaration()
        {
            if (IsAccess() && Is(1, ":"))
            {
                mIndex += 2;
            }
            List<IntPtr> elements = new List<IntPtr>();
            // singleFunction lets ParseDeclaration stop after the first function declarator at the
            // end of the text, so the closing ';' may be left out.
            ParseDeclaration(elements, null, true);
            // A "struct X" in the return type adds a forward declaration before the function.
            ParserElement* function = elements.Count == 0 ? null : (ParserElement*) elements[elements.Count - 1];
            // Only a function counts. A function pointer, a variable or any tokens left over give
            // an error.
            if (function == null || function->elementType != ParserElementType.Function || Current.Kind != TokenKind.End)
            {
                throw Error("Function declaration expected");
            }
            return function->functionDeclarationParser;
        }

        #region Scanner

        private void Scan(char* p, char* end)
        {
            bool lineStart = true;
            while (true)
            {
                // Newlines inside the skipped whitespace are tracked, so '#' counts as a directive
                // only as the first token of a line.
                while (p < end && Char.IsWhiteSpace(*p))
                {
                    if (*p == '\n')
                        lineStart = true;
                    p++;
                }
                if (p >= end)
                    break;
                char* start = p;
                char c = *p;
                TokenKind kind = TokenKind.Punctuator;
                if (c == '#' && lineStart)
                {
                    // #line and other directives are skipped, except #pragma pack and #define.
                    while (p < end && *p != '\n')
                        p++;
                    if (IsPragmaPack(start + 1, p))
                        mTokens.Add(new Token { Start = start, End = p, Kind = TokenKind.PragmaPack });
                    else if (IsDefine(start + 1, p))
                        mTokens.Add(new Token { Start = start, End = p, Kind = TokenKind.Define });
                    continue;
                }
                lineStart = false;
                // A wide literal such as L"abc" keeps the L in its token, while c becomes the
                // quote that the literal branch looks for.
                if (c == 'L' && (p[1] == '"' || p[1] == '\''))
                {
                    c = *++p;
                }
                // A backslash skips the next character, so \" does not end the literal. An
                // unterminated literal runs to the end of the text.
                if (c == '"' || c == '\'')
                {
                    kind = TokenKind.Literal;
                    p++;
                    while (p < end && *p != c)
                        p += *p == '\\' ? 2 : 1;
                    p = p < end ? p + 1 : end;
                }
                else if (IsIdentifierChar(c) && !Char.IsDigit(c))
                {
                    kind = TokenKind.Identifier;
                    while (IsIdentifierChar(*p))
                        p++;
                }
                else if (Char.IsDigit(c) || (c == '.' && Char.IsDigit(p[1])))
                {
                    kind = TokenKind.Number;
                    while (IsIdentifierChar(*p) || *p == '.' || ((*p == '+' || *p == '-') && (p[-1] == 'e' || p[-1] == 'E') && start[1] != 'x' && start[1] != 'X'))
                        p++;
                }
                else
                {
                    // The longest listed punctuator is taken; anything else, such as '{' or ';',
                    // is one character.
                    p += PunctuatorLength(p);
                }
                mTokens.Add(new Token { Start = start, End = p, Kind = kind });
            }
            // The End token sits at the end of the text, so Error can report "end of file" with a
            // valid position.
            mTokens.Add(new Token { Start = end, End = end, Kind = TokenKind.End });
        }

        private static bool IsIdentifierChar(char c)
        {
            // '$' is accepted as part of identifiers, and digits are allowed except in the first
            // position, which the caller checks.
            return Char.IsLetterOrDigit(c) || c == '_' || c == '$';
        }

        /// <summary>
        /// Every three-character entry comes before the two-character entries it starts with, so
        /// "&lt;&lt;=" wins over "&lt;&lt;" and "-&gt;*" over "-&gt;".
        /// </summary>
        private static readonly string[] Punctuators =
        {
            "...", "<<=", ">>=", "->*", "::", "->", "<<", ">>", "<=", ">=", "==", "!=", "&&", "||", "++", "--",
            "+=", "-=", "*=", "/=", "%=", "&=", "|=", "^=", ".*"
        };

        private static int PunctuatorLength(char* p)
        {
            // The first entry whose characters all match is returned, in list order.
            foreach (string punctuator in Punctuators)
            {
                int i = 0;
                while (i < punctuator.Length && p[i] == punctuator[i])
                    i++;
                if (i == punctuator.Length)
                    return i;
            }
            return 1;
        }

        private static bool IsPragmaPack(char* p, char* end)
        {
            string line = new string(p, 0, (int) (end - p)).Trim();
            if (!line.StartsWith("pragma"))
                return false;
            line = line.Substring(6).TrimStart();
            // "pack" must end there or be followed by a non-identifier character, so "pack(4)"
            // matches but a word such as "packed" does not.
            return line.StartsWith("pack") && (line.Length == 4 || !IsIdentifierChar(line[4]));
        }

        private static bool IsDefine(char* p, char* end)
        {
            string line = new string(p, 0, (int) (end - p)).TrimStart();
            // "define" must be followed by whitespace, so a bare "#define" or "#defineX" is not
            // taken as a define.
            return line.StartsWith("define") && line.Length > 6 && Char.IsWhiteSpace(line[6]);
        }

        #endregion

        #region Token helpers

        private Token Current
        {
            get { return mTokens[mIndex]; }
        }

        private Token Peek(int offset)
        {
            // Offsets past the end give the End token. Peek(-1) reads the token just consumed.
            return mTokens[Math.Min(mIndex + offset, mTokens.Count - 1)];
        }

        private static string Text(Token token)
        {
            return new string(token.Start, 0, (int) (token.End - token.Start));
        }

        private static bool Is(Token token, string text)
        {
            // A literal never matches, so the string ";" in quotes is not taken for the punctuator
            // ';'.
            if (token.End - token.Start != text.Length || token.Kind == TokenKind.Literal)
                return false;
            for (int i = 0; i < text.Length; i++)
            {
                if (token.Start[i] != text[i])
                    return false;
            }
            return true;
        }

        private bool Is(string text)
        {
            return Is(Current, text);
        }

        private bool Is(int offset, string text)
        {
            return Is(Peek(offset), text);
        }

        private bool Accept(string text)
        {
            if (!Is(text))
                return false;
            mIndex++;
            return true;
        }

        private void Expect(string text)
        {
            if (!Accept(text))
                throw Error(String.Format("'{0}' expected", text));
        }

        private ParserException Error(string message)
        {
            // For example: "Syntax error : ';' expected, found '}'", placed at the start of the
            // current token.
            string found = Current.Kind == TokenKind.End ? "end of file" : String.Format("'{0}'", Text(Current));
            return new ParserException(String.Format("Syntax error : {0}, found {1}", message, found), (IntPtr) Current.Start);
        }

        private StringRange* Range(Token token)
        {
            return mMemory.Range(token.Start, token.End);
        }

        private char** Position()
        {
            return mMemory.Position(Current.Start);
        }

        /// <summary>
        /// Skips a bracketed group, the current token being its opening bracket.
        /// </summary>
        private void SkipGroup()
        {
            // All three bracket kinds count in the same depth, and the loop ends right after the
            // closer that brings the depth back to 0. Reaching End first is an error.
            int depth = 0;
            do
            {
                if (Current.Kind == TokenKind.End)
                    throw Error("Closing bracket expected");
                if (Is("(") || Is("[") || Is("{"))
                    depth++;
                else if (Is(")") || Is("]") || Is("}"))
                    depth--;
                mIndex++;
            }
            while (depth > 0);
        }

        /// <summary>
        /// The text of an expression up to one of the stop tokens outside brackets.
        /// </summary>
        private StringRange* SkipExpression(params string[] stops)
        {
            // The stop token is not consumed. Groups are skipped whole, so a stop inside them is
            // ignored: with stops "," and "}", "1 + f(2, 3), B" gives the text "1 + f(2, 3)".
            char* start = Current.Start;
            char* end = start;
            while (Current.Kind != TokenKind.End && Array.IndexOf(stops, Text(Current)) < 0)
            {
                if (Is("(") || Is("[") || Is("{"))
                {
                    SkipGroup();
                }
                else if (Is(")") || Is("]") || Is("}"))
                {
                    // A closer at the top level that is not a stop is an error. For this reason
                    // default values pass ")" as a stop.
                    throw Error("Unbalanced bracket");
                }
                else
                {
                    mIndex++;
                }
                // end follows the last token taken, so trailing blanks before the stop are not
                // part of the range.
                end = Peek(-1).End;
            }
            if (end == start)
                throw Error("Expression expected");
            return mMemory.Range(start, end);
        }

        /// <summary>
        /// Skips a declaration the loader has no use for: up to its ';', or its body and a ';'
        /// after it.
        /// </summary>
        private void SkipDeclaration()
        {
            // A stray '}' or the end of the text stops the skip with an error instead of leaving
            // the enclosing scope.
            while (!Accept(";"))
            {
                if (Current.Kind == TokenKind.End || Is("}"))
                    throw Error("';' expected");
                if (Is("{"))
                {
                    SkipGroup();
                    // The ';' after a body, as in "template<class T> struct A { };", is optional.
                    Accept(";");
                    return;
                }
                if (Is("(") || Is("["))
                    SkipGroup();
                else
                    mIndex++;
            }
        }

        /// <summary>
        /// A linked list of the items; every ...List struct has this layout. No items give null.
        /// </summary>
        private Node* MakeList(List<IntPtr> items)
        {
            Node* first = null;
            // The list is built from the last item backwards, so the linked order matches the
            // order of the items; no items give null.
            for (int i = items.Count - 1; i >= 0; i--)
            {
                Node* node = mMemory.New<Node>();
                node->item = (void*) items[i];
                node->next = first;
                first = node;
            }
            return first;
        }

        private bool IsAccess()
        {
            return Is("public") || Is("protected") || Is("private");
        }

        private static bool IsCallingConvention(Token token, out _CallingConvention callingConvention)
        {
            // Leading underscores are trimmed, so "cdecl", "_cdecl" and "__cdecl" all match. Only
            // identifier tokens are checked.
            string text = token.Kind == TokenKind.Identifier ? Text(token).TrimStart('_') : String.Empty;
            switch (text)
            {
                case "cdecl":
                    callingConvention = _CallingConvention.__CDECL;
                    return true;
                case "stdcall":
                    callingConvention = _CallingConvention.__STDCALL;
                    return true;
                case "fastcall":
                    callingConvention = _CallingConvention.__FASTCALL;
                    return true;
                case "thiscall":
                    callingConvention = _CallingConvention.__THISCALL;
                    return true;
                default:
                    callingConvention = _CallingConvention.__C;
                    return false;
            }
        }

        /// <summary>
        /// Skips __declspec(...) and __pragma(...); true when something was skipped.
        /// </summary>
        private bool SkipAttribute()
        {
            if (Is("__declspec") || Is("__pragma"))
            {
                mIndex++;
                // The group is skipped only when '(' follows the keyword.
                if (Is("("))
                    SkipGroup();
                return true;
            }
            return false;
        }

        #endregion

        #region Elements

        private ParserElement* NewElement(ParserElementType type, char* start)
        {
            ParserElement* element = mMemory.New<ParserElement>();
            element->elementType = type;
            // Each element records where its text starts in the scanned text.
            element->basicDefinitionParser.startInScanner = mMemory.Position(start);
            return element;
        }

        private void ParseElement(List<IntPtr> elements, string className)
        {
            char* start = Current.Start;
            if (Current.Kind == TokenKind.PragmaPack)
            {
                ParserElement* element = NewElement(ParserElementType.PragmaPack, start);
                element->pragmaPackParser = ParsePragmaPack();
                elements.Add((IntPtr) element);
                mIndex++;
            }
            else if (Current.Kind == TokenKind.Define)
            {
                ParseDefine(elements);
                mIndex++;
            }
            else if (Accept(";"))
            {
            }
            else if (Is("namespace"))
            {
                // ParseNamespace and the other branches consume their own tokens, including the
                // keyword.
                ParseNamespace(elements);
            }
            else if (Is("extern") && Peek(1).Kind == TokenKind.Literal)
            {
                // extern "C" { ... } and extern "C" declaration add to the enclosing scope.
                mIndex += 2;
                if (Accept("{"))
                {
                    while (!Accept("}"))
                    {
                        if (Current.Kind == TokenKind.End)
                            throw Error("'}' expected");
                        // className is passed on, so constructors inside an extern "C" block
                        // within a class are still recognized.
                        ParseElement(elements, className);
                    }
                }
                else
                {
                    ParseElement(elements, className);
                }
            }
            else if (Is("using"))
            {
                ParseUsing(elements);
            }
            else if (Is("template") || Is("friend"))
            {
                // Templates and friend declarations are skipped whole, up to their ';' or their
                // body, and add no element.
                SkipDeclaration();
            }
            else if (IsAccess() && Is(1, ":"))
            {
                ParserElement* element = NewElement(ParserElementType.Access, start);
                // The label is added to the same list as the members. ParseBody uses the first
                // label to split a class body into two lists.
                element->accessType = (int) (Is("public") ? AccessTypes.Public : Is("protected") ? AccessTypes.Protected : AccessTypes.Private);
                elements.Add((IntPtr) element);
                mIndex += 2;
            }
            else
            {
                ParseDeclaration(elements, className, false);
            }
        }

        /// <summary>
        /// pack(), pack(n), pack(push[, identifier][, n]), pack(pop[, identifier][, n]). The
        /// current token is the whole #pragma line.
        /// </summary>
        private PragmaPackParser* ParsePragmaPack()
        {
            PragmaPackParser* parser = mMemory.New<PragmaPackParser>();
            parser->basicDefinitionParser.startInScanner = Position();
            char* p = Current.Start;
            while (p < Current.End && *p != '(')
                p++;
            while (p < Current.End && *p != ')')
            {
                char* start = ++p;
                while (p < Current.End && *p != ',' && *p != ')')
                    p++;
                char* end = p;
                while (start < end && Char.IsWhiteSpace(*start))
                    start++;
                while (end > start && Char.IsWhiteSpace(end[-1]))
                    end--;
                string part = new string(start, 0, (int) (end - start));
                if (part == "push")
                    parser->isPush = 1;
                else if (part == "pop")
                    parser->isPop = 1;
                else if (part.Length > 0 && Char.IsDigit(part[0]))
                    parser->value = mMemory.Range(start, end);
                else if (part.Length > 0)
                    parser->identifier = mMemory.Range(start, end);
            }
            return parser;
        }

        /// <summary>
        /// "#define NAME body", the current token being the whole line. A function-like macro,
        /// "NAME(...)", adds no element.
        /// </summary>
        private void ParseDefine(List<IntPtr> elements)
        {
            char* p = Current.Start + 1;
            char* end = Current.End;
            while (Char.IsWhiteSpace(*p))
                p++;
            // Skips the six characters of "define", which IsDefine has checked, after the blanks
            // that may follow '#'.
            p += 6;
            while (p < end && Char.IsWhiteSpace(*p))
                p++;
            char* name = p;
            while (p < end && IsIdentifierChar(*p))
                p++;
            // A '(' right after the name makes a function-like macro, so nothing is added.
            // "#define F (x)" has a blank first and gets the body "(x)".
            if (p == name || *p == '(')
                return;
            char* nameEnd = p;
            while (p < end && Char.IsWhiteSpace(*p))
                p++;
            while (end > p && Char.IsWhiteSpace(end[-1]))
                end--;
            ParserElement* element = NewElement(ParserElementType.Define, Current.Start);
            element->basicDefinitionParser.nameParser = mMemory.Range(name, nameEnd);
            // The body is trimmed at both ends and may be empty, as for "#define EMPTY".
            element->defineValue = mMemory.Range(p, end);
            elements.Add((IntPtr) element);
        }

        private void ParseNamespace(List<IntPtr> elements)
        {
            ParserElement* element = NewElement(ParserElementType.Namespace, Current.Start);
            NamespaceParser* parser = mMemory.New<NamespaceParser>();
            parser->basicDefinitionParser.startInScanner = Position();
            mIndex++;
            // An unnamed namespace leaves name unset.
            if (Current.Kind == TokenKind.Identifier)
            {
                parser->name = Range(Current);
                mIndex++;
            }
            if (Is("="))
            {
                // A namespace alias.
                SkipDeclaration();
                // An alias such as "namespace A = B::C;" adds no element.
                return;
            }
            Expect("{");
            List<IntPtr> members = new List<IntPtr>();
            while (!Accept("}"))
            {
                if (Current.Kind == TokenKind.End)
                    throw Error("'}' expected");
                // Namespace members are parsed with no class name, so "X(" inside a namespace is
                // not taken for a constructor unless it is written as "X::X(".
                ParseElement(members, null);
            }
            parser->parserElementList = (ParserElementList*) MakeList(members);
            element->namespaceParser = parser;
            elements.Add((IntPtr) element);
        }

        private void ParseUsing(List<IntPtr> elements)
        {
            ParserElement* element = NewElement(ParserElementType.Using, Current.Start);
            UsingParser* parser = mMemory.New<UsingParser>();
            mIndex++;
            // For "using namespace std;" the flag is 1. For "using A::B;" it is 0, with qualifier
            // "A" and name "B".
            parser->isUsingNamespace = Accept("namespace") ? 1 : 0;
            char* start = Current.Start;
            StringRange* qualifier;
            Token name = ParseQualifiedName(out qualifier);
            parser->usingTypeName = qualifier;
            parser->usingTypeParser = mMemory.New<BasicDefinitionParser>();
            parser->usingTypeParser->nameParser = Range(name);
            // The position is that of the name, after any "namespace" keyword.
            parser->usingTypeParser->startInScanner = mMemory.Position(start);
            Expect(";");
            element->usingParser = parser;
            elements.Add((IntPtr) element);
        }

        /// <summary>
        /// "A::B::C" or "::C": returns the last name, and its qualifier ("A::B", "::") or null.
        /// </summary>
        private Token ParseQualifiedName(out StringRange* qualifier)
        {
            char* start = Current.Start;
            char* qualifierEnd = null;
            // A leading "::" names the global scope, giving the qualifier "::".
            if (Accept("::"))
                qualifierEnd = start + 2;
            while (true)
            {
                if (Current.Kind != TokenKind.Identifier)
                    throw Error("Name expected");
                Token name = Current;
                mIndex++;
                // The name ends when "::" is not followed by an identifier. So "A::~A" stops at A,
                // which ParseDeclaratorName handles through its own loop.
                if (!Is("::") || Peek(1).Kind != TokenKind.Identifier)
                {
                    // For "A::B::C", qualifierEnd is after B, so the qualifier is "A::B" and C is
                    // returned. A plain "C" gives a null qualifier.
                    qualifier = qualifierEnd == null ? null : mMemory.Range(Qualifier(start, qualifierEnd));
                    return name;
                }
                qualifierEnd = name.End;
                mIndex++;
            }
        }

        /// <summary>
        /// The qualifier text without blanks: "A :: B" gives "A::B"; a lone "::" is kept.
        /// </summary>
        private static string Qualifier(char* start, char* end)
        {
            // Blanks and tabs are removed; this also makes the full base name in ParseInheritance.
            return new string(start, 0, (int) (end - start)).Replace(" ", String.Empty).Replace("\t", String.Empty);
        }

        #endregion

        #region Declarations

        /// <summary>
        /// A declaration: specifiers, then declarators separated by ',', ending with ';' or a
        /// function body. Variables sharing the specifiers go into one element; each function
        /// and function pointer gets its own.
        /// </summary>
        private void ParseDeclaration(List<IntPtr> elements, string className, bool singleFunction)
        {
            char* start = Current.Start;
            // Specifiers come first. A struct body inside them runs nested declarations, which
            // also set mElements.
            Specifiers specifiers = ParseSpecifiers(elements, className, false);
            // Set only after ParseSpecifiers, so the value left by any nested declaration in a
            // struct body is replaced. ParseParameter then adds forward declarations to this
            // declaration's list.
            mElements = elements;
            ParserElement* variables = null;
            List<IntPtr> names = new List<IntPtr>();
            if (specifiers.AnonymousType != null)
            {
                // In "struct { int x; } a, b;" the names a and b attach to the unnamed struct
                // element itself instead of to a new Variable element.
                variables = specifiers.AnonymousType;
            }

            // A declaration with no declarators, such as "struct A { };", ends here.
            if (!Accept(";"))
            {
                while (true)
                {
                    Declarator declarator = ParseDeclarator(false);
                    // A declarator is a function or a function pointer when it or its inner
                    // declarator has parameters, as in "int f(int)" or "int (*fp)(int)".
                    if (declarator.HasParameters || (declarator.Inner != null && declarator.Inner.HasParameters))
                    {
                        if (specifiers.Type == null && specifiers.AnonymousType != null)
                            throw Error("Unnamed type not allowed here");
                        bool hasBody = SkipFunctionTail();
                        elements.Add((IntPtr) MakeFunctionElement(specifiers, declarator, start));
                        // A function body ends the whole declaration without a ';'.
                        if (hasBody || singleFunction && (Current.Kind == TokenKind.End || Is(";")))
                            break;
                    }
                    else
                    {
                        // The Variable element is created at the first plain declarator and shared
                        // by later ones. "int a, *b, c[3];" gives one element with three names,
                        // while a function in the same list gets its own element.
                        if (variables == null)
                        {
                            if (specifiers.Type == null)
                                throw Error("Type expected");
                            variables = NewElement(ParserElementType.Variable, start);
                            SetSpecifiers(variables, specifiers);
                            variables->variableTypeParser = specifiers.Type;
                            elements.Add((IntPtr) variables);
                        }
                        names.Add((IntPtr) MakeVariableName(declarator));
                    }
                    if (Accept(";"))
                        break;
                    // After each declarator, only ',' or ';' may follow.
                    Expect(",");
                }
            }
            if (variables != null)
            {
                variables->variableNameParserList = (VariableNameParserList*) MakeList(names);
            }
        }

        private static void SetSpecifiers(ParserElement* element, Specifiers specifiers)
        {
            // IsInline is not copied here; only MakeFunctionElement records it, on the function's
            // parser.
            element->isTypedef = specifiers.IsTypedef ? 1 : 0;
            element->isConst = specifiers.IsConst ? 1 : 0;
            element->isStatic = specifiers.IsStatic ? 1 : 0;
        }

        /// <summary>
        /// After a function's parameters: qualifiers, "= 0", and a body (with a constructor's
        /// initializer list), which is skipped. True when there was a body.
        /// </summary>
        private bool SkipFunctionTail()
        {
            while (true)
            {
                if (SkipAttribute())
                    continue;
                // Trailing "override" and "throw(...)" may repeat, in any order with attributes.
                if (!Is("override") && !Is("throw"))
                    break;
                mIndex++;
                if (Is("("))
                    SkipGroup();
            }
            if (Accept("="))
            {
                // "= 0" and similar one-token suffixes after '=' are consumed and leave no body.
                mIndex++;
                return false;
            }
            if (Is(":"))
            {
                // A constructor's initializer list, ": a(1), b(2)", is skipped up to the body's
                // '{'; parenthesised initializers are skipped as groups.
                while (!Is("{"))
                {
                    if (Current.Kind == TokenKind.End)
                        throw Error("'{' expected");
                    if (Is("("))
                        SkipGroup();
                    else
                        mIndex++;
                }
            }
            if (!Is("{"))
                return false;
            SkipGroup();
            return true;
        }

        /// <summary>
        /// Reads the specifiers. A struct, class or union written without a body also adds a
        /// forward-declaration element before the declaration's own elements; one with a body is
        /// added as its own element.
        /// </summary>
        private Specifiers ParseSpecifiers(List<IntPtr> elements, string className, bool isParameter)
        {
            Specifiers specifiers = new Specifiers();
            char* typeStart = Current.Start;
            List<string> builtIn = new List<string>();
            while (true)
            {
                // The loop reads identifiers and "::" only. A punctuator such as '*' or '(' ends
                // the specifiers.
                if (Current.Kind != TokenKind.Identifier && !Is("::"))
                    break;
                string text = Text(Current);
                _CallingConvention callingConvention;
                // Flag words are taken in any position, so "int const x" and "const int x" both
                // set IsConst.
                if (text == "typedef")
                    specifiers.IsTypedef = true;
                else if (text == "static")
                    specifiers.IsStatic = true;
                else if (text == "inline" || text == "__inline" || text == "__forceinline")
                    specifiers.IsInline = true;
                else if (text == "const")
                    specifiers.IsConst = true;
                else if (IgnoredWords.Contains(text))
                {
                }
                else if (SkipAttribute())
                {
                    // SkipAttribute has already consumed its tokens, so the shared mIndex++ at
                    // 1615 is skipped.
                    continue;
                }
                else if (IsCallingConvention(Current, out callingConvention))
                    specifiers.CallingConvention = callingConvention;
                else if (specifiers.Type != null || specifiers.AnonymousType != null || text == "operator")
                    break;
                else if (BuiltInTypes.Contains(text))
                {
                    // The type's position is that of its first built-in word, for example
                    // "unsigned" in "const unsigned int".
                    if (builtIn.Count == 0)
                        typeStart = Current.Start;
                    builtIn.Add(text);
                }
                else if (builtIn.Count > 0)
                    break;
                else if (text == "struct" || text == "class" || text == "union" || text == "enum")
                {
                    // ParseTypeDefinition consumes the keyword and everything after it, hence the
                    // continue.
                    ParseTypeDefinition(elements, specifiers, isParameter);
                    continue;
                }
                else if (IsConstructorName(className))
                    break;
                else
                {
                    // UserType reads the whole qualified name, so the loop continues at the token
                    // after it.
                    specifiers.Type = UserType(Current.Start);
                    continue;
                }
                mIndex++;
            }
            if (builtIn.Count > 0)
            {
                specifiers.Type = BuiltInType(builtIn, typeStart);
            }
            if (specifiers.Type != null)
            {
                // The type carries the const flag wherever const was written among the specifiers.
                specifiers.Type->isConst = specifiers.IsConst ? 1 : 0;
            }
            return specifiers;
        }

        /// <summary>
        /// A name followed by '(' that is the class's own name, or the last two parts of a
        /// qualified name being equal ("A::A("), or a destructor.
        /// </summary>
        private bool IsConstructorName(string className)
        {
            // At this point a '~' can only start a destructor.
            if (Is("~"))
                return true;
            int i = 0;
            string previous = null;
            if (Is("::"))
                i++;
            while (true)
            {
                Token name = Peek(i);
                if (name.Kind != TokenKind.Identifier)
                    return false;
                if (Is(i + 1, "("))
                    return Text(name) == className || Text(name) == previous;
                if (!Is(i + 1, "::"))
                    return false;
                // "A::~A" is a destructor, whatever the class name.
                if (Is(i + 2, "~"))
                    return true;
                previous = Text(name);
                i += 2;
            }
        }

        private VariableTypeParser* UserType(char* start)
        {
            StringRange* qualifier;
            Token name = ParseQualifiedName(out qualifier);
            // A '<' after the name means a template argument list, which is rejected.
            if (Is("<"))
                throw Error("Templates are not supported");
            VariableTypeParser* type = mMemory.New<VariableTypeParser>();
            type->basicDefinitionParser.startInScanner = mMemory.Position(start);
            type->nameParser = Range(name);
            type->TypeName = type->nameParser;
            type->TypeQualifier = qualifier;
            type->UserType = true;
            // Names that are no standard type must have been declared before.
            type->isNotStandardType = StandardTypeCollection.IsStandardType(Text(name)) ? 0 : 1;
            return type;
        }

        /// <summary>
        /// "unsigned long int" and the like: nameParser gets the StandardTypes spelling, TypeName
        /// the normalized whole.
        /// </summary>
        private VariableTypeParser* BuiltInType(List<string> words, char* start)
        {
            VariableTypeParser* type = mMemory.New<VariableTypeParser>();
            type->basicDefinitionParser.startInScanner = mMemory.Position(start);
            bool isUnsigned = words.Contains("unsigned");
            int longCount = words.FindAll(word => word == "long").Count;
            // The first word that is not a size or sign modifier, such as char, float, double or
            // __int64. It is null when only modifiers were written.
            string name = words.Find(word => word != "signed" && word != "unsigned" && word != "short" && word != "long" && word != "int");
            // Traced through: "long double" gives name "double" with isLong 1 and TypeName "long
            // double". "long long" gives "__int64" with LongLong and TypeName "long". "unsigned"
            // gives "int" with TypeName "unsigned int". "short int" gives "short".
            if (name == "double")
                type->isLong = longCount > 0 ? 1 : 0;
            else if (name == null && longCount > 1)
            {
                name = "__int64";
                type->LongLong = true;
            }
            else if (name == null)
                name = longCount > 0 ? "long" : words.Contains("short") ? "short" : "int";
            string typeName = type->LongLong ? "long" : type->isLong != 0 ? "long double" : name;
            type->nameParser = mMemory.Range(name);
            // The sign is kept only in TypeName, so "unsigned long long" has nameParser "__int64"
            // and TypeName "unsigned long".
            type->TypeName = mMemory.Range(isUnsigned ? "unsigned " + typeName : typeName);
            type->Unsigned = isUnsigned;
            // The loader reads isUnsigned with bound 0 as the unsigned flag.
            type->isUnsigned = isUnsigned ? 1 : 0;
            return type;
        }

        /// <summary>
        /// struct, class, union or enum, with or without a body. A named type becomes the
        /// declaration's type by name; an unnamed one is the declaration's element itself.
        /// </summary>
        private void ParseTypeDefinition(List<IntPtr> elements, Specifiers specifiers, bool isParameter)
        {
            char* start = Current.Start;
            string keyword = Text(Current);
            mIndex++;
            // Attributes may stand between the keyword and the name, as in "struct
            // __declspec(align(8)) S".
            while (SkipAttribute())
            {
            }
            Token name = default(Token);
            bool isNamed = Current.Kind == TokenKind.Identifier;
            if (isNamed)
            {
                // UserType consumes a name that may be qualified. The last token it consumed is
                // the final name part, which names the element.
                specifiers.Type = UserType(Current.Start);
                name = mTokens[mIndex - 1];
            }
            if (keyword == "enum" && Is(":"))
            {
                // The underlying type of "enum E : int {" is skipped up to the body.
                while (!Is("{") && !Is(";") && Current.Kind != TokenKind.End)
                    mIndex++;
            }
            // A ':' after struct, class or union starts a base list, which means a body follows.
            bool hasBody = Is("{") || (Is(":") && keyword != "enum");
            if (!isNamed && !hasBody)
                throw Error("Name expected");
            if (hasBody && isParameter)
                throw Error("Type definition not allowed here");
            // "enum E e;" only names the type and adds no element; struct, class and union still
            // add a forward declaration.
            if (!hasBody && keyword == "enum")
                return;

            ParserElementType type = keyword == "union" ? ParserElementType.Union : keyword == "enum" ? ParserElementType.Enum : ParserElementType.ClassOrStruct;
            ParserElement* element = NewElement(type, start);
            BasicDefinitionParser basic;
            basic.nameParser = isNamed ? Range(name) : null;
            // basic is copied by value into the element and the type parser, so both keep the same
            // name and position.
            basic.startInScanner = element->basicDefinitionParser.startInScanner;
            element->basicDefinitionParser = basic;
            if (type == ParserElementType.Enum)
            {
                element->enumParser = ParseEnumBody(basic);
            }
            else if (type == ParserElementType.Union)
            {
                UnionParser* parser = mMemory.New<UnionParser>();
                parser->basicDefinitionParser = basic;
                parser->isForwardDeclaration = hasBody ? 0 : 1;
                // A union without a body is marked both as a forward declaration and as contained.
                parser->detail.isContained = hasBody ? 0 : 1;
                // A union body cannot hold access labels; ParseBody returns a list only when one
                // appears.
                if (hasBody && ParseBody(null, out parser->parserElement) != null)
                    throw Error("Access labels are not allowed in a union");
                element->unionParser = parser;
            }
            else
            {
                ClassAndStructSectionParser* parser = mMemory.New<ClassAndStructSectionParser>();
                parser->basicDefinitionParser = basic;
                parser->isClass = keyword == "class" ? 1 : 0;
                parser->isForwardDeclaration = hasBody ? 0 : 1;
                if (hasBody)
                {
                    if (Accept(":"))
                        parser->inheritance = ParseInheritance(parser->isClass != 0);
                    // Only a named type passes its name, so its constructors are recognized in the
                    // body.
                    parser->parserElementList = ParseBody(isNamed ? Text(name) : null, out parser->declarationList);
                }
                element->classAndStructSectionParser = parser;
            }
            // The type element is added before the declaration's variables. So "struct A { } a;"
            // gives the struct first, then a Variable of type A.
            elements.Add((IntPtr) element);
            if (!isNamed)
            {
                // For an unnamed type, flags such as typedef go on the type's own element.
                // "typedef struct { } S;" makes the struct element the typedef, with S as its
                // name.
                SetSpecifiers(element, specifiers);
                specifiers.AnonymousType = element;
            }
        }

        /// <summary>
        /// "{ members }": the members before the first access label go to declarationList,
        /// the rest to the returned list.
        /// </summary>
        private ParserElementList* ParseBody(string className, out ParserElementList* declarationList)
        {
            Expect("{");
            List<IntPtr> before = new List<IntPtr>();
            List<IntPtr> members = before;
            while (!Accept("}"))
            {
                if (Current.Kind == TokenKind.End)
                    throw Error("'}' expected");
                // The list switches once, before the first label is parsed, so the label itself
                // begins the second list. "class A { int x; public: int y; }" gives [x] and
                // [public:, y].
                if (members == before && IsAccess() && Is(1, ":"))
                    members = new List<IntPtr>();
                ParseElement(members, className);
            }
            declarationList = (ParserElementList*) MakeList(before);
            // A body without access labels returns null, and all members are in declarationList.
            return members == before ? null : (ParserElementList*) MakeList(members);
        }

        private InheritanceParserList* ParseInheritance(bool isClass)
        {
            List<IntPtr> bases = new List<IntPtr>();
            do
            {
                InheritanceParser* parser = mMemory.New<InheritanceParser>();
                // Bases default to private in a class and to public in a struct or union, as in
                // C++.
                parser->accessType = (int) (isClass ? AccessTypes.Private : AccessTypes.Public);
                // "virtual" and the access word may come in either order; the last access word
                // wins.
                while (Is("virtual") || IsAccess())
                {
                    if (IsAccess())
                        parser->accessType = (int) (Is("public") ? AccessTypes.Public : Is("protected") ? AccessTypes.Protected : AccessTypes.Private);
                    mIndex++;
                }
                char* start = Current.Start;
                parser->basicDefinitionParser.startInScanner = Position();
                StringRange* qualifier;
                ParseQualifiedName(out qualifier);
                // The full qualified base name is stored, so "ns :: Base" becomes "ns::Base".
                parser->basicDefinitionParser.nameParser = mMemory.Range(Qualifier(start, Peek(-1).End));
                bases.Add((IntPtr) parser);
            }
            while (Accept(","));
            return (InheritanceParserList*) MakeList(bases);
        }

        private EnumParser* ParseEnumBody(BasicDefinitionParser basic)
        {
            EnumParser* parser = mMemory.New<EnumParser>();
            parser->basicDefinitionParser = basic;
            Expect("{");
            List<IntPtr> values = new List<IntPtr>();
            while (!Accept("}"))
            {
                EnumValueParser* value = mMemory.New<EnumValueParser>();
                value->basicDefinitionParser.startInScanner = Position();
                if (Current.Kind != TokenKind.Identifier)
                    throw Error("Enum value name expected");
                value->name = Range(Current);
                value->basicDefinitionParser.nameParser = value->name;
                mIndex++;
                // The value is kept as text up to ',' or '}'; with no '=', value stays unset.
                if (Accept("="))
                    value->value = SkipExpression(",", "}");
                values.Add((IntPtr) value);
                // After a value, a ',' is required unless '}' follows, so "{ A, B, }" with a
                // trailing comma is accepted.
                if (!Is("}"))
                    Expect(",");
            }
            parser->values = (EnumValueParserList*) MakeList(values);
            return parser;
        }

        #endregion

        #region Declarators

        /// <summary>
        /// Pointer marks, then a name or a parenthesized declarator, then array bounds and
        /// parameters. Parameters and casts may leave the name out.
        /// </summary>
        private Declarator ParseDeclarator(bool isAbstract)
        {
            Declarator declarator = new Declarator();
            declarator.Start = Current.Start;
            while (true)
            {
                _CallingConvention callingConvention;
                // Marks, const, calling conventions, attributes and ignored words may be mixed
                // before the name; "* __stdcall *" collects "**".
                if (Is("*") || Is("&"))
                    declarator.Marks += Text(Current);
                else if (Is("const"))
                    declarator.IsConstPointer |= declarator.Marks.Length > 0;
                else if (IsCallingConvention(Current, out callingConvention))
                    declarator.CallingConvention = callingConvention;
                else if (SkipAttribute())
                    continue;
                else if (!IgnoredWords.Contains(Text(Current)) || Current.Kind != TokenKind.Identifier)
                    break;
                mIndex++;
            }

            _CallingConvention innerConvention;
            // A '(' holds a nested declarator only when '*', '&', '(', __declspec or a calling
            // convention follows it, as in "(*fp)" or "(__stdcall *fp)". Otherwise, as in
            // "f(int)", it opens the parameters.
            if (Is("(") && (Is(1, "*") || Is(1, "&") || Is(1, "(") || Is(1, "__declspec") || IsCallingConvention(Peek(1), out innerConvention)))
            {
                mIndex++;
                declarator.Inner = ParseDeclarator(isAbstract);
                Expect(")");
            }
            else if (Current.Kind == TokenKind.Identifier || Is("::") || Is("~"))
            {
                ParseDeclaratorName(declarator);
            }
            else if (!isAbstract && !Is(":"))
            {
                throw Error("Name expected");
            }

            declarator.AfterName = Current.Start;
            // Array bounds are skipped here; their text stays reachable through AfterName.
            while (Is("["))
                SkipGroup();
            if (Is("("))
            {
                declarator.Parameters = ParseParameters();
                declarator.HasParameters = true;
                // Qualifiers after the parameters, as in "int get() const", belong to the function
                // itself.
                while (Is("const") || Current.Kind == TokenKind.Identifier && IgnoredWords.Contains(Text(Current)))
                {
                    declarator.IsConst |= Is("const");
                    declarator.IsVolatile |= Is("volatile");
                    mIndex++;
                }
            }
            return declarator;
        }

        /// <summary>
        /// "name", "A::B::name", "~A", "A::~A" or "operator ...".
        /// </summary>
        private void ParseDeclaratorName(Declarator declarator)
        {
            char* start = Current.Start;
            char* qualifierEnd = null;
            if (Accept("::"))
                qualifierEnd = start + 2;
            // Each "name ::" is taken into the qualifier while an identifier or '~' follows.
            // "A::B::f" gives qualifier "A::B", and "A::~A" gives qualifier "A" and a destructor.
            while (Current.Kind == TokenKind.Identifier && Is(1, "::") && (Peek(2).Kind == TokenKind.Identifier || Is(2, "~")))
            {
                qualifierEnd = Current.End;
                mIndex += 2;
            }
            if (qualifierEnd != null)
                declarator.Qualifier = mMemory.Range(Qualifier(start, qualifierEnd));
            declarator.IsDestructor = Accept("~");
            if (Current.Kind != TokenKind.Identifier)
                throw Error("Name expected");
            declarator.Name = Range(Current);
            // The name token of an operator is "operator" itself; the rest of the operator is
            // skipped.
            declarator.IsOperator = Is("operator");
            mIndex++;
            if (declarator.IsOperator)
            {
                // operator(), operator new[], operator int ... up to the parameters.
                if (Is("("))
                    mIndex += 2;
                while (!Is("(") && Current.Kind != TokenKind.End)
                    mIndex++;
            }
        }

        private FunctionParameterParserList* ParseParameters()
        {
            Expect("(");
            List<IntPtr> parameters = new List<IntPtr>();
            // "(void)" means no parameters and gives a null list, the same as "()".
            if (Is("void") && Is(1, ")"))
                mIndex++;
            if (!Accept(")"))
            {
                do
                {
                    // "..." adds no parameter, so "(const char *, ...)" gives one.
                    if (!Accept("..."))
                        parameters.Add((IntPtr) ParseParameter());
                }
                while (Accept(","));
                Expect(")");
            }
            return (FunctionParameterParserList*) MakeList(parameters);
        }

        private FunctionParameterParser* ParseParameter()
        {
            char* start = Current.Start;
            // Forward declarations from parameter types such as "struct S *" go into the enclosing
            // declaration's list. className is null, so no parameter is taken for a constructor.
            Specifiers specifiers = ParseSpecifiers(mElements, null, true);
            if (specifiers.Type == null)
                throw Error("Parameter type expected");
            Declarator declarator = ParseDeclarator(true);
            FunctionParameterParser* parameter;
            // A parameter like "int (*cb)(int)" becomes a function pointer; the others are
            // flattened so "(*p)[4]" reads as one name.
            if (declarator.Inner != null && declarator.HasParameters)
            {
                parameter = mMemory.New<FunctionParameterParser>();
                parameter->functionPointerParser = MakeFunctionPointer(specifiers, declarator, start);
                parameter->name = parameter->functionPointerParser->nameParser;
                parameter->variableTypeParser = specifiers.Type;
                parameter->firstInnerStartInScanner = mMemory.Position(declarator.AfterName);
            }
            else
            {
                parameter = MakeParameter(specifiers, Flatten(declarator));
            }
            parameter->basicDefinitionParser.startInScanner = mMemory.Position(start);
            parameter->isConst = specifiers.IsConst ? 1 : 0;
            if (Accept("="))
                parameter->defaultValue = SkipExpression(",", ")");
            return parameter;
        }

        /// <summary>
        /// "(*name)[4]" and "(name)": the marks inside and outside together, the name inside,
        /// and the array bounds after the parentheses.
        /// </summary>
        private static Declarator Flatten(Declarator declarator)
        {
            // For "(a[2])", the inner AfterName is at '[' and is used. For "(*p)[4]", the inner
            // AfterName is at ')' and the outer one, at "[4]", is kept. Nested parentheses such as
            // "((x))" repeat the loop; an inner declarator with parameters stops it.
            while (declarator.Inner != null && !declarator.Inner.HasParameters)
            {
                Declarator inner = declarator.Inner;
                declarator.Marks += inner.Marks;
                declarator.IsConstPointer |= inner.IsConstPointer;
                declarator.Name = inner.Name;
                if (*inner.AfterName == '[')
                    declarator.AfterName = inner.AfterName;
                declarator.Inner = inner.Inner;
                declarator.HasOuterParentheses = true;
            }
            return declarator;
        }

        private VariablePointerOrReferenceParserList* Marks(Declarator declarator)
        {
            // No marks give null, not an empty list.
            if (declarator.Marks.Length == 0)
                return null;
            VariablePointerOrReferenceParserList* marks = mMemory.New<VariablePointerOrReferenceParserList>();
            marks->marks = mMemory.Range(declarator.Marks);
            marks->IsConst = declarator.IsConstPointer;
            return marks;
        }

        /// <summary>
        /// A parameter, or a return type (isOut set, no name).
        /// </summary>
        private FunctionParameterParser* MakeParameter(Specifiers specifiers, Declarator declarator)
        {
            FunctionParameterParser* parameter = mMemory.New<FunctionParameterParser>();
            // Positions come from the declarator, so a return type built by MakeReturnType starts
            // where its marks do.
            parameter->basicDefinitionParser.startInScanner = mMemory.Position(declarator.Start);
            parameter->variableTypeParser = specifiers.Type;
            parameter->name = declarator.Name;
            parameter->isConst = specifiers.IsConst ? 1 : 0;
            parameter->pointersAndReferences = Marks(declarator);
            parameter->hasOuterParentheses = declarator.HasOuterParentheses ? 1 : 0;
            parameter->firstInnerStartInScanner = mMemory.Position(declarator.AfterName);
            return parameter;
        }

        private FunctionParameterParser* MakeReturnType(Specifiers specifiers, Declarator declarator)
        {
            Declarator returnDeclarator = new Declarator();
            returnDeclarator.Start = declarator.Start;
            // The outer marks belong to the return type. "char *f()" returns char*, and in "int*
            // (*fp)(int)" the '*' before the parentheses makes the pointer's return type int*.
            returnDeclarator.Marks = declarator.Marks;
            returnDeclarator.IsConstPointer = declarator.IsConstPointer;
            // AfterName is the declarator's start, so no array bounds are read for the return
            // type.
            returnDeclarator.AfterName = declarator.Start;
            FunctionParameterParser* returnType = MakeParameter(specifiers, returnDeclarator);
            returnType->isOut = 1;
            return returnType;
        }

        private VariableNameParser* MakeVariableName(Declarator declarator)
        {
            declarator = Flatten(declarator);
            VariableNameParser* name = mMemory.New<VariableNameParser>();
            name->basicDefinitionParser.startInScanner = mMemory.Position(declarator.Start);
            name->basicDefinitionParser.nameParser = declarator.Name;
            // The inner definition is a copy with the same name and position.
            name->innerBasicDefinitionParser = name->basicDefinitionParser;
            name->isConstPointer = declarator.IsConstPointer ? 1 : 0;
            name->pointersAndReferences = Marks(declarator);
            name->hasOuterParentheses = declarator.HasOuterParentheses ? 1 : 0;
            name->firstInnerStartInScanner = mMemory.Position(declarator.AfterName);
            // A bit field width is read before any initializer, so "int a : 3" stores "3".
            if (Accept(":"))
                name->bitfield = SkipExpression(",", ";", "=");
            if (Accept("="))
                name->assignment = SkipExpression(",", ";");
            return name;
        }

        /// <summary>
        /// "ret (conv *name[dims])(parameters)", or "ret (conv *(conv *name)(parameters))(returned
        /// pointer's parameters)" for a pointer to a function returning a function pointer.
        /// </summary>
        private FunctionPointerParser* MakeFunctionPointer(Specifiers specifiers, Declarator declarator, char* start)
        {
            Declarator inner = declarator.Inner;
            FunctionPointerParser* parser = mMemory.New<FunctionPointerParser>();
            parser->basicDefinitionParser.startInScanner = mMemory.Position(start);
            parser->returnType = MakeReturnType(specifiers, declarator);
            parser->isConst = specifiers.IsConst ? 1 : 0;
            parser->callingConvention = Convention(specifiers, declarator, inner);
            // Shape 1: in "int (__stdcall *fp[2])(int)", inner "*fp[2]" has no parameters, so the
            // parameters are "(int)". Shape 2: in "int (*(*get)(char))(double)", inner
            // "*(*get)(char)" has "(char)" as the parameters and "(double)" as the returned
            // pointer's parameters.
            if (inner.HasParameters)
            {
                parser->isFunctionPointer = 1;
                parser->paraFunctionPointerParameter = declarator.Parameters;
                parser->parameters = inner.Parameters;
                inner = inner.Inner;
                // A function returning a function pointer has no further inner declarator. It is
                // an error here, which only parameters can reach, because MakeFunctionElement
                // handles that shape itself.
                if (inner == null)
                    throw Error("Function pointer expected");
            }
            else
            {
                parser->parameters = declarator.Parameters;
            }
            inner = Flatten(inner);
            // The name, marks and bound position come from the innermost declarator after
            // flattening, for example fp and "*" with bounds "[2]".
            parser->basicDefinitionParser.nameParser = inner.Name;
            parser->nameParser = inner.Name;
            parser->pointersAndReferences = Marks(inner);
            parser->firstInnerStartInScanner = mMemory.Position(inner.AfterName);
            return parser;
        }

        private static _CallingConvention Convention(Specifiers specifiers, Declarator declarator, Declarator inner)
        {
            // The innermost convention wins. In "void (__stdcall *fp)()" the inner one is used,
            // even when another convention is written among the specifiers.
            if (inner != null && inner.CallingConvention != _CallingConvention.__C)
                return inner.CallingConvention;
            if (declarator.CallingConvention != _CallingConvention.__C)
                return declarator.CallingConvention;
            return specifiers.CallingConvention;
        }

        /// <summary>
        /// A function, a function returning a function pointer, or a function pointer.
        /// </summary>
        private ParserElement* MakeFunctionElement(Specifiers specifiers, Declarator declarator, char* start)
        {
            ParserElement* element;
            Declarator inner = declarator.Inner;
            // A nested declarator means a function pointer, unless it is a named function with
            // parameters and no further nesting. In that case, as in "int (*f(char))(double)", f
            // is a function returning a function pointer.
            if (inner != null && !(inner.Inner == null && inner.HasParameters))
            {
                element = NewElement(ParserElementType.FunctionPointer, start);
                element->functionPointerParser = MakeFunctionPointer(specifiers, declarator, start);
                SetSpecifiers(element, specifiers);
                return element;
            }

            element = NewElement(ParserElementType.Function, start);
            SetSpecifiers(element, specifiers);
            FunctionDeclarationParser* parser = mMemory.New<FunctionDeclarationParser>();
            // For a function returning a function pointer, the name, qualifier, parameters and
            // const flags come from the inner declarator.
            Declarator named = inner ?? declarator;
            parser->basicDefinitionParser.nameParser = named.Name;
            parser->basicDefinitionParser.startInScanner = mMemory.Position(start);
            parser->typeName = named.Qualifier;
            parser->callingConvention = Convention(specifiers, declarator, inner);
            parser->isConst = named.IsConst ? 1 : 0;
            parser->isVolatile = named.IsVolatile ? 1 : 0;
            parser->isStatic = specifiers.IsStatic ? 1 : 0;
            // A function defined with a body counts as inline: after SkipFunctionTail, the
            // previous token is the body's closing '}'.
            parser->isInline = specifiers.IsInline || Peek(-1).Kind == TokenKind.Punctuator && Is(Peek(-1), "}") ? 1 : 0;
            parser->isDestructor = named.IsDestructor ? 1 : 0;
            // No type and no destructor means a constructor.
            parser->isConstructor = specifiers.Type == null && !named.IsDestructor ? 1 : 0;
            parser->isOperator = named.IsOperator ? 1 : 0;
            parser->parameters = named.Parameters;
            if (specifiers.Type == null)
            {
                // Constructors and destructors return void.
                specifiers.Type = BuiltInType(new List<string> { "void" }, start);
            }
            // Built after the void default, so constructors and destructors get a void return type
            // that carries the declarator's marks.
            parser->returnType = MakeReturnType(specifiers, declarator);
            // The outer parameters belong to the returned function pointer, "(double)" in "int
            // (*f(char))(double)".
            if (inner != null && declarator.HasParameters)
            {
                parser->isFunctionPointer = 1;
                parser->paraFunctionPointerParameter = declarator.Parameters;
            }
            element->functionDeclarationParser = parser;
            return element;
        }

        #endregion
    }
}
