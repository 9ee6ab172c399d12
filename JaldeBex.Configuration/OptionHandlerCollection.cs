/*
 * Maps command-line option names to handler delegates and prints help. It reflects over the public
 * static methods of OptionHandlers that carry OptionNameAttribute. One instance is built when the
 * type is first used, and ConfigurationLoader calls its indexer for each argument.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace JaldeBex.Configuration
{
    /// <summary>
    /// A handler reads its option and any values from parameters starting at index, updates
    /// options, and sets nextIndex to the next option, or to a negative value to stop loading.
    /// </summary>
    internal delegate void OptionHandler(Options options, string[] parameters, int index, out int nextIndex);

    internal class OptionHandlerCollection
    {
        private OptionHandlerCollection()
        {
            Load();
        }
        public static OptionHandlerCollection Instance
        {
            get { return _instance; }
        }

        public OptionHandler this[string option]
        {
            get 
            {
                OptionHandler handler;

                // Keys are stored and looked up in lower case, so "/DLL" and "/dll" find the same
                // handler; a miss leaves handler null.
                _mapOptionToHandler.TryGetValue(option.ToLowerInvariant(), out handler);

                return handler;
            }
        }
        private void AddHandler(string optionName, OptionHandler handler)
        {
            // Dictionary.Add throws on a repeated key, so two methods claiming the same name fail
            // while the singleton is built.
            _mapOptionToHandler.Add(optionName.ToLowerInvariant(), handler);
        }

        private void Load()
        {
            MethodInfo[] methods = typeof(OptionHandlers).GetMethods(BindingFlags.Static | BindingFlags.Public);

            foreach (MethodInfo method in methods)
            {
                object[] attributes = method.GetCustomAttributes(typeof(OptionNameAttribute), false);
                foreach (OptionNameAttribute attribute in attributes)
                {
                    // CreateDelegate requires the method to match the OptionHandler signature;
                    // each alias adds its own key.
                    AddHandler(attribute.Name, (OptionHandler)Delegate.CreateDelegate(typeof(OptionHandler), method));
                }
            }
        }

        public void OutputHelp()
        {
            string program = System.IO.Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly().Location);

            Console.WriteLine("{0} : <options>", program);

            MethodInfo[] methods = typeof(OptionHandlers).GetMethods(BindingFlags.Static | BindingFlags.Public);
            
            foreach (MethodInfo method in methods)
            {
                object[] attributes = method.GetCustomAttributes(typeof(OptionNameAttribute), false);

                bool wasOutput = false;

                foreach (OptionNameAttribute attribute in attributes)
                {
                    if (wasOutput == false)
                        Console.Write("    ");

                    wasOutput = true;
                    Console.Write("{0} ", attribute.Name);
                }

                attributes = method.GetCustomAttributes(typeof(OptionDescriptionAttribute), false);

                // Methods with neither names nor a description produce no output line.
                if (attributes.Length == 1)
                {
                    wasOutput = true;
                    OptionDescriptionAttribute desc = attributes[0] as OptionDescriptionAttribute;

                    Console.Write(desc.Description);
                }

                if (wasOutput == true)
                    Console.WriteLine();
            }
        }
        static OptionHandlerCollection _instance = new OptionHandlerCollection();

        /// <summary>
        /// Field initialisers run before the constructor body, so the dictionary exists when Load
        /// fills it.
        /// </summary>
        Dictionary<string, OptionHandler> _mapOptionToHandler = new Dictionary<string, OptionHandler>();
    }
}
