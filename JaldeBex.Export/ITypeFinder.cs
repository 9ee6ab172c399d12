/*
 * Resolves the runtime type of a parsed variable against an assembly writer.
 */
using System;
using System.Runtime.CompilerServices;
using JaldeBex.Parser;

namespace JaldeBex.Export
{
    internal interface ITypeFinder
    {
        Type GetVariableType(AssemblyWriter writer, IVariable variable);
    }
}
