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
