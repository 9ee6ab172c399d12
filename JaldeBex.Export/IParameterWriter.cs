/*
 * Turns a parsed function parameter into an emitted parameter description.
 */
using JaldeBex.Parser;

namespace JaldeBex.Export
{
    internal interface IParameterWriter
    {
        FunctionParameter GetFunctionParameter(AssemblyWriter assemblyWriter, IFunctionParameter parameter);
    }
}
