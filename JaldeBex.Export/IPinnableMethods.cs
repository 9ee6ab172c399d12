using System;
using System.Reflection;

namespace JaldeBex.Export
{
    /// <summary>
    /// Resolves IPinnable.Pin and the constructors of pinnable wrapper types (array, struct and
    /// delegate pointers) for emitting calls to them.
    /// </summary>
    internal static class IPinnableMethods
    {
        private static MethodInfo GetPinMethodInfo()
        {
            MethodInfo pinMethod = Types.IPinnableType.GetMethod("Pin", BindingFlags.Instance | BindingFlags.Public);
            if (pinMethod == null)
            {
                throw new InvalidOperationException("Couldn't get IPinnable::Pin MethodInfo");
            }

            return pinMethod;
        }

        /// <summary>
        /// The constructor that wraps a native pointer, used when a pointer comes back from native
        /// code.
        /// </summary>
        public static ConstructorInfo GetIntPtrConstructor(Type pinnableType)
        {
            ConstructorInfo constructorInfo = ReflectionHelpers.GetConstructor(pinnableType, new[] { Types.IntPtrType }, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (constructorInfo == null)
            {
                throw new InvalidOperationException(string.Format("Couldn't get {0}::ctor(IntPtr) ConstructorInfo", pinnableType.Name));
            }

            return constructorInfo;
        }

        /// <summary>
        /// The constructor taking another instance of the same type; null when there is none.
        /// </summary>
        public static ConstructorInfo GetCopyConstructor(Type pinnableType)
        {
            return ReflectionHelpers.GetCopyConstructor(pinnableType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        /// <summary>
        /// The constructor with the given parameter types; null when there is none.
        /// </summary>
        public static ConstructorInfo GetConstructor(Type pinnableType, Type[] parameterTypes)
        {
            return ReflectionHelpers.GetConstructor(pinnableType, parameterTypes, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Resolved in the static initialiser, so a failed lookup surfaces as a
        /// TypeInitializationException on first use.
        /// </summary>
        public static readonly MethodInfo Pin = GetPinMethodInfo();
    }
}
