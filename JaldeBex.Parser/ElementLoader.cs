/*
 * Converts the pointer-based parse results from CppParser into model objects (functions, function
 * pointers, typedefs, variables, namespaces, enum values, unions, using directives and packing
 * settings) and registers them both in a Scope and in the shared TypeBuilder. Each builder reads
 * the raw parser fields and resolves types through GetType, which creates standard types the first
 * time they are seen. It then constructs the model object and adds it to the builder's lookup
 * tables and to the scope that owns it. The TypeBuilder is the state these methods share: its
 * type, function and symbol tables, its delegate names and its packing stack.
 * PostProcessForwardDeclares can only replace a forward declaration whose full definition is
 * already registered, so it depends on the loading done before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using JaldeBex.General;

namespace JaldeBex.Parser
{
    /// <summary>
    /// This class is responsible for loading the elements from the file to the TypeBuilder. 
    /// </summary>
    internal static partial class ElementLoader
    {
        /// <summary>
        /// Builds one function model from a parsed declaration. Constructors and destructors get
        /// fixed names, the calling convention is mapped to the .NET enum, and the return type is
        /// added after the parameters as an unnamed Return parameter, which Function keeps as
        /// its ReturnType.
        /// </summary>
        private static unsafe IFunction LoadFunction(CppParser.FunctionDeclarationParser* parser, Scope scope, TypeBuilder typeBuilder, bool returnTypeConst)
        {
            // Constructors and destructors share the fixed names set below, so FunctionName-based
            // lookups in AddFunction group them by name within their parent whatever the class is
            // called.
            string functionName;
            CallingConvention callingConvention;
            if (parser->isConstructor != 0)
            {
                functionName = "__ctor";
            }
            else if (parser->isDestructor != 0)
            {
                functionName = "__dtor";
            }
            else
            {
                functionName = StringHelpers.GetString(parser->basicDefinitionParser.nameParser);
            }

            // __CDECL and __C both map to Cdecl. Every value not listed, including any unexpected
            // one, falls back to Winapi, which .NET treats as the platform's default convention.
            switch (parser->callingConvention)
            {
                case CppParser._CallingConvention.__CDECL:
                    callingConvention = CallingConvention.Cdecl;
                    break;
                case CppParser._CallingConvention.__STDCALL:
                    callingConvention = CallingConvention.StdCall;
                    break;
                case CppParser._CallingConvention.__C:
                    callingConvention = CallingConvention.Cdecl;
                    break;
                case CppParser._CallingConvention.__FASTCALL:
                    callingConvention = CallingConvention.FastCall;
                    break;
                case CppParser._CallingConvention.__THISCALL:
                    callingConvention = CallingConvention.ThisCall;
                    break;
                default:
                    callingConvention = CallingConvention.Winapi;
                    break;
            }
            // The scanner position where the declaration starts is kept as an IntPtr, which is
            // also the form ParserException takes for locations.
            IntPtr startPos = new IntPtr(*parser->basicDefinitionParser.startInScanner);
            // The parent is the scope's owner, or null when no scope is passed.
            Function function = new Function(scope != null ? scope.Parent : null, functionName, parser->isConst != 0, parser->isVolatile != 0,
                parser->isStatic != 0, parser->isInline != 0, parser->isConstructor != 0, parser->isDestructor != 0, parser->isOperator != 0,
                                      callingConvention, startPos);
            // Functions flagged with isOperator get neither parameters nor a return value. They keep
            // only the flags passed to the constructor above.
            if (parser->isOperator == 0)
            {
                // Parameters are added before the return value, which Function keeps apart as
                // its ReturnType.
                AddFunctionParameters(parser->parameters, scope, function, typeBuilder);
                // When the declared function returns a function pointer, the return type cannot be
                // read directly from returnType. A separate FunctionPointer typedef is built from
                // returnType and paraFunctionPointerParameter instead. The mapping below reads the
                // same field as the one above, so the pointer gets the function's own convention.
                if (parser->isFunctionPointer != 0)
                {
                    switch (parser->callingConvention)
                    {
                        case CppParser._CallingConvention.__CDECL:
                            callingConvention = CallingConvention.Cdecl;
                            break;
                        case CppParser._CallingConvention.__STDCALL:
                            callingConvention = CallingConvention.StdCall;
                            break;
                        case CppParser._CallingConvention.__C:
                            callingConvention = CallingConvention.Cdecl;
                            break;
                        case CppParser._CallingConvention.__FASTCALL:
                            callingConvention = CallingConvention.FastCall;
                            break;
                        case CppParser._CallingConvention.__THISCALL:
                            callingConvention = CallingConvention.ThisCall;
                            break;
                        default:
                            callingConvention = CallingConvention.Winapi;
                            break;
                    }
                    // CreateFunctionPointerReturnType derives a new delegate name from
                    // functionName and registers a "*" typedef for it, then returns a Type over
                    // that typedef.
                    IType returnType = CreateFunctionPointerReturnType(functionName, parser->returnType, parser->paraFunctionPointerParameter, callingConvention, scope, typeBuilder, *parser->basicDefinitionParser.startInScanner);
                    // The return type is stored as a parameter with an empty name, Return direction
                    // and no default value.
                    AddFunctionParameter(returnType, function, String.Empty, ParameterDirection.Return, false, false, String.Empty, String.Empty, null, typeBuilder, *parser->basicDefinitionParser.startInScanner);
                }
                else
                {
                    // Here the return type goes through the ordinary parameter path with index 0.
                    // Its name, direction and constness therefore come from the returnType
                    // parser's own fields, with returnTypeConst added. If it has no name it is
                    // called "parameter0".
                    AddFunctionParameter(parser->returnType, 0, returnTypeConst, scope, function, typeBuilder);
                }
            }

            return function;
        }

        /// <summary>
        /// Entry point for a function whose name is qualified. The qualifier is resolved to the
        /// scope the function belongs to: first as a namespace, then as a class, struct or union.
        /// If neither matches, a ParserException is thrown at the declaration's start. The resolved
        /// scope's owner becomes the function's parent.
        /// </summary>
        public static unsafe IFunction LoadFunction(CppParser.FunctionDeclarationParser* parser, TypeBuilder typeBuilder, AccessTypes accessType)
        {
            Scope classStructScope = null;

            string name = NamespaceNavigator.GetNamespace(parser->typeName);
            // The TypeName gets an empty string as its first part, and the qualifier from
            // GetNamespace as its name.
            TypeName typeName = new TypeName(String.Empty, name);
            Namespace qualifierNamespace = typeBuilder.FindNamespace(typeName);
            if (qualifierNamespace == null)
            {
                // The false argument keeps typedefs unreduced. A match that is not a
                // ClassStructBase becomes null here and leads to the exception below.
                ClassStructBase csb = typeBuilder.FindType(typeName, false) as ClassStructBase;
                if (csb != null)
                {
                    classStructScope = csb.GetScope();
                }
                else
                {
                    throw new ParserException(String.Format("Couldn't find definition for namespace {0}", name), (IntPtr)(*parser->basicDefinitionParser.startInScanner));
                }
            }
            else
            {
                classStructScope = qualifierNamespace.InnerScope;
            }
          
            // This path always passes false for returnTypeConst.
            return LoadFunction(parser, classStructScope, typeBuilder, false);
        }

        /// <summary>
        /// Walks the scope tree depth first through namespaces, classes, structs and unions. Each
        /// forward-declared class, struct or union is replaced before its own members are visited,
        /// so nested types at any depth are reached. Replacement only succeeds for definitions the
        /// TypeBuilder already holds.
        /// </summary>
        public static void PostProcessForwardDeclares(IScope scope, TypeBuilder typeBuilder)
        {
            foreach (INamespace nameSpace in scope.Namespaces)
            {
                PostProcessForwardDeclares(nameSpace.Members, typeBuilder);
            }

            foreach (IClass c in scope.Classes)
            {
                if (c.IsForwardDeclaration)
                {
                    ReplaceForwardDeclaration(c, typeBuilder);
                }
                PostProcessForwardDeclares(c.Members, typeBuilder);
            }

            foreach (IStruct s in scope.Structs)
            {
                if (s.IsForwardDeclaration)
                {
                    ReplaceForwardDeclaration(s, typeBuilder);
                }
                PostProcessForwardDeclares(s.Members, typeBuilder);
            }

            foreach (IUnion u in scope.Unions)
            {
                if (u.IsForwardDeclaration)
                {
                    ReplaceForwardDeclaration(u, typeBuilder);
                }
                PostProcessForwardDeclares(u.Members, typeBuilder);
            }
        }

        /// <summary>
        /// Variables whose type is an anonymous inline type (anonymousStartInScanner set) are
        /// skipped here. Otherwise the type is resolved with typedefs reduced, relative to the
        /// scope's owner.
        /// </summary>
        private static unsafe void AddVariables(bool isConst, CppParser.VariableTypeParser* variableType, CppParser.VariableNameParserList* variableNames, Scope scope, TypeBuilder typeBuilder)
        {
            if (variableType->anonymousStartInScanner == null)
            {
                AddVariables(GetType(isConst, variableType, scope.Parent, typeBuilder, true), variableNames, scope, typeBuilder);
            }
        }

        /// <summary>
        /// Typedef elements go to AddTypedefs, which does not check for an anonymous type. Plain
        /// variable elements are added only when their type is not anonymous.
        /// </summary>
        private static unsafe void AddVariables(CppParser.ParserElement* parserElement, Scope scope, TypeBuilder typeBuilder)
        {
            if (parserElement->isTypedef != 0)
            {
                AddTypedefs(parserElement->isConst != 0, parserElement->variableTypeParser, parserElement->variableNameParserList, scope, typeBuilder);
            }
            else
            {
                CppParser.VariableTypeParser* variableTypeParser = parserElement->variableTypeParser;
                if (variableTypeParser->anonymousStartInScanner == null)
                {
                    AddVariables(GetType(parserElement->isConst != 0, variableTypeParser, scope.Parent, typeBuilder, true), parserElement->variableNameParserList, scope, typeBuilder);
                }
            }
        }

        /// <summary>
        /// The type is resolved with true for reduceTypedefsToBaseTypes before each declared name
        /// is turned into a typedef.
        /// </summary>
        private static unsafe void AddTypedefs(bool isConst, CppParser.VariableTypeParser* variableType, CppParser.VariableNameParserList* variableNames, Scope scope, TypeBuilder typeBuilder)
        {
            AddTypedefs(GetType(isConst, variableType, scope.Parent, typeBuilder, true), variableNames, scope, typeBuilder);
        }

        /// <summary>
        /// An ITypedef already registered under the same name in scope.Parent is reused rather than
        /// rebuilt. A non-typedef match counts as no match and gets a fresh Typedef. The scope
        /// receives the typedef only when AddType returns true.
        /// </summary>
        private static unsafe void AddTypedef(IType type, bool isConst, string name, string pointersAndReferences, int[] arrayDimensions, Scope scope,  TypeBuilder typeBuilder, char* definitionStart)
        {
            TypeName typedefTypeName = new TypeName(scope.Parent, name);
            ITypedef t = typeBuilder.FindType(typedefTypeName) as ITypedef;
            if (t == null)
            {
                IntPtr startPos = new IntPtr(definitionStart);
                t = new Typedef(scope.Parent, type, name, isConst, pointersAndReferences, arrayDimensions, startPos);
            }
            if (typeBuilder.AddType(typedefTypeName, t, true))
            {
                scope.AddTypedef(t);
            }
        }

        private static unsafe void AddTypedef(IType type, CppParser.VariableNameParser* variableName, Scope scope, TypeBuilder typeBuilder)
        {
            // The const flag passed on is set either by an explicit const pointer or by any '*' in
            // the declarator. For example, "typedef int* P;" is recorded with isConst true.
            bool isConstPointer = variableName->isConstPointer != 0 || PointersAndReferencesHelper.Contains(variableName->pointersAndReferences, '*');
            string pointersAndReferences = PointersAndReferencesHelper.GetString(type, variableName->pointersAndReferences, variableName->hasOuterParentheses, variableName->firstInnerStartInScanner);
            string name = StringHelpers.GetString(variableName->innerBasicDefinitionParser.nameParser);
            // A ParserException from the dimension evaluation is swallowed, and dimensions stay
            // null, so the typedef is recorded with no array dimensions. The variable path below
            // has no such catch.
            int[] dimensions = null;
            try
            {
                dimensions = ArrayDimensionHelper.GetDimensions(typeBuilder, 
                    NamespaceNavigator.GetNamespaceOfDefinition(scope.Parent), variableName->firstInnerStartInScanner);
            }
            catch (ParserException)
            {
            }

            AddTypedef(type, isConstPointer, name, pointersAndReferences, dimensions, scope, typeBuilder, *variableName->basicDefinitionParser.startInScanner);
        }

        /// <summary>
        /// Builds one variable. A bitfield width is evaluated as an int in the variable's
        /// namespace. The initial value is evaluated only in the cases GetVariableValue accepts.
        /// The variable always goes into the scope. At namespace level its name is also registered
        /// as a type, unless that name is already taken.
        /// </summary>
        private static unsafe void AddVariable(IType type, bool isConst, string pointersAndReferences,
            string name, string value, int[] arrayDimensions, string bitfield, Scope scope, TypeBuilder typeBuilder, char* itemStart)
        {
            int? bitfieldValue = null;
            string namespaceName = NamespaceNavigator.GetNamespaceOfDefinition(scope.Parent);

            if (!String.IsNullOrEmpty(bitfield))
            {
                bitfieldValue = ConstantEvaluator.GetIntValue(typeBuilder, namespaceName, bitfield, itemStart);
            }

            object variableValue = GetVariableValue(type, namespaceName, isConst, pointersAndReferences, value, typeBuilder);           
            IntPtr startPos = new IntPtr(itemStart);
            Variable variable = new Variable(scope.Parent, type, name, isConst, pointersAndReferences, value, variableValue, 
                arrayDimensions, bitfieldValue, startPos);
            scope.AddVariable(variable);

            // Example: "const int N = 4;" at namespace level, with const on the type.
            // GetVariableValue evaluates "4", N is added to the scope, registered as a type, and
            // then registered below as a symbol with value 4.
            TypeName variableTypeName = new TypeName(scope.Parent, variable.Name);
            if ((scope.Parent is INamespace) && (typeBuilder.FindType(variableTypeName, false) == null))
            {
                typeBuilder.AddType(variableTypeName, variable, false);
            }
            // Symbol registration needs a non-empty initializer, a successfully evaluated value, a
            // const Type (the type's own flag, not isConst), no array dimensions and no pointers
            // or references. The type name must also be one of the six integer names listed. The
            // (int) cast is an unboxing conversion, so it succeeds only when the evaluator
            // returned a boxed int.
            if (!String.IsNullOrEmpty(value) && variableValue != null && variable.Type.IsConst && !variable.IsArray && String.IsNullOrEmpty(variable.PointersAndReferences))
            {
                if (variable.Type.Definition.Name == "int" || variable.Type.Definition.Name == "short" ||variable.Type.Definition.Name == "long" 
                    || variable.Type.Definition.Name == "size_t" || variable.Type.Definition.Name == "__int32" 
                    || variable.Type.Definition.Name == "__int64" )
                {
                    typeBuilder.AddSymbolValue(variableTypeName, (int)variableValue, variable);
                }
            }        
        }

        /// <summary>
        /// Uses the same '*'-implies-const rule as the typedef path. Array dimensions are evaluated
        /// without a catch, so a ParserException from them propagates to the caller.
        /// </summary>
        private static unsafe void AddVariable(IType type, CppParser.VariableNameParser* variableName, Scope scope, TypeBuilder typeBuilder)
        {
            bool isConstPointer = (variableName->isConstPointer != 0 || PointersAndReferencesHelper.Contains(variableName->pointersAndReferences, '*'));
            string pointersAndReferences = PointersAndReferencesHelper.GetString(type, variableName->pointersAndReferences, variableName->hasOuterParentheses, variableName->firstInnerStartInScanner);
            string name = StringHelpers.GetString(variableName->innerBasicDefinitionParser.nameParser);
            string bitfield = StringHelpers.GetString(variableName->bitfield);
            string assignment = StringHelpers.GetString(variableName->assignment);
            AddVariable(type, isConstPointer, pointersAndReferences, name, assignment, ArrayDimensionHelper.GetDimensions(typeBuilder, NamespaceNavigator.GetNamespaceOfDefinition(scope.Parent), variableName->firstInnerStartInScanner), bitfield, scope, typeBuilder, *variableName->basicDefinitionParser.startInScanner);
        }

        /// <summary>
        /// Looks the type name up relative to parent. An unknown built-in type gets a StandardType
        /// created and registered on first use. An unknown non-standard type throws "Unknown type".
        /// Each call returns a new Type wrapper around the shared definition.
        /// </summary>
        private static unsafe IType GetType(bool isConst, CppParser.VariableTypeParser* variableType, IDefinition parent, TypeBuilder typeBuilder, bool reduceTypedefsToBaseTypes)
        {
            TypeName tn = NamespaceNavigator.GetTypeName(parent, variableType);
            IDefinition typeDefinition = typeBuilder.FindType(tn, reduceTypedefsToBaseTypes);
            if (typeDefinition == null)
            {
                if (variableType->isNotStandardType == 0)
                {
                    // The unsigned flag is set only for an unsigned built-in type, whose bound the
                    // parser leaves 0.
                    StandardType st = new StandardType(parent, StringHelpers.GetString(variableType->nameParser), variableType->isUnsigned != 0 && variableType->bound == 0, variableType->isLong != 0);
                    // Registering under the same TypeName means later lookups of this name find
                    // this StandardType instead of creating another.
                    typeBuilder.AddType(tn, st, false);
                    typeDefinition = st;
                }
                else
                {
                    throw new ParserException(String.Format("Unknown type - {0}", tn.ToString()), (IntPtr)(*variableType->basicDefinitionParser.startInScanner));
                }
            }

            // The result is const if either the caller or the type parser says so.
            return new Type(typeDefinition, (isConst || variableType->isConst != 0));
        }

        private static unsafe IType GetType(bool isConst, CppParser.VariableTypeParser* variableType, IDefinition parent, TypeBuilder typeBuilder)
        {
            return GetType(isConst, variableType, parent, typeBuilder, false);
        }

        /// <summary>
        /// Declarations with the __ASM convention are ignored entirely. A typedef of a function
        /// becomes a function-pointer typedef with no pointers and no const. Operators and inline
        /// functions outside a class are not added.
        /// </summary>
        private static unsafe void AddFunction(CppParser.ParserElement* parser, Scope scope, TypeBuilder typeBuilder)
        {
            if (parser->functionDeclarationParser->callingConvention != CppParser._CallingConvention.__ASM)
            {

                if (parser->isTypedef != 0)
                {
                    string functionName = StringHelpers.GetString(parser->functionDeclarationParser->basicDefinitionParser.nameParser);
                    IDefinition function = LoadFunctionPointer(functionName, parser->functionDeclarationParser, parser->isConst != 0, scope, typeBuilder);
                    Type type = new Type(function, false);
                    AddTypedef(type, type.IsConst, functionName, String.Empty, null, scope, typeBuilder, *parser->basicDefinitionParser.startInScanner);
                }
                else
                {
                    CppParser.FunctionDeclarationParser* functionDeclParser = parser->functionDeclarationParser;
                    if (functionDeclParser->isOperator == 0)
                    {
                        IFunction function = LoadFunction(functionDeclParser, scope, typeBuilder, parser->isConst != 0);
                        if (!IsInlineFunctionOutsideClass(function, scope))
                        {
                            Scope addScope = scope;
                            // Static functions are moved into the members of the root namespace
                            // when one is found. The function object keeps the parent it was built
                            // with.
                            if (functionDeclParser->isStatic != 0 || parser->isStatic != 0)
                            {
                                IRootNamespace rootNamespace = NamespaceNavigator.GetRootNamespace(scope.Parent);
                                if (rootNamespace != null)
                                {
                                    addScope = rootNamespace.Members as Scope;
                                }
                            }
                            TypeName functionName = new TypeName(addScope.Parent, function.Name);
                            // Example: "void f(int); void f(double);" in one class. The second f
                            // finds the first under the same name, with the same parent object,
                            // and is attached as an overload instead of being registered again.
                            Function existingFunction = typeBuilder.FindFunction(functionName) as Function;
                            if (existingFunction != null && ReferenceEquals(existingFunction.Parent, function.Parent))
                            {
                                existingFunction.AddOverload(function);
                            }
                            else
                            {
                                typeBuilder.AddFunction(functionName, function);
                                addScope.AddFunction(function);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The Variable is first created with the function as parent, because FunctionParameter
        /// needs it at construction. It is then re-parented to the parameter that wraps it.
        /// isConstPointer is what the Variable records as its const flag. It gets no evaluated
        /// value and no bitfield.
        /// </summary>
        private static unsafe void AddFunctionParameter(IType type, Function function, string name, ParameterDirection direction, 
            bool isConst, bool isConstPointer, string pointersAndReferences, string value, int[] arrayDimensions, TypeBuilder typeBuilder, char* definitionStart)
        {
            IntPtr startPos = new IntPtr(definitionStart);
            Variable variable = new Variable(function, type, name, isConstPointer, pointersAndReferences, value, null, arrayDimensions, null, startPos);
            startPos = new IntPtr(definitionStart);
            FunctionParameter functionParameter = new FunctionParameter(function, direction, variable, startPos);
            variable.SetParent(functionParameter);
            function.AddParameter(functionParameter);
        }

        /// <summary>
        /// Turns one parsed parameter into a FunctionParameter. Its type is resolved by
        /// GetFunctionParameterType, which also receives the function name and the index.
        /// </summary>
        private static unsafe void AddFunctionParameter(CppParser.FunctionParameterParser* parameter, int functionParameterIndex, bool isConst, Scope scope, Function function, TypeBuilder typeBuilder)
        {
            string name, pointersAndReferencesAnonymous;
            IType type = GetFunctionParameterType(parameter, function.Name, functionParameterIndex, isConst, scope, typeBuilder);

            // For a parameter whose type is an anonymous inline type, the name comes from the
            // anonymous name parser. Of the declarator only a reference is kept: "&" if any '&'
            // appears, otherwise nothing, so pointers are dropped.
            if (parameter->variableTypeParser->anonymousStartInScanner != null)
            {
                name = StringHelpers.GetString(parameter->variableTypeParser->anonymousNameParser);
                pointersAndReferencesAnonymous = PointersAndReferencesHelper.GetString(type, parameter->variableTypeParser->pointersAndReferences).IndexOf('&') >= 0 ? "&" : String.Empty;
            }
            else
            {
                name = StringHelpers.GetString(parameter->name);
                pointersAndReferencesAnonymous = PointersAndReferencesHelper.GetString(type, parameter->pointersAndReferences, parameter->hasOuterParentheses, parameter->firstInnerStartInScanner);
            }

            // Unnamed parameters get a positional name, so index 2 gives "parameter2".
            if (String.IsNullOrEmpty(name))
            {
                name = String.Format("parameter{0}", functionParameterIndex);
            }

            // isOut marks the parameter with Return direction, and every other parameter is In. A
            // '*' in the declarator sets the const-pointer flag.
            AddFunctionParameter(type, function, name, parameter->isOut != 0 ? ParameterDirection.Return : ParameterDirection.In, (isConst || parameter->isConst != 0), 
                PointersAndReferencesHelper.Contains(parameter->pointersAndReferences, '*'), 
                pointersAndReferencesAnonymous, StringHelpers.GetString(parameter->defaultValue), 
                ArrayDimensionHelper.GetDimensions(typeBuilder, NamespaceNavigator.GetNamespaceOfDefinition(scope.Parent), parameter->firstInnerStartInScanner), typeBuilder, *parameter->basicDefinitionParser.startInScanner);
        }

        /// <summary>
        /// A namespace that is opened again reuses the existing Namespace object, so members from
        /// several blocks collect in one inner scope. Only a new namespace is added to the scope
        /// and the TypeBuilder. The nested elements are then loaded recursively into the inner
        /// scope.
        /// </summary>
        private static unsafe void AddNamespace(CppParser.NamespaceParser* parser, Scope scope, TypeBuilder typeBuilder)
        {
            string name = StringHelpers.GetString(parser->name);
            TypeName namespaceTypeName = new TypeName(scope.Parent, name);
            Namespace @namespace = typeBuilder.FindNamespace(namespaceTypeName);
            if (@namespace == null)
            {
                @namespace = new Namespace(scope.Parent, name, (IntPtr)(*parser->basicDefinitionParser.startInScanner));
                scope.AddNamespace(@namespace);
                typeBuilder.AddNamespace(namespaceTypeName, @namespace);
            }
            Load(parser->parserElementList, @namespace.InnerScope, typeBuilder);
        }

        /// <summary>
        /// The pointed-to value carries the current value between the calls for one enum. An
        /// explicit assignment is evaluated in the enclosing namespace and overwrites it. Without
        /// one, the current value is used as it is.
        /// </summary>
        private static unsafe void AddEnumValue(CppParser.EnumValueParser* parser, Enum parent, Scope scope, TypeBuilder typeBuilder, int* value)
        {
            string name = StringHelpers.GetString(parser->name);
            string assignment = StringHelpers.GetString(parser->value);
            if (!String.IsNullOrEmpty(assignment))
            {
                *value = ConstantEvaluator.GetIntValue(typeBuilder, NamespaceNavigator.GetNamespaceOfDefinition(scope.Parent), assignment, *parser->basicDefinitionParser.startInScanner);
            }
            EnumValue enumValue = new EnumValue(parent, name, assignment, *value, (IntPtr)(*parser->basicDefinitionParser.startInScanner));
            parent.AddValue(enumValue);
            // Each value is registered twice in scope.Parent: under its bare name, and under its
            // name combined with the enum's name. For example, Red = 2 in enum Color can be found
            // either way with value 2.
            typeBuilder.AddSymbolValue(new TypeName(scope.Parent, name), *value, enumValue);
            typeBuilder.AddSymbolValue(new TypeName(scope.Parent, NamespaceNavigator.Combine(parent.Name, name)), *value, enumValue);
        }

        private static unsafe void LoadClassOrStruct(CppParser.ClassAndStructSectionParser* parser, ClassStructBase instance, TypeBuilder typeBuilder)
        {
            // Base classes are attached before the declaration list and element list are loaded
            // into the instance's scope.
            LoadClassOrStructInheritance(parser->inheritance, instance, typeBuilder);
            Load(parser->declarationList, parser->parserElementList, instance.GetScope(), typeBuilder);
        }

        /// <summary>
        /// Builds a function pointer whose return type is already resolved. It is stored, like a
        /// function's, as an unnamed Return parameter.
        /// </summary>
        private static unsafe IDefinition LoadFunctionPointer(string name, bool isConst, bool isConstReturnType, IType returnType, CppParser.FunctionParameterParserList* parameters, CallingConvention callingConvention, Scope scope, TypeBuilder typeBuilder, char* pBegin)
        {
            IntPtr startPos = new IntPtr(pBegin);
            // The pointer's own const flag is isConst, and its parent is the scope's owner.
            FunctionPointer functionPointer = new FunctionPointer(scope.Parent, name, isConst, callingConvention, startPos);
            AddFunctionParameters(parameters, scope, functionPointer, typeBuilder);
            AddFunctionParameter(returnType, functionPointer, String.Empty, ParameterDirection.Return, false, false, String.Empty, String.Empty, null, typeBuilder, pBegin);
            return functionPointer;
        }

        /// <summary>
        /// Two cases. If the declared return type is itself a function pointer, a helper delegate
        /// is created for it first, named from "&lt;functionName&gt;_ReturnType". A null result
        /// throws. The pointer is then built with that ready type and a non-const return. Otherwise
        /// the return parser goes through the parameter path with isConstReturnType.
        /// </summary>
        private static unsafe IDefinition LoadFunctionPointer(string functionName, CppParser.FunctionDeclarationParser* parser, bool isConstReturnType, Scope scope, TypeBuilder typeBuilder)
        {
            CallingConvention callingConvention;
            if (parser->isFunctionPointer != 0)
            {
                // Same calling-convention mapping as in LoadFunction. Unknown values become
                // Winapi.
                switch (parser->callingConvention)
                {
                    case CppParser._CallingConvention.__CDECL:
                        callingConvention = CallingConvention.Cdecl;
                        break;
                    case CppParser._CallingConvention.__STDCALL:
                        callingConvention = CallingConvention.StdCall;
                        break;
                    case CppParser._CallingConvention.__C:
                        callingConvention = CallingConvention.Cdecl;
                        break;
                    case CppParser._CallingConvention.__FASTCALL:
                        callingConvention = CallingConvention.FastCall;
                        break;
                    case CppParser._CallingConvention.__THISCALL:
                        callingConvention = CallingConvention.ThisCall;
                        break;
                    default:
                        callingConvention = CallingConvention.Winapi;
                        break;
                }
                IType returnType = CreateFunctionPointerReturnType(String.Format("{0}_ReturnType", functionName), parser->returnType, parser->paraFunctionPointerParameter, callingConvention, scope, typeBuilder, *parser->basicDefinitionParser.startInScanner);
                if (returnType == null)
                {
                    throw new ParserException(String.Format("Error creating return type for function pointer {0}", StringHelpers.GetString(parser->basicDefinitionParser.nameParser)), (IntPtr)(*parser->basicDefinitionParser.startInScanner));
                }
                // This mapping reads the same field, so the outer pointer gets the convention used
                // for its return-type delegate.
                switch (parser->callingConvention)
                {
                    case CppParser._CallingConvention.__CDECL:
                        callingConvention = CallingConvention.Cdecl;
                        break;
                    case CppParser._CallingConvention.__STDCALL:
                        callingConvention = CallingConvention.StdCall;
                        break;
                    case CppParser._CallingConvention.__C:
                        callingConvention = CallingConvention.Cdecl;
                        break;
                    case CppParser._CallingConvention.__FASTCALL:
                        callingConvention = CallingConvention.FastCall;
                        break;
                    case CppParser._CallingConvention.__THISCALL:
                        callingConvention = CallingConvention.ThisCall;
                        break;
                    default:
                        callingConvention = CallingConvention.Winapi;
                        break;
                }
                return LoadFunctionPointer(functionName, parser->isConst != 0, false, returnType, parser->parameters, callingConvention, scope, typeBuilder, *parser->basicDefinitionParser.startInScanner);
            }

            switch (parser->callingConvention)
            {
                case CppParser._CallingConvention.__CDECL:
                    callingConvention = CallingConvention.Cdecl;
                    break;
                case CppParser._CallingConvention.__STDCALL:
                    callingConvention = CallingConvention.StdCall;
                    break;
                case CppParser._CallingConvention.__C:
                    callingConvention = CallingConvention.Cdecl;
                    break;
                case CppParser._CallingConvention.__FASTCALL:
                    callingConvention = CallingConvention.FastCall;
                    break;
                case CppParser._CallingConvention.__THISCALL:
                    callingConvention = CallingConvention.ThisCall;
                    break;
                default:
                    callingConvention = CallingConvention.Winapi;
                    break;
            }
            // The return parser is passed straight through, and its constness comes from
            // isConstReturnType.
            return LoadFunctionPointer(functionName, parser->isConst != 0, isConstReturnType, parser->returnType, parser->parameters, callingConvention, scope, typeBuilder, *parser->basicDefinitionParser.startInScanner);
        }

        /// <summary>
        /// Adds the parameters first, then the return parser through the ordinary parameter path
        /// with index 0. An unnamed return is therefore named "parameter0", and its direction
        /// follows its isOut flag.
        /// </summary>
        private static unsafe IDefinition LoadFunctionPointer(string name, bool isConst, bool isConstReturnType, CppParser.FunctionParameterParser* returnType, CppParser.FunctionParameterParserList* parameters, CallingConvention callingConvention, Scope scope, TypeBuilder typeBuilder, char* pBegin)
        {
            IntPtr startPos = new IntPtr(pBegin);
            FunctionPointer functionPointer = new FunctionPointer(scope.Parent, name, isConst, callingConvention, startPos);
            AddFunctionParameters(parameters, scope, functionPointer, typeBuilder);
            AddFunctionParameter(returnType, 0, isConstReturnType, scope, functionPointer, typeBuilder);
            return functionPointer;
        }

        /// <summary>
        /// Same logic as the FunctionDeclarationParser overload, reading the fields of a
        /// FunctionPointerParser. The error message takes the name from nameParser.
        /// </summary>
        private static unsafe IDefinition LoadFunctionPointer(string functionName, CppParser.FunctionPointerParser* parser, bool isConstReturnType, Scope scope, TypeBuilder typeBuilder)
        {
            CallingConvention callingConvention;
            if (parser->isFunctionPointer != 0)
            {
                switch (parser->callingConvention)
                {
                    case CppParser._CallingConvention.__CDECL:
                        callingConvention = CallingConvention.Cdecl;
                        break;
                    case CppParser._CallingConvention.__STDCALL:
                        callingConvention = CallingConvention.StdCall;
                        break;
                    case CppParser._CallingConvention.__C:
                        callingConvention = CallingConvention.Cdecl;
                        break;
                    case CppParser._CallingConvention.__FASTCALL:
                        callingConvention = CallingConvention.FastCall;
                        break;
                    case CppParser._CallingConvention.__THISCALL:
                        callingConvention = CallingConvention.ThisCall;
                        break;
                    default:
                        callingConvention = CallingConvention.Winapi;
                        break;
                }
                // Example: for a pointer named Handler whose return is also a function pointer,
                // the helper delegate's name is derived from "Handler_ReturnType".
                IType returnType = CreateFunctionPointerReturnType(String.Format("{0}_ReturnType", functionName), parser->returnType, parser->paraFunctionPointerParameter, callingConvention, scope, typeBuilder, *parser->basicDefinitionParser.startInScanner);
                if (returnType == null)
                {
                    throw new ParserException(String.Format("Error creating return type for function pointer {0}", StringHelpers.GetString(parser->nameParser)), (IntPtr)(*parser->basicDefinitionParser.startInScanner));
                }
                switch (parser->callingConvention)
                {
                    case CppParser._CallingConvention.__CDECL:
                        callingConvention = CallingConvention.Cdecl;
                        break;
                    case CppParser._CallingConvention.__STDCALL:
                        callingConvention = CallingConvention.StdCall;
                        break;
                    case CppParser._CallingConvention.__C:
                        callingConvention = CallingConvention.Cdecl;
                        break;
                    case CppParser._CallingConvention.__FASTCALL:
                        callingConvention = CallingConvention.FastCall;
                        break;
                    case CppParser._CallingConvention.__THISCALL:
                        callingConvention = CallingConvention.ThisCall;
                        break;
                    default:
                        callingConvention = CallingConvention.Winapi;
                        break;
                }
                return LoadFunctionPointer(functionName, parser->isConst != 0, false, returnType, parser->parameters, callingConvention, scope, typeBuilder, *parser->basicDefinitionParser.startInScanner);
            }

            switch (parser->callingConvention)
            {
                case CppParser._CallingConvention.__CDECL:
                    callingConvention = CallingConvention.Cdecl;
                    break;
                case CppParser._CallingConvention.__STDCALL:
                    callingConvention = CallingConvention.StdCall;
                    break;
                case CppParser._CallingConvention.__C:
                    callingConvention = CallingConvention.Cdecl;
                    break;
                case CppParser._CallingConvention.__FASTCALL:
                    callingConvention = CallingConvention.FastCall;
                    break;
                case CppParser._CallingConvention.__THISCALL:
                    callingConvention = CallingConvention.ThisCall;
                    break;
                default:
                    callingConvention = CallingConvention.Winapi;
                    break;
            }

            return LoadFunctionPointer(functionName, parser->isConst != 0, isConstReturnType, parser->returnType, parser->parameters, callingConvention, scope, typeBuilder, *parser->basicDefinitionParser.startInScanner);
        }


        /// <summary>
        /// A typedef'd function pointer becomes a typedef with its declared name in the current
        /// scope. A function-pointer variable instead gets a new delegate typedef, which is placed
        /// in the enclosing namespace's inner scope. The variable itself, with its declared name,
        /// is then added to the original scope.
        /// </summary>
        private static unsafe void AddFunctionPointer(CppParser.ParserElement* parser, Scope scope, TypeBuilder typeBuilder)
        {
            string typedefName = StringHelpers.GetString(parser->functionPointerParser->nameParser);
            Scope typedefScope = scope;
            if (parser->isTypedef == 0)
            {
                // The synthesized name is the nested type hierarchy of the scope's owner, an
                // underscore, and a new delegate name derived from the declared name. This lets
                // pointers with the same name in different types produce different typedefs.
                typedefName = String.Format("{0}_{1}", NamespaceNavigator.GetNestedTypeHierarchy(scope.Parent), typeBuilder.GetNewDelegateName(typedefName));
                typedefScope = ((Namespace)NamespaceNavigator.GetParentNamespace(scope.Parent)).InnerScope;
            }

            IType type = AddTypedeffedFunctionPointer(parser->functionPointerParser, typedefName, parser->isConst != 0, parser->isTypedef != 0, typedefScope, typeBuilder);

            if (parser->isTypedef == 0)
            {
                // Only the first '*' is removed, since the typedef already stands for the pointer.
                // "*" becomes empty, and "**" becomes "*".
                string pointersAndReferences = PointersAndReferencesHelper.GetString(type, parser->functionPointerParser->pointersAndReferences);
                int index = pointersAndReferences.IndexOf('*');
                if (index >= 0)
                {
                    pointersAndReferences = pointersAndReferences.Remove(index, 1);
                }
                
                // The variable has no initializer and an empty bitfield. Its array dimensions are
                // evaluated without a catch.
                AddVariable(type, parser->isConst != 0, pointersAndReferences, StringHelpers.GetString(parser->functionPointerParser->nameParser), null, 
                    ArrayDimensionHelper.GetDimensions(typeBuilder, NamespaceNavigator.GetNamespaceOfDefinition(scope.Parent), parser->functionPointerParser->firstInnerStartInScanner), string.Empty, scope, typeBuilder, *parser->basicDefinitionParser.startInScanner);
            }
        }

        private static unsafe IUnion LoadUnion(CppParser.UnionParser* parser, Scope scope, string name, TypeBuilder typeBuilder)
        {
            // The union captures the packing value in effect at this point in the file.
            Union union = new Union(scope.Parent, name, parser->isForwardDeclaration != 0, parser->detail.isConst != 0, typeBuilder.Packing.CurrentPackValue, (IntPtr)(*parser->basicDefinitionParser.startInScanner));
            // Only a union that is not contained has its elements loaded into its own scope here.
            if (parser->detail.isContained == 0)
            {
                Load(parser->parserElement, union.GetScope(), typeBuilder);
            }
            return union;
        }

        /// <summary>
        /// The replacement is looked up by name, starting from the namespace of the definition two
        /// parent levels above the forward declaration. It is applied only when something is found
        /// and that result is itself IForwardDeclarable. Otherwise the forward declaration stays as
        /// it is.
        /// </summary>
        private static void ReplaceForwardDeclaration(IForwardDeclarable forwardDeclare, TypeBuilder typeBuilder)
        {
            IDefinition forwardDeclareDefinition = (IDefinition)forwardDeclare;
            TypeName typeName = new TypeName(NamespaceNavigator.GetNamespaceOfDefinition(forwardDeclareDefinition.Parent.Parent), forwardDeclareDefinition.Name);
            IDefinition definition = typeBuilder.FindType(typeName, false);
            if ((definition != null) && (definition is IForwardDeclarable))
            {
                forwardDeclare.ReplaceDefinition(definition);
            }
        }


        /// <summary>
        /// A value is evaluated only for a const variable (by either flag) of a standard type with
        /// no pointers or references. The evaluator receives the standard type's Type. Anything
        /// else, such as "const char* s", yields null.
        /// </summary>
        private static object GetVariableValue(IType type, string startNamespace, bool isConst, string pointersAndReferences, string value, TypeBuilder typeBuilder)
        {
            if (isConst || type.IsConst)
            {
                if (String.IsNullOrEmpty(pointersAndReferences))
                {
                    IStandardType standardDefinition = type.Definition as IStandardType;
                    if (standardDefinition != null)
                    {
                        return ConstantEvaluator.GetValue(typeBuilder, startNamespace, value, standardDefinition.Type);
                    }
                }
            }
            return null;
        }

        private static unsafe void AddUsing(CppParser.UsingParser* usingParser, Scope scope, TypeBuilder typeBuilder)
        {
            // "using namespace" registers the combined qualified name as a using namespace,
            // without checking that it exists.
            if (usingParser->isUsingNamespace != 0)
            {
                string nameSpace = NamespaceNavigator.Combine(NamespaceNavigator.GetNamespace(usingParser->usingTypeName), StringHelpers.GetString(usingParser->usingTypeParser->nameParser));
                typeBuilder.AddUsingNamespace(nameSpace);
            }
            else
            {
                // A using declaration is resolved relative to the current namespace. It is
                // registered only if the type is found, and is otherwise ignored without an error.
                TypeName typeName = new TypeName(NamespaceNavigator.GetNamespaceOfDefinition(scope.Parent), 
                    NamespaceNavigator.Combine(NamespaceNavigator.GetNamespace(usingParser->usingTypeName), StringHelpers.GetString(usingParser->usingTypeParser->nameParser)));
                IDefinition definition = typeBuilder.FindType(typeName, false);
                if (definition != null)
                {
                    typeBuilder.AddUsingTypeName(definition);
                }
            }
        }
        
        /// <summary>
        /// Builds the FunctionPointer and wraps it in a Type whose const flag is set whenever the
        /// declarator contains '*'. That flag also becomes the typedef's isConst. For non-typedef
        /// declarations every '&amp;' is removed from the typedef's pointer string.
        /// </summary>
        private static unsafe IType AddTypedeffedFunctionPointer(CppParser.FunctionPointerParser* functionPointerParser, string typedefName, bool isConst, bool isTypedef, Scope scope, TypeBuilder typeBuilder)
        {
            IDefinition functionPointer = LoadFunctionPointer(typedefName, functionPointerParser, isConst, scope, typeBuilder);   
            
            Type type = new Type(functionPointer, PointersAndReferencesHelper.Contains(functionPointerParser->pointersAndReferences, '*'));
            string pointersAndReferences = PointersAndReferencesHelper.GetString(type, functionPointerParser->pointersAndReferences);
            if (!isTypedef)
            {
                pointersAndReferences = pointersAndReferences.Replace("&", String.Empty);
            }
            AddTypedef(type, type.IsConst, typedefName, pointersAndReferences, ArrayDimensionHelper.GetDimensions(typeBuilder, NamespaceNavigator.GetNamespaceOfDefinition(scope.Parent), functionPointerParser->firstInnerStartInScanner), scope, typeBuilder, *functionPointerParser->basicDefinitionParser.startInScanner);
            TypeName typedefTypeName = new TypeName(scope.Parent, typedefName);
            // The result wraps whatever is registered under the typedef name. Since AddTypedef
            // reuses an existing typedef of that name, this can be an earlier definition rather
            // than the one just built.
            return new Type(typeBuilder.FindType(typedefTypeName, false), type.IsConst);
        }

        private static unsafe IType CreateFunctionPointerReturnType(string functionName, CppParser.FunctionParameterParser* returnType, CppParser.FunctionParameterParserList* parameters, CallingConvention callingConvention, Scope scope, TypeBuilder typeBuilder, char* pBegin)
        {
            // A fresh delegate name keeps each synthesized return type distinct, even when several
            // functions share functionName.
            string typedefName = typeBuilder.GetNewDelegateName(functionName);
            IntPtr startPos = new IntPtr(pBegin);
            FunctionPointer functionPointer = new FunctionPointer(scope.Parent, typedefName, false, callingConvention, startPos);
            AddFunctionParameters(parameters, scope, functionPointer, typeBuilder);
            AddFunctionParameter(returnType, 0, false, scope, functionPointer, typeBuilder);
            Type type = new Type(functionPointer, false);
            // The typedef records the pointer as "*" and is never const.
            AddTypedef(type, false, functionPointer.Name, "*", null, scope, typeBuilder, pBegin);
            TypeName typedefTypeName = new TypeName(scope.Parent, functionPointer.Name);
            return new Type(typeBuilder.FindType(typedefTypeName, false), type.IsConst);
        }

        /// <summary>
        /// Handles the pack forms. Any given value must parse as an int, and any non-number throws.
        /// The switch then accepts only powers of two from 1 to 128, so pack(3) throws. The value
        /// check runs before the push, pop or set choice, so it applies to every form.
        /// </summary>
        private static unsafe void ProcessPacking(CppParser.PragmaPackParser* parser, TypeBuilder typeBuilder)
        {
            string identifier = StringHelpers.GetString(parser->identifier);
            string value = StringHelpers.GetString(parser->value);
            int? intValue = null;
            if (!String.IsNullOrEmpty(value))
            {
                int intValueOut = 0;
                if (!Int32.TryParse(value, out intValueOut))
                {
                    throw new ParserException(String.Format("Invalid packing value - {0}", value), (IntPtr)(*parser->basicDefinitionParser.startInScanner));
                }
                intValue = intValueOut;
                switch (intValueOut)
                {
                    case 1:
                    case 2:
                    case 4:
                    case 8:
                    case 16:
                    case 32:
                    case 64:
                    case 128:
                        break;

                    default:
                        throw new ParserException(String.Format("Invalid packing value (must be 1,2,4,8 or 16) - {0}", intValue), (IntPtr)(*parser->basicDefinitionParser.startInScanner));
                }
            }

            // Push and pop pass the identifier and the optional value to the packing stack. Either
            // can be empty or null.
            if (parser->isPush != 0)
            {
                typeBuilder.Packing.Push(identifier, intValue);
            }
            else if (parser->isPop != 0)
            {
                typeBuilder.Packing.Pop(identifier, intValue);
            }
            else
            {
                // A plain pack(n) sets n. pack() with no value resets to
                // ParserConstants.DefaultPackingSize.
                if (intValue.HasValue)
                {
                    typeBuilder.Packing.Set(intValue.Value);
                }
                else
                {
                    typeBuilder.Packing.Set(ParserConstants.DefaultPackingSize);
                }
            }
        }

        /// <summary>
        /// True only for an inline function whose scope owner is not a ClassStructBase. AddFunction
        /// skips such functions, while inline member functions are kept.
        /// </summary>
        private static bool IsInlineFunctionOutsideClass(IFunction function, Scope parentScope)
        {
            if (function.IsInline && !(parentScope.Parent is ClassStructBase))
            {
                return true;
            }
            return false;
        }
    }
}
