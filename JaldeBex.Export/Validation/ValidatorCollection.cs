namespace JaldeBex.Export.Validation
{
    using System.Collections.Generic;
    using JaldeBex.Parser;

    /// <summary>
    /// Collection of validators. Contains functionality to validate parsed definitions.
    /// </summary>
    internal static class ValidatorCollection
    {
        /// <summary>
        /// Collection of available validators.
        /// </summary>
        private static List<IValidator> _validators;

        /// <summary>
        /// Initializes static members of the ValidatorCollection class.
        /// </summary>
        static ValidatorCollection()
        {
            // The order matters, because validation stops at the first failure and so sets which
            // message is reported.
            _validators = new List<IValidator>();
            _validators.Add(new InterfaceValidator());
            _validators.Add(new TemplateValidator());
            _validators.Add(new FunctionPointerValidator());
            _validators.Add(new TypedefReferenceValidator());
            _validators.Add(new InheritanceValidator());
            _validators.Add(new ArrayValidator());
            _validators.Add(new FunctionIsInstanceMethodValidator());
            _validators.Add(new EmptyStructUnionClassValidator());
        }

        /// <summary>
        /// Validates a given parsed definition, returning the result.
        /// </summary>
        /// <param name="definition">Parsed definition to validate.</param>
        /// <returns>Validation result of the given definition.</returns>
        public static ValidationResult Validate(IDefinition definition)
        {
            // With no validators this valid result would be returned; otherwise the last
            // validator's result is returned.
            var validationResult = new ValidationResult(true, string.Empty, null);
            foreach (var validator in _validators)
            {
                validationResult = validator.Validate(definition);
                if (!validationResult.IsValid)
                {
                    return validationResult;
                }
            }

            return validationResult;
        }
    }
}
