using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace JaldeBex.Parser
{
	/// <summary>
	/// Owns the memory of each preprocessed text handed to the parser and the #line directives the
	/// preprocessor wrote in it, so that any position in that memory (a definition's start or a
	/// parser error's position) gives back the original file and line.
	/// </summary>
	/// <remarks>
	/// Positions stay valid until the collection is disposed, which frees the memory.
	/// </remarks>
	public class DefinitionFileLineCollection : IDisposable
	{
		public DefinitionFileLineCollection()
		{
			mTexts = new List<PreprocessedText>();
		}

		/// <summary>
		/// The original file path of a definition, or string.Empty when its position is not in any
		/// text of this collection.
		/// </summary>
		public string GetDefinitionFilePath(IDefinition definition)
		{
			return GetFilePath(definition.DefinitionStartPointer);
		}

		/// <summary>
		/// The original line number of a definition, or 0 when its position is not in any text of
		/// this collection.
		/// </summary>
		public long GetDefinitionLineNumber(IDefinition definition)
		{
			return GetLineNumber(definition.DefinitionStartPointer);
		}

		/// <summary>
		/// Copies preprocessed text to memory owned by this collection and records its #line
		/// directives. The directive lines are blanked in the copy (their length and line breaks
		/// kept), so the parser never sees them.
		/// </summary>
		internal CppParser.ParserMemory Load(string text)
		{
			List<LineRecord> records = new List<LineRecord>();
			List<int> lineStarts = new List<int>();
			char[] chars = text.ToCharArray();
			int lineStart = 0;
			while (lineStart <= chars.Length)
			{
				lineStarts.Add(lineStart);
				int lineEnd = text.IndexOf('\n', lineStart);
				if (lineEnd < 0)
					lineEnd = chars.Length;
				Match match = LineDirective.Match(text, lineStart, lineEnd - lineStart);
				if (match.Success)
				{
					// "#line N" numbers the line after the directive; a directive without a file
					// keeps the file of the one before.
					string filePath = match.Groups[2].Success ? match.Groups[2].Value.Replace(@"\\", @"\") :
						(records.Count > 0 ? records[records.Count - 1].FilePath : string.Empty);
					records.Add(new LineRecord(lineStarts.Count, long.Parse(match.Groups[1].Value), filePath));
					for (int i = lineStart; i < lineEnd; i++)
					{
						if (chars[i] != '\r')
							chars[i] = ' ';
					}
				}
				lineStart = lineEnd + 1;
			}

			CppParser.ParserMemory memory = new CppParser.ParserMemory(new string(chars));
			mTexts.Add(new PreprocessedText(memory, records, lineStarts.ToArray()));
			return memory;
		}

		/// <summary>
		/// Gives a parser error found at a position in this collection's memory the file and line
		/// of that position; other errors are returned as they are.
		/// </summary>
		internal ParserException GetFileLineException(ParserException exception)
		{
			PreprocessedText text = FindText(exception.Position);
			if (text == null)
				return exception;
			return new ParserException(exception.Message, GetLineNumber(exception.Position), GetFilePath(exception.Position));
		}

		internal string GetFilePath(IntPtr position)
		{
			LineRecord record;
			int line;
			if (!FindRecord(position, out record, out line))
				return string.Empty;
			return record.FilePath;
		}

		internal long GetLineNumber(IntPtr position)
		{
			LineRecord record;
			int line;
			if (!FindRecord(position, out record, out line))
				return 0;
			return record.LineNumber + (line - record.TextLine);
		}

		/// <summary>
		/// Finds the last #line directive before a position, and the position's line in the text.
		/// </summary>
		private unsafe bool FindRecord(IntPtr position, out LineRecord record, out int line)
		{
			record = null;
			line = 0;
			PreprocessedText text = FindText(position);
			if (text == null)
				return false;
			int offset = (int)((char*)position - text.Memory.Start);
			line = Array.BinarySearch(text.LineStarts, offset);
			if (line < 0)
				line = ~line - 1;
			foreach (LineRecord lineRecord in text.Records)
			{
				if (lineRecord.TextLine > line)
					break;
				record = lineRecord;
			}
			return record != null;
		}

		private unsafe PreprocessedText FindText(IntPtr position)
		{
			char* pointer = (char*)position;
			if (pointer == null)
				return null;
			foreach (PreprocessedText text in mTexts)
			{
				if (pointer >= text.Memory.Start && pointer <= text.Memory.End)
					return text;
			}
			return null;
		}

		#region IDisposable Members

		public void Dispose()
		{
			foreach (PreprocessedText text in mTexts)
			{
				text.Memory.Dispose();
			}
			mTexts.Clear();
		}

		#endregion

		/// <summary>
		/// One #line directive: the line of the text that follows it has LineNumber in FilePath.
		/// </summary>
		private class LineRecord
		{
			public LineRecord(int textLine, long lineNumber, string filePath)
			{
				TextLine = textLine;
				LineNumber = lineNumber;
				FilePath = filePath;
			}

			public readonly int TextLine;
			public readonly long LineNumber;
			public readonly string FilePath;
		}

		private class PreprocessedText
		{
			public PreprocessedText(CppParser.ParserMemory memory, List<LineRecord> records, int[] lineStarts)
			{
				Memory = memory;
				Records = records;
				LineStarts = lineStarts;
			}

			public readonly CppParser.ParserMemory Memory;
			public readonly List<LineRecord> Records;
			public readonly int[] LineStarts;
		}

		private static readonly Regex LineDirective = new Regex("\\G[ \\t]*#[ \\t]*line[ \\t]+([0-9]+)(?:[ \\t]+\"(.*)\")?[ \\t\\r]*$", RegexOptions.Multiline);

		private List<PreprocessedText> mTexts;
	}
}
