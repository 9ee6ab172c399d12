/*
 * Maps a parser access level to the reflection method attributes used when emitting a method, with
 * any value not listed falling back to public.
 */
using System.Reflection;
using JaldeBex.Parser;

namespace JaldeBex.Export
{
    internal static class AccessTypesMethodAttributeTranslator
    {
        public static MethodAttributes GetMethodAttribute(JaldeBex.Parser.AccessTypes accessType)
        {
            switch (accessType)
            {
                // Unknown access levels take the public branch.
                default:
                case AccessTypes.Public:
                    return MethodAttributes.Public;
                case AccessTypes.Protected:
                    return MethodAttributes.Family;
                case AccessTypes.Private:
                    return MethodAttributes.Private;
            }
        }
    }
}
