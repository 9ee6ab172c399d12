/*
 * Maps a CLR type to the public instance accessor on Types.DllVariableCollectionType that reads or
 * writes a variable of that type. GetGetMethod and GetSetMethod test the type in the same order:
 * IPinnable types first, then bool, byte, short, char, int, long and double, then any other value
 * type through a generic struct accessor; anything else throws InvalidOperationException.
 * GetReadStructByValueMethod always returns the generic by-value IPinnable reader closed over the
 * given type.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using JaldeBex.Parser;

namespace JaldeBex.Export
{
    internal static class DllVariableCollectionMethods
    {
        /// <summary>
        /// Each accessor is looked up by name among public instance methods; char shares the Int16
        /// accessor with short, both being 16-bit types.
        /// </summary>
        public static MethodInfo GetGetMethod(Type type)
        {
            MethodInfo getMethod = null;

            // The IPinnable test comes before the primitive and value-type checks, so an IPinnable
            // value type gets the IPinnable accessor rather than GetStructValue.
            if (Types.IsIPinnableType(type))
            {
                getMethod = Types.DllVariableCollectionType.GetMethod("GetIPinnableValue", BindingFlags.Instance | BindingFlags.Public);
                // The IPinnable and struct getters are generic and are closed over the requested
                // type, e.g. GetIPinnableValue with T set to type, so the emitted call returns
                // that exact type.
                getMethod = getMethod.MakeGenericMethod(type);
            }
            else if (type == Types.BoolType)
                getMethod = Types.DllVariableCollectionType.GetMethod("GetBoolValue", BindingFlags.Instance | BindingFlags.Public);
            else if (type == Types.ByteType)
                getMethod = Types.DllVariableCollectionType.GetMethod("GetByteValue", BindingFlags.Instance | BindingFlags.Public);
            else if (type == Types.ShortType)
                getMethod = Types.DllVariableCollectionType.GetMethod("GetInt16Value", BindingFlags.Instance | BindingFlags.Public);
            else if (type == Types.CharType)
                getMethod = Types.DllVariableCollectionType.GetMethod("GetInt16Value", BindingFlags.Instance | BindingFlags.Public);
            else if (type == Types.IntType)
                getMethod = Types.DllVariableCollectionType.GetMethod("GetInt32Value", BindingFlags.Instance | BindingFlags.Public);
            else if (type == Types.LongType)
                getMethod = Types.DllVariableCollectionType.GetMethod("GetInt64Value", BindingFlags.Instance | BindingFlags.Public);
            else if (type == Types.DoubleType)
                getMethod = Types.DllVariableCollectionType.GetMethod("GetDoubleValue", BindingFlags.Instance | BindingFlags.Public);
            else if (type.IsValueType)
            {
                // Any value type not matched above, such as an enum, a struct, or a primitive like
                // float that has no dedicated accessor, falls to the generic struct getter.
                getMethod = Types.DllVariableCollectionType.GetMethod("GetStructValue", BindingFlags.Instance | BindingFlags.Public);
                getMethod = getMethod.MakeGenericMethod(type);
            }
            else
                throw new InvalidOperationException(string.Format("Unable to get variable get method for type {0}", type.FullName));

            return getMethod;
        }

        /// <summary>
        /// Mirrors GetGetMethod case for case, including char using the Int16 setter, so a
        /// variable's getter and setter are chosen by the same rules.
        /// </summary>
        public static MethodInfo GetSetMethod(Type type)
        {
            MethodInfo setMethod = null;

            if (Types.IsIPinnableType(type))
            {
                setMethod = Types.DllVariableCollectionType.GetMethod("SetIPinnableValue", BindingFlags.Instance | BindingFlags.Public);
            }
            else if (type == Types.BoolType)
                setMethod = Types.DllVariableCollectionType.GetMethod("SetBoolValue", BindingFlags.Instance | BindingFlags.Public);
            else if (type == Types.ByteType)
                setMethod = Types.DllVariableCollectionType.GetMethod("SetByteValue", BindingFlags.Instance | BindingFlags.Public);
            else if (type == Types.ShortType)
                setMethod = Types.DllVariableCollectionType.GetMethod("SetInt16Value", BindingFlags.Instance | BindingFlags.Public);
            else if (type == Types.CharType)
                setMethod = Types.DllVariableCollectionType.GetMethod("SetInt16Value", BindingFlags.Instance | BindingFlags.Public);
            else if (type == Types.IntType)
                setMethod = Types.DllVariableCollectionType.GetMethod("SetInt32Value", BindingFlags.Instance | BindingFlags.Public);
            else if (type == Types.LongType)
                setMethod = Types.DllVariableCollectionType.GetMethod("SetInt64Value", BindingFlags.Instance | BindingFlags.Public);
            else if (type == Types.DoubleType)
                setMethod = Types.DllVariableCollectionType.GetMethod("SetDoubleValue", BindingFlags.Instance | BindingFlags.Public);
            else if (type.IsValueType)
            {
                // Closed over the type, as in GetGetMethod, so the setter takes that exact value
                // type.
                setMethod = Types.DllVariableCollectionType.GetMethod("SetStructValue", BindingFlags.Instance | BindingFlags.Public);
                setMethod = setMethod.MakeGenericMethod(type);
            }
            else
                throw new InvalidOperationException(string.Format("Unable to get variable set method for type {0}", type.FullName));

            return setMethod;
        }

        /// <summary>
        /// Performs no type test; the reader is closed over whatever type is passed, so a type that
        /// breaks the generic method's constraints fails in MakeGenericMethod with
        /// ArgumentException.
        /// </summary>
        public static MethodInfo GetReadStructByValueMethod(Type type)
        {
            MethodInfo method = Types.DllVariableCollectionType.GetMethod("GetIPinnableValueByValue", BindingFlags.Instance | BindingFlags.Public);
            // Fails here with a clear message if the collection type has no such public instance
            // method, instead of later on a null MethodInfo.
            if (method == null)
                throw new InvalidOperationException(string.Format("Unable to get DllVariableCollectionMethods::GetIPinnableValueByValue MethodInfo", type.FullName));

            method = method.MakeGenericMethod(type);

            return method;
        }
    }
}
