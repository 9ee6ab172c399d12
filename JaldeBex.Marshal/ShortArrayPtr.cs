namespace JaldeBex.Marshal
{
    /// <summary>
    /// Implementation of ArrayPtr for short* pointer, which also holds 16-bit strings
    /// </summary>
    public class ShortArrayPtr : ArrayPtr<short>
    {
        /// <summary>
        /// Create an array pointer over a .NET array.
        /// </summary>
        /// <param name="array">The array that is wrapped by the pointer</param>
        public ShortArrayPtr(short[] array)
            : base(array)
        {
        }

        /// <summary>
        /// Create an array pointer over an empty array.
        /// </summary>
        public ShortArrayPtr()
        {
        }

        /// <summary>
        /// Create an array pointer over a zeroed array of the specified size.
        /// </summary>
        /// <param name="size">The size of the array</param>
        public ShortArrayPtr(int size)
            : base(size)
        {
        }

        /// <summary>
        /// Create an array pointer over native memory that is already allocated.
        /// </summary>
        /// <param name="pointer">The pointer to treat as short array</param>
        public ShortArrayPtr(System.IntPtr pointer)
            : base(pointer)
        {
        }

        /// <summary>
        /// Create an array pointer over the 16-bit chars of a string.
        /// </summary>
        /// <param name="value">The string that is wrapped</param>
        public ShortArrayPtr(string value)
            : base(GetShorts(value))
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        protected ShortArrayPtr(ShortArrayPtr other)
            : base(other)
        {
        }

        /// <summary>
        /// Gets the UTF-16 chars of the string as shorts.
        /// </summary>
        static short[] GetShorts(string value)
        {
            var result = new short[value.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (short)value[i];
            }

            return result;
        }
    }
}
