namespace JaldeBex.Export.Validation
{
    using JaldeBex.Parser;

    /// <summary>
    /// Validator for if functions are instance methods.
    /// </summary>
    internal class FunctionIsInstanceMethodValidator : IValidator
    {
        /// <summary>
        /// Validates the given parsed definition.
        /// </summary>
        /// <param name="definition">Parsed definition to validate.</param>
        /// <returns>Validation result for the given definition.</returns>
        public ValidationResult Validate(IDefinition definition)
        {
            var function = definition as IFunction;
            var functionPointer = definition as IFunctionPointer;

            // Function pointers are excluded so that only plain functions must belong directly to
            // a namespace.
            if (function != null && functionPointer == null)
            {
                var asNamespace = function.Parent as INamespace;
                // A function whose parent is not a namespace, such as a class, is treated as an
                // instance method.
                if (asNamespace == null)
                {
                    return new ValidationResult(false, "Instance methods are not supported", definition);
                }
            }

            return new ValidationResult(true, string.Empty, null);
        }
    }
}
