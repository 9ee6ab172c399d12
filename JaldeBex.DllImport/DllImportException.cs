using System;
using System.Runtime.Serialization;

namespace JaldeBex.DllImport
{
	/// <summary>
	/// Thrown when a dll's exported symbols cannot be read; the message is shown to the user.
	/// </summary>
	[Serializable()]
	public class DllImportException: ApplicationException
	{
		public DllImportException(string message)
			: base(message)
		{
		}

		public DllImportException(string message, Exception inner)
			: base(message, inner)
		{
		}

		protected DllImportException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
