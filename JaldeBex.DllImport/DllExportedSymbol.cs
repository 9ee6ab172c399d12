using System;

namespace JaldeBex.DllImport
{
	/// <summary>
	/// One named export of a dll: the name as exported and the function name the header declares.
	/// </summary>
	public class DllExportedSymbol
	{
		private readonly string _symbolName;
		private readonly string _functionName;

		public DllExportedSymbol(string symbolName, string functionName)
		{
			_symbolName = symbolName;
			_functionName = functionName;
		}

		/// <summary>
		/// The name in the dll's export table, e.g. Multiply@8 or ?Sum@@YAHHH@Z.
		/// </summary>
		public string SymbolName
		{
			get { return _symbolName; }
		}

		/// <summary>
		/// The undecorated (qualified) name, e.g. Multiply or Sum.
		/// </summary>
		public string FunctionName
		{
			get { return _functionName; }
		}
	}
}
