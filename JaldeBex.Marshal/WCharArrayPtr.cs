namespace JaldeBex.Marshal
{
    /// <summary>
    /// Implementation of ArrayPtr for wchar_t* pointer
    /// </summary>
    public class WCharArrayPtr : ArrayPtr<char>
    {
        /// <summary>
        /// Create a structure with array of objects inside. The struct is allocated in the native heap.
        /// </summary>
        /// <param name="array">The array that is wrapped by the pointer</param>
        public WCharArrayPtr(char[] array)
            : base(array)
        {
        }

        /// <summary>
        /// Create a structure with array of objects inside. The struct is allocated in the native heap.
        /// </summary>
        public WCharArrayPtr()
        {
        }

        /// <summary>
        /// Create a structure with array of objects inside with specified size. The struct is allocated in the native heap.
        /// </summary>
        /// <param name="size">The size of the array to allocate in the native heap</param>
        public WCharArrayPtr(int size)
            : base(size)
        {
        }

        /// <summary>
        /// Create a structure instance taking an external pointer of the struct. The struct pointed is already allocated.
        /// </summary>
        /// <param name="pointer">The pointer to treat as wchar array</param>
        public WCharArrayPtr(System.IntPtr pointer)
            : base(pointer)
        {
        }

        /// <summary>
        /// Create a structure with array of objects inside. The struct is allocated in the native heap.
        /// </summary>
        /// <param name="value">The string that is wrapped in the native heap, with a null terminator</param>
        public WCharArrayPtr(string value)
            : base((value + '\0').ToCharArray())
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        protected WCharArrayPtr(WCharArrayPtr other)
            : base(other)
        {
        }

        /// <summary>
        /// Convert the native buffer with specific size to string
        /// </summary>
        /// <returns>The string representation of the contents</returns>
        public string ToString(int length)
        {
            // Pinned so any array storage behind the pointer stays fixed while it is read. Exactly
            // length chars are read, and embedded nulls are kept.
            using (IPin pin = Pin())
            {
                return MarshalToString.PtrToStringUni(pin.Pointer, length);
            }
        }

        /// <summary>
        /// Rewrite the contents of the array with the given contents of the string
        /// </summary>
        /// <param name="value">The array to copy from</param>
        /// <returns>The array representation of the string</returns>
        public virtual void CopyFrom(string value)
        {
            // Copies the chars and a null terminator, so ToString() without a length ends at the
            // new text.
            CopyFrom((value + '\0').ToCharArray());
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
        public static implicit operator string(WCharArrayPtr array)
        {
            // A null wrapper maps to a null string, so null passes through in both directions.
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
        public static implicit operator WCharArrayPtr(string value)
        {
            if (value == null)
            {
                return null;
            }

            // Each conversion allocates a new native buffer that the caller is responsible for
            // disposing.
            return new WCharArrayPtr(value);
        }
    }
}
