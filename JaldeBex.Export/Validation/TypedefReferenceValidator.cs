namespace JaldeBex.Export.Validation
{
    using JaldeBex.Parser;

    /// <summary>
    /// Validator for typedefs being references.
    /// </summary>
    internal class TypedefReferenceValidator : IValidator
    {
        /// <summary>
        /// Validates the given parsed definition.
        /// </summary>
        /// <param name="definition">Parsed definition to validate.</param>
        /// <returns>Validation result for the given definition.</returns>
        public ValidationResult Validate(IDefinition definition)
        {
            var asTypedef = definition as ITypedef;
            // Only the last character is checked, so "*&" is rejected while "&*" is allowed.
            if (asTypedef != null &&
                !string.IsNullOrEmpty(asTypedef.PointersAndReferences) &&
                asTypedef.PointersAndReferences[asTypedef.PointersAndReferences.Length - 1] == '&')
            {
                return new ValidationResult(false, string.Format("Typedeffed references are not supported ({0})", definition.Name), definition);
            }

            return new ValidationResult(true, string.Empty, null);
        }
    }
}
