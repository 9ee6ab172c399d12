/*
 * Callback signature that receives a single parsed definition.
 */
using JaldeBex.Parser;

namespace JaldeBex.Export
{
    internal delegate void OnDefinitionHandler(IDefinition definition);
}
