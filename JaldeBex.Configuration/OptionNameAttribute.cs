/*
 * Names a command-line option on a handler method. Several can be stacked to give aliases, and the
 * parameterless form leaves Name empty until it is set.
 */
using System;

namespace JaldeBex.Configuration
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    internal class OptionNameAttribute : Attribute
    {
		public OptionNameAttribute()
		{
		}
		
		public OptionNameAttribute(string option)
		{
			_option = option;
		}

        public string Name
        {
            get { return _option; }
            set { _option = value; }
        }

        private string _option = String.Empty;
    }
}
