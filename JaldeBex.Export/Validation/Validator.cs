using JaldeBex.Parser;

namespace JaldeBex.Export.Validation
{
    /// <summary>
    /// Validates whether an <see cref="IDefinition"/> is supported.
    /// </summary>
    public static class Validator
    {
        /// <summary>
        /// Validates whether a <see cref="IDefinition"/> is a supported type
        /// </summary>
        /// <param name="definition">Definition to check</param>
        /// <returns>Validation status</returns>
        public static ValidationResult Validate(IDefinition definition)
        {
            ValidationSwitcher validator = new ValidationSwitcher();
            // The switcher records its verdict while visiting the definition, so Result is read
            // only after SwitchOnType returns.
            definition.SwitchOnType(validator);
            return validator.Result;
        }
    }
}
