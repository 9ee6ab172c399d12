/*
 * Turns command-line arguments into an Options object. Each argument is looked up as an option
 * name, and the matching handler reads any values it needs and reports where the next option
 * starts.
 */
using System;

namespace JaldeBex.Configuration
{
    /// <summary>
    /// Takes the input from the command line and loads the Options object from them
    /// </summary>
    public static class ConfigurationLoader
    {
        public static IOptions LoadOptions(string[] commandLine)
        {
            Options options = new Options();

            int index = 0;

            while (index < commandLine.Length)
            {
                string option = commandLine[index];

                OptionHandler handler = OptionHandlerCollection.Instance[option];
                
                if (handler == null)
                {
                    // Lookup is case-insensitive, but any argument with no registered handler
                    // stops loading here.
                    throw new ConfigurationException(string.Format("Unknown command line option {0}", option));
                }

                int nextIndex;

                handler(options, commandLine, index, out nextIndex);

                if (nextIndex < 0)
                {
                    // an option to halt processing was requested
                    return null;
                }

                // Each handler must move forward by at least one argument, or the loop would never
                // end; a handler that reports its own index or an earlier one is rejected.
                if (index >= nextIndex)
                {
                    throw new InvalidOperationException("Next index of handler is the same as this index");
                }

                index = nextIndex;
            }

            // With no arguments the result is a new Options holding only its defaults; callers
            // must also handle the null returned after a halt.
            return options;
        }
    }
}
