/*
 * Looks up six public static methods of the Marshal class by reflection, once per process, and
 * keeps them in static readonly MethodInfo fields. Each private getter asks Types.MarshalClassType
 * for one overload by exact parameter types and throws InvalidOperationException when no match
 * comes back. The getters run only from the field initialisers at the end of the class, so all six
 * lookups happen together the first time the class is touched.
 */
using System;
using System.Reflection;

namespace JaldeBex.Export
{
    /// <summary>
    /// Caches Marshal methods used by emitted IL; any missing one fails type initialisation.
    /// </summary>
    static internal class MarshalMethods
    {
        /// <summary>
        /// Takes the arguments as an explicit Type array, so only an overload whose parameters
        /// match it exactly is returned.
        /// </summary>
        static private MethodInfo GetPtrToStructureMethod()
        {
            Type marshalClassType = Types.MarshalClassType;

            // Get System::Runtime::InteropServices::Marshal::PtrToStructure for Type
            Type[] argumentTypes = new Type[2] { Types.IntPtrType, Types.TypeClassType };

            // The (IntPtr, Type) overload is chosen explicitly because PtrToStructure is
            // overloaded.
            MethodInfo mi = marshalClassType.GetMethod(
                "PtrToStructure",
                BindingFlags.Static | BindingFlags.Public,
                null, /* no binder */
                argumentTypes,
                null /* no modifiers */);

            // Reflection returns null rather than throwing when no overload matches, so a failed
            // lookup is turned into an exception here instead of surfacing later as a null
            // MethodInfo.
            if (mi == null)
            {
                throw new InvalidOperationException("Cannot get Marshal::PtrToStructure MethodInfo");
            }

            return mi;
        }

        /// <summary>
        /// Uses the GetMethod overload without BindingFlags, which searches public static and
        /// instance members alike; StructureToPtr is static, so the result is the same.
        /// </summary>
        static private MethodInfo GetStructureToPtrMethod()
        {
            // The (object, IntPtr, bool) overload is chosen explicitly, as there is a generic one too.
            MethodInfo structureToPtrMethodInfo =
                Types.MarshalClassType.GetMethod("StructureToPtr", new Type[] { Types.ObjectType, Types.IntPtrType, Types.BoolType });
            if (structureToPtrMethodInfo == null)
            {
                throw new InvalidOperationException("Cannot get Marshal::StructureToPtr MethodInfo");
            }

            return structureToPtrMethodInfo;
        }

        /// <summary>
        /// SizeOf is looked up by a single Type parameter, which picks the overload that measures a
        /// type rather than the one that measures an object instance.
        /// </summary>
        static private MethodInfo GetMarshalSizeOfMethod()
        {
            MethodInfo marshalSizeOfMethod =
                Types.MarshalClassType.GetMethod("SizeOf", new Type[] { typeof(Type) });

            if (marshalSizeOfMethod == null)
            {
                throw new InvalidOperationException("Cannot get Marshal::SizeOf MethodInfo");
            }

            return marshalSizeOfMethod;
        }

        static private MethodInfo GetMarshalOffsetOfMethod()
        {
            // The (Type, string) overload is chosen explicitly, as there is a generic one too.
            MethodInfo marshalOffsetOfMethod =
                Types.MarshalClassType.GetMethod("OffsetOf", new Type[] { Types.TypeClassType, Types.StringType });
            if (marshalOffsetOfMethod == null)
            {
                throw new InvalidOperationException("Cannot get Marshal::OffsetOf MethodInfo");
            }

            return marshalOffsetOfMethod;
        }

        /// <summary>
        /// Asks for GetFunctionPointerForDelegate with a Delegate parameter, which selects the
        /// non-generic overload.
        /// </summary>
        static private MethodInfo GetFunctionPointerToDelegateMethod()
        {
            MethodInfo functionPointerToDelegateMethod =
                Types.MarshalClassType.GetMethod("GetFunctionPointerForDelegate", new Type[] { typeof(Delegate) });
            if (functionPointerToDelegateMethod == null)
            {
                throw new InvalidOperationException("Cannot get Marshal::GetFunctionPointerForDelegate MethodInfo");
            }

            return functionPointerToDelegateMethod;
        }

        /// <summary>
        /// Selects GetDelegateForFunctionPointer taking an IntPtr and a Type, again the non-generic
        /// form.
        /// </summary>
        static private MethodInfo GetDelegateForFunctionPointerMethod()
        {
            MethodInfo methodInfo =
                Types.MarshalClassType.GetMethod("GetDelegateForFunctionPointer", new Type[] { Types.IntPtrType, Types.TypeClassType });
            if (methodInfo == null)
            {
                throw new InvalidOperationException("Cannot get Marshal::GetDelegateForFunctionPointerMethod MethodInfo");
            }

            return methodInfo;
        }

        /// <summary>
        /// Static initialisers run in textual order, so if one lookup throws, the fields after it
        /// are never assigned.
        /// </summary>
        static public readonly MethodInfo PtrToStructureMethod = GetPtrToStructureMethod();
        static public readonly MethodInfo StructureToPtrMethod = GetStructureToPtrMethod();
        static public readonly MethodInfo MarshalSizeOfMethod = GetMarshalSizeOfMethod();
        static public readonly MethodInfo MarshalOffsetOfMethod = GetMarshalOffsetOfMethod();
        static public readonly MethodInfo FunctionPointerForDelegateMethod = GetFunctionPointerToDelegateMethod();
        static public readonly MethodInfo DelegateForFunctionPointerMethod = GetDelegateForFunctionPointerMethod();

    }
}
