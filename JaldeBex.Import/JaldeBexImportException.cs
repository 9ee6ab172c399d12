using System;
using System.Runtime.Serialization;

namespace JaldeBex.Import
{
	/// <summary>
	/// Used to describe errors that affect the output of a completed import operation
	/// </summary>
	[Serializable()]
	public class JaldeBexImportException: ApplicationException
	{
		/// <summary>
		/// Thrown for errors that are reported to the user as a message alone, without a stack
		/// trace.
		/// </summary>
		public JaldeBexImportException()
		{
		}

		public JaldeBexImportException(string message)
			: base(message)
		{
		}

		public JaldeBexImportException(string message, Exception inner)
			: base(message, inner)
		{
		}
	
		/// <summary>
		/// Needed so the exception can be deserialized, as required for a [Serializable] exception
		/// type.
		/// </summary>
		protected JaldeBexImportException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
