/*
 * Declares IL locals by name and later emits stores, loads, address loads and initobj for them by
 * name. Each name is translated to the index recorded when its local was declared.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using JaldeBex.Parser;

namespace JaldeBex.Export
{
    /// <summary>
    /// Helper class that assists with reflection emit.
    /// </summary>
    public class ILLocalVariables
    {
        public ILLocalVariables()
        {
            _builders = new List<LocalBuilder>();
            _mapNameToIndex = new Dictionary<String, int>();
        }

        public void AddVariable(ILGenerator generator, Type type, String name)
        {
            LocalBuilder builder = ILEmitter.DeclareLocalVariable(generator, type, name);

            // The index is the local's position in _builders before it is added, so the third
            // variable gets 2. This is the index the ILEmitter load and store calls receive.
            int indexOfBuilder = _builders.Count;
            // A duplicate name throws ArgumentException here, after the local has already been
            // declared on the generator.
            _mapNameToIndex.Add(name, indexOfBuilder);

            _builders.Add(builder);
        }

        public void PopVariableValueFromStack(ILGenerator generator, String name)
        {
            // An unknown name throws KeyNotFoundException here and in the other name-based emit
            // methods.
            ILEmitter.PopLocalVariableValueFromStack(generator, _mapNameToIndex[name]);
        }

        public void PushVariableValueOntoStack(ILGenerator generator, String name)
        {
            ILEmitter.PushLocalVariableValueOntoStack(generator, _mapNameToIndex[name]);
        }

        public void PushAddressOfVariableOntoStack(ILGenerator generator, String name)
        {
            ILEmitter.PushLocalVariableAddressOntoStack(generator, _mapNameToIndex[name]);
        }

        public void InitialiseVariable(ILGenerator generator, String name)
        {
            // initobj takes an address from the stack, so the local's address must be pushed
            // first, for example with PushAddressOfVariableOntoStack.
            generator.Emit(OpCodes.Initobj, _builders[_mapNameToIndex[name]].LocalType);
        }

        List<LocalBuilder> _builders;
        Dictionary<String, int> _mapNameToIndex;
    }
}
