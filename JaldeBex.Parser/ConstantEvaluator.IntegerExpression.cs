/*
 * Evaluates the text of a C integer constant expression to an int, for example an array bound or
 * an enum value. GetIntValue makes one Evaluator over the text and calls ParseExpression. It then
 * requires that no text is left over, and it turns FormatException and DivideByZeroException into
 * a ParserException plus a 0 result. The Evaluator keeps one cursor, mPosition, which every parse
 * method moves forward. Each C precedence level calls the next tighter level, from | down to the
 * unary operators and primaries. Names, sizeof and casts reach out to the TypeBuilder through
 * SymbolValueFinder, TypeSizeFinder and FindType, searching from the given namespace.
 */
using System;
using System.Globalization;

namespace JaldeBex.Parser
{
  /// <summary>
  /// Evaluates an integer constant expression as the compiler would: decimal, hex and octal
  /// literals with u, l and i64 suffixes, unary + - ~ !, * / %, + -, &lt;&lt; &gt;&gt;, comparisons, &amp; ^ |,
  /// parentheses, casts (which keep the value), sizeof through TypeSizeFinder, and names of
  /// constants and enum values through SymbolValueFinder, looked up from startNamespace outward.
  /// </summary>
  internal static partial class ConstantEvaluator
  {
    /// <summary>
    /// Returns the value, or 0 with parserException set (at itemStart) when the expression cannot
    /// be evaluated.
    /// </summary>
    public unsafe static int GetIntValue(TypeBuilder typeBuilder, string startNamespace, string value, char* itemStart, ref ParserException parserException)
    {
      try
      {
        // A new Evaluator is built on every call, so its cursor starts at 0 and nothing carries
        // over between expressions.
        Evaluator evaluator = new Evaluator(typeBuilder, startNamespace, value);
        int result = evaluator.ParseExpression();
        // If ParseExpression stops before the end of the text, the expression was not whole.
        // Examples are "1 2", "(1))" or "a || b", which stops at "||". These are reported as
        // invalid rather than silently evaluated in part.
        if (evaluator.HasMore())
          throw new FormatException(string.Format("Invalid constant expression - {0}", value));
        return result;
      }
      catch (FormatException e)
      {
        // The error is placed at itemStart, the start of the whole item, not at the character
        // where parsing failed.
        parserException = new ParserException(e.Message, new IntPtr(itemStart));
      }
      catch (DivideByZeroException)
      {
        // Raised by "/" or "%" with a zero right operand, since both use C# int division.
        parserException = new ParserException(string.Format("Division by zero in constant expression - {0}", value), new IntPtr(itemStart));
      }
      // Reached only after one of the catches has set parserException; callers must check it,
      // because 0 is also a valid result.
      return 0;
    }

    /// <summary>
    /// Recursive descent over the text, one method for each precedence level of C.
    /// </summary>
    private class Evaluator
    {
      /// <summary>
      /// Words that mark a cast's parenthesised text as a type, and prefixes that GetTypeSize
      /// strips before it looks up a sizeof name again.
      /// </summary>
      private static readonly string[] TypeKeywords = new string[] { "unsigned", "signed", "const", "volatile", "struct", "union", "enum", "class" };

      private TypeBuilder mTypeBuilder;
      private string mNamespace;
      private string mText;
      /// <summary>
      /// Index of the next unread character in mText; methods skip blanks before they read, so it
      /// may rest on a space.
      /// </summary>
      private int mPosition;

      public Evaluator(TypeBuilder typeBuilder, string startNamespace, string text)
      {
        mTypeBuilder = typeBuilder;
        mNamespace = startNamespace;
        mText = text;
      }

      public bool HasMore()
      {
        SkipSpaces();
        return mPosition < mText.Length;
      }

      /// <summary>
      /// Lowest precedence level. For example, "1 | 2 &amp; 3" evaluates 2 &amp; 3 = 2 first, then
      /// 1 | 2 = 3. All the binary levels below associate to the left.
      /// </summary>
      public int ParseExpression()
      {
        int value = ParseXor();
        // The notIf argument "||" stops a single "|" from being taken as the first half of "||".
        // The parse then ends there and GetIntValue reports the leftover text; "&&" at 460 behaves
        // the same way.
        while (Accept("|", "||"))
          value |= ParseXor();
        return value;
      }

      private int ParseXor()
      {
        int value = ParseAnd();
        while (Accept("^", null))
          value ^= ParseAnd();
        return value;
      }

      private int ParseAnd()
      {
        int value = ParseEquality();
        while (Accept("&", "&&"))
          value &= ParseEquality();
        return value;
      }

      private int ParseEquality()
      {
        int value = ParseRelational();
        while (true)
        {
          // Comparisons give 1 or 0 and chain from the left, so "3 == 3 == 1" is (3 == 3) = 1, and
          // 1 == 1 gives 1.
          if (Accept("==", null))
            value = (value == ParseRelational()) ? 1 : 0;
          else if (Accept("!=", null))
            value = (value != ParseRelational()) ? 1 : 0;
          else
            return value;
        }
      }

      private int ParseRelational()
      {
        int value = ParseShift();
        while (true)
        {
          // The two-character operators are tried before "<" and ">", because Accept("<") would
          // otherwise also match the first character of "<=".
          if (Accept("<=", null))
            value = (value <= ParseShift()) ? 1 : 0;
          else if (Accept(">=", null))
            value = (value >= ParseShift()) ? 1 : 0;
          else if (Accept("<", "<<"))
            value = (value < ParseShift()) ? 1 : 0;
          else if (Accept(">", ">>"))
            value = (value > ParseShift()) ? 1 : 0;
          else
            return value;
        }
      }

      private int ParseShift()
      {
        int value = ParseAdditive();
        while (true)
        {
          // C# shifts on int. For example, ">>" keeps the sign, so "-8 >> 1" gives -4.
          if (Accept("<<", null))
            value <<= ParseAdditive();
          else if (Accept(">>", null))
            value >>= ParseAdditive();
          else
            return value;
        }
      }

      private int ParseAdditive()
      {
        int value = ParseMultiplicative();
        while (true)
        {
          // Wraps instead of throwing, so "2147483647 + 1" gives -2147483648, like 32-bit C
          // arithmetic.
          if (Accept("+", null))
            value = unchecked(value + ParseMultiplicative());
          else if (Accept("-", null))
            value = unchecked(value - ParseMultiplicative());
          else
            return value;
        }
      }

      private int ParseMultiplicative()
      {
        int value = ParseUnary();
        while (true)
        {
          // Division truncates toward zero: "-7 / 2" gives -3 and "-7 % 2" gives -1. A zero
          // divisor throws DivideByZeroException, which GetIntValue catches.
          if (Accept("*", null))
            value = unchecked(value * ParseUnary());
          else if (Accept("/", null))
            value /= ParseUnary();
          else if (Accept("%", null))
            value %= ParseUnary();
          else
            return value;
        }
      }

      private unsafe int ParseUnary()
      {
        // The unary operators recurse, so "- - 1" gives 1, "~0" gives -1 and "!5" gives 0. The
        // notIf "!=" keeps "!=" from being read as a unary "!".
        if (Accept("+", null))
          return ParseUnary();
        if (Accept("-", null))
          return unchecked(-ParseUnary());
        if (Accept("~", null))
          return ~ParseUnary();
        if (Accept("!", "!="))
          return (ParseUnary() == 0) ? 1 : 0;

        SkipSpaces();
        // PeekIdentifier restores the cursor, so a name that is not sizeof is read again by
        // ParsePrimary.
        if (PeekIdentifier() == "sizeof")
        {
          ReadIdentifier();
          string typeName;
          if (Accept("(", null))
          {
            // The type name runs up to the first ')' after the '(', so "sizeof(struct S)" passes
            // "struct S" to GetTypeSize.
            int close = mText.IndexOf(')', mPosition);
            if (close < 0)
              throw Error();
            typeName = mText.Substring(mPosition, close - mPosition).Trim();
            mPosition = close + 1;
          }
          else
          {
            typeName = ReadName();
          }
          return GetTypeSize(typeName);
        }

        // A '(' opens either a cast or a group. "(int)-1" skips the cast and gives -1. For
        // "(2+3)*4", GetCastEnd gives -1 because "2+3" is no name, so the group gives 5 and
        // ParseMultiplicative then multiplies by 4.
        if (Accept("(", null))
        {
          int castEnd = GetCastEnd();
          if (castEnd >= 0)
          {
            mPosition = castEnd;
            return ParseUnary();
          }
          int value = ParseExpression();
          if (!Accept(")", null))
            throw Error();
          return value;
        }
        return ParsePrimary();
      }

      private unsafe int ParsePrimary()
      {
        SkipSpaces();
        if (mPosition >= mText.Length)
          throw Error();
        if (char.IsDigit(mText[mPosition]))
          return ParseLiteral();

        // ReadName takes qualified names whole, such as "Color::Red" or "::Size".
        string name = ReadName();
        if (name.Length == 0)
          throw Error();
        int value = 0;
        // FindSymbolValue writes the constant through the pointer to the local value. A false
        // result ends evaluation with an error that names the unknown constant.
        if (!SymbolValueFinder.FindSymbolValue(mTypeBuilder, mNamespace, name, &value))
          throw new FormatException(string.Format("Unknown constant {0} in expression - {1}", name, mText));
        return value;
      }

      /// <summary>
      /// 0x for hex, a leading 0 for octal; the u, l and i64 suffixes are dropped, and values beyond
      /// int keep their low 32 bits, so 0xFFFFFFFF gives -1.
      /// </summary>
      private int ParseLiteral()
      {
        // The token takes every following letter and digit, so "0x1Fu" is read in one piece.
        // Traced through: "u" is trimmed, "0x1F" parses as hex 31, "017" is octal 15, and "10i64"
        // becomes "10".
        int start = mPosition;
        while (mPosition < mText.Length && char.IsLetterOrDigit(mText[mPosition]))
          mPosition++;
        string literal = mText.Substring(start, mPosition - start);
        if (literal.EndsWith("i64", StringComparison.OrdinalIgnoreCase))
          literal = literal.Substring(0, literal.Length - 3);
        // Takes any mix of the suffixes, for example "1ul" becomes "1". A lone "0" is only one
        // character long, so it goes to the decimal branch below.
        literal = literal.TrimEnd('u', 'U', 'l', 'L');
        ulong value;
        bool parsed;
        if (literal.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
          parsed = ulong.TryParse(literal.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
        else if (literal.Length > 1 && literal[0] == '0')
        {
          value = 0;
          parsed = true;
          // The loop also reads the leading '0', which adds nothing. A digit 8 or 9, as in "08",
          // clears parsed, and Error is then thrown.
          foreach (char c in literal)
          {
            if (c < '0' || c > '7')
              parsed = false;
            value = value * 8 + (ulong)(c - '0');
          }
        }
        else
          parsed = ulong.TryParse(literal, NumberStyles.None, CultureInfo.InvariantCulture, out value);
        if (!parsed)
          throw Error();
        return unchecked((int)value);
      }

      /// <summary>
      /// After an opening parenthesis: when it holds a type name and an operand follows, gives the
      /// position after the closing parenthesis; otherwise -1.
      /// </summary>
      private int GetCastEnd()
      {
        // The text between '(' and the first ')' is the candidate type, for example "unsigned int"
        // or "struct S *".
        int close = mText.IndexOf(')', mPosition);
        if (close < 0)
          return -1;
        string typeName = mText.Substring(mPosition, close - mPosition).Trim();
        // A trailing '*' alone is enough to mark a type, so "(Foo *)" is a cast even when Foo is
        // not found.
        bool isType = typeName.EndsWith("*");
        typeName = typeName.TrimEnd('*', ' ');
        // Each word must be a type keyword, a standard type or a name. A part such as "2+3" fails
        // IsName and rules out a cast. A name counts as a type when FindType returns a typedef or
        // any definition that is not a variable.
        foreach (string part in typeName.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
        {
          if (Array.IndexOf(TypeKeywords, part) >= 0 || StandardTypeCollection.IsStandardType(part))
            isType = true;
          else if (!IsName(part))
            return -1;
          else
          {
            IDefinition definition = mTypeBuilder.FindType(new TypeName(mNamespace, part), false);
            if (definition != null && (definition is ITypedef || !(definition is IVariable)))
              isType = true;
          }
        }
        if (!isType)
          return -1;

        // An operator after the parenthesis would make it a plain parenthesised name.
        int next = close + 1;
        while (next < mText.Length && char.IsWhiteSpace(mText[next]))
          next++;
        // The cast also needs an operand to start right after ')'. For "(T)" at the end of the
        // text, -1 is returned and the text is then parsed as a parenthesised name.
        if (next >= mText.Length || !(char.IsLetterOrDigit(mText[next]) || "_(~!-+".IndexOf(mText[next]) >= 0))
          return -1;
        return close + 1;
      }

      /// <summary>
      /// Pointers are 4 bytes; built-in types are sized even before any declaration uses them.
      /// </summary>
      private unsafe int GetTypeSize(string typeName)
      {
        // Any pointer type is sized 4 without a lookup, for example "char *".
        if (typeName.EndsWith("*"))
          return 4;
        int size = 0;
        if (TypeSizeFinder.FindTypeSize(mTypeBuilder, mNamespace, typeName, &size))
          return size;

        string name = typeName;
        // Each keyword is stripped at most once, in the order of TypeKeywords. So "unsigned int"
        // becomes "int" and "struct S" becomes "S", which is then looked up again at 694.
        foreach (string keyword in TypeKeywords)
        {
          if (name.StartsWith(keyword + " "))
            name = name.Substring(keyword.Length).Trim();
        }
        if (name != typeName && TypeSizeFinder.FindTypeSize(mTypeBuilder, mNamespace, name, &size))
          return size;
        // A bare "unsigned" or "signed" means int.
        if (name == "unsigned" || name == "signed")
          name = "int";
        // "long long" is passed to DefinitionTypeSizer as the standard type "long" with its long
        // flag set. Any other name must be a standard type or sizeof fails.
        bool isLong = name == "long long";
        if (isLong)
          name = "long";
        if (!StandardTypeCollection.IsStandardType(name))
          throw new FormatException(string.Format("Unknown type {0} in sizeof - {1}", typeName, mText));
        return DefinitionTypeSizer.GetDefinitionSize(new StandardType(null, name, false, isLong));
      }

      private static bool IsName(string text)
      {
        foreach (char c in text)
        {
          if (!(char.IsLetterOrDigit(c) || c == '_' || c == ':'))
            return false;
        }
        // ':' is allowed so that qualified names like "ns::T" pass, but a leading digit makes the
        // text a number, not a name.
        return text.Length > 0 && !char.IsDigit(text[0]);
      }

      /// <summary>
      /// Reads ahead without consuming: the cursor is put back after ReadIdentifier.
      /// </summary>
      private string PeekIdentifier()
      {
        int position = mPosition;
        string name = ReadIdentifier();
        mPosition = position;
        return name;
      }

      private string ReadIdentifier()
      {
        SkipSpaces();
        int start = mPosition;
        while (mPosition < mText.Length && (char.IsLetterOrDigit(mText[mPosition]) || mText[mPosition] == '_'))
          mPosition++;
        return mText.Substring(start, mPosition - start);
      }

      /// <summary>
      /// An identifier, possibly qualified with "::", as in Color::Red or ::Size.
      /// </summary>
      private string ReadName()
      {
        SkipSpaces();
        int start = mPosition;
        while (mPosition < mText.Length && (char.IsLetterOrDigit(mText[mPosition]) || mText[mPosition] == '_'
          || (mText[mPosition] == ':' && mPosition + 1 < mText.Length && mText[mPosition + 1] == ':')))
          mPosition += (mText[mPosition] == ':') ? 2 : 1;
        return mText.Substring(start, mPosition - start);
      }

      /// <summary>
      /// Takes the operator when it is next, unless the longer operator given as notIf is there.
      /// </summary>
      private bool Accept(string op, string notIf)
      {
        SkipSpaces();
        // Compares op.Length characters at the cursor. Near the end of the text, a shorter
        // remainder compares unequal, so nothing is taken.
        if (string.CompareOrdinal(mText, mPosition, op, 0, op.Length) != 0)
          return false;
        if (notIf != null && string.CompareOrdinal(mText, mPosition, notIf, 0, notIf.Length) == 0)
          return false;
        mPosition += op.Length;
        return true;
      }

      private void SkipSpaces()
      {
        while (mPosition < mText.Length && char.IsWhiteSpace(mText[mPosition]))
          mPosition++;
      }

      private FormatException Error()
      {
        return new FormatException(string.Format("Invalid constant expression - {0}", mText));
      }
    }
  }
}
