namespace JaldeBex.Parser
{
	public static partial class NamespaceNavigator
	{
		/// <summary>
		/// The qualifier the parser recorded before a name ("A::B" for "A::B::C"), or "" when
		/// the name is unqualified.
		/// </summary>
		static internal unsafe string GetNamespace(CppParser.StringRange* qualifier)
		{
			return StringHelpers.GetString(qualifier);
		}
	}
}
