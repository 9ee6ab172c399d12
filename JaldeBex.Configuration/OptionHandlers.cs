/*
 * Turns command-line switches into settings on an Options object. Each handler gets the whole
 * argument array and the position of its own switch. It reads any value at index + 1, checks it
 * with the private Check helpers, which throw ConfigurationException, and stores the result on
 * options. It then reports through nextIndex where parsing resumes: index + 2 after a switch with
 * a value, index + 1 after a flag, and -1 to stop. Scalar settings such as /out or /keyfile are
 * overwritten by each call, while /dll, /inc and /define add entries. /config merges a whole
 * project file into the same options.
 */
using System;
using JaldeBex.General;

namespace JaldeBex.Configuration
{
    /// <summary>
    /// Each public static method becomes a command-line handler through its OptionName attributes.
    /// Every one must match the OptionHandler delegate signature, or loading the handler table
    /// fails.
    /// </summary>
    internal static class OptionHandlers
    {
        [OptionName("/dll"), OptionDescription("<dll file path> : The path of a dll to import (can be multiple)")]
        public static void DllNameOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            // index + 1 is where the value should be. CheckHasParameter throws before
            // parameters[index + 1] is read, so a trailing "/dll" or "/dll /h" never reaches the
            // array access.
            CheckHasParameter(parameters, index + 1, "/Dll option must be followed by dll filename");

            // Example: for {"/dll", "a.dll", "/h", "x.h"} with index 0, this reads "a.dll" and
            // nextIndex becomes 2, so /h is handled next.
            string dllFileName = parameters[index + 1];

            // The DLL path is checked when it is parsed, so the file must already exist.
            CheckFileExists(dllFileName);

            // Paths accumulate across repeated /dll switches instead of replacing each other.
            options.DllFileNames.Add(dllFileName);

            // Skips the switch and its single argument.
            nextIndex = index + 2;
        }
        [OptionName("/h"), OptionDescription("<.h file path> : The path of the .h file to import")]
        public static void HeaderNameOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            // Same value check as /dll, but the header path is stored as given.
            CheckHasParameter(parameters, index+1, "/H option must be followed by header filename");

            string headerFileName = parameters[index+1];

            // Only one header is allowed; a later /h replaces an earlier one.
            options.HeaderFileName = headerFileName;
            nextIndex = index + 2;
        }
        /// <summary>
        /// /out is the one scalar value that DefineConfigOption puts back after copying a project
        /// file.
        /// </summary>
        [OptionName("/out"), OptionDescription("<.dll file path> : The path of the assembly to create")]
        public static void OutputAssemblyFileNameOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            CheckHasParameter(parameters, index + 1, "/out option must be followed by output assembly filename");

            string outputFileName = parameters[index + 1];

            options.OutputAssemblyFileName = outputFileName;
            nextIndex = index + 2;
        }
        [OptionName("/help"), OptionName("/?"), OptionDescription(": this message")]
        public static void OutputHelpOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            // Help output goes through OptionHandlerCollection.Instance, and options is not
            // modified.
            OptionHandlerCollection.Instance.OutputHelp();

            // -1 tells the loader to stop parsing and return null.
            nextIndex = -1;
        }

        [OptionName("/inc"), OptionDescription("<directory path> : search this directory for includes (can be multiple)")]
        public static void AdditionalIncludeDirectoriesOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            // A missing value is reported before the directory check, so the error message names
            // the switch rather than a path.
            CheckHasParameter(parameters, index + 1, "/inc option must be followed by a directory path");

            string dirPath = parameters[index + 1];

            // The directory is checked when it is parsed, so it must already exist.
            CheckDirectoryExists(dirPath);

            // Directories accumulate in the order their /inc switches appear.
            options.AdditionalIncludeDirectories.Add(dirPath);

            nextIndex = index + 2;
        }

        [OptionName("/keyfile"), OptionDescription("<keyfile path> : specify the file to sign the assembly")]
        public static void KeyfileOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            // The value check runs first, so "/keyfile /out" reports the missing keyfile path
            // rather than a missing file named "/out".
            CheckHasParameter(parameters, index + 1, "/keyfile option must be followed by a keyfile path");
            string keyfilePath = parameters[index + 1];

            // A missing file throws here, before Keyfile is assigned, so options keeps any earlier
            // Keyfile value.
            CheckFileExists(keyfilePath);

            options.Keyfile = keyfilePath;
            nextIndex = index + 2;
        }

        [OptionName("/dumppre"), OptionDescription("<file path> : dump the preprocessor output to the given file path")]
        public static void DumpPreprocessorOutputOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            CheckHasParameter(parameters, index + 1, "/dumppre option must be followed by a file path");

            string dumpFilePath = parameters[index + 1];

            // Only the path is recorded; nothing is written to the file by this handler.
            options.DumpPreprocessorOutputToFile = dumpFilePath;
            nextIndex = index + 2;
        }

        /// <summary>
        /// The class-name switches and /defaultnamespace share one pattern: they require one value,
        /// store it unchanged and advance by two.
        /// </summary>
        [OptionName("/constantclassname"), OptionDescription("<classname> : specify the class name for the constants")]
        public static void ConstantClassnameOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            CheckHasParameter(parameters, index + 1, "/constantclassname option must be followed by a class name");

            string constantClassName = parameters[index + 1];

            options.ConstantsClassName = constantClassName;
            nextIndex = index + 2;
        }
        [OptionName("/functionclassname"), OptionDescription("<classname> : specify the class name for the functions")]
        public static void FunctionClassnameOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            CheckHasParameter(parameters, index + 1, "/functionclassname option must be followed by a class name");

            string functionClassName = parameters[index + 1];

            options.FunctionsClassName = functionClassName;
            nextIndex = index + 2;
        }

        [OptionName("/variableclassname"), OptionDescription("<classname> : specify the class name for the variables")]
        public static void VariableClassnameOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            CheckHasParameter(parameters, index + 1, "/variableclassname option must be followed by a class name");

            string variableClassName = parameters[index + 1];

            options.VariablesClassName = variableClassName;
            nextIndex = index + 2;
        }

        [OptionName("/defaultnamespace"), OptionDescription("<namespace name> : specify the default namespace name")]
        public static void DefaultNamespaceOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            CheckHasParameter(parameters, index + 1, "/defaultnamespace option must be followed by a namespace name");

            string namespaceName = parameters[index + 1];

            options.DefaultNamespace = namespaceName;
            nextIndex = index + 2;
        }

        [OptionName("/nodefaultpaths"), OptionDescription(": don't use any default (VS) include paths")]
        public static void NoDefaultPathsOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            // Switches without an argument advance by only one position.
            options.NoDefaultPaths = true;

            nextIndex = index + 1;
        }


        /// <summary>
        /// A flag takes no value, so parameters is not read and the next argument is treated as the
        /// next switch.
        /// </summary>
        [OptionName("/nodefaultsymbols"), OptionDescription(": don't use any default (VS) symbol defitions")]
        public static void NoDefaultSymbolsOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            options.NoDefaultSymbols = true;

            nextIndex = index + 1;
        }

        [OptionName("/define"), OptionDescription("<symbol(=value)> : define a symbol to be used when preprocessing the header file")]
        public static void DefineSymbolOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            CheckHasParameter(parameters, index + 1, "/define option must be followed by a symbol with optional '=value'");

            string sym = parameters[index + 1];

            // "NAME=VALUE" splits into a name and a value. "NAME" alone gets an empty value, and
            // "A=B=C" is rejected.
            string[] splitSymbols = sym.Split(new char[] { '=' });

            // More than two parts means the text holds at least two '=' signs.
            if (splitSymbols.Length > 2)
            {
                throw new ConfigurationException(string.Format("Invalid format for symbol {0}", sym));
            }

            // Both parts are trimmed, so "X = 1" gives name "X" and value "1".
            options.DefineSymbols.Add(new DefineSymbol(splitSymbols[0].Trim(), (splitSymbols.Length == 1 ? string.Empty : splitSymbols[1].Trim())));
            
            nextIndex = index + 2;
        }

        [OptionName("/version"), OptionDescription("< version number (xx.xx.xx.xx) > : define the version number of the assembly")]
        public static void DefineVersionOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            CheckHasParameter(parameters, index + 1, "/version option must be followed by a valid version");

            // The version text is stored as a string without being parsed, so its xx.xx.xx.xx
            // shape is not checked here.
            options.Version = parameters[index + 1];

            nextIndex = index + 2;
        }

        [OptionName("/product"), OptionDescription("< product name > : define the product name of the assembly")]
        public static void DefineProductOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            CheckHasParameter(parameters, index + 1, "/product option must be followed by a valid product name");

            options.Product = parameters[index + 1];

            nextIndex = index + 2;
        }

        [OptionName("/copyright"), OptionDescription("< copyright > : define the copyright of the assembly")]
        public static void DefineCopyrightOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            CheckHasParameter(parameters, index + 1, "/copyright option must be followed by a valid copyright string");

            options.Copyright = parameters[index + 1];

            nextIndex = index + 2;
        }

        [OptionName("/company"), OptionDescription("< company > : define the company of the assembly")]
        public static void DefineCompanyOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            CheckHasParameter(parameters, index + 1, "/company option must be followed by a valid company string");

            options.Company = parameters[index + 1];

            nextIndex = index + 2;
        }
        [OptionName("/trademark"), OptionDescription("< trademark > : define the trademark of the assembly")]
        public static void DefineTrademarkOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            CheckHasParameter(parameters, index + 1, "/trademark option must be followed by a valid trademark string");

            options.Trademark = parameters[index + 1];

            nextIndex = index + 2;
        }
        [OptionName("/description"), OptionDescription("< description > : define the description of the assembly")]
        public static void DefineDescriptionOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            CheckHasParameter(parameters, index + 1, "/description option must be followed by a valid description string");

            options.Description = parameters[index + 1];

            nextIndex = index + 2;
        }

        [OptionName("/showwarn"), OptionDescription("Show warning messages")]
        public static void ShowWarningsOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            // For a flag, the switch itself is the only argument used, so parsing resumes at index
            // + 1.
            nextIndex = index + 1;
            options.ShowWarnings = true;
        }

        [OptionName("/showtimings"), OptionDescription("Show timing messages")]
        public static void ShowTimings(Options options, string[] parameters, int index, out int nextIndex)
        {
            nextIndex = index + 1;
            options.ShowTimings = true;
        }

        [OptionName("/noautowindowsheader"), OptionDescription("Disable automatically including the windows.h file for Windows SDK header files")]
        public static void NoAutoWindowsHeader(Options options, string[] parameters, int index, out int nextIndex)
        {
            // Follows the same flag pattern as /showwarn and /showtimings: one position consumed,
            // no value read.
            nextIndex = index + 1;
            // Windows headers are included automatically by default, so this switch can only turn
            // that off.
            options.AutoIncludeWindowsHeader = false;
        }

        /// <summary>
        /// Options already set are overwritten by the project file. Switches that come after
        /// /config override the file, since arguments are processed in order.
        /// </summary>
        [OptionName("/config"), OptionDescription("< jaldebexprj file > : load configuration from a project file. The output file must still be specified with the /out parameter")]
        public static void DefineConfigOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            // Both the value check and the existence check run before any options are changed. On
            // either failure, options stays as it was.
            CheckHasParameter(parameters, index + 1, "/config option must be followed by a valid jaldebexprj file path");

            CheckFileExists(parameters[index + 1]);

            // Deserialise turns IO and XML failures into ConfigurationException, so a bad project
            // file is reported like any other option error.
            Options optionsLoaded = OptionsSerialiser.Deserialise(parameters[index + 1]);
            // The output name is kept aside so the file cannot replace an /out given earlier.
            string oldOutputAssemblyFileName = options.OutputAssemblyFileName;
            // The loaded values are copied into the existing options object rather than replacing
            // it, so the caller's reference stays valid.
            OptionsCopier.Copy(optionsLoaded, options);
            // Example: "/out a.dll /config p.jaldebexprj" keeps a.dll whatever the file holds. In
            // "/config p.jaldebexprj /out b.dll", /out is handled afterwards and sets b.dll.
            options.OutputAssemblyFileName = oldOutputAssemblyFileName;
            nextIndex = index + 2;
        }

        [OptionName("/callingconventionoverride"), OptionDescription("< none/stdcall/cdecl > : specify the calling convention for the import")]
        public static void DefineCallingConventionOption(Options options, string[] parameters, int index, out int nextIndex)
        {
            // A missing value is reported before parsing is tried, so Enum.Parse never sees the
            // end of the array or a following switch.
            CheckHasParameter(parameters, index + 1, "/callingconventionoverride option must be followed by a valid calling convention");

            try
            {
                // The name is parsed case-insensitively, so "CDECL" works. A numeric string such
                // as "5" also parses without error.
                options.CallingConventionOverride = (CallingConventionOverride)Enum.Parse(typeof(CallingConventionOverride), parameters[index + 1], true);
            }
            catch (ArgumentException)
            {
                // Enum.Parse throws ArgumentException for an unknown name such as "fastcall". It
                // is rethrown as ConfigurationException so every bad option surfaces as the same
                // exception type.
                throw new ConfigurationException(string.Format("{0} is not a valid calling convention override name (must be either none, cdecl or stdcall)", parameters[index + 1]));
            }
            nextIndex = index + 2;
        }

        /// <summary>
        /// Fails when the value is missing or when the next argument is itself a switch. A value
        /// that starts with '/' therefore cannot be passed.
        /// </summary>
        static void CheckHasParameter(string[] parameters, int index, string error)
        {
            // The length test comes first, so parameters[index] is never read past the end.
            // Example: {"/out"} with index 0 calls this with 1, which equals Length, so the error
            // is thrown.
            if (index >= parameters.Length || OptionHelpers.IsOption(parameters[index]) == true)
            {
                throw new ConfigurationException(error);
            }
        }

            static void CheckFileExists(string filename)
            {
                // File.Exists also returns false for a directory path or for one the process
                // cannot access, so those are reported as a missing file too.
                if (System.IO.File.Exists(filename) == false)
                {
                    throw new ConfigurationException(string.Format("File does not exist - {0}", filename));
                }
            }
            static void CheckDirectoryExists(string directoryPath)
            {
                // Directory.Exists returns false when the path names a file, so passing a file to
                // /inc fails here.
                if (System.IO.Directory.Exists(directoryPath) == false)
                {
                    throw new ConfigurationException(string.Format("Directory does not exist - {0}", directoryPath));
                }
            }

    }
}
