/*
 * Turns options.ExcludedDllSymbols into a set for exact, case-sensitive Contains checks.
 */
using System.Collections.Generic;

namespace JaldeBex.Configuration
{
    public class ExcludedSymbolsCollection
    {
        public ExcludedSymbolsCollection(IOptions options)
        {
            _excludedSymbols = new Dictionary<string, bool>();

            // Unlike the enum and constant collections, empty names are not filtered out, and a
            // null entry would make the dictionary throw.
            foreach (string symbol in options.ExcludedDllSymbols)
            {
                // A repeated name in ExcludedDllSymbols is kept once.
                _excludedSymbols[symbol] = true;
            }
        }

        public bool Contains(string symbol)
        {
            return _excludedSymbols.ContainsKey(symbol);
        }

        private Dictionary<string, bool> _excludedSymbols;
    }
}
