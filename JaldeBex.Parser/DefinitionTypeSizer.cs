/*
 * Computes a definition's size by running a DefinitionTypeSizerTypeSwitcher visitor over it and
 * reading the visitor's Size.
 */
namespace JaldeBex.Parser
{
  public static class DefinitionTypeSizer
  {
    public static int GetDefinitionSize(IDefinition definition)
    {
      DefinitionTypeSizerTypeSwitcher typeSwitcher = new DefinitionTypeSizerTypeSwitcher();
      definition.SwitchOnType(typeSwitcher);
      return typeSwitcher.Size;
    }
  }
}
