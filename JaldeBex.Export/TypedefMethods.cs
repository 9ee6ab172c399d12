/*
 * Finds the public instance getter of the Value property on a given type and throws when it is
 * missing.
 */
using System;
using System.Reflection;

namespace JaldeBex.Export
{
    internal static class TypedefMethods
    {
        public static readonly string ValuePropertyName = "Value";

        public static MethodInfo GetValuePropertyGetMethod(Type parent)
        {
            // Property getters are compiled as get_<Name> methods, so this looks for get_Value.
            MethodInfo method = parent.GetMethod("get_" + ValuePropertyName, BindingFlags.Public | BindingFlags.Instance);
            if (method == null)
            {
                throw new InvalidOperationException("Couldn't find Typedef<>::Value property get method");
            }
            return method;
        }
    }
}
