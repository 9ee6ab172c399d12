namespace JaldeBex.Export.Validation
{
    using System;
    using JaldeBex.Parser;

    /// <summary>
    /// Validator for emtpy structs, unions, and classes.
    /// </summary>
    internal class EmptyStructUnionClassValidator : IValidator
    {
        /// <summary>
        /// Validates the given parsed definition.
        /// </summary>
        /// <param name="definition">Parsed definition to validate.</param>
        /// <returns>Validation result for the given definition.</returns>
        public ValidationResult Validate(IDefinition definition)
        {
            var unionDef = definition as IUnion;
            var structClassBaseDef = definition as IClassStructBase;

            // Named unions and non-empty anonymous ones never fall through to the struct check
            // below.
            if (unionDef != null && String.IsNullOrEmpty(unionDef.Name))
            {
                if (unionDef.Members.Variables.Count == 0)
                {
                    return new ValidationResult(false, "Anonymous union is empty", definition);
                }
            }
            else if (structClassBaseDef != null && String.IsNullOrEmpty(structClassBaseDef.Name) && structClassBaseDef.Members.Variables.Count == 0)
            {
                return new ValidationResult(false, "Anonymous struct is empty", structClassBaseDef);
            }

            return new ValidationResult(true, string.Empty, null);
        }
    }
}
