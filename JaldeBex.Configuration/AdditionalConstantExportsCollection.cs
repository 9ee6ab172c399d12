/*
 * Holds the names from options.SpecifiedConstants and answers whether a name is selected. A name
 * can match an entry exactly, or match it as a regular expression over the whole name. The
 * constructor fills a dictionary of exact names and a list of anchored, compiled patterns. IsMatch
 * checks the dictionary first and then the patterns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace JaldeBex.Configuration
{
    public class AdditionalConstantExportsCollection
    {
        public AdditionalConstantExportsCollection(IOptions options)
        {
            _constants = new Dictionary<string, bool>();
            _regexList = new List<Regex>();

            // Null or empty entries and repeats are skipped, so each distinct entry gives one
            // dictionary key and at most one pattern.
            foreach (string constant in options.SpecifiedConstants)
            {
                if (!string.IsNullOrEmpty(constant))
                {
                    if (_constants.ContainsKey(constant) == false)
                    {
                        _constants.Add(constant, true);

                        StringBuilder builder = new StringBuilder();

                        // Anchors are added only where they are missing, so a pattern must match
                        // the whole name: "WM_.*" becomes "^WM_.*$", and "^IDC_" becomes "^IDC_$".
                        if (constant[0] != '^')
                        {
                            builder.Append('^');
                        }
                        builder.Append(constant);
                        if (constant[constant.Length - 1] != '$')
                        {
                            builder.Append('$');
                        }

                        // An entry that is not a valid pattern loses only its regex; it is still
                        // matched exactly through the dictionary.
                        try
                        {
                            _regexList.Add(new Regex(builder.ToString(), RegexOptions.Compiled));
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                }
            }
        }

        public bool Contains(string name)
        {
            return _constants.ContainsKey(name);
        }

        /// <summary>
        /// Because each entry is also a pattern, a plain entry such as "A.B" matches "AxB" as well
        /// as "A.B".
        /// </summary>
        public bool IsMatch(string name)
        {
            if (Contains(name) == true)
            {
                return true;
            }

            foreach (Regex regex in _regexList)
            {
                if (regex.IsMatch(name) == true)
                {
                    return true;
                }
            }

            return false;
        }

        private Dictionary<string, bool> _constants;
        private List<Regex> _regexList;
    }
}
