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
        /// <param name="other"></param>
        protected ByteArrayPtr(ByteArrayPtr other)
            : base(other)
        {
        }

        /// <summary>
        /// Gets the chars of the string in the system's 8-bit (ANSI) encoding.
        /// </summary>
        static byte[] GetBytes(string value)
        {
            return System.Text.Encoding.Default.GetBytes(value);
        }
    }
}
