/*
 * Holds a fixed list of preprocessor name and value pairs that the header importer gives to the
 * parser and writes as #define lines ahead of the source header text. DefineSymbol is the pair.
 * DefaultSymbols fills its list once in the constructor, then only allows reading, counting and
 * enumeration, in insertion order.
 */
using System;
using System.Collections.Generic;

namespace JaldeBex.Import
{
	public struct DefineSymbol	
	{
		/// <summary>
		/// These fields are public, while the properties below expose them read-only; an empty
		/// value defines the name with no replacement text.
		/// </summary>
		public string _name;
		public string _value;
		
		public string Name
		{
			get
			{
				return _name;
			}
		}
		
		public string Value
		{
			get
			{
				return _value;
			}
		}		
		
		internal DefineSymbol(string name, string value)
		{
			_name = name;
			_value = value;			
		}
	}

	public class DefaultSymbols: ICollection<DefineSymbol>
	{
		#region Private variables
		List<DefineSymbol> _symbols = new List<DefineSymbol>();
		#endregion
		
		/// <summary>
		/// The ten symbols are added in this order and each becomes one generated #define line, so
		/// JaldeBexImporter.ReportError measures this prefix to correct line numbers.
		/// </summary>
		public DefaultSymbols()
		{
			AddSymbol(@"__cplusplus", "");
      		AddSymbol(@"_MSC_VER", "0x901");
      		AddSymbol(@"WINVER", "0x901");
      		AddSymbol(@"_WIN32", "");
      		AddSymbol(@"_X86_", "");
      		AddSymbol(@"_M_IX86", "");
      		AddSymbol(@"_INTEGRAL_MAX_BITS", "64");
      		AddSymbol(@"_WIN32_WINNT", "0x901");
      		AddSymbol(@"_MSC_FULL_VER", "13102050");
      		AddSymbol(@"__possibly_notnullterminated", "");			
		}
		
		private void AddSymbol(string name, string value)
		{
			_symbols.Add(new DefineSymbol(name, value));
		}
		
		#region ICollection<DefineSymbol> Members

		/// <summary>
		/// The mutating ICollection members are explicit and throw, so the list set in the
		/// constructor never changes through the interface.
		/// </summary>
		void ICollection<DefineSymbol>.Add(DefineSymbol item)
		{
			throw new NotSupportedException("Collection is read only");
		}

		void ICollection<DefineSymbol>.Clear()
		{
			throw new NotSupportedException("Collection is read only");
		}

		/// <summary>
		/// Struct equality compares both name and value, so an item with a matching name but
		/// another value is not found.
		/// </summary>
		public bool Contains(DefineSymbol item)
		{
		    return _symbols.Contains(item);
		}

		public void CopyTo(DefineSymbol[] array, int arrayIndex)
		{
			_symbols.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return _symbols.Count; }
		}

		public bool IsReadOnly
		{
			get { return true; }
		}

		bool ICollection<DefineSymbol>.Remove(DefineSymbol item)
		{
		    throw new NotSupportedException("Collection is read only");
		}

		#endregion

		#region IEnumerable<DefineSymbol> Members

		public IEnumerator<DefineSymbol> GetEnumerator()
		{
			return _symbols.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
		    return _symbols.GetEnumerator();
		}

		#endregion
	}
}
