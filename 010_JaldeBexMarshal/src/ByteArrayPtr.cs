namespace JaldeBex.Marshal
{
    /// <summary>
    /// Implementation of ArrayPtr for char* (8-bit char) pointer
    /// </summary>
    public class ByteArrayPtr : ArrayPtr<byte>
    {
        /// <summary>
        /// Create an array pointer over a .NET array.
        /// </summary>
        /// <param name="array">The array that is wrapped by the pointer</param>
        public ByteArrayPtr(byte[] array)
            : base(array)
        {
        }

        /// <summary>
        /// Create an array pointer over an empty array.
        /// </summary>
        public ByteArrayPtr()
        {
        }

        /// <summary>
        /// Create an array pointer over a zeroed array of the specified size.
        /// </summary>
        /// <param name="size">The size of the array</param>
        public ByteArrayPtr(int size)
            : base(size)
        {
        }

        /// <summary>
        /// Create an array pointer over native memory that is already allocated.
        /// </summary>
        /// <param name="pointer">The pointer to treat as char array</param>
        public ByteArrayPtr(System.IntPtr pointer)
            : base(pointer)
        {
        }

        /// <summary>
        /// Create an array pointer over the 8-bit chars of a string.
        /// </summary>
        /// <param name="value">The string that is wrapped</param>
        public ByteArrayPtr(string value)
            : base(GetBytes(value))
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="inner"></param>
        protected ByteArrayPtr(ByteArrayPtr inner)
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
                return MarshalToString.PtrToStringAnsi(pin.Pointer, length);
            }
        }

        /// <summary>
        /// Rewrite the contents of the array with the given contents of the string
        /// </summary>
        /// <param name="value">The string to copy from</param>
        public virtual void CopyFrom(string value)
        {
            // Copies the chars only, with no null terminator, as WCharArrayPtr does.
            CopyFrom(GetBytes(value));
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
                return MarshalToString.PtrToStringAnsi(pin.Pointer);
            }
        }

        /// <summary>
        /// Convert array pointer to a string
        /// </summary>
        /// <param name="array">The array to convert from</param>
        /// <returns>The string that represents the pointer</returns>
        public static implicit operator string(ByteArrayPtr array)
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
        public static implicit operator ByteArrayPtr(string value)
        {
            if (value == null)
            {
                return null;
            }

            return new ByteArrayPtr(value);
        }

        /// <summary>
        /// Gets the chars of the string in the system's 8-bit encoding, the one PtrToStringAnsi
        /// reads.
        /// </summary>
        static byte[] GetBytes(string value)
        {
            return System.Text.Encoding.Default.GetBytes(value);
        }
    }
}
