/*
 * Translates the parser's StandardTypes values into managed types. A static constructor fills a
 * private dictionary once, and GetType reads from it. GetType also promotes int and long to a
 * 64-bit type when the isLong flag is set.
 */
using System;
using System.Collections.Generic;
using JaldeBex.Parser;

namespace JaldeBex.Export
{
    static internal class StandardTypeCollection
    {
        /// <summary>
        /// Maps parser standard types to managed types; a type not listed returns null from
        /// GetType.
        /// </summary>
        static StandardTypeCollection()
        {
            _mapStandardTypeToType = new Dictionary<StandardTypes, Type>();

            Add(StandardTypes.BoolType, typeof(bool));
            // Char and Int8 both become byte, an unsigned 8-bit type.
            Add(StandardTypes.CharType, typeof(byte));
            Add(StandardTypes.Int8Type, typeof(byte));
            Add(StandardTypes.DoubleType, typeof(double));
            Add(StandardTypes.FloatType, typeof(float));
            Add(StandardTypes.IntType, typeof(int));
            Add(StandardTypes.Int32Type, typeof(int));
            // Plain long is 32 bits here, the same as int; only the isLong path in GetType yields
            // a 64-bit type.
            Add(StandardTypes.LongType, typeof(int));
            Add(StandardTypes.SizeType, typeof(int));
            Add(StandardTypes.ErrNoType, typeof(int));
            Add(StandardTypes.Int64Type, typeof(long));
            Add(StandardTypes.ShortType, typeof(short));
            Add(StandardTypes.ShortIntType, typeof(short));
            Add(StandardTypes.Int16Type, typeof(short));
            Add(StandardTypes.VoidType, typeof(void));
            // WChar becomes System.Char, a 16-bit UTF-16 code unit.
            Add(StandardTypes.WCharType, typeof(Char));
            // Both pointer widths become IntPtr, whose size follows the running process.
            Add(StandardTypes.Ptr32Type, typeof(IntPtr));
            Add(StandardTypes.Ptr64Type, typeof(IntPtr));
        }

        static private void Add(StandardTypes standardType, Type type)
        {
            // Dictionary.Add throws on a repeated key, so each standard type may be listed only
            // once above.
            _mapStandardTypeToType.Add(standardType, type);
        }

        /// <summary>
        /// For example, GetType(IntType, true) and GetType(LongType, true) both return
        /// Types.LongType, while GetType(ShortType, true) ignores the flag and returns short.
        /// </summary>
        static public Type GetType(StandardTypes type, bool isLong)
        {
            Type returnType;
            _mapStandardTypeToType.TryGetValue(type, out returnType);

            // Modify the return value when long is true and int or long is the type ("long long")...
            if (isLong && (type == StandardTypes.IntType || type == StandardTypes.LongType))
            {
                return Types.LongType;
            }

            return returnType;
        }

        static private Dictionary<StandardTypes, Type> _mapStandardTypeToType;
    }
}
