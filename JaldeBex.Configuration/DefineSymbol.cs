/*
 * Pairs a name with a value, exposed as Name and Symbol; Options keeps a list of these in
 * DefineSymbols.
 */
using System;

namespace JaldeBex.Configuration
{
    [Serializable]
    public struct DefineSymbol
    {
        /// <summary>
        /// The value argument is stored as Symbol. As a mutable struct, an instance read from a
        /// list is a copy, and changing it leaves the list unchanged.
        /// </summary>
        public DefineSymbol(string name, string value)
        {
            _name = name;
            _symbol = value;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Symbol
        {
            get { return _symbol; }
            set { _symbol = value; }
        }

        private string _name;
        private string _symbol;
    }

}
