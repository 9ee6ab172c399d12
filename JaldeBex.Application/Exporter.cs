using System;
using System.Collections.Generic;
using JaldeBex.General;
using JaldeBex.Configuration;
using JaldeBex.Import;
using JaldeBex.Parser;
using JaldeBex.Export;
using JaldeBex.Export.Validation;
using JaldeBex.DllImport;
using System.IO;
using System.Runtime.InteropServices;

namespace JaldeBex.Application
{
    /// <summary>
    /// Runs one import and assembly generation and turns every failure into a reporter error. Owns
    /// the importer and frees it on Dispose.
    /// </summary>
    public class Exporter : IDisposable
    {
        JaldeBexImporter _importer;

        // Interface pointer to error reporter (not owned by this class)
        IFileReporter _reporter;

        public Exporter(IFileReporter reporter)
        {
            _reporter = reporter;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // The using block disposes the current importer even when it is null, and the field is
            // cleared first so it is not used again.
            using (_importer)
            {
                _importer = null;
            }
        }

        #endregion

        /// <summary>
        /// Returns true only if the whole export finished. Every exception, including ones that are
        /// not from this tool, is reported instead of thrown, and the result is false.
        /// </summary>
        public bool Export(IOptions options)
        {
            try
            {
                // The old output is deleted before importing, so a failed run leaves no stale
                // assembly behind.
                DeleteOutputFile(options);

                return ExportInternal(options);
            }
            catch (JaldeBex.Parser.ParserException ex)
            {
                if (string.IsNullOrEmpty(ex.FilePath))
                {
                    _reporter.ReportError(ex.Message);
                }
                else
                {
                    ReportError(options, ex.FilePath, ex.LineNumber, ex.Message);
                }
            }
            catch (JaldeBexExportException ex)
            {
                // If it has a definition associated with it then we want to output
                // the original file and line number of the definition
                if (ex.Definition != null)
                {
                    // The importer may be missing if the failure happened before import, so a line
                    // of 0 and an empty path are used then.
                    long lineNumber = (_importer == null || _importer.HeaderFileImporter == null) ? 0 : _importer.HeaderFileImporter.FileLineMapper.GetDefinitionLineNumber(ex.Definition);
                    string filePath = (_importer == null || _importer.HeaderFileImporter == null) ? string.Empty : _importer.HeaderFileImporter.FileLineMapper.GetDefinitionFilePath(ex.Definition);
                    ReportError(options, filePath, lineNumber, ex.Message);
                }
                else
                {
                    _reporter.ReportError(ex.Message);
                }
            }
            catch (JaldeBexApplicationException ex)
            {
                _reporter.ReportError(ex.Message);
            }
            catch (JaldeBexImportException ex)
            {
                _reporter.ReportError(ex.Message);
            }
            catch (IOException ex)
            {
                _reporter.ReportError(ex.Message);
            }
            catch (System.Exception ex)
            {
                _reporter.ReportError(ex.Message);
            }

            return false;
        }

        // Internal wrapper function, so that we can handle exceptions as they're does differently than the ones that we throw
        private bool ExportInternal(IOptions options)
        {
            PerformanceTimer timer = (options.ShowTimings) ? new PerformanceTimer() : null;

            // A second Export on the same instance first frees the importer from the earlier run.
            // The field is cleared in finally, so a throwing Dispose never leaves a freed importer
            // in place.
            if (_importer != null)
            {
                try
                {
                    _importer.Dispose();
                }
                finally
                {
                    _importer = null;
                }
            }

            _importer = new JaldeBexImporter();

            // Nothing is generated when Import returns false and the export fails; the importer
            // is expected to have reported why.
            if (_importer.Import(options, _reporter))
            {
                CreateAssembly(_importer.HeaderFileImporter, options, _importer.DllExportedSymbols);   // Export the pinvokes...

                if (timer != null && _reporter != null)
                {
                    _reporter.ReportMessage(String.Format("Total time: {0:N2}s", timer.Seconds));
                }
                return true;
            }
            return false;
        }

        // Generate the interop .dll based on all the different symbols/functions etc. being used
        //   Don't export any symbols with the number of options we have, handle any renaming of symbols here
        //   This is a bit awkward, because we have to check if we've had any collisions later on...
        //       maybe have a pass over the tree first?
        private void CreateAssembly(HeaderFileImporter headerFileImporter, IOptions options, IEnumerable<DllSymbolListItem> dllExportedSymbols)
        {
            // extract the options for the assembly writer
            AssemblyWriterOptions assemblyWriterOptions = new AssemblyWriterOptions();

            FileParser parser = headerFileImporter.Parser;
            IRootNamespace root = headerFileImporter.RootNamespace;
            DefinitionFileLineCollection fileLineCollection = headerFileImporter.FileLineMapper;

            // If there is a file / project name then remove it,
            // Otherwise use a default file name
            if (String.IsNullOrEmpty(options.OutputAssemblyFileName))
            {
                // With no output name, the first dll decides the name, so "kernel32.dll" gives
                // "kernel32.interop.dll". This needs at least one dll file name.
                assemblyWriterOptions.AssemblyFileName = String.Format("{0}.interop.dll", Path.GetFileNameWithoutExtension(options.DllFileNames[0]));
            }
            else
            {
                assemblyWriterOptions.AssemblyFileName = options.OutputAssemblyFileName;
            }
            // ".dll" is added whenever it is missing, so "out" becomes "out.dll" and "out.DLL"
            // stays as it is.
            if (0 != String.Compare(Path.GetExtension(assemblyWriterOptions.AssemblyFileName), ".dll", true))
            {
                assemblyWriterOptions.AssemblyFileName = String.Format("{0}.dll", assemblyWriterOptions.AssemblyFileName);
            }

            // The fallback uses the resolved file name, so an empty OutputAssemblyFileName gives
            // the "interop" default's namespace, e.g. "kernel32.interop".
            assemblyWriterOptions.DefaultNamespace = String.IsNullOrEmpty(options.DefaultNamespace) ? Path.GetFileNameWithoutExtension(assemblyWriterOptions.AssemblyFileName) : options.DefaultNamespace;
            assemblyWriterOptions.NativeFunctionsClassName = options.FunctionsClassName;
            assemblyWriterOptions.NativeConstantClassName = options.ConstantsClassName;
            assemblyWriterOptions.NativeVariablesClassName = options.VariablesClassName;

            assemblyWriterOptions.Version = options.Version;
            assemblyWriterOptions.Company = options.Company;
            assemblyWriterOptions.Copyright = options.Copyright;
            assemblyWriterOptions.Product = options.Product;
            assemblyWriterOptions.Trademark = options.Trademark;
            assemblyWriterOptions.Description = options.Description;
            assemblyWriterOptions.Keyfile = options.Keyfile;
            assemblyWriterOptions.TrialLicense = DllSymbolImporter.IsTrialLicense();
            // None leaves each function's own calling convention
            if (options.CallingConventionOverride != CallingConventionOverride.None)
            {
                assemblyWriterOptions.CallingConventionOverride = (options.CallingConventionOverride == CallingConventionOverride.Stdcall) ? CallingConvention.StdCall : CallingConvention.Cdecl;
            }

            AssemblyWriter assemblyWriter = new AssemblyWriter(assemblyWriterOptions, _reporter);

            // Output all top-level declarations (structs, functions, enums)
            _reporter.ReportMessage("Generating pinvoke assembly...");

            bool outputFunctionsOrTypes = false;

            // Add all the enums first, so that other types can use them...
            if (ExportEnums(options, root, assemblyWriter))
            {
                outputFunctionsOrTypes = true;
            }
            if (ExportDllSymbols(parser, dllExportedSymbols, root, assemblyWriter, options, fileLineCollection))
            {
                outputFunctionsOrTypes = true;
            }

            AdditionalConstantExportsCollection constants = new AdditionalConstantExportsCollection(options);
            if (ExportConstants(root, assemblyWriter, options, constants))
            {
                outputFunctionsOrTypes = true;
            }

            // Save runs only if at least one item was written, so an empty import makes no file.
            if (outputFunctionsOrTypes)
            {
                assemblyWriter.Save();
            }
            else
            {
                _reporter.ReportMessage("No functions or types have been outputted : assembly will not be created");
            }
        }

        // Export all .dll symbols
        private bool ExportDllSymbols(FileParser parser, IEnumerable<DllSymbolListItem> dllExportedSymbols, IRootNamespace root,
            AssemblyWriter assemblyWriter, IOptions options, DefinitionFileLineCollection fileLineCollection)
        {
            bool result = false;

            // List of excluded symbols
            ExcludedSymbolsCollection excludedSymbols = new ExcludedSymbolsCollection(options);

            // Maps used as sets, so a definition reached through several exported symbols is
            // written only once.
            Dictionary<IFunction, IFunction> writtenFunctions = new Dictionary<IFunction, IFunction>();
            Dictionary<IVariable, IVariable> writtenVariables = new Dictionary<IVariable, IVariable>();

            foreach (DllSymbolListItem symbol in dllExportedSymbols)
            {
                // ExportAllSymbols overrides the exclusion list.
                if (options.ExportAllSymbols || !excludedSymbols.Contains(symbol.Symbol.SymbolName))
                {
                    // Find the function in the parse tree
                    IFunction function = root.FindFunction(symbol.Symbol.FunctionName);

                    // If it's not a function, check if it can be declared as a variable
                    IVariable variable = (function == null) ? (root.FindType(symbol.Symbol.FunctionName) as IVariable) : null;

                    if (function == null && variable == null)
                    {
                        // No matching variable / function found in .h file, report a warning
                        _reporter.ReportWarning(String.Format("Couldn't find definition in .h file for {0} from {1}", symbol.Symbol.FunctionName, Path.GetFileName(symbol.DllFileName)));
                    }
                    else if (function != null)
                    {
                        result |= ExportPInvokeFunction(parser, assemblyWriter, fileLineCollection, symbol, function, writtenFunctions);
                    }
                    else if (variable != null)
                    {
                        // The function passed here is always null on this branch, so an exception
                        // from CreateVariable is wrapped with no definition and is reported
                        // without file or line.
                        result |= ExportVariable(assemblyWriter, fileLineCollection, symbol, function, variable, writtenVariables);
                    }
                }
            }

            return result;
        }

        // Export a variable declared in a native .dll
        private bool ExportVariable(AssemblyWriter assemblyWriter, DefinitionFileLineCollection fileLineCollection, DllSymbolListItem symbol, IFunction function, IVariable variable,
            Dictionary<IVariable, IVariable> writtenVariables)
        {
            bool result = false;

            ValidationResult validationResult = Validator.Validate(variable);
            if (validationResult.IsValid)
            {
                // Output the variable...
                try
                {
                    // If it has already been written (and for some reason then ignore it)
                    if (!writtenVariables.ContainsKey(variable))
                    {
                        writtenVariables[variable] = variable;
                        assemblyWriter.CreateVariable(variable, symbol.DllFileName, symbol.Symbol.SymbolName);

                        result = true;
                    }
                }
                catch (JaldeBexExportException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new JaldeBexExportException(ex.Message, variable);
                }
            }
            else
            {
                // Unable to export it...
                _reporter.ReportWarning(fileLineCollection.GetDefinitionFilePath(variable), fileLineCollection.GetDefinitionLineNumber(variable), String.Format("Unable to output variable {0} : {1}", variable.Name, validationResult.Reason));
            }

            return result;
        }

        // Export a pinvoke function (a native .h file function declared in a .dll)
        private bool ExportPInvokeFunction(FileParser parser, AssemblyWriter assemblyWriter, DefinitionFileLineCollection fileLineCollection, DllSymbolListItem symbol, IFunction function,
            Dictionary<IFunction, IFunction> writtenFunctions)
        {
            bool result = false;

            // For functions with multiple overloads, we need to call FindFunctionOverload to obtain the correct overload.
            if (function.Overloads.Count > 0)
            {
                string undecoratedSymbol = FunctionNameUndecorator.UndecorateToDeclaration(symbol.Symbol.SymbolName);
                string normalSymbol = FunctionNameUndecorator.UndecorateToName(symbol.Symbol.SymbolName);
                // The undecorated declaration differs from the plain name only for decorated (C++
                // mangled) symbols. Only then is the exact overload worth matching by signature.
                if (undecoratedSymbol != normalSymbol)
                {
                    function = _importer.HeaderFileImporter.FindFunctionOverload(parser, function, symbol.Symbol.SymbolName);
                }
            }

            // Validate the pinvoke function that we are exporting
            // It's an error if it fails
            ValidationResult validationResult = Validator.Validate(function);

            if (validationResult.IsValid)
            {
                // Output the pinvoke function...
                try
                {
                    if (!writtenFunctions.ContainsKey(function))
                    {
                        assemblyWriter.WritePInvokeFunction(
                            function,
                            symbol.DllFileName,
                            symbol.Symbol.SymbolName);

                        // This is marked written only after a successful write, so if the write
                        // throws the function stays unmarked.
                        writtenFunctions[function] = function;

                        result = true;
                    }
                }
                catch (JaldeBexExportException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new JaldeBexExportException(ex.Message, function);
                }
            }
            else
            {
                // Unable to export the function...
                _reporter.ReportWarning(fileLineCollection.GetDefinitionFilePath(function), fileLineCollection.GetDefinitionLineNumber(function), String.Format("Unable to output function {0} : {1}", function.Name, validationResult.Reason));
            }
            return result;
        }

        #region Generate structs methods
        // Export structs recursively
        private bool ExportStructs(IOptions options, INamespace root, AssemblyWriter assemblyWriter)
        {
            bool result = false;

            // Export namespace structs
            foreach (INamespace importNamespace in root.Members.Namespaces)
            {
                if (ExportStructs(options, importNamespace, assemblyWriter))
                {
                    result = true;
                }
            }

            // Export structs from this namespace
            foreach (IStruct importStruct in root.Members.Structs)
            {
                result = true;
                assemblyWriter.CreateType(importStruct);
            }

            return result;
        }
        #endregion

        #region Generate constants methods
        // Export constants recursively
        private bool ExportConstants(INamespace root, AssemblyWriter assemblyWriter, IOptions options, AdditionalConstantExportsCollection constants)
        {
            bool result = false;

            // Export namespaces (recursively)
            foreach (INamespace importNamespace in root.Members.Namespaces)
            {
                if (ExportConstants(importNamespace, assemblyWriter, options, constants))
                {
                    result = true;
                }
            }

            // Export definitions from this namespace
            foreach (IVariable importVariable in root.Members.Variables)
            {
                // Constant = has a value and has no 'type'
                if (importVariable.Value != null)
                {
                    if (options.ExportAllConstants || constants.IsMatch(importVariable.Name))
                    {
                        result = true;
                        assemblyWriter.CreateConstant(importVariable);
                    }
                }
            }

            return result;
        }

        #endregion

        // Export typedefs - recursively
        private bool ExportTypedefs(IOptions options, INamespace root, AssemblyWriter assemblyWriter)
        {
            bool result = false;

            // Export namespaces (recursively)
            foreach (INamespace importNamespace in root.Members.Namespaces)
            {
                if (ExportTypedefs(options, importNamespace, assemblyWriter))
                {
                    result = true;
                }
            }

            // Export typedefs from this namespace
            foreach (ITypedef typedef in root.Members.Typedefs)
            {
                result = true;
                assemblyWriter.CreateType(typedef);
            }

            return result;
        }

        // Export unions - recursively
        private bool ExportUnions(IOptions options, INamespace root, AssemblyWriter assemblyWriter)
        {
            bool result = false;

            // Export namespaces (recursively)
            foreach (INamespace importNamespace in root.Members.Namespaces)
            {
                if (ExportUnions(options, importNamespace, assemblyWriter))
                {
                    result = true;
                }
            }

            foreach (IUnion importUnion in root.Members.Unions)
            {
                result = true;
                assemblyWriter.CreateType(importUnion);
            }

            return result;
        }

        // Export enums - recursively
        private bool ExportEnums(IOptions options, INamespace root, AssemblyWriter assemblyWriter)
        {
            bool result = false;

            // Export namespaces (recursively)
            foreach (INamespace importNamespace in root.Members.Namespaces)
            {
                if (ExportEnums(options, importNamespace, assemblyWriter))
                {
                    result = true;
                }
            }

            // The enum filter is rebuilt from options on each recursive call.
            AdditionalEnumExportsCollection enums = new AdditionalEnumExportsCollection(options);
            foreach (IEnum importEnumType in root.Members.Enums)
            {
                if (options.ExportAllEnums || enums.Contains(importEnumType.Name))
                {
                    result = true;
                    assemblyWriter.CreateType(importEnumType);
                }
            }

            foreach (ITypedef typedef in root.Members.Typedefs)
            {
                ITypedef currentTypedef = typedef;
                if (options.ExportAllEnums || enums.Contains(currentTypedef.Name))
                {
                    List<ITypedef> typedefs = new List<ITypedef>();
                    bool typedefListContainsEnum = false;
                    // Follows a typedef chain such as A -> B -> enum E down to the end, writing
                    // any enum found along the way.
                    while (currentTypedef != null)
                    {
                        typedefs.Add(currentTypedef);
                        IEnum innerEnum = currentTypedef.Type.Definition as IEnum;
                        if (innerEnum != null)
                        {
                            result = true;
                            typedefListContainsEnum = true;
                            assemblyWriter.CreateType(innerEnum);
                        }
                        currentTypedef = currentTypedef.Type.Definition as ITypedef;
                    }
                    // If the typedef list contains an enum, then add the type
                    if (typedefListContainsEnum)
                    {
                        // typedefs will be in reverse order, with the outermost typedef first
                        // we need the inner typedef to be defined first, so iterate the list 
                        // in reverse order
                        typedefs.Reverse();
                        foreach (ITypedef importTypedef in typedefs)
                        {
                            result = true;
                            assemblyWriter.CreateType(importTypedef);
                        }
                    }
                }
            }

            return result;
        }

        private void DeleteOutputFile(IOptions options)
        {
            try
            {
                // We only want to delete the output file - so that we don't delete some downstream process
                // Since the output file name must be a dll, we put the .dll text on the end
                string outputFileName = options.OutputAssemblyFileName;
                // The same ".dll" rule as in CreateAssembly is used, so the file deleted is the
                // one about to be written.
                if (!String.IsNullOrEmpty(outputFileName) && 0 != String.Compare(Path.GetExtension(outputFileName), ".dll", true))
                {
                    outputFileName = String.Format("{0}.dll", outputFileName);
                }
                // With no output name this is an empty path, so File.Exists is false and nothing
                // is deleted, including the default "*.interop.dll".
                if (System.IO.File.Exists(outputFileName))
                {
                    System.IO.File.Delete(outputFileName);
                }
            }
            catch (IOException ex)
            {
                throw new JaldeBexExportException(String.Format("Error deleting output dll : {0}",ex.Message), ex);
            }
        }

        // Output an error (text / filename/ linenumber) in the right file
        private void ReportError(IOptions options, string filePath, long lineNumber, string message)
        {
            // Errors in the generated header built from the UI text are mapped back to a line in
            // that text.
            if (0 == String.Compare(Path.GetFileName(filePath), HeaderFileImporter.SourceHeaderFileName, true))
            {
                // If we're outputting an error for the manually created header file, then output
                // it as a special message, giving both temporary files
                string includeText = _importer.HeaderFileImporter.GetHeaderFileContents(options);
                _reporter.ReportError("Error in the source header file text (defined in the header file page of the UI)" + Environment.NewLine
                                + "Line " + (lineNumber - (includeText.Split(new string[] { Environment.NewLine }, StringSplitOptions.None).Length - options.SourceHeaderFileContents.Split(new string[] { Environment.NewLine }, StringSplitOptions.None).Length)) 
                                + ": " + message);
            }
            else
            {
                _reporter.ReportError(filePath, lineNumber, message);
            }
        }
    }
}
