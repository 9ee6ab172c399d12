/*
 * Signals a configuration error: unknown command-line options, property types that cannot be
 * converted, and file or XML failures while reading or writing settings.
 */
using System;

namespace JaldeBex.Configuration
{
    public class ConfigurationException : ApplicationException
    {
        public ConfigurationException()
            : base()
        {
        }
        public ConfigurationException(string message)
            : base(message)
        {
        }
        public ConfigurationException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
