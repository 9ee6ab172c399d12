/*
 * Attaches a help text to an option handler method; OutputHelp prints it after the option's names,
 * and a method may carry at most one.
 */
using System;

namespace JaldeBex.Configuration
{
    [AttributeUsage(AttributeTargets.Method)]
    internal class OptionDescriptionAttribute : Attribute
    {
        public OptionDescriptionAttribute(string description)
        {
            _description = description;
        }
        public string Description
        {
            get { return _description; }
        }
        private string _description;
    }
}
