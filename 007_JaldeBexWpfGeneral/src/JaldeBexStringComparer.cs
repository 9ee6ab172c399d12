using System.Collections.Generic;

namespace JaldeBex.Wpf.General
{
  public class JaldeBexStringComparer : IEqualityComparer<string>
  {
    private bool _noCase;

    public JaldeBexStringComparer(bool noCase)
    {
      _noCase = noCase;
    }

    /// <summary>
    /// Compares with the current culture; null equals null.
    /// </summary>
    public bool Equals(string first, string second)
    {
      return 0 == string.Compare(first, second, _noCase);
    }

    /// <summary>
    /// Lowercasing keeps case-variant strings on one hash when ignoring case; a null argument
    /// throws.
    /// </summary>
    public int GetHashCode(string obj)
    {
        if (_noCase)
      {
        return obj.ToLowerInvariant().GetHashCode();
      }
      else
      {
        return obj.GetHashCode();
      }
    }
  }
}
