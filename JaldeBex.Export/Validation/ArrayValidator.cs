namespace JaldeBex.Export.Validation
{
    using JaldeBex.Parser;

    /// <summary>
    /// Validator for arrays.
    /// </summary>
    internal class ArrayValidator : IValidator
    {
        /// <summary>
        /// Validates the given parsed definition.
        /// </summary>
        /// <param name="definition">Parsed definition to validate.</param>
        /// <returns>Validation result for the given definition.</returns>
        public ValidationResult Validate(IDefinition definition)
        {
            var asVariable = definition as IVariable;
            // A null dimension list means the variable is not an array, and it passes.
            if (asVariable != null && asVariable.ArrayDimensions != null)
            {
                foreach (var arrayDimension in asVariable.ArrayDimensions)
                {
                    // One zero in any dimension rejects the whole variable; for example the
                    // dimensions 4 and 0 fail.
                    if (arrayDimension == 0)
                    {
                        return new ValidationResult(false, string.Format("Array dimension is zero ({0})", asVariable.Name), definition);
                    }
                }
            }

            return new ValidationResult(true, string.Empty, null);
        }
    }
}
