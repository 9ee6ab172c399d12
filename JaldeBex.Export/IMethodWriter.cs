/*
 * Emits a method onto a type builder from its properties, return parameter, parameters and a
 * parameter namer.
 */
using System.Reflection.Emit;

namespace JaldeBex.Export
{
    internal interface IMethodWriter
    {
        MethodBuilder CreateMethod(
            TypeBuilder typeBuilder,
            MethodProperties methodProperties,
            FunctionParameter returnType,
            FunctionParameter[] parameters,
            ParameterNamer parameterNamer);
    }
}
