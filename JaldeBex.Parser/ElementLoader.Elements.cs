using System;

namespace JaldeBex.Parser
{
    internal static partial class ElementLoader
    {
        /// <summary>
        /// Loads a parsed file into the type builder: a root namespace registered under "::",
        /// holding everything the file declares.
        /// </summary>
        internal static unsafe void LoadRoot(CppParser.NamespaceParser* root, TypeBuilder typeBuilder)
        {
            RootNamespace rootNamespace = new RootNamespace(typeBuilder);
            typeBuilder.AddNamespace(new TypeName(String.Empty, String.Empty), rootNamespace);
            // The root's using directives stay in force after the load, for ParseFunction.
            LoadElements(root->parserElementList, rootNamespace.InnerScope, typeBuilder, AccessTypes.Public);
        }

        /// <summary>
        /// Loads the members of a namespace or union; using directives among them end with the
        /// block.
        /// </summary>
        private static unsafe void Load(CppParser.ParserElementList* parserElementList, Scope scope, TypeBuilder typeBuilder)
        {
            typeBuilder.ScopeStart();
            LoadElements(parserElementList, scope, typeBuilder, AccessTypes.Public);
            typeBuilder.ScopeEnd();
        }

        /// <summary>
        /// Loads the members of a class or struct: those before the first access label have the
        /// default access, private in a class and public in a struct.
        /// </summary>
        private static unsafe void Load(CppParser.ParserElementList* declarationList, CppParser.ParserElementList* parserElementList, Scope scope, TypeBuilder typeBuilder)
        {
            typeBuilder.ScopeStart();
            AccessTypes access = LoadElements(declarationList, scope, typeBuilder, scope.Parent is Class ? AccessTypes.Private : AccessTypes.Public);
            LoadElements(parserElementList, scope, typeBuilder, access);
            typeBuilder.ScopeEnd();
        }

        /// <summary>
        /// Loads the elements in order; an access label sets the access of the definitions after
        /// it. Returns the access in force at the end.
        /// </summary>
        private static unsafe AccessTypes LoadElements(CppParser.ParserElementList* list, Scope scope, TypeBuilder typeBuilder, AccessTypes access)
        {
            for (; list != null; list = list->next)
            {
                CppParser.ParserElement* element = list->item;
                if (element->elementType == CppParser.ParserElementType.Access)
                {
                    access = (AccessTypes) element->accessType;
                }
                else
                {
                    Load(element, scope, typeBuilder);
                    // Members without a recorded access are public.
                    if (access != AccessTypes.Public)
                    {
                        scope.SetLastAddedDefinitionAccess(access);
                    }
                }
            }
            return access;
        }

        private static unsafe void Load(CppParser.ParserElement* element, Scope scope, TypeBuilder typeBuilder)
        {
            IDefinition definition;
            switch (element->elementType)
            {
                case CppParser.ParserElementType.Variable:
                    AddVariables(element, scope, typeBuilder);
                    return;
                case CppParser.ParserElementType.Function:
                    AddFunction(element, scope, typeBuilder);
                    return;
                case CppParser.ParserElementType.FunctionPointer:
                    AddFunctionPointer(element, scope, typeBuilder);
                    return;
                case CppParser.ParserElementType.Namespace:
                    AddNamespace(element->namespaceParser, scope, typeBuilder);
                    return;
                case CppParser.ParserElementType.Using:
                    AddUsing(element->usingParser, scope, typeBuilder);
                    return;
                case CppParser.ParserElementType.PragmaPack:
                    ProcessPacking(element->pragmaPackParser, typeBuilder);
                    return;
                case CppParser.ParserElementType.Define:
                    AddDefine(element, scope, typeBuilder);
                    return;
                case CppParser.ParserElementType.ClassOrStruct:
                    definition = AddClassOrStruct(element->classAndStructSectionParser, scope, typeBuilder);
                    break;
                case CppParser.ParserElementType.Union:
                    definition = AddUnion(element->unionParser, scope, typeBuilder);
                    break;
                default:
                    definition = AddEnum(element->enumParser, scope, typeBuilder);
                    break;
            }

            // An unnamed struct, union or enum is used only by the declarators written after it.
            // With none, an unnamed struct or union inside another is a member of it, named like
            // its type.
            if (element->variableNameParserList != null)
            {
                IType type = new Type(definition, element->isConst != 0);
                if (element->isTypedef != 0)
                {
                    AddTypedefs(type, element->variableNameParserList, scope, typeBuilder);
                }
                else
                {
                    AddVariables(type, element->variableNameParserList, scope, typeBuilder);
                }
            }
            else if (element->basicDefinitionParser.nameParser == null && !(definition is IEnum) && !(scope.Parent is INamespace))
            {
                AddVariable(new Type(definition, false), false, String.Empty, definition.Name, null, null, null, scope, typeBuilder, *element->basicDefinitionParser.startInScanner);
            }
        }

        /// <summary>
        /// A struct or class. A forward declaration or a reference like "struct X *" makes a
        /// forward-declared type only when none of that name is known yet; a definition then
        /// fills it in.
        /// </summary>
        private static unsafe IDefinition AddClassOrStruct(CppParser.ClassAndStructSectionParser* parser, Scope scope, TypeBuilder typeBuilder)
        {
            bool isForwardDeclaration = parser->isForwardDeclaration != 0;
            string name = typeBuilder.GetTypeName(StringHelpers.GetString(parser->basicDefinitionParser.nameParser));
            TypeName typeName = new TypeName(scope.Parent, name);
            IDefinition existing = isForwardDeclaration ? typeBuilder.FindType(typeName) : null;
            if (existing != null)
            {
                return existing;
            }

            IntPtr startPos = new IntPtr(*parser->basicDefinitionParser.startInScanner);
            ClassStructBase instance;
            if (parser->isClass != 0)
            {
                instance = new Class(scope.Parent, name, isForwardDeclaration, false, typeBuilder.Packing.CurrentPackValue, startPos);
            }
            else
            {
                instance = new Struct(scope.Parent, name, isForwardDeclaration, false, typeBuilder.Packing.CurrentPackValue, startPos);
            }
            // Added before the members are loaded, so members can point to the type itself.
            if (typeBuilder.AddType(typeName, instance, isForwardDeclaration))
            {
                if (instance is Class)
                {
                    scope.AddClass((IClass) instance);
                }
                else
                {
                    scope.AddStruct((IStruct) instance);
                }
            }
            if (!isForwardDeclaration)
            {
                LoadClassOrStruct(parser, instance, typeBuilder);
            }
            return instance;
        }

        private static unsafe IDefinition AddUnion(CppParser.UnionParser* parser, Scope scope, TypeBuilder typeBuilder)
        {
            bool isForwardDeclaration = parser->isForwardDeclaration != 0;
            string name = typeBuilder.GetTypeName(StringHelpers.GetString(parser->basicDefinitionParser.nameParser));
            TypeName typeName = new TypeName(scope.Parent, name);
            IDefinition existing = isForwardDeclaration ? typeBuilder.FindType(typeName) : null;
            if (existing != null)
            {
                return existing;
            }

            IUnion union = LoadUnion(parser, scope, name, typeBuilder);
            if (typeBuilder.AddType(typeName, union, isForwardDeclaration))
            {
                scope.AddUnion(union);
            }
            return union;
        }

        /// <summary>
        /// Values without an assignment count on from the previous value, starting at 0.
        /// </summary>
        private static unsafe IDefinition AddEnum(CppParser.EnumParser* parser, Scope scope, TypeBuilder typeBuilder)
        {
            string name = typeBuilder.GetTypeName(StringHelpers.GetString(parser->basicDefinitionParser.nameParser));
            Enum instance = new Enum(scope.Parent, name, new IntPtr(*parser->basicDefinitionParser.startInScanner));
            if (typeBuilder.AddType(new TypeName(scope.Parent, name), instance))
            {
                scope.AddEnum(instance);
            }
            int value = 0;
            for (CppParser.EnumValueParserList* values = parser->values; values != null; values = values->next, value++)
            {
                AddEnumValue(values->item, instance, scope, typeBuilder, &value);
            }
            return instance;
        }

        /// <summary>
        /// A #define whose body is a string literal or an integer constant expression is a
        /// constant: a variable with no type, whose integer value later expressions can use.
        /// Other defines (empty, a type, not constant) are skipped.
        /// </summary>
        private static unsafe void AddDefine(CppParser.ParserElement* element, Scope scope, TypeBuilder typeBuilder)
        {
            string name = StringHelpers.GetString(element->basicDefinitionParser.nameParser);
            string body = StringHelpers.GetString(element->defineValue);
            object value = ConstantEvaluator.GetStringValue(body) ?? ConstantEvaluator.GetValue(typeBuilder, NamespaceNavigator.GetNamespaceOfDefinition(scope.Parent), body, StandardTypes.IntType);
            if (value == null)
            {
                return;
            }
            Variable variable = new Variable(scope.Parent, null, name, false, String.Empty, body, value, null, null, new IntPtr(*element->basicDefinitionParser.startInScanner));
            scope.AddVariable(variable);
            if (value is int)
            {
                typeBuilder.AddSymbolValue(new TypeName(scope.Parent, name), (int) value, variable);
            }
        }

        private static unsafe void AddVariables(IType type, CppParser.VariableNameParserList* variableNames, Scope scope, TypeBuilder typeBuilder)
        {
            for (; variableNames != null; variableNames = variableNames->next)
            {
                AddVariable(type, variableNames->item, scope, typeBuilder);
            }
        }

        private static unsafe void AddTypedefs(IType type, CppParser.VariableNameParserList* variableNames, Scope scope, TypeBuilder typeBuilder)
        {
            for (; variableNames != null; variableNames = variableNames->next)
            {
                AddTypedef(type, variableNames->item, scope, typeBuilder);
            }
        }

        /// <summary>
        /// Adds the parameters in order, numbered from 0 for the names of unnamed ones.
        /// </summary>
        private static unsafe void AddFunctionParameters(CppParser.FunctionParameterParserList* parameters, Scope scope, Function function, TypeBuilder typeBuilder)
        {
            for (int index = 0; parameters != null; parameters = parameters->next, index++)
            {
                AddFunctionParameter(parameters->item, index, false, scope, function, typeBuilder);
            }
        }

        /// <summary>
        /// A parameter written as a function pointer gets a delegate typedef of its own in the
        /// nearest namespace, named from the function's name and the parameter's index.
        /// </summary>
        private static unsafe IType GetFunctionParameterType(CppParser.FunctionParameterParser* parameter, string functionName, int functionParameterIndex, bool isConst, Scope scope, TypeBuilder typeBuilder)
        {
            if (parameter->functionPointerParser == null)
            {
                return GetType(isConst, parameter->variableTypeParser, scope.Parent, typeBuilder);
            }
            string typedefName = typeBuilder.GetNewDelegateName(String.Format("{0}_parameter{1}", functionName, functionParameterIndex));
            Scope namespaceScope = ((Namespace) NamespaceNavigator.GetParentNamespace(scope.Parent)).InnerScope;
            return AddTypedeffedFunctionPointer(parameter->functionPointerParser, typedefName, isConst, true, namespaceScope, typeBuilder);
        }

        /// <summary>
        /// Base types are looked up from the class's own namespace and must be classes or
        /// structs known by then.
        /// </summary>
        private static unsafe void LoadClassOrStructInheritance(CppParser.InheritanceParserList* inheritance, ClassStructBase instance, TypeBuilder typeBuilder)
        {
            for (; inheritance != null; inheritance = inheritance->next)
            {
                CppParser.InheritanceParser* parser = inheritance->item;
                string name = StringHelpers.GetString(parser->basicDefinitionParser.nameParser);
                ClassStructBase baseClass = typeBuilder.FindType(new TypeName(instance.Parent, name), true) as ClassStructBase;
                if (baseClass == null)
                {
                    throw new ParserException(String.Format("Unknown base class - {0}", name), new IntPtr(*parser->basicDefinitionParser.startInScanner));
                }
                instance.AddBaseClass(baseClass, (AccessTypes) parser->accessType);
            }
        }
    }
}
