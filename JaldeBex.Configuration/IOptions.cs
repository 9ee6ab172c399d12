/*
 * Read-only contract for all settings of a run: input DLLs and header, output assembly, include
 * paths and defines, generated class names, assembly metadata, export selection and toolchain
 * versions. Options implements it and exposes the list members as read-only wrappers.
 * OptionsCopier copies any implementation into an Options by walking these properties by name.
 */
using System;
using System.Collections.Generic;
using JaldeBex.General;

namespace JaldeBex.Configuration
{
    public interface IOptions
    {
        IList<string> DllFileNames { get;}
        string HeaderFileName { get;}
        string OutputAssemblyFileName { get;}
        IList<string> AdditionalIncludeDirectories { get;}
        IList<DefineSymbol> DefineSymbols { get;}
        /// <summary>
        /// Read by ExcludedSymbolsCollection for its exact-name checks.
        /// </summary>
        IList<string> ExcludedDllSymbols { get;}
        string DumpPreprocessorOutputToFile { get;}
        string ConstantsClassName { get;}
        string VariablesClassName { get;}
        string FunctionsClassName { get;}
        string DefaultNamespace { get;}
        bool NoDefaultPaths { get;}
        bool NoDefaultSymbols { get;}

        string Version { get;}
        string Company { get;}
        string Copyright { get;}
        string Product { get;}
        string Trademark { get;}
        string Keyfile { get;}
        string Description { get;}

        bool ShowWarnings { get;}
        bool ShowTimings { get;}
        bool AutoIncludeWindowsHeader { get;}

        bool ExportAllSymbols { get;}

        bool ExportAllEnums { get;}
        IList<string> SpecifiedEnums { get;}


        bool ExportAllConstants { get;}
        /// <summary>
        /// SpecifiedEnums and SpecifiedConstants feed the two additional-export collections;
        /// constants may also be patterns.
        /// </summary>
        IList<string> SpecifiedConstants { get;}
        
        CallingConventionOverride CallingConventionOverride { get;}

        string SourceHeaderFileContents { get;}
        string HomeDirectory { get;}

        string WindowsSDKVersion { get; }
        /// <summary>
        /// Options fills these two from the installed Visual Studio and Windows SDK collections
        /// whenever it is created.
        /// </summary>
        VisualStudioVersions VisualStudioVersion { get;}
    }
}
