namespace JaldeBex.Export
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Provides get-only proeprties that contain <see cref="MethodInfo"/>s for pointer operations.
    /// </summary>
    internal static class IntPtrMethods
    {
        /// <summary>
        /// Gets the <see cref="MethodInfo"/> for <see cref="IntPtr"/>::ToInt64().
        /// </summary>
        private static MethodInfo GetIntPtrToInt64Method()
        {
            // This runs during type initialization, so a failed lookup surfaces as a
            // TypeInitializationException on the first use of any IntPtrMethods member.
            MethodInfo method = Types.IntPtrType.GetMethod("ToInt64", BindingFlags.Public | BindingFlags.Instance);
            if (method == null)
            {
                throw new InvalidOperationException("Cannot get IntPtr::ToInt64 MethodInfo");
            }

            return method;
        }

        /// <summary>
        /// Gets the <see cref="MethodInfo"/> for <see cref="IntPtr"/> explicit conversion from a <see cref="long"/>.
        /// </summary>
        private static MethodInfo GetConvertInt64ToIntPtrMethod()
        {
            // IntPtr has several op_Explicit overloads, so the parameter type array picks the one
            // taking a long; a name-only lookup would be ambiguous.
            MethodInfo method = Types.IntPtrType.GetMethod("op_Explicit", new Type[] { typeof(Int64) });
            if (method == null)
            {
                throw new InvalidOperationException("Cannot get IntPtr::op_Explicit(long) MethodInfo");
            }

            return method;
        }

        /// <summary>
        /// Gets the <see cref="MethodInfo"/> for <see cref="IntPtr"/>::ToPointer.
        /// </summary>
        private static MethodInfo GetToPointerMethod()
        {
            // ToPointer returns void*, so IL that calls it is unverifiable and needs an unsafe
            // context.
            MethodInfo method = Types.IntPtrType.GetMethod("ToPointer", BindingFlags.Public | BindingFlags.Instance);
            if (method == null)
            {
                throw new InvalidOperationException("Cannot get IntPtr::ToInt64 MethodInfo");
            }

            return method;
        }

        /// <summary>
        /// Gets the field info for <see cref="IntPtr"/>::Zero.
        /// </summary>
        private static FieldInfo GetZeroField()
        {
            // Zero is a static readonly field, so emitted code reads it with ldsfld rather than
            // calling a getter.
            FieldInfo field = Types.IntPtrType.GetField("Zero", BindingFlags.Public | BindingFlags.Static);
            if (field == null)
            {
                throw new InvalidOperationException("Canot get IntPtr::Zero FieldInfo");
            }

            return field;
        }

        /// <summary>
        /// Gets the <see cref="MethodInfo"/> for <see cref="IntPtr"/>::op_Equality.
        /// </summary>
        private static MethodInfo GetEqualsMethod()
        {
            // Reflection names operator == as op_Equality; it takes two IntPtr values and returns
            // a bool.
            MethodInfo method = Types.IntPtrType.GetMethod("op_Equality", BindingFlags.Public | BindingFlags.Static);
            if (method == null)
            {
                throw new InvalidOperationException("Canot get IntPtr::op_Equality MethodInfo");
            }

            return method;
        }

        /// <summary>
        /// Returns the <see cref="MethodInfo"/> for the <see cref="IntPtr"/>::ToInt64 method.
        /// </summary>
        public static readonly MethodInfo IntPtrToInt64Method = GetIntPtrToInt64Method();

        /// <summary>
        /// Return the <see cref="MethodInfo"/> for the <see cref="IntPtr"/> explicit conversion from a <see cref="long"/>.
        /// </summary>
        public static readonly MethodInfo ConvertInt64ToIntPtrMethod = GetConvertInt64ToIntPtrMethod();

        /// <summary>
        /// Returns the <see cref="MethodInfo"/> for the <see cref="IntPtr"/>::ToPointer method.
        /// </summary>
        public static readonly MethodInfo ToPointerMethod = GetToPointerMethod();

        /// <summary>
        /// Returns the <see cref="FieldInfo"/> for the <see cref="IntPtr"/>::Zero field.
        /// </summary>
        public static readonly FieldInfo ZeroField = GetZeroField();

        /// <summary>
        /// Returns the <see cref="MethodInfo"/> for the <see cref="IntPtr"/>::op_Equality method.
        /// </summary>
        public static readonly MethodInfo EqualsMethod = GetEqualsMethod();
    }
}
