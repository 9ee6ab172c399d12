namespace JaldeBex.Export.Validation
{
    using JaldeBex.Parser;

    /// <summary>
    /// Validator for inheritance.
    /// </summary>
    internal class InheritanceValidator : IValidator
    {
        /// <summary>
        /// Validates the given parsed definition.
        /// </summary>
        /// <param name="definition">Parsed definition to validate.</param>
        /// <returns>Validation result for the given definition.</returns>
        public ValidationResult Validate(IDefinition definition)
        {
            var asClassStuctBase = definition as IClassStructBase;
            // Any base class at all causes rejection, even a single one.
            if (asClassStuctBase != null && asClassStuctBase.BaseClasses.Count > 0)
            {
                return new ValidationResult(false, string.Format("Inherited classes are not supported ({0})", definition.Name), definition);
            }

            return new ValidationResult(true, string.Empty, null);
        }
    }
}
