using System;
using System.Reflection;

namespace JaldeBex.Export
{
    /// <summary>
    /// Caches the IPointer.Pointer getter, which gives the native address of a pin.
    /// </summary>
    internal static class IPointerMethods
    {
        private static MethodInfo GetPointerMethodInfo()
        {
            MethodInfo pointerMethod = Types.IPointerType.GetMethod("get_Pointer", BindingFlags.Instance | BindingFlags.Public);
            if (pointerMethod == null)
            {
                throw new InvalidOperationException("Couldn't get IPointer::get_Pointer MethodInfo");
            }

            return pointerMethod;
        }

        /// <summary>
        /// Resolved in the static initialiser, so a failed lookup surfaces as a
        /// TypeInitializationException on first use.
        /// </summary>
        public static readonly MethodInfo PointerMethodInfo = GetPointerMethodInfo();
    }
}
