using System;

namespace JaldeBex.Export
{
    /// <summary>
    /// Provides helper methods for reflection types.
    /// </summary>
    static class TypeHelpers
    {
        /// <summary>
        /// Gets the possible reference type of type.
        /// </summary>
        /// <param name="type">Type to check</param>
        /// <returns>Type from a reference</returns>
        public static Type GetTypeFromByRefType(Type type)
        {
            // Unwraps a ref or out parameter type to its element type; other types return
            // unchanged.
            if (type.IsByRef)
            {
                return type.GetElementType();
            }

            return type;
        }

        /// <summary>
        /// Gets whether the specified type is a System.ValueType
        /// <example>
        /// <code>
        /// IsValueType(typeof(bool)) == true
        /// Isvaluetype(typeof(StreamReader)) == false
        /// </code>
        /// </example>
        /// </summary>
        /// <param name="type">Type to check</param>
        /// <returns>Returns true if the type derives from System.ValueType</returns>
        public static bool IsValueType(Type type)
        {
            // Also true for System.ValueType itself, which is a class and so reports IsValueType
            // as false.
            return type.IsValueType || type == typeof(ValueType);
        }
    }
}
