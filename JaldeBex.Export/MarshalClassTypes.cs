/*
 * Chooses the managed pointer-wrapper type used to marshal an array variable. Byte, char and short
 * element types map straight to dedicated wrappers. Failing that, a variable declared through a
 * typedef is followed to its root typedef, and a standard char, wchar or short there picks the
 * same wrappers. Anything else becomes ArrayPtr<T> over the element type.
 */
using System;
using JaldeBex.Parser;

namespace JaldeBex.Export
{
    internal static class MarshalClassTypes
    {
        public static Type GetArrayPtrType(IVariable variable, Type arrayElementType)
        {
            if (arrayElementType == Types.ByteType)
                return Types.ByteArrayPtrType;
            else if (arrayElementType == Types.CharType)
                return Types.WCharArrayPtrType;
            else if (arrayElementType == Types.ShortType)
                return Types.ShortArrayPtrType;

            var typedefDefinition = variable.Type.Definition as ITypedef;
            if (typedefDefinition != null)
            {
                var rootTypedef = VariableType.GetRootTypedefDefinition(typedefDefinition);
                var standardType = rootTypedef.Type.Definition as IStandardType;

                if (standardType != null)
                {
                    // A native char is one byte, so it maps to the byte wrapper. The managed char
                    // element type checked above is two bytes, so it maps to the wide-char
                    // wrapper.
                    if (standardType.Type == StandardTypes.CharType)
                        return Types.ByteArrayPtrType;
                    else if (standardType.Type == StandardTypes.WCharType)
                        return Types.WCharArrayPtrType;
                    else if (standardType.Type == StandardTypes.ShortType)
                        return Types.ShortArrayPtrType;
                }
            }

            // Reached both for non-typedef variables and for typedefs whose root is not one of the
            // three standard types. For example, an int element type yields ArrayPtr<int>.
            return Types.ArrayPtrType.MakeGenericType(new[] { arrayElementType });
        }
    }
}
