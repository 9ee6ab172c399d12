/*
 * Checks one parsed definition and reports the outcome.
 */
using JaldeBex.Parser;

namespace JaldeBex.Export.Validation
{
    internal interface IValidator
    {
        ValidationResult Validate(IDefinition definition);
    }
}
