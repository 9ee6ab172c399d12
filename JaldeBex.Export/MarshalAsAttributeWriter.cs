/*
 * Produces custom attribute builders for MarshalAs and FieldOffset, which emitted parameters,
 * return values and struct fields carry. Constructor and field metadata are resolved once, and a
 * missing member raises InvalidOperationException. The array helper derives a ByValArray SizeConst
 * from the variable's own array size and its typedef's array size. It scales byte buffers that
 * stand for structure pointers by the structure's size. The other helpers pick FunctionPtr for
 * delegates, one-byte I1 for bool, or no attribute.
 */
using System;
using System.Runtime.InteropServices;
using JaldeBex.Parser;
using JaldeBex.Marshal;

namespace JaldeBex.Export
{
    static class MarshalAsAttributeWriter
    {
        public readonly static System.Reflection.ConstructorInfo MarshalAsAttributeConstructorInfo;
        public readonly static System.Reflection.FieldInfo MarshalAsAttributeSizeConstFieldInfo;
        public readonly static System.Reflection.FieldInfo MarshalAsAttributeArraySubTypeFieldInfo;

        /// <summary>
        /// Runs after the FieldOffsetAttributeConstructorInfo initializer further down, because
        /// static field initializers execute before the static constructor body.
        /// </summary>
        static MarshalAsAttributeWriter()
        {
            MarshalAsAttributeConstructorInfo = GetMarshalAsAttributeConstructorInfo();
            MarshalAsAttributeSizeConstFieldInfo = GetMarshalAsAttributeSizeConstFieldInfo();
            MarshalAsAttributeArraySubTypeFieldInfo = GetMarshalAsAttributeArraySubTypeFieldInfo();
        }

        /// <summary>
        /// Returns null when neither size is known or their product is not positive, so callers
        /// must handle getting no attribute.
        /// </summary>
        public static System.Reflection.Emit.CustomAttributeBuilder CreateArrayMarshalAttribute(AssemblyWriter assemblyWriter, Type type, IVariable variable)
        {
            System.Reflection.Emit.CustomAttributeBuilder customAttributeBuilder = null;

            int arraySize = VariableType.GetArraySize(variable);
            int typedefArraySize = VariableType.GetTypedefArraySize(variable.Type.Definition as ITypedef);

            // If there is an array size, we can output the size constant
            if (arraySize != 0 || typedefArraySize != 0)
            {
                // A zero size counts as 1, so a single known dimension still gives a size. Array
                // size 4 with no typedef size gives 4, while array size 3 of a typedef of size 2
                // gives 6.
                int totalSize = (arraySize == 0 ? 1 : arraySize) * (typedefArraySize == 0 ? 1 : typedefArraySize);

                // A negative size makes the product non-positive, and no attribute is produced.
                if (totalSize > 0)
                {
                    // For an array type the check uses its element type, so byte[] and byte are
                    // treated alike.
                    System.Type baseType = type.IsArray ? type.GetElementType() : type;

                    // The array type needs to be an array of byte
                    if (baseType == Types.ByteType)
                    {
                        // If this is a a pointer to a structure, we need to calculate
                        // the size of the base structure...
                        if (VariableType.IsStructPtrType(variable) || (VariableType.IsTypedefType(variable) && VariableType.IsStructPtrType(VariableType.GetRootTypedefDefinition(variable.Type.Definition as ITypedef))))
                        {
                            StructWriter structWriter = assemblyWriter.CreateType(variable.Type.Definition) as StructWriter;
                            totalSize *= SizeOfType.Get(structWriter.Type);
                        }
                    }

                    customAttributeBuilder = new System.Reflection.Emit.CustomAttributeBuilder(
                        MarshalAsAttributeConstructorInfo,
                        new object[] { UnmanagedType.ByValArray },
                        new System.Reflection.FieldInfo[] { MarshalAsAttributeSizeConstFieldInfo},
                        new object[] { totalSize });
                }
            }

            return customAttributeBuilder;
        }

        static System.Reflection.ConstructorInfo GetMarshalAsAttributeConstructorInfo()
        {
            System.Reflection.ConstructorInfo ctor = Types.MarshalAsAttributeType.GetConstructor(new Type[] { Types.UnmanagedTypeEnumerationType });
            if (ctor == null)
            {
                throw new InvalidOperationException("Cannot find MarshalAsAttribute ConstructorInfo");
            }

            return ctor;
        }

        static System.Reflection.FieldInfo GetMarshalAsAttributeSizeConstFieldInfo()
        {
            System.Reflection.FieldInfo sizeConstField = Types.MarshalAsAttributeType.GetField("SizeConst", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            if (sizeConstField == null)
            {
                throw new InvalidOperationException("Cannot find MarshalAsAttribute::SizeConst FieldInfo");
            }

            return sizeConstField;
        }

        static System.Reflection.FieldInfo GetMarshalAsAttributeArraySubTypeFieldInfo()
        {
            System.Reflection.FieldInfo arraySubTypeField = Types.MarshalAsAttributeType.GetField("ArraySubType", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            if (arraySubTypeField == null)
            {
                throw new InvalidOperationException("Cannot find MarshalAsAttribute::ArraySubType FieldInfo");
            }

            return arraySubTypeField;
        }

        /// <summary>
        /// I1 marshals the bool as a single byte rather than the default four-byte Win32 BOOL.
        /// </summary>
        public static System.Reflection.Emit.CustomAttributeBuilder CreateMarshalBoolAttribute()
        {
            System.Reflection.ConstructorInfo ctorInfo = Types.MarshalAsAttributeType.GetConstructor(new System.Type[] { Types.UnmanagedTypeEnumerationType });
            if (ctorInfo == null)
            {
                throw new InvalidOperationException("Cannot obtain MarshalAsAttribute by reflection");
            }

            return new System.Reflection.Emit.CustomAttributeBuilder(ctorInfo, new object[] { UnmanagedType.I1 });
        }

        public static System.Reflection.Emit.CustomAttributeBuilder CreateMarshalDelegateAttribute()
        {
            System.Reflection.ConstructorInfo ctorInfo = Types.MarshalAsAttributeType.GetConstructor(new System.Type[] { Types.UnmanagedTypeEnumerationType });
            if (ctorInfo == null)
            {
                throw new InvalidOperationException("Cannot obtain MarshalAsAttribute by reflection");
            }

            // FunctionPtr marshals the delegate as a native function pointer.
            return new System.Reflection.Emit.CustomAttributeBuilder(ctorInfo, new object[] { UnmanagedType.FunctionPtr });
        }


        /// <summary>
        /// The delegate test comes first. Any type that is neither a delegate nor bool gets null,
        /// meaning no MarshalAs is attached.
        /// </summary>
        public static System.Reflection.Emit.CustomAttributeBuilder CreateMarshalAttribute(Type parameterType)
        {
            if (Types.IsDelegateType(parameterType))
            {
                return CreateMarshalDelegateAttribute();
            }

            if (parameterType == Types.BoolType)
            {
                return CreateMarshalBoolAttribute();
            }

            return null;
        }

        private readonly static System.Reflection.ConstructorInfo FieldOffsetAttributeConstructorInfo = GetFieldOffsetAttributeConstructorInfo();
        static System.Reflection.ConstructorInfo GetFieldOffsetAttributeConstructorInfo()
        {
            System.Reflection.ConstructorInfo ctorInfo = Types.FieldOffsetAttributeType.GetConstructor(new System.Type[] { Types.IntType });
            if (ctorInfo == null)
            {
                throw new InvalidOperationException("Couldn't get FieldOffsetAttribute constructor");
            }

            return ctorInfo;
        }

        /// <summary>
        /// The offset is passed through unchanged, in bytes from the start of the enclosing
        /// explicit-layout struct.
        /// </summary>
        public static System.Reflection.Emit.CustomAttributeBuilder CreateFieldOffsetAttribute(int offset)
        {
            return new System.Reflection.Emit.CustomAttributeBuilder(FieldOffsetAttributeConstructorInfo, new object[] { offset });
        }

        /// <summary>
        /// Returns the assembly-qualified name of the type, or of its element type when passed by
        /// reference, so int&amp; and int give the same name.
        /// </summary>
        static string GetMarshalCookie(System.Type parameterType)
        {
            if (parameterType.IsByRef)
            {
                return parameterType.GetElementType().AssemblyQualifiedName;
            }

            return parameterType.AssemblyQualifiedName;
        }
        
    }
}
