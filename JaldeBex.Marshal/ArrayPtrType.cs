using System;
using System.Runtime.InteropServices;
using System.Reflection;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Array pointer type constructor.
	/// </summary>
	class ArrayPtrType
	{
		/// <summary>
		/// Gets the array pointer type for a element type.
		/// </summary>
		/// <param name="elementType">Element type.</param>
		public static Type Get(string elementType)
		{
			// Builds a reflection name for the closed generic, such as ArrayPtr`1[[System.Int32]].
			// elementType must be a name that this assembly can resolve.
			var typeName = string.Format("JaldeBex.Marshal.ArrayPtr`1[[{0}]]", elementType);
			var arrayPtrType = Assembly.GetExecutingAssembly().GetType(typeName);
			if(arrayPtrType == null)
				throw new InvalidOperationException(string.Format("Cannot obtain ArrayPtr type {0}", typeName));
			return arrayPtrType;
		}
	}
}
