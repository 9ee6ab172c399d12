namespace JaldeBex.Export
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using JaldeBex.Parser;

    /// <summary>
    /// Provides functions for dealing with variable types.
    /// </summary>
    internal static class VariableType
    {
        /// <summary>
        /// Returns true if the parameter parameter is a pointer, of false if it is not.
        /// </summary>
        public static bool IsPointer(IVariable parameter)
        {
            // If the pointer and reference information starts with an asterisk
            string pointersAndReferences = parameter.PointersAndReferences;
            // Only the first character decides. For example, "*&" (a reference to a pointer) is a
            // pointer, but "&" alone is not.
            if (!String.IsNullOrEmpty(pointersAndReferences) && pointersAndReferences[0] == '*')
            {
                return true;
            }

            // Is the variable an array and does it not have size specifies for its dimensions.
            if (parameter.IsArray)
            {
                // An array declared without sizes, such as "int a[]", is treated as a pointer,
                // because there is no fixed length to marshal.
                if (parameter.ArrayDimensions == null || parameter.ArrayDimensions.Length == 0)
                {
                    return true;
                }
            }

            // Its not a pointer
            return false;
        }

        /// <summary>
        /// Retrieves the number of pointers on a given variable.
        /// </summary>
        /// <param name="parameter">The variable to check for pointers.</param>
        /// <returns>Returns a positive number indicating the number of pointers. Returns zero if the variable is not a pointer.</returns>
        public static Int32 GetPointerCount(IVariable parameter)
        {
            string pointersAndReferences = parameter.PointersAndReferences;
            if (String.IsNullOrEmpty(pointersAndReferences))
            {
                return 0;
            }

            Int32 pointerCount = 0;
            // Every '*' counts, wherever it is and whatever '&' is around it. For example, "**&"
            // gives 2.
            for (int charIndex = 0; charIndex < pointersAndReferences.Length; ++charIndex)
            {
                if (pointersAndReferences[charIndex] == '*')
                {
                    ++pointerCount;
                }
            }

            return pointerCount;
        }

        /// <summary>
        /// Determines if the variable is an array.
        /// </summary>
        /// <param name="parameter">The variable to se if it is an array.</param>
        /// <returns>Returns true if the variable is an array, or false if it is not.</returns>
        public static bool IsArray(IVariable parameter)
        {
            // Determine if the variable is an array
            if (parameter.IsArray && parameter.ArrayDimensions != null && parameter.ArrayDimensions.Length > 0)
            {
                // Each dimensions should have a size
                foreach (int dimensions in parameter.ArrayDimensions)
                {
                    // A zero dimension means the size is unknown. The variable then does not count
                    // as a fixed-size array here, which matches how IsPointer treats unsized
                    // arrays.
                    if (dimensions == 0)
                    {
                        return false;
                    }
                }

                // Yep, this variable is an array
                return true;
            }

            // Not an array
            return false;
        }

        /// <summary>
        /// Gets the number of elements in an array. Returns zero if the variable is not an array.
        /// </summary>
        /// <param name="variable">The variable to get the array size for.</param>
        /// <returns>Returns the array size. Will return zero if the variable is not an array.</returns>
        public static int GetArraySize(IVariable variable)
        {
            // Zero is a "no dimension seen yet" marker, so the result is the product of all
            // dimensions. For example, [3][4] gives 12. When IsArray is true, ArrayDimensions must
            // not be null.
            int arraySize = 0;
            if (variable.IsArray)
            {
                foreach (int dimentions in variable.ArrayDimensions)
                {
                    if (arraySize == 0)
                    {
                        arraySize = dimentions;
                    }
                    else
                    {
                        arraySize *= dimentions;
                    }
                }
            }

            return arraySize;
        }

        /// <summary>
        /// Returns true if the variable is a reference. Will return false if the variable is not a reference.
        /// </summary>
        public static bool IsReference(IVariable parameter)
        {
            // A reference is detected only by a trailing '&'. For example, "*&" is a reference and
            // "&*" is not.
            string pointersAndReferences = parameter.PointersAndReferences;

            // If the pointer and reference information ends with an ampersand
            return !String.IsNullOrEmpty(pointersAndReferences) && pointersAndReferences[pointersAndReferences.Length - 1] == '&';
        }

        /// <summary>
        /// Returns true if the variable has a const declaration, or is a typedef to a const type.
        /// </summary>
        /// <param name="parameter">The variable to check for 'const'.</param>
        public static bool IsConst(IVariable parameter)
        {
            // If the variable is a pointer to some constant data, check for this variables const declaration.
            if (IsPointer(parameter))
            {
                // For pointers, only the variable's own const counts. A const on the type it
                // points to is ignored.
                return parameter.IsConst;
            }

            // Check to see if the variable is a constant, or if it's type is a constant, and return true of either are true.
            return parameter.IsConst || parameter.Type.IsConst;
        }

        /// <summary>
        /// Returns true if the variable type is of an <see cref="IStandardType"/>.
        /// </summary>
        public static bool IsStandardType(IVariable parameter)
        {
            return parameter.Type.Definition is IStandardType;
        }

        /// <summary>
        /// Returns true if the variable type is an enum.
        /// </summary>
        public static bool IsEnumType(IVariable parameter)
        {
            return parameter.Type.Definition is IEnum;
        }

        /// <summary>
        /// Returns true if the definition is a <see cref="IStruct"/>.
        /// </summary>
        /// <param name="definition">The definition to check.</param>
        public static bool IsStructPtrType(IDefinition definition)
        {
            return (definition is IStruct || definition is IClass || definition is IUnion);
        }

        /// <summary>
        /// Returns true if the variable type is a struct, class or union.
        /// </summary>
        /// <param name="parameter">The variable to check.</param>
        public static bool IsStructPtrType(IVariable parameter)
        {
            return IsStructPtrType(parameter.Type.Definition);
        }

        /// <summary>
        /// Returns true if the variable type is the standard void type.
        /// </summary>
        /// <param name="variable">The variable to check.</param>
        public static bool IsVoidType(IVariable variable)
        {
            IStandardType standardType = variable.Type.Definition as IStandardType;
            if (standardType == null)
            {
                return false;
            }

            return standardType.Type == StandardTypes.VoidType;
        }

        /// <summary>
        /// Returns true if the variable is a type that can have its address pinned; otherwise returns false.
        /// </summary>
        /// <param name="parameter">Returns true if the definition can have its address pined; otherwise returns false if it cannot.</param>
        public static bool IsIPinnableType(IVariable parameter)
        {
            // check recursively for typedef
            if (IsTypedefType(parameter))
            {
                // calculate the total number of pointers in the typedef chain
                ITypedef typedef = parameter.Type.Definition as ITypedef;
                // Only the root is checked for void, but pointer counts are summed over the whole
                // chain.
                ITypedef end = GetRootTypedefDefinition(typedef);

                // special result for void* typedefs, they have the same mashalling of IntPtr as void*
                if (IsVoidType(end))
                {
                    // check above allows void**
                    if (GetTypedefPointerCount(typedef) > 1)
                    {
                        // A single pointer to void marshals like IntPtr, so it is not pinnable.
                        // Two or more levels of pointer are.
                        return true;
                    }
                }
                else if (GetTypedefPointerCount(typedef) > 0)
                {
                    return true;
                }

                // The root typedef is itself an IVariable, so the final check below applies to the
                // type at the end of the chain.
                parameter = GetRootTypedefDefinition(typedef);
            }

            return !IsStandardType(parameter) && !IsEnumType(parameter);
        }

        /// <summary>
        /// Determines if the variable is a typedef type.
        /// </summary>
        /// <param name="parameter">The variable to check.</param>
        /// <returns>Returns true if the <paramref name="parameter"/> is a typedef; otherwise returns false.</returns>
        public static bool IsTypedefType(IVariable parameter)
        {
            // Returns true if the variable type is of an ITypedefType
            return parameter.Type.Definition is ITypedef;
        }

        /// <summary>
        /// Determines if the variable is a delegate type.
        /// </summary>
        /// <param name="parameter">The variable to check.</param>
        /// <returns>Returns true if the <paramref name="parameter"/> is a function pointer; otherwise returns false.</returns>
        public static bool IsDelegateType(IVariable parameter)
        {
            // Returns true if the variable type is of an IFunctionPointer
            return parameter.Type.Definition is IFunctionPointer;
        }

        /// <summary>
        /// Gets the ITypedef at the end of a typedef chain.
        /// </summary>
        public static ITypedef GetRootTypedefDefinition(ITypedef typedef)
        {
            // This follows Type.Definition until the definition is no longer a typedef. A chain
            // that loops back on itself would never end.
            while (typedef.Type.Definition is ITypedef)
            {
                typedef = typedef.Type.Definition as ITypedef;
            }

            return typedef;
        }

        /// <summary>
        /// Gets the total number of pointer on a typedef chain.
        /// </summary>
        public static Int32 GetTypedefPointerCount(ITypedef typedef)
        {
            Int32 pointerCount = 0;
            while (typedef != null)
            {
                // Each typedef is checked as a variable, so the '*' characters on every link are
                // added up.
                pointerCount += GetPointerCount(typedef);
                typedef = typedef.Type.Definition as ITypedef;
            }

            return pointerCount;
        }

        /// <summary>
        /// Gets the total array size of a typedef chaim.
        /// </summary>
        public static Int32 GetTypedefArraySize(ITypedef typedef)
        {
            int arraySize = 0;

            while (typedef != null)
            {
                // Zero is the same "nothing yet" marker as in GetArraySize. For example, typedef
                // int A[2] and typedef A B[3] give 6. A link with no array size leaves the product
                // as it is.
                if (arraySize == 0)
                {
                    arraySize = GetArraySize(typedef);
                }
                else if (GetArraySize(typedef) != 0)
                {
                    arraySize *= GetArraySize(typedef);
                }

                typedef = typedef.Type.Definition as ITypedef;
            }

            return arraySize;
        }

        /// <summary>
        /// Gets a read-only collection of <see cref="ITypedef"/>s in the typedef chain.
        /// </summary>
        /// <param name="typedef">The last typedef in the chain.</param>
        /// <param name="reverseList">When true the list is reversed during return creation.</param>
        /// <returns>Returns a read-only collection of typedefs.</returns>
        public static IList<ITypedef> GetTypedefChain(ITypedef typedef, bool reverseList)
        {
            List<ITypedef> typedefList = new List<ITypedef>();
            while (typedef != null)
            {
                // The list runs from the typedef passed in down to the root. When reversed, the
                // root comes first.
                typedefList.Add(typedef);
                typedef = typedef.Type.Definition as ITypedef;
            }

            if (reverseList)
            {
                typedefList.Reverse();
            }

            // The list is wrapped so callers cannot change it.
            return new ReadOnlyCollection<ITypedef>(typedefList);
        }

        /// <summary>
        /// Determines if the variable is an unnamned struct variable.
        /// </summary>
        public static bool IsAnonymousTypeVariable(IVariable variable)
        {
            // The variable is anonymous only when both its own name and its type's name are empty.
            return
                String.IsNullOrEmpty(variable.Name) &&
                String.IsNullOrEmpty(variable.Type.Definition.Name);
        }

        /// <summary>
        /// Determines if the definition is an unnamned struct definition.
        /// </summary>
        public static bool IsAnonymousTypeDefinition(IDefinition definition)
        {
            // Only an unnamed struct, class or union counts. An unnamed enum or typedef does not.
            return
                String.IsNullOrEmpty(definition.Name) &&
                VariableType.IsStructPtrType(definition);
        }
    }
}
