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
        /// <param name="inner"></param>
        protected ShortArrayPtr(ShortArrayPtr inner)
            : base(inner)
        {
        }

        /// <summary>
        /// Convert the native buffer with specific size to string
        /// </summary>
        /// <returns>The string representation of the contents</returns>
        public string ToString(int length)
        {
            using (IPin pin = Pin())
            {
                return MarshalToString.PtrToStringUni(pin.Pointer, length);
            }
        }

        /// <summary>
        /// Rewrite the contents of the array with the given contents of the string
        /// </summary>
        /// <param name="value">The string to copy from</param>
        public virtual void CopyFrom(string value)
        {
            // Copies the chars only, with no null terminator, as WCharArrayPtr does.
            CopyFrom(GetShorts(value));
        }

        /// <summary>
        /// Convert the array to a string
        /// </summary>
        /// <returns>The string representation of the contents</returns>
        public override string ToString()
        {
            using (IPin pin = Pin())
            {
                // Reads up to the first null char, so the buffer must contain a terminator.
                return MarshalToString.PtrToStringUni(pin.Pointer);
            }
        }

        /// <summary>
        /// Convert array pointer to a string
        /// </summary>
        /// <param name="array">The array to convert from</param>
        /// <returns>The string that represents the pointer</returns>
        public static implicit operator string(ShortArrayPtr array)
        {
            if (array == null)
            {
                return null;
            }

            return array.ToString();
        }

        /// <summary>
        /// Convert a string to array
        /// </summary>
        /// <param name="value">The string to convert from</param>
        /// <returns>The array that represents the string</returns>
        public static implicit operator ShortArrayPtr(string value)
        {
            if (value == null)
            {
                return null;
            }

            return new ShortArrayPtr(value);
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
