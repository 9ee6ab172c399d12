using System;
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
    /// Hashes with the current culture, as Equals compares, so strings that Equals finds equal
    /// share one hash; a null argument throws.
    /// </summary>
    public int GetHashCode(string obj)
    {
        if (_noCase)
      {
        return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj);
      }
      else
      {
        return StringComparer.CurrentCulture.GetHashCode(obj);
      }
    }
  }
}
