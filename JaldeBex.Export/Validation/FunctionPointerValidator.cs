namespace JaldeBex.Export.Validation
{
    using JaldeBex.Parser;

    /// <summary>
    /// Validator for function pointers.
    /// </summary>
    internal class FunctionPointerValidator : IValidator
    {
        /// <summary>
        /// Validates the given parsed definition.
        /// </summary>
        /// <param name="definition">Parsed definition to validate.</param>
        /// <returns>Validation result for the given definition.</returns>
        public ValidationResult Validate(IDefinition definition)
        {
            IFunctionPointer functionPointer = null;
            var asTypedef = definition as ITypedef;
            if (asTypedef != null)
            {
                // Typedefs of any other kind pass this validator untouched.
                functionPointer = asTypedef.Type.Definition as IFunctionPointer;
                if (functionPointer != null)
                {
                    // Only a single pointer level is accepted for a function-pointer typedef; for
                    // example "**" or an empty string both fail.
                    if (asTypedef.PointersAndReferences != "*")
                    {
                        return new ValidationResult(false, string.Format("Only function pointer declarations are supported, not pointer to pointer or by value ({0})", definition.Name), definition);
                    }
                }
            }

            return new ValidationResult(true, string.Empty, null);
        }
    }
}
