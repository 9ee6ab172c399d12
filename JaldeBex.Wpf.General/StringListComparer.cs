using System.Collections.Generic;
using System.Linq;

namespace JaldeBex.Wpf.General
{
  public static class StringListComparer
  {
    public static bool AreEqual(IEnumerable<string> first, IEnumerable<string> second, bool comparingFileNames = false)
    {
      // File names compare without case, as on Windows; other strings compare exactly.
      bool ignoreCase = comparingFileNames;

      // Count() may enumerate each sequence, so both are walked several times.
      if (first.Count() != second.Count())
      {
        return false;
      }

      // Repeated entries under the chosen casing, e.g. "A" and "a" when ignoring case, are kept
      // once.
      var firstDictionary = first.Select(x => ignoreCase ? x.ToLowerInvariant() : x).Distinct().ToDictionary(x => x, x => true);
      var secondDictionary = second.Select(x => ignoreCase ? x.ToLowerInvariant() : x).Distinct().ToDictionary(x => x, x => true);

      // Equal counts plus mutual containment means the same set of entries, regardless of order.
      int countNotFoundSecond = first.Where(x => !secondDictionary.ContainsKey(ignoreCase ? x.ToLowerInvariant() : x)).Count();
      if (countNotFoundSecond > 0)
      {
        return false;
      }

      int countNotFoundFirst = second.Where(x => !firstDictionary.ContainsKey(ignoreCase ? x.ToLowerInvariant() : x)).Count();
      return 0 == countNotFoundFirst;
    }
  }
}
