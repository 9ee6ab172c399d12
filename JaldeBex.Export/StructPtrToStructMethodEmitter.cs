/*
 * Turns a StructPtr argument of a generated method into its struct value, keeping the returned pin
 * so it can be released later. EmitStructPtrToStructMethodCall leaves the struct, or its address,
 * on the evaluation stack for the call that follows, and stores the pin in a local named after the
 * parameter index. EmitUnpinMethodCall must come later in the same method body with the same
 * index, because it reloads that pin local by name and disposes it.
 */
namespace JaldeBex.Export
{
    using System.Reflection.Emit;

    /// <summary>
    /// Generates code to create ToStruct/Unpin local variables and methods.
    /// </summary>
    internal class StructPtrToStructMethodEmitter
    {
        public static void EmitStructPtrToStructMethodCall(
            ILGenerator generator, System.Type parameterType, int parameterIndex, ILLocalVariables variables, bool pushAddress)
        {
            // Push StructPtr instance onto stack
            ILEmitter.PushArgumentOntoStack(generator, parameterIndex);
            if (parameterType.IsByRef)
            {
                // A by-ref parameter holds an address, so the element type is used to look up
                // ToStruct and the address on the stack is dereferenced to reach the StructPtr
                // instance.
                parameterType = parameterType.GetElementType();
                ILEmitter.DereferenceAddressOnStack(generator, parameterType);
            }

            // Get IPinnableBase instance from ToStruct call
            var structPtrType = Types.GetIPinnableBaseType(parameterType);
            var toStructVariableName = GetVariableName(parameterIndex);
            // When ToStruct is called, the stack holds the StructPtr instance and then the address
            // of this local, so the struct is written into the local through that address.
            variables.AddVariable(generator, structPtrType, toStructVariableName);
            variables.PushAddressOfVariableOntoStack(generator, toStructVariableName);
            generator.Emit(OpCodes.Call, StructPtrMethods.ToStructMethodInfo(parameterType));

            // Push return value of ToStruct into local variable
            var toStructPinVariableName = GetStructPtrToStructPinVariableName(parameterIndex);
            // The pin returned by ToStruct goes into its own local, one per parameter index, so
            // EmitUnpinMethodCall can find it after the call.
            variables.AddVariable(generator, Types.IPinType, toStructPinVariableName);
            variables.PopVariableValueFromStack(generator, toStructPinVariableName);

            // Push IPinnableBase instance onto stack
            if (pushAddress)
            {
                // pushAddress decides whether the next call gets the struct by reference or by
                // value.
                variables.PushAddressOfVariableOntoStack(generator, toStructVariableName);
            }
            else
            {
                variables.PushVariableValueOntoStack(generator, toStructVariableName);
            }
        }

        public static void EmitUnpinMethodCall(ILGenerator generator, int parameterIndex, ILLocalVariables variables)
        {
            // Call Dispose() on the pin if it is not null (pinning occured)
            var toStructPinVariableName = GetStructPtrToStructPinVariableName(parameterIndex);
            variables.PushVariableValueOntoStack(generator, toStructPinVariableName);
            var skipDisposeLabel = generator.DefineLabel();
            // Brfalse treats a null pin as false, so Dispose is skipped when ToStruct returned no
            // pin.
            generator.Emit(OpCodes.Brfalse, skipDisposeLabel);
            variables.PushVariableValueOntoStack(generator, toStructPinVariableName);
            generator.Emit(OpCodes.Callvirt, IDisposeMethods.DisposeMethodInfo);
            generator.MarkLabel(skipDisposeLabel);
        }

        /// <summary>
        /// Names are built from the parameter index, so index 2 gives toStructVariable2 and
        /// toStructPin2, and locals for different parameters never clash.
        /// </summary>
        public static string GetVariableName(int parameterIndex)
        {
            return string.Format("toStructVariable{0}", parameterIndex);
        }

        private static string GetStructPtrToStructPinVariableName(int parameterIndex)
        {
            return string.Format("toStructPin{0}", parameterIndex);
        }
    }
}
