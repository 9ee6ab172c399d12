using System;
namespace JaldeBex.Parser
{
	unsafe internal static class PointersAndReferencesHelper
	{
		public static bool IsConst(CppParser.VariablePointerOrReferenceParserList* pointersAndReferences)
		{
			return pointersAndReferences->IsConst;
		}

		/// <summary>
		/// The marks as written, e.g. "*", "**" or "*&amp;"; no list gives "". A typedef of plain
		/// void already stands for a void pointer, so one '*' less is written after it.
		/// </summary>
		public static string GetString(IType type, CppParser.VariablePointerOrReferenceParserList* pointersAndReferences)
		{
			string marks = pointersAndReferences == null ? string.Empty : StringHelpers.GetString(pointersAndReferences->marks);
			int index = marks.IndexOf('*');
			if (index >= 0 && IsNoPointerVoidType(type))
				marks = marks.Remove(index, 1);
			return marks;
		}

		/// <summary>
		/// The declarator's parentheses and position do not change the marks.
		/// </summary>
		public static string GetString(IType type, CppParser.VariablePointerOrReferenceParserList* pointersAndReferences, int hasOuterParentheses, char** firstInnerStart)
		{
			return GetString(type, pointersAndReferences);
		}

		public static bool Contains(CppParser.VariablePointerOrReferenceParserList* pointersAndReferences, char mark)
		{
			return pointersAndReferences != null && StringHelpers.GetString(pointersAndReferences->marks).IndexOf(mark) >= 0;
		}

		/// <summary>
		/// Follows a typedef chain and stops at the first link marked as a no-pointer void; a chain
		/// with no typedef at its head gives false.
		/// </summary>
		private static bool IsNoPointerVoidType(IType type)
		{
			var t = type.Definition as ITypedef;
            while(t != null)
            {
                if(t.IsNoPointerVoidType) return true;
                // A typedef cycle would make this loop endless.
                t = t.Type.Definition as ITypedef;
            }
			return false;
		}
	}
}
