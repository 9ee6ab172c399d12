/*
 * Turns literal text from parsed declarations into typed constant values. GetValue picks a
 * conversion from the declared StandardTypes value and returns null whenever the text does not
 * convert. Its integer branch calls a GetIntValue overload that reports errors through a ref
 * ParserException instead of throwing. The pointer-taking GetIntValue wrapper here calls that same
 * overload and rethrows any error it reports.
 */
namespace JaldeBex.Parser
{
  internal static partial class ConstantEvaluator
  {
    /// <summary>
    /// The ref overload reports failure through parserException instead of throwing, so this
    /// wrapper rethrows it: callers either get the value or the exception.
    /// </summary>
    public unsafe static int GetIntValue(TypeBuilder typeBuilder, string startNamespace, string value, char* itemStart)
    {
      ParserException parserException = null;
      int intValue = ConstantEvaluator.GetIntValue(typeBuilder, startNamespace, value, itemStart, ref parserException);
      if (parserException != null)
        throw parserException;
      else
        return intValue;
    }

    public static string GetStringValue(string value)
    {
      // Needs at least two characters, with quotes at both ends: "\"abc\"" gives abc, "\"\"" gives
      // an empty string, and a lone quote or unquoted text gives null.
      if (value.Length <= 1 || value[0] != '"' || value[value.Length - 1] != '"')
        return null;
      else
        return value.Substring(1, value.Length - 2);
    }

    public unsafe static object GetValue(TypeBuilder typeBuilder, string startNamespace, string value, StandardTypes type)
    {
      if (string.IsNullOrEmpty(value))
        return null;
      switch (type)
      {
        // Void, WChar and any type without a case leave the switch and reach the final null.
        case StandardTypes.VoidType:
          break;
        case StandardTypes.BoolType:
          bool result = false;
          if (bool.TryParse(value, out result))
            return result;
          else
            return null;
        // Character literals are not converted; they always yield null.
        case StandardTypes.CharType:
          return null;
        case StandardTypes.WCharType:
          break;
        case StandardTypes.ShortType:
        case StandardTypes.IntType:
        case StandardTypes.LongType:
        case StandardTypes.Int32Type:
        case StandardTypes.Int64Type:
        case StandardTypes.SizeType:
        case StandardTypes.ErrNoType:
          // All integer-like types share the non-throwing evaluator with a null item pointer, so
          // an evaluation error yields null instead of an exception.
          ParserException parserException = null;
          int intValue = ConstantEvaluator.GetIntValue(typeBuilder, startNamespace, value, null, ref parserException);
          if (parserException == null)
            return intValue;
          else
            return null;
        case StandardTypes.FloatType:
          double floatValue = 0.0;
          // A trailing f suffix is dropped, so 1.5f parses as 1.5; the text "f" alone becomes
          // empty and yields null.
          if (value[value.Length - 1] == 'f')
            value = value.Substring(0, value.Length - 1);
          if (string.IsNullOrEmpty(value))
            return null;
          // double.TryParse uses the current culture; the parsed value is then narrowed to float.
          if (double.TryParse(value, out floatValue))
            return (float) floatValue;
          else
            return null;
        case StandardTypes.DoubleType:
          double doubleValue = 0.0;
          if (double.TryParse(value, out doubleValue))
            return doubleValue;
          else
            return null;
      }
      return null;
    }
  }
}
