namespace JaldeBex.Export.Validation
{
    using JaldeBex.Parser;

    /// <summary>
    /// Validator for interfaces.
    /// </summary>
    internal class InterfaceValidator : IValidator
    {
        /// <summary>
        /// Validates the given parsed definition.
        /// </summary>
        /// <param name="definition">Parsed definition to validate.</param>
        /// <returns>Validation result for the given definition.</returns>
        public ValidationResult Validate(IDefinition definition)
        {
            // Any interface definition fails, whether or not it is templated.
            if (definition as IInterface != null)
            {
                return new ValidationResult(false, string.Format("Interfaces are not supported ({0})", definition.Name), definition);
            }

            // A valid result carries no message and no definition.
            return new ValidationResult(true, string.Empty, null);
        }
    }
}
