/*
 * Looks up a named constant through TypeBuilder, starting in the given namespace and moving
 * outward. On success it writes the value through the caller's pointer; on failure it returns
 * false and leaves the target untouched.
 */
namespace JaldeBex.Parser
{
  internal static class SymbolValueFinder
  {
    public unsafe static bool FindSymbolValue(TypeBuilder typeBuilder, string startNamespace, string symbol, int* value)
    {
      int? symbolValue = typeBuilder.FindSymbolValue(new TypeName(startNamespace, symbol));
      if (symbolValue.HasValue)
      {
        *value = symbolValue.Value;
        return true;
      }
      else
        return false;
    }
  }
}
