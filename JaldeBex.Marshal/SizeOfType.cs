namespace JaldeBex.Marshal
{
    using System;
    using System.Reflection.Emit;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Get the size of specific type, includes wrapper methods for framework workarounds.
    /// </summary>
    public static class SizeOfType
    {
        /// <summary>
        /// True iff types built using TypeBuilder must be handled (full .NET framework).
        /// </summary>
        private static readonly bool HasTypeBuilderType = GetHasTypeBuilderType();

        /// <summary>
        /// Get the size of a specific type.
        /// </summary>
        /// <param name="type">The type to handle</param>
        /// <returns>The size in bytes of the type.</returns>
        public static int Get(Type type)
        {
            // The size can only be measured for a built runtime type. A TypeBuilder is replaced by
            // its built type once IsCreated reports true.
            type = HandleTypeBuilder(type);

            // To support enums.
            if (IsEnumType(type))
            {
                // Enums are taken as 4 bytes, matching the Int32 read and write used for enum
                // fields.
                return 4;
            }

            // To support bool.
            if (type == StandardTypes.Bool)
            {
                // Marshal.SizeOf reports bool as the 4-byte Win32 BOOL. Here it is 1 byte,
                // matching ReadBoolFromField and WriteBoolToField.
                return 1;
            }

            // To support char.
            if (type == StandardTypes.Char)
            {
                // Marshal.SizeOf reports char as a 1-byte ANSI char. Here it is the 2-byte wchar_t,
                // matching ReadCharFromField and the char reader/writer.
                return 2;
            }

            return Marshal.SizeOf(type);
        }

        private static bool IsEnumType(Type type)
        {
            // Walks up the base types, so any type derived from the Enum base type counts.
            while (type != null)
            {
                if (type == StandardTypes.Enum)
                {
                    return true;
                }

                type = type.BaseType;
            }

            return false;
        }

        /// <summary>
        /// Handle types that are marked as TypeBuilder.
        /// </summary>
        /// <param name="type">The type to handle</param>
        /// <returns>The created type if this is a TypeBuilder that has already been created</returns>
        private static Type HandleTypeBuilder(Type type)
        {
            if (HasTypeBuilderType)
            {
                return HandleTypeBuilderInternal(type);
            }

            return type;
        }

        private static Type HandleTypeBuilderInternal(Type type)
        {
            TypeBuilder builder = type as TypeBuilder;
            if (builder != null && builder.IsCreated())
            {
                type = builder.CreateType();
            }

            return type;
        }
        
        private static bool GetHasTypeBuilderType()
        {
            // Evaluated once, when the static field is initialized. TypeBuilder handling is
            // skipped on runtimes where this returns false.
            return OSTester.IsFullDotNetMachine();
        }
    }
}
