/*
 * Emits IL that adapts one call signature to another: each wrapper argument (the from parameters)
 * is converted to the callee's parameter type, a handler emits the call, the result is converted
 * back, by-reference results are copied into the wrapper's arguments, and pins taken for the call
 * are released in a finally block. The steps share state only through ILLocalVariables, using
 * local names derived from the argument index, so a later step finds the locals an earlier one
 * created. ConvertAndCall fixes that order, then pushes the saved result.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using JaldeBex.Parser;

namespace JaldeBex.Export
{
    internal static class TypeConversionCodeEmitter
    {
        /// <summary>
        /// The handler emits only the call itself; the converted arguments are already on the
        /// stack, and any result it leaves there is consumed by the return conversion.
        /// </summary>
        public delegate void EmitCallHandler(ILGenerator generator);

        /// <summary>
        /// Shared by every return path; ConvertAndCall reloads it after the finally block, because
        /// the evaluation stack is emptied when a protected region is left.
        /// </summary>
        private static readonly string ReturnVariableName = "__returnVariable";
        /// <summary>
        /// Per-argument names keep each argument's locals apart, e.g. argument 2 uses
        /// __ipinnableVariable2, __ipinVariable2 and __intPtrVariable2, and let copy-back and pin
        /// disposal find the locals made during conversion.
        /// </summary>
        private static string GetIPinnableVariableName(int argumentIndex)
        {
            return string.Format("__ipinnableVariable{0}", argumentIndex);
        }

        private static string GetIPinVariableName(int argumentIndex)
        {
            return string.Format("__ipinVariable{0}", argumentIndex);
        }

        private static string GetIntPtrVariableName(int argumentIndex)
        {
            return string.Format("__intPtrVariable{0}", argumentIndex);
        }

        /// <summary>
        /// from is the wrapper's parameter type and to the callee's; the branches are tried in
        /// order, and each leaves one value of type to on the stack or throws for an unsupported
        /// pair.
        /// </summary>
        private static void ConvertArgumentToStack(ILGenerator generator, int argumentIndex, Type from, Type to, ILLocalVariables localVariables)
        {
            // Shared struct local name used by the by-reference and StructPtr branches and read
            // again by CopyResultsIntoArguments for the same index.
            string sourceVariableName = StructPtrToStructMethodEmitter.GetVariableName(argumentIndex);
            if (from.FullName == to.FullName)
            {
                ILEmitter.PushArgumentOntoStack(generator, argumentIndex);
            }
            else if ((from.IsByRef ? from : from.MakeByRefType()).FullName == to.FullName)
            {
                // The wrapper passes a value and the callee wants a reference to it (e.g. int to
                // int&): the value is copied into a local and the local's address is passed, so
                // whatever the callee writes stays in the local.
                localVariables.AddVariable(generator, from, sourceVariableName);
                ILEmitter.PushArgumentOntoStack(generator, argumentIndex);
                localVariables.PopVariableValueFromStack(generator, sourceVariableName);
                localVariables.PushAddressOfVariableOntoStack(generator, sourceVariableName);

            }
            else if (from.FullName == (to.IsByRef ? to : to.MakeByRefType()).FullName)
            {
                // The wrapper passes a reference and the callee wants the value, so the address is
                // dereferenced as type to.
                ILEmitter.PushArgumentOntoStack(generator, argumentIndex);
                ILEmitter.DereferenceAddressOnStack(generator, to);
            }
            else if ((from == Types.IntPtrType || from == Types.IntPtrType.MakeByRefType()) && Types.IsIPinnableType(to))
            {
                if (from.IsByRef)
                    from.GetElementType();

                // A by-reference target needs its element type both for the local and for the
                // wrapping constructor.
                Type toBaseType = to.IsByRef ? to.GetElementType() : to;

                string variableName = GetIPinnableVariableName(argumentIndex);
                localVariables.AddVariable(generator, toBaseType, variableName);
                ILEmitter.PushArgumentOntoStack(generator, argumentIndex);
                // IntPtr& is read through with Ldind_I to get the pointer value itself.
                if (from.IsByRef)
                    generator.Emit(OpCodes.Ldind_I);

                string intPtrName = GetIntPtrVariableName(argumentIndex);
                localVariables.AddVariable(generator, Types.IntPtrType, intPtrName);

                localVariables.PopVariableValueFromStack(generator, intPtrName);
                // A zero pointer skips construction, so the local keeps its initial null and the
                // callee receives null rather than an object around address zero.
                Label pointerIsZero = generator.DefineLabel();
                localVariables.PushVariableValueOntoStack(generator, intPtrName);
                generator.Emit(OpCodes.Ldsfld, IntPtrMethods.ZeroField);
                generator.Emit(OpCodes.Call, IntPtrMethods.EqualsMethod);
                // Equality jumps past construction.
                generator.Emit(OpCodes.Brtrue_S, pointerIsZero);

                localVariables.PushVariableValueOntoStack(generator, intPtrName);
                generator.Emit(OpCodes.Newobj, IPinnableMethods.GetIntPtrConstructor(toBaseType));

                localVariables.PopVariableValueFromStack(generator, variableName);

                generator.MarkLabel(pointerIsZero);

                // Passing the local's address lets the callee replace the object;
                // CopyResultsIntoArguments later turns that local back into a pointer for the
                // wrapper.
                if (to.IsByRef)
                {
                    localVariables.PushAddressOfVariableOntoStack(generator, variableName);
                }
                else
                    localVariables.PushVariableValueOntoStack(generator, variableName);
            }
            else if (Types.IsIPinnableType(from) && (to == Types.IntPtrType || to == Types.IntPtrType.MakeByRefType()))
            {
                string ipinnableVariableName = GetIPinnableVariableName(argumentIndex);
                string ipinVariableName = GetIPinVariableName(argumentIndex);
                string intPtrVariableName = GetIntPtrVariableName(argumentIndex);

                // Three locals per argument: the object as IPinnable, the pin taken on it and the
                // pointer the pin exposes; DisposePins later disposes the pin local.
                localVariables.AddVariable(generator, Types.IPinnableType, ipinnableVariableName);
                localVariables.AddVariable(generator, Types.IPinType, ipinVariableName);
                localVariables.AddVariable(generator, Types.IntPtrType, intPtrVariableName);

                ILEmitter.PushArgumentOntoStack(generator, argumentIndex);
                if (from.IsByRef)
                    ILEmitter.DereferenceAddressOnStack(generator, from.GetElementType());
                // Casting to IPinnable lets the same Pin and Pointer calls serve every concrete
                // IPinnable type.
                generator.Emit(OpCodes.Castclass, Types.IPinnableType);

                localVariables.PopVariableValueFromStack(generator, ipinnableVariableName);
                Label isNull = generator.DefineLabel();
                localVariables.PushVariableValueOntoStack(generator, ipinnableVariableName);
                // A null object jumps past pinning, leaving the pin local null and the pointer
                // local at zero, so the callee receives a zero pointer and DisposePins skips
                // disposal.
                generator.Emit(OpCodes.Brfalse, isNull);

                localVariables.PushVariableValueOntoStack(generator, ipinnableVariableName);
                generator.Emit(OpCodes.Callvirt, IPinnableMethods.Pin);

                localVariables.PopVariableValueFromStack(generator, ipinVariableName);

                localVariables.PushVariableValueOntoStack(generator, ipinVariableName);
                generator.Emit(OpCodes.Callvirt, IPointerMethods.PointerMethodInfo);
                localVariables.PopVariableValueFromStack(generator, intPtrVariableName);

                generator.MarkLabel(isNull);

                // For IntPtr& the callee gets the address of the pointer local, and any pointer it
                // writes there is read back by CopyResultsIntoArguments.
                if (to.IsByRef)
                {
                    localVariables.PushAddressOfVariableOntoStack(generator, intPtrVariableName);
                }
                else
                    localVariables.PushVariableValueOntoStack(generator, intPtrVariableName);
            }
            else if (Types.IsStructPtrType(from))
            {
                // The wrapper holds a StructPtr and the callee wants its underlying struct;
                // StructPtrToStructMethodEmitter produces it, with the last argument selecting
                // by-reference passing.
                Type baseType = Types.GetIPinnableBaseType(from);
                if (baseType.FullName == to.FullName)
                {
                    StructPtrToStructMethodEmitter.EmitStructPtrToStructMethodCall(generator, from, argumentIndex, localVariables, false);
                }
                else if (baseType.MakeByRefType().FullName == to.FullName)
                {
                    StructPtrToStructMethodEmitter.EmitStructPtrToStructMethodCall(generator, from, argumentIndex, localVariables, true);
                }
                else
                    throw new InvalidOperationException(string.Format("Unsupported conversion {0} to {1}", from.Name, to.Name));
            }
            else if (Types.IsStructPtrType(to))
            {
                Type baseType = Types.GetIPinnableBaseType(to);
                // The wrapper holds the struct itself and the callee wants a StructPtr, so a new
                // StructPtr is constructed around the struct value.
                if (baseType.FullName == from.FullName)
                {
                    if (to.IsByRef)
                    {
                        // A by-reference StructPtr is kept in the shared local so its address can
                        // be passed and CopyResultsIntoArguments can copy the callee's changes
                        // back.
                        localVariables.AddVariable(generator, to.GetElementType(), sourceVariableName);
                        ILEmitter.PushArgumentOntoStack(generator, argumentIndex);
                        generator.Emit(OpCodes.Newobj, StructPtrMethods.ConstructorInfo(to.GetElementType(), from));
                        localVariables.PopVariableValueFromStack(generator, sourceVariableName);
                        localVariables.PushAddressOfVariableOntoStack(generator, sourceVariableName);
                    }
                    else
                    {
                        ILEmitter.PushArgumentOntoStack(generator, argumentIndex);
                        generator.Emit(OpCodes.Newobj, StructPtrMethods.ConstructorInfo(to, from));
                    }
                }
                else if (baseType.MakeByRefType().FullName == from.FullName)
                {
                    // The wrapper passes the struct by reference: Ldobj copies the struct out of
                    // that address before construction, and the constructor is chosen by the
                    // non-reference struct type.
                    Type sourceType = from.IsByRef ? from.GetElementType() : from;

                    if (to.IsByRef)
                    {
                        localVariables.AddVariable(generator, to.GetElementType(), sourceVariableName);
                        ILEmitter.PushArgumentOntoStack(generator, argumentIndex);
                        generator.Emit(OpCodes.Ldobj, baseType);
                        generator.Emit(OpCodes.Newobj, StructPtrMethods.ConstructorInfo(to.GetElementType(), sourceType));
                        localVariables.PopVariableValueFromStack(generator, sourceVariableName);
                        localVariables.PushAddressOfVariableOntoStack(generator, sourceVariableName);
                    }
                    else
                    {
                        ILEmitter.PushArgumentOntoStack(generator, argumentIndex);
                        generator.Emit(OpCodes.Ldobj, baseType);
                        generator.Emit(OpCodes.Newobj, StructPtrMethods.ConstructorInfo(to, sourceType));
                    }
                }
                else
                    throw new InvalidOperationException(string.Format("Unsupported conversion {0} to {1}", from.Name, to.Name));
            }
            else
                throw new InvalidOperationException(string.Format("Unsupported conversion {0} to {1}", from.Name, to.Name));
        }

        /// <summary>
        /// Runs after the call; here from is the callee's parameter type and argumentType the
        /// wrapper's. Only by-reference wrapper parameters whose type differs from the callee's get
        /// code, and each branch reads locals left by ConvertArgumentToStack for the same
        /// argumentIndex.
        /// </summary>
        private static void CopyResultsIntoArguments(ILGenerator generator, int argumentIndex, Type from, Type argumentType, ILLocalVariables localVariables, ILTryCatchFinallyBlock tryCatchFinally)
        {
            string sourceVariableName = StructPtrToStructMethodEmitter.GetVariableName(argumentIndex);
            if (from != argumentType && argumentType.IsByRef)
            {
                if (Types.IsIPinnableType(from) && argumentType == Types.IntPtrType.MakeByRefType())
                {
                    string ipinnableVariableName = GetIPinnableVariableName(argumentIndex);
                    string ipinVariableName = GetIPinVariableName(argumentIndex);

                    // A null object writes back a zero pointer.
                    ILEmitter.PushArgumentOntoStack(generator, argumentIndex);
                    generator.Emit(OpCodes.Ldsfld, IntPtrMethods.ZeroField);
                    generator.Emit(OpCodes.Stind_I);

                    localVariables.PushVariableValueOntoStack(generator, ipinnableVariableName);
                    Label ipinnableVariableNull = generator.DefineLabel();
                    generator.Emit(OpCodes.Brfalse, ipinnableVariableNull);

                    localVariables.PushVariableValueOntoStack(generator, ipinnableVariableName);
                    generator.Emit(OpCodes.Callvirt, IPinnableMethods.Pin);
                    localVariables.AddVariable(generator, Types.IPinType, ipinVariableName);

                    localVariables.PopVariableValueFromStack(generator, ipinVariableName);

                    // Argument 0 is pushed with the pin so AddPin registers it there; this pin is
                    // not one that DisposePins releases.
                    generator.Emit(OpCodes.Ldarg_0);
                    localVariables.PushVariableValueOntoStack(generator, ipinVariableName);
                    generator.Emit(OpCodes.Call, DelegatePtrMethods.AddPin);

                    // The wrapper's IntPtr& argument is overwritten with the pointer of the object
                    // the callee left in the local.
                    ILEmitter.PushArgumentOntoStack(generator, argumentIndex);
                    localVariables.PushVariableValueOntoStack(generator, ipinVariableName);
                    generator.Emit(OpCodes.Callvirt, IPointerMethods.PointerMethodInfo);
                    generator.Emit(OpCodes.Stind_I);

                    generator.MarkLabel(ipinnableVariableNull);
                }
                else if (Types.IsIPinnableType(argumentType) && from == Types.IntPtrType.MakeByRefType())
                {
                    // The wrapper passed an IPinnable by reference and the callee got the address
                    // of the pointer local, so the pointer it wrote decides what the wrapper's
                    // argument becomes.
                    string ipinnableVariableName = GetIPinnableVariableName(argumentIndex);
                    string ipinVariableName = GetIPinVariableName(argumentIndex);
                    string intPtrVariableName = GetIntPtrVariableName(argumentIndex);

                    // Three outcomes: a zero pointer sets the argument to null; a pointer equal to
                    // the original pin's pointer leaves the argument as it was; any other pointer,
                    // or a missing pin because the object was null, replaces the argument with a
                    // new object wrapping it. E.g. an object pinned at P stays if the callee
                    // leaves P, and a new one is built if it writes Q.
                    localVariables.PushVariableValueOntoStack(generator, intPtrVariableName);
                    generator.Emit(OpCodes.Ldsfld, IntPtrMethods.ZeroField);
                    Label done = generator.DefineLabel();
                    Label pointerIsZero = generator.DefineLabel();
                    generator.Emit(OpCodes.Call, IntPtrMethods.EqualsMethod);
                    generator.Emit(OpCodes.Brtrue_S, pointerIsZero);

                    localVariables.PushVariableValueOntoStack(generator, ipinVariableName);

                    Label noPinTaken = generator.DefineLabel();
                    generator.Emit(OpCodes.Brfalse, noPinTaken);

                    localVariables.PushVariableValueOntoStack(generator, intPtrVariableName);
                    localVariables.PushVariableValueOntoStack(generator, ipinVariableName);
                    generator.Emit(OpCodes.Callvirt, IPointerMethods.PointerMethodInfo);
                    generator.Emit(OpCodes.Call, IntPtrMethods.EqualsMethod);
                    generator.Emit(OpCodes.Brtrue, done);

                    ILEmitter.PushArgumentOntoStack(generator, argumentIndex);
                    localVariables.PushVariableValueOntoStack(generator, intPtrVariableName);
                    generator.Emit(OpCodes.Newobj, IPinnableMethods.GetIntPtrConstructor(argumentType.GetElementType()));
                    generator.Emit(OpCodes.Stind_Ref);

                    generator.Emit(OpCodes.Br, done);
                    generator.MarkLabel(noPinTaken);

                    // Set the argument to a new instance wrapping the IntPtr.
                    ILEmitter.PushArgumentOntoStack(generator, argumentIndex);
                    localVariables.PushVariableValueOntoStack(generator, intPtrVariableName);
                    generator.Emit(OpCodes.Newobj, IPinnableMethods.GetIntPtrConstructor(argumentType.GetElementType()));
                    generator.Emit(OpCodes.Stind_Ref);

                    generator.Emit(OpCodes.Br, done);
                    generator.MarkLabel(pointerIsZero);

                    // Set the argument to null.
                    ILEmitter.PushArgumentOntoStack(generator, argumentIndex);
                    generator.Emit(OpCodes.Ldnull);
                    generator.Emit(OpCodes.Stind_Ref);
                    generator.MarkLabel(done);
                }
                else if (Types.IsStructPtrType(argumentType))
                {
                    // The wrapper holds a StructPtr by reference and the callee took the struct by
                    // reference: a new StructPtr is built from the struct local the callee wrote
                    // into and stored into the wrapper's argument.
                    Type argumentBaseType = Types.GetIPinnableBaseType(argumentType);
                    if (argumentBaseType.MakeByRefType().FullName == from.FullName)
                    {
                        Type argumentElement = argumentType.GetElementType();
                        ILEmitter.PushArgumentOntoStack(generator, argumentIndex);
                        localVariables.PushVariableValueOntoStack(generator, sourceVariableName);
                        generator.Emit(OpCodes.Newobj, StructPtrMethods.ConstructorInfo(argumentElement, argumentBaseType));
                        generator.Emit(OpCodes.Stind_Ref);
                    }
                }
                else if (from.IsByRef && Types.IsStructPtrType(from))
                {
                    // The wrapper passed the struct by reference and the callee took a StructPtr
                    // by reference: ToStruct copies from the StructPtr local into the wrapper's
                    // struct address, and its result is handed to AddPin with argument 0.
                    Type fromBaseType = Types.GetIPinnableBaseType(from);
                    if (fromBaseType.MakeByRefType().FullName == argumentType.FullName)
                    {
                        generator.Emit(OpCodes.Ldarg_0);
                        localVariables.PushVariableValueOntoStack(generator, sourceVariableName);
                        ILEmitter.PushArgumentOntoStack(generator, argumentIndex);
                        generator.Emit(OpCodes.Call, StructPtrMethods.ToStructMethodInfo(from.GetElementType()));
                        generator.Emit(OpCodes.Call, DelegatePtrMethods.AddPin);
                    }
                }
            }
        }

        /// <summary>
        /// from is the callee's return type and returnType the wrapper's; the value to convert is
        /// on the stack, and each path that produces a result ends with it stored in the
        /// __returnVariable local.
        /// </summary>
        private static void ConvertReturnType(ILGenerator generator, Type from, Type returnType, ILLocalVariables localVariables)
        {
            if (Types.IsIPinnableType(returnType) && from == Types.IntPtrType)
            {
                // The return local starts null, so a zero pointer returns null; any other pointer
                // is wrapped in a new object.
                localVariables.AddVariable(generator, returnType, ReturnVariableName);

                string returnIntPtrVariable = "__returnIntPtrVariable";
                localVariables.AddVariable(generator, Types.IntPtrType, returnIntPtrVariable);

                localVariables.PopVariableValueFromStack(generator, returnIntPtrVariable);

                localVariables.PushVariableValueOntoStack(generator, returnIntPtrVariable);
                generator.Emit(OpCodes.Ldsfld, IntPtrMethods.ZeroField);
                generator.Emit(OpCodes.Call, IntPtrMethods.EqualsMethod);

                Label pointerIsZero = generator.DefineLabel();
                generator.Emit(OpCodes.Brtrue_S, pointerIsZero);

                localVariables.PushVariableValueOntoStack(generator, returnIntPtrVariable);
                generator.Emit(OpCodes.Newobj, IPinnableMethods.GetIntPtrConstructor(returnType));

                localVariables.PopVariableValueFromStack(generator, ReturnVariableName);

                generator.MarkLabel(pointerIsZero);
                return;
            }
            else if (Types.IsIPinnableType(from) && returnType == Types.IntPtrType)
            {
                localVariables.AddVariable(generator, Types.IntPtrType, ReturnVariableName);

                string returnVariable = "__returnIPinnableVariable";
                localVariables.AddVariable(generator, Types.IPinnableType, returnVariable);

                // The returned object is cast first, and a null one leaves the pointer local at
                // zero.
                generator.Emit(OpCodes.Castclass, Types.IPinnableType);

                localVariables.PopVariableValueFromStack(generator, returnVariable);

                localVariables.PushVariableValueOntoStack(generator, returnVariable);
                Label isNull = generator.DefineLabel();
                generator.Emit(OpCodes.Brfalse, isNull);

                // Argument 0 is pushed before pinning and stays beneath the pin on the stack until
                // AddPin consumes both, so the pin stays registered rather than being disposed
                // here.
                generator.Emit(OpCodes.Ldarg_0);
                localVariables.PushVariableValueOntoStack(generator, returnVariable);
                generator.Emit(OpCodes.Callvirt, IPinnableMethods.Pin);

                string ipinVariableName = "__ipinVariable";
                localVariables.AddVariable(generator, Types.IPinType, ipinVariableName);

                localVariables.PopVariableValueFromStack(generator, ipinVariableName);

                localVariables.PushVariableValueOntoStack(generator, ipinVariableName);
                generator.Emit(OpCodes.Call, DelegatePtrMethods.AddPin);

                localVariables.PushVariableValueOntoStack(generator, ipinVariableName);
                generator.Emit(OpCodes.Callvirt, IPointerMethods.PointerMethodInfo);
                localVariables.PopVariableValueFromStack(generator, ReturnVariableName);
                generator.MarkLabel(isNull);
                return;
            }
            else if (Types.IsStructPtrType(returnType))
            {
                Type returnBaseType = Types.GetIPinnableBaseType(returnType);
                if (returnBaseType.FullName == from.FullName)
                {
                    // Builds the StructPtr from the struct on the stack and does not return, so
                    // control falls to the plain store below.
                    generator.Emit(OpCodes.Newobj, StructPtrMethods.ConstructorInfo(returnType, from));
                }
            }
            else if (Types.IsStructPtrType(from))
            {
                Type fromBaseType = Types.GetIPinnableBaseType(from);
                if (fromBaseType.FullName == returnType.FullName)
                {
                    // ToStruct receives the StructPtr on the stack and the return local's address,
                    // fills the local with the struct, and returns a pin that is registered
                    // through AddPin on argument 0.
                    localVariables.AddVariable(generator, returnType, ReturnVariableName);
                    localVariables.PushAddressOfVariableOntoStack(generator, ReturnVariableName);
                    generator.Emit(OpCodes.Call, StructPtrMethods.ToStructMethodInfo(from));

                    string returnPinVariableName = "ReturnIPinType";
                    localVariables.AddVariable(generator, Types.IPinType, returnPinVariableName);
                    localVariables.PopVariableValueFromStack(generator, returnPinVariableName);

                    generator.Emit(OpCodes.Ldarg_0);
                    localVariables.PushVariableValueOntoStack(generator, returnPinVariableName);
                    generator.Emit(OpCodes.Call, DelegatePtrMethods.AddPin);
                    return;
                }
            }

            // Reached for plain values and for StructPtr pairs whose base type does not match; a
            // void callee leaves nothing to store.
            if (from != Types.VoidType)
            {
                localVariables.AddVariable(generator, returnType, ReturnVariableName);
                localVariables.PopVariableValueFromStack(generator, ReturnVariableName);
            }
        }

        /// <summary>
        /// Emitted inside the finally block, with from the callee's type and argumentType the
        /// wrapper's. The pin disposed here is the one taken when an IPinnable argument was
        /// converted to a pointer; pins registered through AddPin are left alone.
        /// </summary>
        public static void DisposePins(ILGenerator generator, int argumentIndex, Type from, Type argumentType, ILLocalVariables localVariables)
        {
            if (Types.IsIPinnableType(argumentType) && (from == Types.IntPtrType || from == Types.IntPtrType.MakeByRefType()))
            {
                string ipinVariableName = GetIPinVariableName(argumentIndex);

                localVariables.PushVariableValueOntoStack(generator, ipinVariableName);
                Label ipinVariableNull = generator.DefineLabel();
                // A null pin means the wrapper passed null and nothing was pinned.
                generator.Emit(OpCodes.Brfalse, ipinVariableNull);

                localVariables.PushVariableValueOntoStack(generator, ipinVariableName);
                generator.Emit(OpCodes.Callvirt, IDisposeMethods.DisposeMethodInfo);

                generator.MarkLabel(ipinVariableNull);
            }
            else if (Types.IsStructPtrType(argumentType))
            {
                Type argumentBaseType = Types.GetIPinnableBaseType(argumentType);
                if (from.FullName == argumentBaseType.FullName || from.FullName == argumentBaseType.MakeByRefType().FullName)
                {
                    // For a StructPtr wrapper argument passed as a struct or struct&, unpinning is
                    // delegated to StructPtrToStructMethodEmitter.
                    StructPtrToStructMethodEmitter.EmitUnpinMethodCall(generator, argumentIndex, localVariables);
                }
            }
        }

        /// <summary>
        /// from describes the wrapper's signature and to the callee's, and both must have the same
        /// parameter count. tryCatchFinally needs its protected region already open, since this
        /// method only begins the finally block and closes it.
        /// </summary>
        public static void ConvertAndCall(ILGenerator generator, FunctionParameters from, FunctionParameters to, bool functionIsStatic, 
            ILTryCatchFinallyBlock tryCatchFinally, EmitCallHandler emitCall)
        {
            if (from.Parameters.Length != to.Parameters.Length)
                throw new ArgumentException("Parameter count for destination is not the same as source", "to");

            ILLocalVariables localVariables = new ILLocalVariables();
            for (int i = 0; i < from.Parameters.Length; i++)
            {
                // Instance methods have this in argument 0, so parameter i is loaded from i + 1;
                // e.g. the first parameter of an instance wrapper is argument 1.
                int argumentIndex = functionIsStatic ? i : i + 1;
                ConvertArgumentToStack(generator, argumentIndex, from.Parameters[i].Type, to.Parameters[i].Type, localVariables);
            }

            emitCall(generator);

            if (from.ReturnParameter.Type != Types.VoidType)
            {
                // The arguments are swapped here: the callee's return type is the source and the
                // wrapper's the target.
                ConvertReturnType(generator, to.ReturnParameter.Type, from.ReturnParameter.Type, localVariables);
            }

            for (int i = 0; i < from.Parameters.Length; i++)
            {
                int argumentIndex = functionIsStatic ? i : i + 1;
                // Copy-back follows the return conversion, so the result is already in its local
                // and off the stack.
                CopyResultsIntoArguments(generator, argumentIndex, to.Parameters[i].Type, from.Parameters[i].Type, localVariables, tryCatchFinally);
            }

            tryCatchFinally.BeginFinallyBlock();
            for (int i = 0; i < from.Parameters.Length; i++)
            {
                int argumentIndex = functionIsStatic ? i : i + 1;
                // Pins are released in the finally block so they are disposed even when the call
                // throws.
                DisposePins(generator, argumentIndex, to.Parameters[i].Type, from.Parameters[i].Type, localVariables);
            }
            tryCatchFinally.Dispose();

            if (from.ReturnParameter.Type != Types.VoidType)
            {
                // The result is reloaded only after the protected block closes, since the stack is
                // empty on leaving it.
                localVariables.PushVariableValueOntoStack(generator, ReturnVariableName);
            }
        }
    }
}
