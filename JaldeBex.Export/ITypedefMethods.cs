namespace JaldeBex.Export
{
    using System;
    using System.Reflection;

    /// <summary>
    /// ITypedef helper methods.
    /// </summary>
    internal static class ITypedefMethods
    {
        /// <summary>
        /// Gets the get_Value method of the given ITypedef type.
        /// 
        /// ITypedef&lt;type&gt;::get_Value()
        /// </summary>
        /// <param name="iTypedefType">ITypedef type that contains the get_Value method.</param>
        /// <returns>MethodInfo instance of get_Value.</returns>
        public static MethodInfo GetValuePropertyMethod(Type iTypedefType)
        {
            var methodInfo = ReflectionHelpers.GetMethod(
                iTypedefType,
                "get_Value",
                BindingFlags.Instance | BindingFlags.Public);

            // A null result means the given type exposes no public instance Value getter, and
            // generation stops here.
            if (methodInfo == null)
            {
                throw new InvalidOperationException("Couldn't get ITypedef<>::get_Value MethodInfo");
            }

            return methodInfo;
        }
    }
}
