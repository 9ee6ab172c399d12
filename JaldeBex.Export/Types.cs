/*
 * Holds cached Type handles for the marshal wrapper types and the framework types that the
 * exporter emits against. It also provides reflection predicates used to classify types while
 * building code. Most checks first strip a by-ref wrapper, then walk the BaseType chain. Generic
 * definitions are matched by FullName rather than by reference, so any type whose generic
 * definition has the same full name matches. The helpers also unwrap element types, compare
 * signatures, map sizes to integer types and resolve TypeBuilders to created types.
 */
using System;
using JaldeBex.Marshal;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Reflection.Emit;

namespace JaldeBex.Export
{
    internal static class Types
    {
        public static readonly Type StructPtrType = typeof(StructPtr<>);
        public static readonly Type ArrayPtrType = typeof(ArrayPtr<>);
        public static readonly Type TypedefType = typeof(ITypedef<>);
        public static readonly Type ByteArrayPtrType = typeof(ByteArrayPtr);
        public static readonly Type WCharArrayPtrType = typeof(WCharArrayPtr);
        public static readonly Type IPinnableType = typeof(IPinnable);
        public static readonly Type IConvertibleType = typeof(IConvertible);

        // CLS definitions
        public static readonly Type VoidType = typeof(void);
        public static readonly Type IntPtrType = typeof(IntPtr);
        public static readonly Type MarshalAsAttributeType = typeof(MarshalAsAttribute);
        public static readonly Type UnmanagedTypeEnumerationType = typeof(UnmanagedType);
        public static readonly Type ByteType = typeof(byte);
        public static readonly Type CharType = typeof(char);
        public static readonly Type MarshalClassType = typeof(System.Runtime.InteropServices.Marshal);
        public static readonly Type TypeClassType = typeof(Type);
        public static readonly Type ShortType = typeof(short);
        public static readonly Type IntType = typeof(int);
        public static readonly Type LongType = typeof(long);
        public static readonly Type FloatType = typeof(float);
        public static readonly Type DoubleType = typeof(double);
        public static readonly Type BoolType = typeof(bool);
        public static readonly Type DefaultMemberAttributeType = typeof(DefaultMemberAttribute);
        public static readonly Type StringType = typeof(string);
        public static readonly Type EnumType = typeof(System.Enum);
        public static readonly Type ValueType = typeof(System.ValueType);
        public static readonly Type MulticastDelegateType = typeof(MulticastDelegate);
        public static readonly Type DelegatePtrType = typeof(DelegatePtr);
        public static readonly Type ObjectType = typeof(object);
        public static readonly Type IPinType = typeof(IPin);
        public static readonly Type IDisposableType = typeof(IDisposable);
        public static readonly Type IPointerType = typeof(IPointer);
        public static readonly Type FieldOffsetAttributeType = typeof(FieldOffsetAttribute);
        public static readonly Type DllVariableCollectionType = typeof(DllVariableCollection);
        public static readonly Type ShortArrayPtrType = typeof(ShortArrayPtr);
        public static readonly Type IComparableGenericType = typeof(System.IComparable<>);
        public static readonly Type IComparableType = typeof(System.IComparable);
        public static readonly Type IEquatableType = typeof(System.IEquatable<>);


        /// <summary>
        /// Only one by-ref level is stripped. A generic type is decided by its own generic
        /// definition alone, and its base is not inspected. A non-generic type walks up its bases,
        /// so class X : ArrayPtr&lt;int&gt; is true via its base.
        /// </summary>
        public static bool IsArrayPtrType(Type type)
        {
            bool isArrayPtrType = false;

            if (type.IsByRef)
                type = type.GetElementType();

            if (type.IsGenericType)
                isArrayPtrType = type.GetGenericTypeDefinition().FullName == ArrayPtrType.FullName;
            else if (type.BaseType != null)
                isArrayPtrType = IsArrayPtrType(type.BaseType);

            return isArrayPtrType;
        }

        public static bool IsStructPtrType(Type type)
        {
            bool isStructPtrType = false;

            if (type.IsByRef)
                type = type.GetElementType();

            if (type.IsGenericType)
                isStructPtrType = type.GetGenericTypeDefinition().FullName == StructPtrType.FullName;
            else if (type.BaseType != null)
                isStructPtrType = IsStructPtrType(type.BaseType);

            return isStructPtrType;
        }

        public static bool IsIPinnableType(Type type)
        {
            return IsArrayPtrType(type) || IsDelegatePtrType(type) || IsStructPtrType(type);
        }

        public static bool IsEnumType(Type type)
        {
            return type.IsEnum;
        }

        /// <summary>
        /// A runtime enum has exactly one instance field holding its value, and that field's type
        /// is the underlying integer type. Any other field count throws.
        /// </summary>
        public static Type GetEnumTypeBaseType(Type type)
        {
            var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (fields != null && fields.Length == 1)
            {
                return fields[0].FieldType;
            }

            throw new InvalidOperationException("Couldn't get enum base type");
        }

        /// <summary>
        /// Interfaces are checked before the base chain, and the first generic ITypedef&lt;&gt;
        /// match returns immediately.
        /// </summary>
        public static bool IsTypedefType(Type type)
        {
            bool isTypedefType = false;

            if (type.IsByRef)
                type = type.GetElementType();

            // check if type implements JaldeBex.Marshal.ITypedef<t>
            var types = type.GetInterfaces();
            foreach (var interfaceType in types)
            {
                if (interfaceType.IsGenericType && interfaceType.GetGenericTypeDefinition().FullName == TypedefType.FullName)
                {
                    return true;
                }
            }

            if (type.BaseType != null)
                isTypedefType = IsTypedefType(type.BaseType);

            return isTypedefType;
        }

        /// <summary>
        /// Returns T from the first StructPtr&lt;T&gt; found walking up from the type. If no such
        /// base exists, it throws ArgumentException.
        /// </summary>
        public static Type GetStructTypedefBaseType(Type type)
        {
            if (type.IsByRef)
                type = type.GetElementType();

            // check if type derives from JaldeBex.Marshal.StructPtr<t>
            while (type != null)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition().FullName == StructPtrType.FullName)
                {
                    return type.GetGenericArguments()[0];
                }

                type = type.BaseType;
            }

            throw new ArgumentException("Type is not a typedef", "type");
        }


        /// <summary>
        /// Returns T for the first ArrayPtr&lt;T&gt; or StructPtr&lt;T&gt; in the base chain.
        /// Unlike GetStructTypedefBaseType, it returns null instead of throwing when neither is
        /// found.
        /// </summary>
        public static Type GetIPinnableBaseType(Type type)
        {
            if (type.IsByRef)
                type = type.GetElementType();

            while (type != null)
            {
                if (type.IsGenericType)
                {
                    var genericType = type.GetGenericTypeDefinition();
                    if (genericType.FullName == ArrayPtrType.FullName)
                    {
                        return type.GetGenericArguments()[0];
                    }
                    else if (genericType.FullName == StructPtrType.FullName)
                    {
                        return type.GetGenericArguments()[0];
                    }
                }

                type = type.BaseType;
            }

            return null;
        }

        public static bool IsDelegateType(Type type)
        {
            if (type.IsByRef)
                type = type.GetElementType();

            return MulticastDelegateType.IsAssignableFrom(type);
        }

        public static bool IsDelegatePtrType(Type type)
        {
            if (type.IsByRef)
                type = type.GetElementType();

            return DelegatePtrType.IsAssignableFrom(type);
        }

        /// <summary>
        /// Strips the array level first, then the by-ref level. Both int[] and a by-ref int give
        /// int, and a plain type comes back unchanged.
        /// </summary>
        public static Type GetElementType(Type type)
        {
            var rawType = type.IsArray ? type.GetElementType() : type;
            rawType = rawType.IsByRef ? rawType.GetElementType() : rawType;

            return rawType;
        }

        /// <summary>
        /// Two null arrays count as equal and a single null as unequal. Otherwise the lengths and
        /// each position must match by reference equality.
        /// </summary>
        public static bool AreEqual(Type[] types1, Type[] types2)
        {
            if (types1 == null || types2 == null)
            {
                return types1 == types2;
            }

            if (types1.Length != types2.Length)
                return false;

            for (int i = 0; i < types1.Length; i++)
            {
                if (types1[i] != types2[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// For ArrayPtr&lt;T&gt; and StructPtr&lt;T&gt; this returns the cached handle rather than
        /// the definition obtained from the instance. Other generic types return their own
        /// definition, and non-generic types are returned as-is.
        /// </summary>
        public static Type GetGenericTypeDefinition(Type type)
        {
            if (type.IsGenericType)
            {
                if (Types.IsArrayPtrType(type))
                {
                    return Types.ArrayPtrType;
                }
                else if (Types.IsStructPtrType(type))
                {
                    return Types.StructPtrType;
                }

                return type.GetGenericTypeDefinition();
            }

            return type;
        }

        public static bool IsIConvertibleType(Type type)
        {
            return IConvertibleType.IsAssignableFrom(type);
        }

        /// <summary>
        /// Maps a byte size to a type: 1 to bool, 2 to short, 4 to int and 8 to long. Any other
        /// size throws.
        /// </summary>
        public static Type GetIntegerTypeFromSize(int size)
        {
            switch (size)
            {
                case 1:
                    return Types.BoolType;

                case 2:
                    return Types.ShortType;

                case 4:
                    return Types.IntType;

                case 8:
                    return Types.LongType;

                default:
                    throw new InvalidOperationException("Invalid size");
            }
        }

        /// <summary>
        /// A type that is not a TypeBuilder passes through unchanged. A created builder yields its
        /// runtime type, and an uncreated one throws.
        /// </summary>
        public static Type GetCreatedType(Type type)
        {
            var builder = type as TypeBuilder;
            if (builder == null)
                return type;

            if (builder.IsCreated())
                return builder.CreateType();

            throw new InvalidOperationException(String.Format("Type {0} has not been created", type.Name));
        }

        /// <summary>
        /// True when there is no declaring TypeBuilder, which covers top-level types and runtime
        /// declarers, or when that builder is already created.
        /// </summary>
        public static bool IsDeclaringTypeCreated(System.Type type)
        {
            var builder = type.DeclaringType as TypeBuilder;
            if (builder == null || builder.IsCreated())
                return true;

            return false;
        }

        /// <summary>
        /// Unlike the FullName checks above, this compares the generic definition to
        /// IEquatable&lt;&gt; by reference.
        /// </summary>
        public static bool IsIEquatableType(Type type)
        {
            var interfaces = type.GetInterfaces();
            foreach (var interfaceType in interfaces)
            {
                if (interfaceType.IsGenericType)
                {
                    var def = interfaceType.GetGenericTypeDefinition();
                    if (def == IEquatableType)
                        return true;
                }
            }

            return false;
        }

        public static bool IsIComparableType(Type type)
        {
            return IComparableType.IsAssignableFrom(type);
        }

        public static bool IsGenericIComparableType(Type type)
        {
            var interfaces = type.GetInterfaces();
            foreach (var interfaceType in interfaces)
            {
                if (interfaceType.IsGenericType && interfaceType.GetGenericTypeDefinition() == IComparableGenericType)
                    return true;
            }

            return false;
        }
    }
}
