using System;
using System.Collections.Generic;
using System.Collections;
using JaldeBex.General;

namespace JaldeBex.Application
{
    /// <summary>
    /// Name and value of one preprocessor define; an empty value means the symbol is defined with
    /// no replacement text.
    /// </summary>
    public struct DefineSymbol
    {
        /// <summary>
        /// The fields are public as well as exposed through the properties, so they can be written
        /// from outside this struct.
        /// </summary>
        public String _name;
        public String _value;

        public String Name { get { return _name; } }
        public String Value { get { return _value; } }

        internal DefineSymbol(String name, String value)
        {
            _name = name;
            _value = value;
        }
    }

    // Static list of defines that Microsoft Visual Studio compiler defines
    // If you remove any of these defines then the pre-processor and parser
    // is more likely to fail (e.g. don't remove the definition of _M_IX86)
    public class DefaultSymbols : ICollection<DefineSymbol>, IEnumerable<DefineSymbol>
    {
        private List<DefineSymbol> _symbols = new List<DefineSymbol>();

        /// <summary>
        /// Order of insertion is the order enumerated, so callers see these defines in this
        /// sequence.
        /// </summary>
        public DefaultSymbols()
        {
            AddSymbol("__cplusplus", "");
            // Given as hex, 0x901 is 2305 decimal, and header checks compare _MSC_VER against that
            // number.
            AddSymbol("_MSC_VER", "0x901");
            AddSymbol("WINVER", "0x901");		// Version 9 windows (done this so that we include all windows dlls, even for xp)
            AddSymbol("_WIN32", "");
            AddSymbol("_X86_", "");				// Required by the windows sdk headers
            AddSymbol("_M_IX86", "");
            AddSymbol("_INTEGRAL_MAX_BITS", "64");  // So that it's possible to define 64 bit typedefs
            AddSymbol("_WIN32_WINNT", "0x901");		// Version 9 windows (done this so that we include all windows dlls, even for xp)
            // 13102050 read with the rule below is major 13, minor 10, build 2050.
            AddSymbol("_MSC_FULL_VER", "13102050"); // Some assemblies use extensions (e.g. winspool is defined as 
                                                    //   dllimport for _MSC_VER < 1,300,000, static for >= 1,300,000)
                                                    // We don't support these extensions (e.g. __declspec(dllimport)), so we could easily support things like 
                                                    // winspool by emluating a high version compiler, or a low version compiler.
                                                    // Version number is in the form (versionmajor*10 + minimajor) + (buildnumber*100)+revisionnumber
            AddSymbol("__possibly_notnullterminated", "");  // An attribute in the sal.h file that we can't use annotation for
                                                            // it has to go in a header file because MS cl.exe is used for preprocessing
                                                            // It means 'string isn't null terminated'
                                                            // quite annoying that we can't get this from the attribute tag
        }

        private void AddSymbol(String name, String value)
        {
            _symbols.Add(new DefineSymbol(name, value));
        }

        #region ICollection<DefineSymbol> Members

        /// <summary>
        /// Add, Clear and Remove all throw so the fixed list set in the constructor never changes
        /// through the interface.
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
        /// DefineSymbol is a struct, so Contains compares name and value field by field rather than
        /// by reference.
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

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _symbols.GetEnumerator();
        }

        #endregion
    }
}
