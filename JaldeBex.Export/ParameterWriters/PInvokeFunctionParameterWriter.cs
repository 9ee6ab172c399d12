/*
 * Builds P/Invoke parameter descriptions: an InterfaceTypeFinder resolves the type, direction
 * flags come from whether the parameter is a reference and from its declared direction, and
 * marshalling follows from the resolved type.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using JaldeBex.Export.TypeFinders;
using JaldeBex.Parser;

namespace JaldeBex.Export.ParameterWriters
{
    internal class PInvokeFunctionParameterWriter : ParameterWriterBase
    {
        protected override ITypeFinder CreateTypeFinder(IFunctionParameter parameter)
        {
            return new InterfaceTypeFinder();
        }

        protected override void LoadParameterAttributes(IFunctionParameter parameter, FunctionParameter result)
        {
            ParameterAttributes attributes = ParameterAttributes.In;

            if (VariableType.IsReference(parameter))
            {
                attributes |= ParameterAttributes.Out;
            }

            // An explicit out direction replaces the accumulated flags, so an out reference
            // parameter ends as Out alone rather than In | Out.
            if (parameter.Direction == ParameterDirection.Out)
            {
                attributes = ParameterAttributes.Out;
            }

            result.Attributes = attributes;
        }

        protected override void LoadMarshallingAttributes(AssemblyWriter assemblyWriter, IFunctionParameter parameter, FunctionParameter result)
        {
            // Reads result.Type, which the base class has already filled because it calls LoadType
            // before this step.
            result.MarshalAttributes = MarshalAsAttributeWriter.CreateMarshalAttribute(result.Type);
        }
    }
}
