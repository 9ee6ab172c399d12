using JaldeBex.Parser;

namespace JaldeBex.Export.Validation
{
    /// <summary>
    /// Represents the result of a validation
    /// </summary>
    public struct ValidationResult
    {
        /// <summary>
        /// Only this assembly can construct a result, so every instance comes from the validator.
        /// </summary>
        internal ValidationResult(bool isValid, string reason, IDefinition definition)
        {
            Reason = reason;
            IsValid = isValid;
            Definition = definition;
        }

        /// <summary>
        /// Gets the reason for failure. Will be null if the definition was valid
        /// </summary>
        public readonly string Reason;

        /// <summary>
        /// Gets whether the definition is valid
        /// </summary>
        public readonly bool IsValid;

        /// <summary>
        /// Gets teh definition that caused the error
        /// </summary>
        public readonly IDefinition Definition;
    }
}
