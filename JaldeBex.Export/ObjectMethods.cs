/*
 * Resolves the public instance GetHashCode, Equals(object), ToString and GetType methods of a
 * given type, throwing InvalidOperationException when a lookup finds nothing. Type.GetMethod
 * searches inherited members, so a type that overrides one of these yields its override. Otherwise
 * the System.Object declaration is returned.
 */
using System;
using System.Reflection;

namespace JaldeBex.Export
{
    /// <summary>
    /// Provides MethodInfo lookups for the System.Object methods of a type.
    /// </summary>
    static class ObjectMethods
    {
        public static MethodInfo GetHashCodeMethodInfo(Type type)
        {
            MethodInfo method = type.GetMethod("GetHashCode", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (method == null)
            {
                throw new InvalidOperationException("Unable to get Object::GetHashCode MethodInfo");
            }

            return method;
        }

        public static MethodInfo GetEqualsMethodInfo(Type type)
        {
            // Only the overload taking a single object parameter matches, so an Equals(T) overload
            // on the type is ignored.
            MethodInfo method = type.GetMethod("Equals", BindingFlags.Public | BindingFlags.Instance, null, new Type[] { Types.ObjectType }, null);
            if (method == null)
            {
                throw new InvalidOperationException("Unable to get Object::Equals MethodInfo");
            }

            return method;
        }

        public static MethodInfo GetToStringMethodInfo(Type type)
        {
            MethodInfo method = type.GetMethod("ToString", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (method == null)
            {
                throw new InvalidOperationException("Unable to get Object::ToString MethodInfo");
            }

            return method;
        }

        public static MethodInfo GetTypeMethodInfo(Type type)
        {
            // GetType is not virtual, so this resolves to System.Object.GetType for any type.
            MethodInfo method = type.GetMethod("GetType", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (method == null)
            {
                throw new InvalidOperationException("Unable to get Object::GetType MethodInfo");
            }

            return method;
        }
    }
}
