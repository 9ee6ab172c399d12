/*
 * Parse error that carries either a pointer into the source text or a file path and line number.
 * Internal code raises it with the pointer. The public constructor takes a line and a path
 * instead. Each form leaves the other form's fields at their defaults: null, zero or IntPtr.Zero.
 */
using System;

namespace JaldeBex.Parser
{
  public class ParserException : ApplicationException
  {
    private IntPtr mPosition;
    private string mFilePath;
    private long mLineNumber;

    public long LineNumber
    {
      get
      {
        return this.mLineNumber;
      }
    }

    public string FilePath
    {
      get
      {
        return this.mFilePath;
      }
    }

    internal IntPtr Position
    {
      get
      {
        return this.mPosition;
      }
    }

    internal ParserException(string message, IntPtr itemStartPointer)
      : base(message)
    {
      this.mPosition = itemStartPointer;
    }

    public ParserException(string message, long lineNumber, string filePath)
      : base(message)
    {
      this.mFilePath = filePath;
      this.mLineNumber = lineNumber;
    }
  }
}
