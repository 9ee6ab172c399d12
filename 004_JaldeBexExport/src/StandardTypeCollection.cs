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

            Add(StandardTypes.Bool, typeof(bool));
            Add(StandardTypes.UChar, typeof(byte));
            Add(StandardTypes.Double, typeof(double));
            Add(StandardTypes.Float, typeof(float));
            Add(StandardTypes.UInt, typeof(int));
            Add(StandardTypes.SLongLong, typeof(long));
            Add(StandardTypes.SLong, typeof(int));
            Add(StandardTypes.SInt, typeof(int));
            Add(StandardTypes.SShort, typeof(short));
            Add(StandardTypes.UShort, typeof(Int32));
            Add(StandardTypes.Void, typeof(void));
            Add(StandardTypes.WChar, typeof(Char));
            Add(StandardTypes.ULong, typeof(Int32));
            Add(StandardTypes.ULongLong, typeof(Int16));
            Add(StandardTypes.SChar, typeof(SByte));
            Add(StandardTypes.LongDouble, typeof(Int16));
            Add(StandardTypes.Pointer, typeof(IntPtr));
            Add(StandardTypes.IntPtr, typeof(IntPtr));
        }

        static private void Add(StandardTypes standardType, Type type)
        {
            _mapStandardTypeToType.Add(standardType, type);
        }

        static public Type GetType(StandardTypes type, bool isLong)
        {
            Type returnType;
            _mapStandardTypeToType.TryGetValue(type, out returnType);

            // Modify the return value when long is true and signed int is the type...
            if (isLong && (type == StandardTypes.SInt))
            {
                return Types.LongType;
            }

            return returnType;
        }

        static private Dictionary<StandardTypes, Type> _mapStandardTypeToType;
    }
}
