/*
 * Builds a saveable dynamic assembly from parsed definitions. The constructor creates the assembly
 * and module builders from the options. Callers then add P/Invoke functions, constants, native
 * variables and types, and each is routed to a NamespaceWriter chosen by the item's export
 * namespace. Functions and variables are also recorded, and type writers are looked up in a map
 * that AddType fills. Save must come last: it writes dependent types, then the namespace tree,
 * then the version resource and the file, and finally copies the marshal assembly beside the
 * output.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using JaldeBex.Parser;

namespace JaldeBex.Export
{
    using JaldeBex.General;

    /// <summary>
    /// Writes managed code using reflection emit.
    /// </summary>
    public class AssemblyWriter
    {
        /// <summary>
        /// The options and reporter are stored first because CreateAssemblyBuilder reads _options.
        /// The root NamespaceWriter has no parent and uses the default namespace from the options.
        /// </summary>
        public AssemblyWriter(AssemblyWriterOptions options, IFileReporter reporter)
        {
            _reporter = reporter;
            _options = options;
            _namespaceWriter = new NamespaceWriter(this, null, options.DefaultNamespace);
            CreateAssemblyBuilder(options);
        }

        internal AssemblyWriterOptions Options
        {
            get { return _options; }
        }

        internal ModuleBuilder ModuleBuilder
        {
            get { return _moduleBuilder; }
        }

        /// <summary>
        /// Writes function as unmanagd DLLImport.
        /// </summary>
        /// <param name="function">The function to be written.</param>
        /// <param name="dllFileName">DLL file the function resides under.</param>
        /// <param name="dllSymbol">Symbol name of function.</param>
        public void WritePInvokeFunction(IFunction function, String dllFileName, String dllSymbol)
        {
            // Recording the function here is what lets Save visit the types its signature depends
            // on.
            _functions.Add(function);

            // The namespace string comes from the function's place in the parsed definitions, and
            // the root namespace writer turns it into the writer used below.
            String functionsNamespace = ExportNamespaceNavigator.GetNamespace(function);

            // Get the appropriate namespace writer.
            NamespaceWriter namespaceWriter = _namespaceWriter.CreateNamespace(functionsNamespace);

            // Get namespace's native constants class writer,
            //  which is where the native function will be writen to.

            // Does this function have a class?
            IClass parentAsClass = function.Parent as IClass;

            // Set the class to create the function in.
            NativeFunctionClassWriter nativeFunctionsClassWriter = null;
            // Only free functions are handled. A function whose parent is an IClass raises
            // JaldeBexExportException, so nativeFunctionsClassWriter is never null after this
            // branch.
            if (parentAsClass == null)
            {
                // Create a Functions class.
                nativeFunctionsClassWriter = namespaceWriter.CreateNativeFunctionClass(_options.NativeFunctionsClassName);
            }
            else
            {
                throw new JaldeBexExportException("Functions in classes not implemented yet", function);
            }

            // Pass the function to be created.
            nativeFunctionsClassWriter.CreateFunction(function, dllFileName, dllSymbol);
        }

        /// <summary>
        /// Saves written definitions to the specified assembly file.
        /// </summary>
        public void Save()
        {
            // Dependencies run before the namespace tree is written. This lets the types
            // referenced by the recorded functions and variables get their type writers created
            // and written first.
            FunctionDependencyWriter.WriteFunctionDependencies(
                this, _definitionToTypeWriterMap, 
                new ReadOnlyCollection<IFunction>(_functions),
                new ReadOnlyCollection<IVariable>(_variables));

            _namespaceWriter.Write();

            // Any existing output file is removed before saving.
            if (File.Exists(_options.AssemblyFileName))
            {
                File.Delete(_options.AssemblyFileName);
            }

            // Only the file name is passed to Save, because the directory was already given to
            // DefineDynamicAssembly in CreateAssemblyBuilder.
            String assemblyFilename = Path.GetFileName(_options.AssemblyFileName);

            // The Win32 version resource uses the same option strings that CreateAssemblyBuilder
            // put into the assembly attributes.
            _assemblyBuilder.DefineVersionInfoResource(
                _options.Product, 
                _options.Version,
                _options.Company,
                _options.Copyright,
                _options.Trademark);
            // With TrialLicense set, the assembly gets SuppressIldasmAttribute. If its
            // parameterless constructor can't be found, an export exception is raised rather than
            // the step being skipped.
            if (Options.TrialLicense)
            {
                ConstructorInfo ctor = typeof(System.Runtime.CompilerServices.SuppressIldasmAttribute).GetConstructor(Type.EmptyTypes);
                if (ctor == null)
                    throw new JaldeBexExportException("Unable to find constructor for the SuppressIldasmAttribute", (Exception)null);
                CustomAttributeBuilder builder = new CustomAttributeBuilder(ctor, new object[] { });
                _assemblyBuilder.SetCustomAttribute(builder);
            }
            // The PE kinds and the I386 machine match the X86 processor architecture set on the
            // AssemblyName, giving a 32-bit-only IL image.
            _assemblyBuilder.Save(assemblyFilename, PortableExecutableKinds.ILOnly | PortableExecutableKinds.Required32Bit, ImageFileMachine.I386);
            
            // The copy runs after the save, and its IO and access failures only produce warnings,
            // so the saved assembly stays even if the copy fails.
            CopyJaldeBexMarshalAssemblyDll();
        }

        #region ICodeElementCreator Members

        /// <summary>
        /// Creates a constant from a variable... 
        /// </summary>
        /// <param name="variable">Variable to be turned into a constant.</param>
        public void CreateConstant(IVariable variable)
        {
            // Constants go to one class per namespace, named by NativeConstantClassName. Unlike
            // functions and variables, they are not recorded for the dependency pass in Save.
            String namespaceContainingConstant = ExportNamespaceNavigator.GetNamespace(variable);
            NamespaceWriter namespaceWriter = _namespaceWriter.CreateNamespace(namespaceContainingConstant);

            // Add a new or get the existing class for the constant.
            ConstantClassWriter constantsClassWriter =
                namespaceWriter.CreateConstantClass(_options.NativeConstantClassName);

            // Pass the constant to get created.
            constantsClassWriter.AddVariable(variable);
        }

        /// <summary>
        /// Creates a variable... 
        /// </summary>
        /// <param name="variable">Variable to create.</param>
        /// <param name="dllFileName">File name de dll this variable is located.</param>
        /// <param name="symbol">Symbol name of the variable.</param>
        public void CreateVariable(IVariable variable, String dllFileName, String symbol)
        {
            String variablesNamespace = ExportNamespaceNavigator.GetNamespace(variable);
            NamespaceWriter namespaceWriter = _namespaceWriter.CreateNamespace(variablesNamespace);
            
            // The variables class writer is requested with the DLL file as well as the class name
            // from the options, and the symbol is handed to it together with the variable.
            NativeVariableClassWriter variablesClassWriter = 
                namespaceWriter.CreateNativeVariableClass(dllFileName, _options.NativeVariablesClassName);
            variablesClassWriter.AddVariable(variable, symbol);
            // Recorded so that the dependency pass in Save visits this variable's type.
            _variables.Add(variable);
        }

        /// <summary>
        /// Creates a type... 
        /// </summary>
        /// <param name="definition">Type definition to create.</param>
        /// <returns>Returs a type writer used to create the type.</returns>
        public ITypeWriter CreateType(IDefinition definition)
        {
            // A standard type raises JaldeBexExportException; only non-standard definitions get a
            // type writer.
            IStandardType typeAsStandarType = definition as IStandardType;
            if (typeAsStandarType != null)
            {
                throw new JaldeBexExportException("Cannot create a standard type", definition);
            }

            ITypeWriter typeWriter = null;
            // An existing writer in the map is returned as is; otherwise a new one is built in the
            // definition's namespace. This method does not add the new writer to the map itself;
            // the map is filled only through AddType.
            if (!_definitionToTypeWriterMap.TryGetValue(definition, out typeWriter))
            {
                String definitionNamespace = ExportNamespaceNavigator.GetNamespace(definition);
                NamespaceWriter namespaceWriter = _namespaceWriter.CreateNamespace(definitionNamespace);
                typeWriter = TypeWriterFactory.CreateType(definition, namespaceWriter);
            }

            return typeWriter;
        }

        /// <summary>
        /// Adds a definition to to type writer mappings...
        /// </summary>
        /// <param name="definition">Type definition to add.</param>
        /// <param name="typeWriter">Type writer the definition maps to.</param>
        /// <returns>No return value...</returns>
        internal void AddType(IDefinition definition, ITypeWriter typeWriter)
        {
            // Dictionary.Add throws ArgumentException if the definition is already mapped, so each
            // definition can be registered only once.
            _definitionToTypeWriterMap.Add(definition, typeWriter);
        }

        #endregion

        private void CopyJaldeBexMarshalAssemblyDll()
        {
            // For a bare file name, GetDirectoryName returns an empty string and Combine yields
            // just the DLL name, a path relative to the current directory.
            String directoryNameOfAssembly = Path.GetDirectoryName(_options.AssemblyFileName);

            String jaldebexMarshalAssemblyDll = Path.Combine(directoryNameOfAssembly, Constants.MarshalAssemblyDllName);

            // The marshal assembly is loaded by name through normal binding, and its Location
            // becomes the source path for the copy.
            Assembly jaldebexMarshalAssembly = Assembly.Load(Constants.MarshalAssemblyName);
            String marshalDllFileName = jaldebexMarshalAssembly.Location;

            // Check that the source and destination don't match...
            if (String.Compare(jaldebexMarshalAssemblyDll, marshalDllFileName, true /* ignore case */) != 0)
            {
                // Only IOException and UnauthorizedAccessException are turned into reporter
                // warnings. Any other exception from File.Copy propagates out of Save.
                try
                {
                    File.Copy(marshalDllFileName, jaldebexMarshalAssemblyDll, true /* overwrite */);
                }
                catch (IOException ioex)
                {
                    _reporter.ReportWarning(String.Format("Copying JaldeBex.Marshal.dll failed : {0}", ioex.Message));
                }
                catch (UnauthorizedAccessException uaex)
                {
                    _reporter.ReportWarning(String.Format("Copying JaldeBex.Marshal.dll failed : {0}", uaex.Message));
                }
            }
        }

        private void CreateAssemblyBuilder(AssemblyWriterOptions options)
        {
            // The assembly's simple name is the output file name without its extension; for
            // example, C:\out\Foo.dll gives Foo.
            AssemblyName assemblyName = new AssemblyName(Path.GetFileNameWithoutExtension(_options.AssemblyFileName));

            // new Version throws if options.Version is not a valid version string such as 1.2.3.4.
            assemblyName.Version = new Version(options.Version);
            assemblyName.CultureInfo = System.Globalization.CultureInfo.InvariantCulture;
            assemblyName.ProcessorArchitecture = ProcessorArchitecture.X86;
            assemblyName.Flags = AssemblyNameFlags.EnableJITcompileOptimizer;

            // Strong-name signing is applied only when a key file is named and exists. Otherwise
            // the assembly is built unsigned with no warning.
            if (!String.IsNullOrEmpty(options.Keyfile) && File.Exists(options.Keyfile))
            {
                byte[] buffer = File.ReadAllBytes(options.Keyfile);
                assemblyName.KeyPair = new StrongNameKeyPair(buffer);
            }

            String directoryName = Path.GetDirectoryName(_options.AssemblyFileName);
            // With a bare file name there is no directory, so the overload without a directory is
            // used and the file is saved relative to the current directory.
            if (String.IsNullOrEmpty(directoryName))
            {
                _assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(
                    assemblyName, AssemblyBuilderAccess.Save);
            }
            else
            {
                _assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(
                    assemblyName, AssemblyBuilderAccess.Save, directoryName);
            }

            // A single module is defined, named after the assembly and stored in the output file
            // itself.
            _moduleBuilder = _assemblyBuilder.DefineDynamicModule(assemblyName.Name, Path.GetFileName(_options.AssemblyFileName));

            // Each assembly attribute is attached only if its string constructor is found, and its
            // value comes straight from the options. None of these values is checked for null or
            // empty.
            ConstructorInfo assemblyCompanyAttributeConstructor = typeof(AssemblyCompanyAttribute).GetConstructor(new Type[] { Types.StringType });
            if (assemblyCompanyAttributeConstructor != null)
            {
                _assemblyBuilder.SetCustomAttribute(
                    new CustomAttributeBuilder(assemblyCompanyAttributeConstructor, new Object[] { options.Company }));
            }

            ConstructorInfo assemblyTrademarkAttributeConstructor = typeof(AssemblyTrademarkAttribute).GetConstructor(new Type[] { Types.StringType });
            if (assemblyTrademarkAttributeConstructor != null)
            {
                _assemblyBuilder.SetCustomAttribute(
                    new CustomAttributeBuilder(assemblyTrademarkAttributeConstructor, new Object[] { options.Trademark }));
            }

            ConstructorInfo assemblyCopyrightAttributeConstructor = typeof(AssemblyCopyrightAttribute).GetConstructor(new Type[] { Types.StringType });
            if (assemblyCopyrightAttributeConstructor != null)
            {
                _assemblyBuilder.SetCustomAttribute(
                    new CustomAttributeBuilder(assemblyCopyrightAttributeConstructor, new Object[] { options.Copyright }));
            }

            ConstructorInfo assemblyProductAttributeConstructor = typeof(AssemblyProductAttribute).GetConstructor(new Type[] { Types.StringType });
            if (assemblyProductAttributeConstructor != null)
            {
                _assemblyBuilder.SetCustomAttribute(
                    new CustomAttributeBuilder(assemblyProductAttributeConstructor, new Object[] { options.Product }));
            }

            ConstructorInfo assemblyDescriptionAttributeConstructor = typeof(AssemblyDescriptionAttribute).GetConstructor(new Type[] { Types.StringType });
            if (assemblyDescriptionAttributeConstructor != null)
            {
                _assemblyBuilder.SetCustomAttribute(
                    new CustomAttributeBuilder(assemblyDescriptionAttributeConstructor, new Object[] { options.Description }));
            }
        }

        #region Private Fields

        private AssemblyWriterOptions _options;
        private AssemblyBuilder _assemblyBuilder;
        private ModuleBuilder _moduleBuilder;
        /// <summary>
        /// Filled only through AddType, and read by CreateType and by the dependency pass in Save.
        /// </summary>
        private Dictionary<IDefinition, ITypeWriter> _definitionToTypeWriterMap = new Dictionary<IDefinition, ITypeWriter>();

        /// <summary>
        /// Root of the namespace tree; every CreateNamespace call in this class starts here.
        /// </summary>
        private NamespaceWriter _namespaceWriter;
        private IFileReporter _reporter;

        /// <summary>
        /// Functions and variables collected for the dependency pass in Save.
        /// </summary>
        private List<IFunction> _functions = new List<IFunction>();
        private List<IVariable> _variables = new List<IVariable>();

        #endregion
    }
}
