/*
 * Looks up, once per process, the non-public constructors and instance methods of the DelegatePtr
 * type that emitted code calls, and keeps them in static read-only fields. The fields are filled
 * in declaration order the first time the class is touched. Each lookup throws
 * InvalidOperationException if its member is missing, which the runtime reports as a
 * TypeInitializationException on that first use. So no field is left null, and callers read the
 * fields instead of repeating reflection.
 */
using System;
using System.Reflection;

namespace JaldeBex.Export
{
    /// <summary>
    /// Provides cached ConstructorInfo and MethodInfo objects for DelegatePtr.
    /// </summary>
    static class DelegatePtrMethods
    {
        /// <summary>
        /// Matches a constructor whose parameter list is exactly one IntPtr, so the (IntPtr, bool)
        /// overload is not picked up here.
        /// </summary>
        public readonly static ConstructorInfo IntPtrConstructor = GetIntPtrConstructor();
        /// <summary>
        /// Matches IntPtr followed by bool, in that order.
        /// </summary>
        public readonly static ConstructorInfo IntPtrWithAccumulateConstructor = GetIntPtrWithAccumulateConstructor();
        /// <summary>
        /// Parameterless constructor, matched through Type.EmptyTypes.
        /// </summary>
        public readonly static ConstructorInfo DefaultConstructor = GetDefaultConstructor();
        /// <summary>
        /// Matches a constructor whose only parameter is a bool.
        /// </summary>
        public readonly static ConstructorInfo DefaultConstructorWithAccumulate = GetDefaultConstructorWithAccumulate();
        /// <summary>
        /// Setter of the Pointer property, found by its accessor name set_Pointer with no parameter
        /// filter.
        /// </summary>
        public readonly static MethodInfo PointerPropertySet = GetPointerPropertySet();
        public readonly static MethodInfo AddPin = GetAddPin();
        public readonly static MethodInfo ReleasePins = GetReleasePins();
        
        static ConstructorInfo GetIntPtrConstructor()
        {
            ConstructorInfo ctorInfo = Types.DelegatePtrType.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { Types.IntPtrType }, null);
            if (ctorInfo == null)
            {
                throw new InvalidOperationException("Unable to find DelegatePtr::ctor(IntPtr) ConstructorInfo");
            }

            return ctorInfo;
        }

        static ConstructorInfo GetIntPtrWithAccumulateConstructor()
        {
            ConstructorInfo ctorInfo = Types.DelegatePtrType.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { Types.IntPtrType, Types.BoolType }, null);
            if (ctorInfo == null)
            {
                throw new InvalidOperationException("Unable to find DelegatePtr::ctor(IntPtr) ConstructorInfo");
            }

            return ctorInfo;
        }

        static ConstructorInfo GetDefaultConstructor()
        {
            ConstructorInfo ctorInfo = Types.DelegatePtrType.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (ctorInfo == null)
            {
                throw new InvalidOperationException("Unable to find DelegatePtr::ctor ConstructorInfo");
            }

            return ctorInfo;
        }

        static ConstructorInfo GetDefaultConstructorWithAccumulate()
        {
            ConstructorInfo ctorInfo = Types.DelegatePtrType.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { Types.BoolType }, null);
            if (ctorInfo == null)
            {
                throw new InvalidOperationException("Unable to find DelegatePtr::ctor ConstructorInfo");
            }

            return ctorInfo;
        }

        static MethodInfo GetPointerPropertySet()
        {
            MethodInfo methodInfo = Types.DelegatePtrType.GetMethod("set_Pointer", BindingFlags.NonPublic | BindingFlags.Instance);
            if (methodInfo == null)
            {
                throw new InvalidOperationException("Unable to find DelegatePtr::set_Pointer MethodInfo");
            }

            return methodInfo;
        }

        static MethodInfo GetAddPin()
        {
            MethodInfo methodInfo = Types.DelegatePtrType.GetMethod("AddPin", BindingFlags.NonPublic | BindingFlags.Instance);
            if (methodInfo == null)
            {
                throw new InvalidOperationException("Unable to find DelegatePtr::AddPin MethodInfo");
            }

            return methodInfo;
        }

        static MethodInfo GetReleasePins()
        {
            // Unlike the AddPin lookup, this one is matched against an empty parameter list, so
            // only a parameterless ReleasePins is accepted.
            MethodInfo methodInfo = Types.DelegatePtrType.GetMethod("ReleasePins", BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (methodInfo == null)
            {
                throw new InvalidOperationException("Unable to find DelegatePtr::ReleasePins MethodInfo");
            }

            return methodInfo;
        }
    }
}
