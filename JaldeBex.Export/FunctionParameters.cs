namespace JaldeBex.Export
{
    using System;
    using System.Reflection.Emit;
    using JaldeBex.Parser;

    /// <summary>
    /// Represents a processed function.
    /// </summary>
    internal class FunctionParameters
    {
        private FunctionParameter _returnParameter;
        private FunctionParameter[] _parameters;

        /// <summary>
        /// Initializes a new <see cref="FunctionParameters"/> class.
        /// </summary>
        /// <param name="assemblyWriter">The current <see cref="AssemblyWriter"/>.</param>
        /// <param name="parameterWriter">The current <see cref="IParameterWriter"/> for this function.</param>
        /// <param name="function">The function this parameter set is for.</param>
        public FunctionParameters(AssemblyWriter assemblyWriter, IParameterWriter parameterWriter, IFunction function)
        {
            // The return value is converted first, then each parameter in declaration order, so
            // Parameters[i] matches function.Parameters[i].
            _returnParameter = parameterWriter.GetFunctionParameter(assemblyWriter, function.ReturnType);
            _parameters = new FunctionParameter[function.Parameters.Count];
            for (int index = 0; index < _parameters.Length; ++index)
            {
                _parameters[index] = parameterWriter.GetFunctionParameter(assemblyWriter, function.Parameters[index]);
            }
        }

        /// <summary>
        /// Defines the return type attribute.
        /// </summary>
        /// <param name="methodBuilder">The function method attributes.</param>
        public void WriteReturnTypeAttribute(MethodBuilder methodBuilder)
        {
            // In DefineParameter, position 0 stands for the return value.
            ParameterBuilder builder = methodBuilder.DefineParameter(0, this.ReturnParameter.Attributes, this.ReturnParameter.Name);
            if (this.ReturnParameter.MarshalAttributes != null)
            {
                builder.SetCustomAttribute(this.ReturnParameter.MarshalAttributes);
            }
        }

        /// <summary>
        /// Defines the method argument attributes.
        /// </summary>
        public void WriteParameterAttributes(MethodBuilder methodBuilder)
        {
            // With no offset, the declared parameters take positions 1 to n.
            this.WriteParameterAttributes(methodBuilder, 0);
        }

        /// <summary>
        /// Defines the method argument attributes.
        /// </summary>
        /// <param name="indexOffset">Offsets the writing of method attributes.</param>
        public void WriteParameterAttributes(MethodBuilder methodBuilder, int indexOffset)
        {
            // Parameter positions start at 1, and the pre-increment keeps to that. For example,
            // with an offset of 1 the first declared parameter is written at position 2, which
            // leaves position 1 for an extra leading argument.
            int index = indexOffset;
            foreach (FunctionParameter parameter in this.Parameters)
            {
                ParameterBuilder builder = methodBuilder.DefineParameter(++index, parameter.Attributes, parameter.Name);
                if (parameter.MarshalAttributes != null)
                {
                    builder.SetCustomAttribute(parameter.MarshalAttributes);
                }
            }
        }

        /// <summary>
        /// Gets the return type.
        /// </summary>
        public FunctionParameter ReturnParameter
        {
            get { return _returnParameter; }
        }

        /// <summary>
        /// Gets the function parameters.
        /// </summary>
        public FunctionParameter[] Parameters
        {
            get { return _parameters; }
        }

        /// <summary>
        /// Gets an array of types that represent the types as they are to the method builder.
        /// </summary>
        public Type[] GetParameterTypes()
        {
            // The order matches Parameters, which is what the method builder expects for its
            // signature.
            Type[] types = new Type[this.Parameters.Length];
            for (int index = 0; index < types.Length; ++index)
            {
                types[index] = this.Parameters[index].Type;
            }

            return types;
        }
    }
}
