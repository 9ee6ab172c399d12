/*
 * Resolves a symbol as a type, searching outward from the given namespace without typedef
 * rewriting. It then writes the DefinitionTypeSizerTypeSwitcher size through the pointer. When no
 * type is found, it returns false and writes nothing.
 */
namespace JaldeBex.Parser
{
  internal static class TypeSizeFinder
  {
    public unsafe static bool FindTypeSize(TypeBuilder typeBuilder, string startNamespace, string symbol, int* value)
    {
      TypeName typeName = new TypeName(startNamespace, symbol);
      IDefinition definition = typeBuilder.FindType(typeName, false);
      if (definition == null)
        return false;
      DefinitionTypeSizerTypeSwitcher typeSwitcher = new DefinitionTypeSizerTypeSwitcher();
      definition.SwitchOnType(typeSwitcher);
      *value = typeSwitcher.Size;
      return true;
    }
  }
}
