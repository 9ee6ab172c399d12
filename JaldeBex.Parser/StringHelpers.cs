using System.Collections.Generic;
using System.Text;

namespace JaldeBex.Parser
{
  internal static class StringHelpers
  {
    public unsafe static string GetString(CppParser.StringRange* range)
    {
      // A null range gives an empty string, not null.
      if (range == null)
        return "";
      char* pStart = range->m_pStart;
      // The byte distance between the pointers is halved to a count of two-byte chars; for
      // example, pointers 10 bytes apart give 5 characters.
      return new string(pStart, 0, (int) ((long) range->m_pEnd - (long) pStart) >> 1);
    }

    /// <summary>
    /// Joins the items with the separator placed between them.
    /// </summary>
    public static string Join(string separator, IEnumerable<string> items)
    {
      IEnumerator<string> enumerator = items.GetEnumerator();
      StringBuilder stringBuilder = new StringBuilder();
      bool isFirst = true;
      if (enumerator.MoveNext())
      {
        do
        {
          // The separator goes before every item except the first, so a, b, c with "," gives
          // "a,b,c"; an empty sequence gives "".
          if (isFirst)
            isFirst = false;
          else
            stringBuilder.Append(separator);
          stringBuilder.Append(enumerator.Current);
        }
        while (enumerator.MoveNext());
      }
      return stringBuilder.ToString();
    }
  }
}
