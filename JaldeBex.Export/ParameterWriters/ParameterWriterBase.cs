/*
 * Converts a parsed parameter in fixed steps: it copies the name, then overridable steps fill in
 * the type, the parameter attributes and the marshalling attributes, in that order.
 */
using System;
using JaldeBex.Parser;

namespace JaldeBex.Export.ParameterWriters
{
    internal abstract class ParameterWriterBase : IParameterWriter
    {
        public virtual FunctionParameter GetFunctionParameter(AssemblyWriter assemblyWriter, IFunctionParameter parameter)
        {
            var result = new FunctionParameter();

            result.Name = parameter.Name;
            // The type is resolved first because later steps, such as marshalling in subclasses,
            // read result.Type.
            LoadType(assemblyWriter, parameter, result);
            LoadParameterAttributes(parameter, result);
            LoadMarshallingAttributes(assemblyWriter, parameter, result);

            return result;
        }

        protected abstract void LoadParameterAttributes(IFunctionParameter parameter, FunctionParameter result);
        protected abstract void LoadMarshallingAttributes(AssemblyWriter assemblyWriter, IFunctionParameter parameter, FunctionParameter result);
        protected abstract ITypeFinder CreateTypeFinder(IFunctionParameter functionParameter);

        /// <summary>
        /// A new type finder is requested for each parameter, so a subclass can choose the finder
        /// from the parameter itself.
        /// </summary>
        protected virtual void LoadType(AssemblyWriter assemblyWriter, IFunctionParameter parameter, FunctionParameter result)
        {
            ITypeFinder typeFinder = CreateTypeFinder(parameter);
            result.Type = typeFinder.GetVariableType(assemblyWriter, parameter);
        }
    }
}
