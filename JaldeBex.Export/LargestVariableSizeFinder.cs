/*
 * Computes, in bytes, how large the largest variable in a scope or definition is. Find takes the
 * maximum of DefinitionTypeSizer.GetDefinitionSize over a scope's variables.
 * FindLargestStandardTypeSize instead walks a definition with a visitor: class, struct and union
 * members are followed down through variables and typedefs to standard types, and one running
 * maximum is kept across the whole walk. A variable or typedef with any pointer level counts as 4
 * bytes and is not followed further.
 */
namespace JaldeBex.Export
{
    using System;
    using JaldeBex.Parser;

    /// <summary>
    /// Finds the size of the largest variable size within a given scope.  <seealso cref="ITypeMember"/>
    /// </summary>
    internal static class LargestVariableSizeFinder
    {
        /// <summary>
        /// Finds the largest varaible within a given scope.
        /// </summary>
        public static Int32 Find(IScope scope)
        {
            // Starting at zero means an empty scope yields 0; for variables sized 2, 8 and 4 the
            // result is 8.
            Int32 size = 0;
            foreach (IVariable variable in scope.Variables)
            {
                size = Math.Max(size, DefinitionTypeSizer.GetDefinitionSize(variable));
            }

            return size;
        }

        /// <summary>
        /// Finds the largest standard type within a given scope.
        /// </summary>
        public static Int32 FindLargestStandardTypeSize(IDefinition parent)
        {
            // A new switcher is made on each call because its running maximum is never reset.
            LargestVariableFinderTypeSwitcher typeSwitcher = new LargestVariableFinderTypeSwitcher();
            // SwitchOnType calls the On* method for the definition's actual kind, and nested
            // members re-enter this same switcher, so the maximum spans every level.
            parent.SwitchOnType(typeSwitcher);
            return typeSwitcher.LargestVariableSize;
        }

        /// <summary>
        /// An <see cref="ISwitchOnType"/> interface implementaiton for switching on <see cref="IDefinition"/> types now known at compile-time.
        /// </summary>
        private class LargestVariableFinderTypeSwitcher : ISwitchOnType
        {
            /// <summary>
            /// Stays 0 when no standard type or pointer is reached, as for an enum, function or
            /// interface.
            /// </summary>
            private Int32 _largestVariableSize = 0;

            /// <summary>
            /// Constructs a new <see cref="LargestVariableFinderTypeSwitcher"/>.
            /// </summary>
            public LargestVariableFinderTypeSwitcher()
            {
            }

            /// <summary>
            /// Returns the largest variable size.
            /// </summary>
            public Int32 LargestVariableSize
            {
                // Read only after the walk has finished; it holds the largest size seen, not a
                // total.
                get { return _largestVariableSize; }
            }

            /// <summary>
            /// Classes are walked exactly like structs: each member goes through OnVariable, so
            /// pointer members count 4 bytes.
            /// </summary>
            public void OnClass(IClassStructBase instance)
            {
                foreach (IVariable variable in instance.Members.Variables)
                {
                    this.OnVariable(variable);
                }
            }

            /// <summary>
            /// Enums, enum values, functions, parameters, interfaces and namespaces add nothing to
            /// the maximum.
            /// </summary>
            public void OnEnum(IEnum instance)
            {
            }

            public void OnEnumValue(IEnumValue instance)
            {
            }

            public void OnFunction(IFunction instance)
            {
            }

            public void OnFunctionParameter(IFunctionParameter instance)
            {
            }

            public void OnInterface(IInterface instance)
            {
            }

            public void OnNamespace(INamespace instance)
            {
            }

            /// <summary>
            /// Each case raises the maximum to the type's byte size; a standard type with no case
            /// leaves it unchanged.
            /// </summary>
            public void OnStandardType(IStandardType instance)
            {
                switch (instance.Type)
                {
                    case StandardTypes.BoolType:
                        _largestVariableSize = Math.Max(_largestVariableSize, 1);
                        break;

                    case StandardTypes.CharType:
                        _largestVariableSize = Math.Max(_largestVariableSize, 1);
                        break;

                    case StandardTypes.Int8Type:
                        _largestVariableSize = Math.Max(_largestVariableSize, 1);
                        break;

                    case StandardTypes.ShortType:
                        _largestVariableSize = Math.Max(_largestVariableSize, 2);
                        break;

                    case StandardTypes.ShortIntType:
                        _largestVariableSize = Math.Max(_largestVariableSize, 2);
                        break;

                    case StandardTypes.Int16Type:
                        _largestVariableSize = Math.Max(_largestVariableSize, 2);
                        break;

                    case StandardTypes.WCharType:
                        _largestVariableSize = Math.Max(_largestVariableSize, 2);
                        break;

                    case StandardTypes.IntType:
                        _largestVariableSize = Math.Max(_largestVariableSize, 4);
                        break;

                    case StandardTypes.Int32Type:
                        _largestVariableSize = Math.Max(_largestVariableSize, 4);
                        break;

                    case StandardTypes.LongType:
                        // Counts 8 bytes when IsLong is set, otherwise 4, so a running maximum of
                        // 4 becomes 8 only in the IsLong case.
                        _largestVariableSize = Math.Max(_largestVariableSize, instance.IsLong ? 8 : 4);
                        break;

                    case StandardTypes.SizeType:
                        _largestVariableSize = Math.Max(_largestVariableSize, 4);
                        break;

                    case StandardTypes.ErrNoType:
                        _largestVariableSize = Math.Max(_largestVariableSize, 4);
                        break;

                    case StandardTypes.FloatType:
                        _largestVariableSize = Math.Max(_largestVariableSize, 4);
                        break;

                    // Void counts as 4 bytes, the same size this walk gives to a pointer.
                    case StandardTypes.VoidType:
                        _largestVariableSize = Math.Max(_largestVariableSize, 4);
                        break;

                    case StandardTypes.Ptr32Type:
                        _largestVariableSize = Math.Max(_largestVariableSize, 4);
                        break;

                    case StandardTypes.Int64Type:
                        _largestVariableSize = Math.Max(_largestVariableSize, 8);
                        break;

                    case StandardTypes.DoubleType:
                        _largestVariableSize = Math.Max(_largestVariableSize, 8);
                        break;

                    case StandardTypes.Ptr64Type:
                        _largestVariableSize = Math.Max(_largestVariableSize, 8);
                        break;
                }
            }

            public void OnStruct(IClassStructBase instance)
            {
                foreach (IVariable variable in instance.Members.Variables)
                {
                    this.OnVariable(variable);
                }
            }

            /// <summary>
            /// A typedef is sized by its pointer count across the whole chain, or else by the
            /// definition it names.
            /// </summary>
            public void OnTypedef(ITypedef instance)
            {
                // check for pointer first, no need to check further
                if (VariableType.GetTypedefPointerCount(instance) > 0)
                {
                    // GetTypedefPointerCount sums the '*' characters over every typedef in the
                    // chain, so a pointer declared at any level gives 4 bytes.
                    _largestVariableSize = Math.Max(_largestVariableSize, 4);
                }
                else
                {
                    // no pointer, typedef is a structure of the type definition
                    instance.Type.Definition.SwitchOnType(this);
                }
            }

            /// <summary>
            /// Unlike classes and structs, union members dispatch through each variable's own
            /// SwitchOnType rather than calling OnVariable directly.
            /// </summary>
            public void OnUnion(IUnion instance)
            {
                foreach (IVariable variable in instance.Members.Variables)
                {
                    variable.SwitchOnType(this);
                }
            }

            /// <summary>
            /// Array dimensions are never multiplied in, so int x[10] contributes only its element
            /// size of 4.
            /// </summary>
            public void OnVariable(IVariable instance)
            {
                // check for pointer first, no need to check further
                if (VariableType.GetPointerCount(instance) > 0)
                {
                    // Any '*' in PointersAndReferences counts as 4 bytes, whatever the pointed-to
                    // type is, and the pointed-to definition is not visited.
                    _largestVariableSize = Math.Max(_largestVariableSize, 4);
                }
                else
                {
                    // no pointers, variable is a member of the type definition
                    instance.Type.Definition.SwitchOnType(this);
                }
            }
        }
    }
}
