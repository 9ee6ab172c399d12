/*
 * Rejects a definition that is a templated interface, class, struct, union, function or function
 * pointer, and returns a failure result that carries its name and the definition. Every other
 * definition passes.
 */
namespace JaldeBex.Export.Validation
{
    using JaldeBex.Parser;

    /// <summary>
    /// Validator for templates.
    /// </summary>
    internal class TemplateValidator : IValidator
    {
        /// <summary>
        /// Validates the given parsed definition.
        /// </summary>
        /// <param name="definition">Parsed definition to validate.</param>
        /// <returns>Validation result for the given definition.</returns>
        public ValidationResult Validate(IDefinition definition)
        {
            // Each cast gives null when the definition does not implement that interface, so a
            // definition can match several casts. The first templated match returns, and every
            // branch gives the same message.
            var asInterface = definition as IInterface;
            var asClass = definition as IClass;
            var asStruct = definition as IStruct;
            var asUnion = definition as IUnion;
            var asFunction = definition as IFunction;
            var asFunctionPointer = definition as IFunctionPointer;

            if (asInterface != null && asInterface.IsTemplated)
            {
                return new ValidationResult(false, string.Format("Templated types are not supported ({0})", definition.Name), definition);
            }
            else if (asClass != null && asClass.IsTemplated)
            {
                return new ValidationResult(false, string.Format("Templated types are not supported ({0})", definition.Name), definition);
            }
            else if (asStruct != null && asStruct.IsTemplated)
            {
                return new ValidationResult(false, string.Format("Templated types are not supported ({0})", definition.Name), definition);
            }
            else if (asUnion != null && asUnion.IsTemplated)
            {
                return new ValidationResult(false, string.Format("Templated types are not supported ({0})", definition.Name), definition);
            }
            else if (asFunction != null && asFunction.IsTemplated)
            {
                return new ValidationResult(false, string.Format("Templated types are not supported ({0})", definition.Name), definition);
            }
            else if (asFunctionPointer != null && asFunctionPointer.IsTemplated)
            {
                return new ValidationResult(false, string.Format("Templated types are not supported ({0})", definition.Name), definition);
            }

            // A successful result has an empty message and no definition, the same shape the other
            // validators return when a definition passes.
            return new ValidationResult(true, string.Empty, null);
        }
    }
}
