/*
 * Keeps the distinct, non-empty names from options.SpecifiedEnums for exact, case-sensitive lookup
 * through Contains; unlike the constants collection, it does no pattern matching.
 */
using System.Collections.Generic;

namespace JaldeBex.Configuration
{
    public class AdditionalEnumExportsCollection
    {
        public AdditionalEnumExportsCollection(IOptions options)
        {
            _enums = new Dictionary<string, bool>();

            foreach (string enumName in options.SpecifiedEnums)
            {
                if (!string.IsNullOrEmpty(enumName))
                {
                    // A name listed twice is stored once.
                    if (_enums.ContainsKey(enumName) == false)
                    {
                        _enums.Add(enumName, true);
                    }
                }
            }
        }

        public bool Contains(string name)
        {
            return _enums.ContainsKey(name);
        }
        private Dictionary<string, bool> _enums;
    }
}
