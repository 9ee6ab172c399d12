/*
 * Export error that can carry the parser definition being exported. Only the (message, definition)
 * constructor sets Definition, so the other constructors leave it null. It derives from
 * ApplicationException, so handlers that catch that type also catch it.
 */
using System;

namespace JaldeBex.Export
{
	public class JaldeBexExportException : System.ApplicationException
	{
		#region Fields
		
		private	Parser.IDefinition			_definition;
		
		#endregion	// Fields
		
		#region Constructors
		
		public JaldeBexExportException()
		{
		}
		
		public JaldeBexExportException (string message, Parser.IDefinition definition) : base(message)
		{
			_definition = definition;
		}
		
		public JaldeBexExportException(string message, System.Exception inner)
			: base(message, inner)
		{
		}
		
		#endregion // Constructors
		
		#region Properties
		
		/// <summary>
		/// Definition
		/// </summary>
		/// <value>
		/// The thing that was being exported when the exception occurred
		/// </value>
		public Parser.IDefinition Definition
		{
			get { return _definition; }
		}
		
		#endregion // Properties
	}
}
