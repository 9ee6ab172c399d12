/*
 * Builds one generated interop assembly and checks it by reflection. The ExportedAssembly fixture
 * builds testlib natively and makes a signing key. It parses the headers, feeds the enum, the
 * exports, some hand-picked functions and the constants to an AssemblyWriter, then saves and loads
 * the result. It also serves as the writer's reporter, keeping warnings and throwing on errors.
 * The tests then read the P/Invoke methods, types, constants, variable properties, assembly
 * attributes and IL from it, and call into the shared library.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using JaldeBex.DllImport;
using JaldeBex.Export;
using JaldeBex.Export.Validation;
using JaldeBex.General;
using JaldeBex.Parser;
using JaldeBex.Tests.TestSupport;
using Xunit;

namespace JaldeBex.Tests.Export
{
    /// <summary>
    /// testlib.h (with Data/Export/export.h) parsed and testlib.dll's exports written by the
    /// AssemblyWriter the way the exporter drives it; the saved assembly is loaded back under Mono.
    /// </summary>
    public sealed class ExportedAssembly : IFileReporter
    {
        /// <summary>
        /// NativeBuild supplies a new directory, which holds the DLL, the shared library, the key
        /// file and the saved assembly.
        /// </summary>
        public readonly string Directory = NativeBuild.NewDirectory();
        public readonly List<string> Warnings = new List<string>();
        public readonly Assembly Assembly;

        public ExportedAssembly()
        {
            string dll = NativeBuild.BuildWindowsDll("testlib", Directory);
            // The shared library is built from the same source, so P/Invoke calls made in the
            // tests reach working code.
            NativeBuild.BuildSharedLibrary("testlib", Directory);
            string keyFile = Path.Combine(Directory, "key.snk");
            // A 1024-bit RSA key pair is exported as a private CSP blob, which is the strong-name
            // key file format, so Save can sign the assembly.
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
            {
                File.WriteAllBytes(keyFile, rsa.ExportCspBlob(true));
            }

            AssemblyWriterOptions options = new AssemblyWriterOptions
            {
                AssemblyFileName = Path.Combine(Directory, "TestLib.Interop.dll"),
                DefaultNamespace = "TestLib",
                NativeFunctionsClassName = "Functions",
                NativeConstantClassName = "Constants",
                NativeVariablesClassName = "Variables",
                Version = "1.2.3.4",
                Company = "Company",
                Copyright = "Copyright",
                Product = "Product",
                Trademark = "Trademark",
                Description = "Description",
                Keyfile = keyFile,
                TrialLicense = DllSymbolImporter.IsTrialLicense()
            };

            // The parse and all writing happen while the line collection is open, and Save runs
            // before it is disposed.
            using (DefinitionFileLineCollection lines = new DefinitionFileLineCollection())
            {
                IRootNamespace root = new FileParser().Parse(lines, new[]
                {
                    Path.Combine(NativeBuild.DataDirectory, "testlib.h"),
                    Path.Combine(NativeBuild.DataDirectory, "Export", "export.h")
                });
                AssemblyWriter writer = new AssemblyWriter(options, this);

                // Color is written as a type of its own before any function, and the enum test
                // reads it back from the saved assembly.
                writer.CreateType(root.Members.Enums.Single(e => e.Name == "Color"));
                foreach (DllExportedSymbol symbol in DllSymbolImporter.ImportSymbols(dll))
                {
                    // A symbol names a function or, failing that, a type that is a variable; a
                    // name that matches neither is skipped.
                    IFunction function = root.FindFunction(symbol.FunctionName);
                    IVariable variable = (function == null) ? root.FindType(symbol.FunctionName) as IVariable : null;
                    // Overloads are matched to their symbols by the importer, not here.
                    if (function != null && function.Overloads.Count == 0)
                        Export(writer, function, dll, symbol.SymbolName);
                    else if (variable != null && Validator.Validate(variable).IsValid)
                        writer.CreateVariable(variable, dll, symbol.SymbolName);
                }
                // These functions are exported by hand with fixed symbol names. Twice and Invoke
                // are expected to fail validation and produce the warnings checked in the last
                // test.
                Export(writer, root.FindFunction("Twice"), dll, "Twice");
                Export(writer, root.FindFunction("Invoke"), dll, "Invoke");
                Export(writer, root.FindFunction("Describe"), dll, "Describe");
                writer.CreateVariable((IVariable)root.FindType("Origin"), dll, "Origin");
                Export(writer, root.FindFunction("Geometry::Area"), dll, "Area");
                // Both Scale overloads go to the one symbol "Scale", and the second shows up in
                // the assembly as Scale__1.
                IFunction scale = root.FindFunction("Scale");
                Export(writer, scale, dll, "Scale");
                Export(writer, scale.Overloads.Single(), dll, "Scale");
                Export(writer, root.FindFunction("Measure"), dll, "Measure");
                Export(writer, root.FindFunction("Compare"), dll, "Compare");

                // Only variables that carry a value become constants.
                foreach (IVariable constant in root.Members.Variables.Where(v => v.Value != null))
                    writer.CreateConstant(constant);

                writer.Save();
            }

            // The assembly is loaded once for the whole collection, so every test reads the same
            // assembly and the same native state.
            Assembly = Assembly.LoadFrom(options.AssemblyFileName);
        }

        /// <summary>
        /// Each function is validated first; one that is rejected only produces a warning carrying
        /// the validator's reason.
        /// </summary>
        private void Export(AssemblyWriter writer, IFunction function, string dll, string symbol)
        {
            ValidationResult result = Validator.Validate(function);
            if (result.IsValid)
                writer.WritePInvokeFunction(function, dll, symbol);
            else
                ReportWarning(string.Format("Unable to output function {0} : {1}", function.Name, result.Reason));
        }

        public Type Functions
        {
            // Passing true makes a missing class throw instead of returning null.
            get { return Assembly.GetType("TestLib.Functions", true); }
        }

        public MethodInfo[] Methods(string name)
        {
            // NonPublic is included because the imports for pointer-taking functions are private.
            return Functions.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == name).ToArray();
        }

        public MethodInfo PInvoke(string name)
        {
            // Single throws unless exactly one method of that name has PinvokeImpl, so a public
            // wrapper of the same name is never picked.
            return Methods(name).Single(m => (m.Attributes & MethodAttributes.PinvokeImpl) != 0);
        }

        /// <summary>
        /// Messages are dropped and warnings are kept for the validation test. Errors throw, so any
        /// reported error fails the fixture and with it every test in the collection.
        /// </summary>
        public void ReportMessage(string message) { }
        public void ReportWarning(string message) { Warnings.Add(message); }
        public void ReportError(string message) { throw new InvalidOperationException(message); }
        public void ReportMessage(string filename, long lineNumber, string message) { }
        public void ReportWarning(string filename, long lineNumber, string message) { Warnings.Add(message); }
        public void ReportError(string filename, long lineNumber, string message) { throw new InvalidOperationException(message); }
    }

    /// <summary>
    /// Run apart from other tests, as the DLL variable test changes the process's current directory.
    /// </summary>
    [CollectionDefinition("Export", DisableParallelization = true)]
    public class ExportCollection : ICollectionFixture<ExportedAssembly>
    {
    }

    /// <summary>
    /// The single ExportedAssembly built for the Export collection is passed in through the
    /// constructor.
    /// </summary>
    [Collection("Export")]
    public class AssemblyWriterTests
    {
        private readonly ExportedAssembly _exported;

        public AssemblyWriterTests(ExportedAssembly exported)
        {
            _exported = exported;
        }

        [Fact]
        public void Save_WritesPInvokeMethodsWithDllSymbolAndCallingConvention()
        {
            // Add is a cdecl export, and the import is declared with Unicode strings.
            MethodInfo add = _exported.PInvoke("Add");
            DllImportAttribute addImport = add.GetCustomAttributes(typeof(DllImportAttribute), false).Cast<DllImportAttribute>().Single();
            Assert.True(add.IsStatic);
            Assert.Equal("testlib.dll", addImport.Value);
            Assert.Equal("Add", addImport.EntryPoint);
            Assert.Equal(CallingConvention.Cdecl, addImport.CallingConvention);
            Assert.Equal(CharSet.Unicode, addImport.CharSet);

            // The stdcall export keeps its decorated name as the entry point.
            DllImportAttribute multiplyImport = _exported.PInvoke("Multiply").GetCustomAttributes(typeof(DllImportAttribute), false).Cast<DllImportAttribute>().Single();
            Assert.Equal("Multiply@8", multiplyImport.EntryPoint);
            Assert.Equal(CallingConvention.StdCall, multiplyImport.CallingConvention);

            // A pointer parameter gets a private import and a public wrapper of the same name.
            MethodInfo pointSum = _exported.PInvoke("PointSum");
            Assert.True(pointSum.IsPrivate);
            Assert.Equal(typeof(IntPtr), pointSum.GetParameters().Single().ParameterType);
            Assert.Contains(_exported.Methods("PointSum"), m => m.IsPublic && m != pointSum);

            // Overloads whose public methods take the same types keep apart by index.
            Assert.True(_exported.PInvoke("Scale").IsPublic);
            Assert.True(_exported.PInvoke("Scale__1").IsPublic);
        }

        [Fact]
        public void Save_WritesTypesTheFunctionsUse()
        {
            // The struct itself goes to the Internal namespace; its StructPtr class takes its name.
            Type point = _exported.Assembly.GetType("TestLib.Internal.Point", true);
            Assert.True(point.IsValueType);
            Assert.Equal(new[] { "x", "y" }, point.GetFields().Select(f => f.Name).ToArray());
            // The public Point is a StructPtr over the internal struct and exposes the struct's
            // fields as properties.
            Type pointPtr = _exported.Assembly.GetType("TestLib.Point", true);
            Assert.Equal(typeof(JaldeBex.Marshal.StructPtr<>).MakeGenericType(point), pointPtr.BaseType);
            Assert.Equal(typeof(int), pointPtr.GetProperty("x").PropertyType);

            Type color = _exported.Assembly.GetType("TestLib.Color", true);
            Assert.True(color.IsEnum);
            // Green and Blue read as 5 and 6, the values of the header's enumerators.
            Assert.Equal(5, (int)Enum.Parse(color, "Green"));
            Assert.Equal(6, (int)Enum.Parse(color, "Blue"));

            // One callback typedef gives two types: a delegate for the signature
            // (IntCallbackHandler) and a DelegatePtr class (IntCallback).
            Type callback = _exported.Assembly.GetType("TestLib.IntCallbackHandler", true);
            Assert.True(typeof(MulticastDelegate).IsAssignableFrom(callback));
            Assert.Equal(typeof(int), callback.GetMethod("Invoke").ReturnType);
            Assert.Equal(typeof(JaldeBex.Marshal.DelegatePtr), _exported.Assembly.GetType("TestLib.IntCallback", true).BaseType);

            // Typedefs of a standard type, an enum and an array, a union pointer and a string.
            Type[] describe = _exported.Methods("Describe").Single(m => m.IsPublic).GetParameters().Select(p => p.ParameterType).ToArray();
            // The names are in parameter order, so indexes 1 to 4 below are Handle, Number, Shade
            // and Triple.
            Assert.Equal(new[] { "ByteArrayPtr", "Handle", "Number", "Shade", "Triple" }, describe.Select(t => t.Name).ToArray());
            Assert.Contains(typeof(JaldeBex.Marshal.ITypedef<int>), describe[1].GetInterfaces());
            Assert.Equal(typeof(JaldeBex.Marshal.StructPtr<>).MakeGenericType(_exported.Assembly.GetType("TestLib.Internal.Number", true)), describe[2].BaseType);
            Assert.Contains(typeof(JaldeBex.Marshal.ITypedef<>).MakeGenericType(color), describe[3].GetInterfaces());
            Assert.Equal(typeof(JaldeBex.Marshal.ArrayPtr<int>), describe[4].BaseType);
            // The int and enum typedef types can be made with no arguments, and the resulting
            // instance does not equal null.
            Assert.False(Activator.CreateInstance(describe[1]).Equals(null));
            Assert.False(Activator.CreateInstance(describe[3]).Equals(null));
            // An array typedef of a typedef is an array pointer too, and a typedef declared in a
            // struct is nested in its class with the same interfaces.
            Assert.Equal(typeof(JaldeBex.Marshal.ArrayPtr<int>), _exported.Methods("Compare").Single(m => m.IsPublic).GetParameters().Single().ParameterType.BaseType);
            // '+' is reflection's separator for a nested type, here Level inside the Reading
            // class.
            Type level = _exported.Assembly.GetType("TestLib.Reading+Level", true);
            Assert.Contains(typeof(IEquatable<int>), level.GetInterfaces());
            Assert.NotEmpty(level.GetMethods());

            // A native namespace becomes a namespace under the default one, with its own class of
            // functions.
            Type size = _exported.Assembly.GetType("TestLib.Geometry.Size", true);
            // Only the public Area is taken, since an import of the same name may exist.
            MethodInfo area = _exported.Assembly.GetType("TestLib.Geometry.Functions", true).GetMethods().Single(m => m.Name == "Area" && m.IsPublic);
            Assert.Equal(size, area.GetParameters().Single().ParameterType);
        }

        [Fact]
        public void Save_WritesConstantsAndVariableProperties()
        {
            FieldInfo limit = _exported.Assembly.GetType("TestLib.Constants", true).GetField("Limit");
            // IsLiteral means a const field, so the value 10 is stored in metadata.
            Assert.True(limit.IsLiteral);
            Assert.Equal(10, limit.GetRawConstantValue());

            // A struct variable is read through a StructPtr over its address, and has no setter.
            PropertyInfo origin = _exported.Assembly.GetType("TestLib.Variables", true).GetProperty("Origin");
            Assert.Equal(_exported.Assembly.GetType("TestLib.Point", true), origin.PropertyType);
            Assert.Null(origin.GetSetMethod());
        }

        [Fact]
        public void Save_WritesAssemblyInformationSignatureAndTrialMark()
        {
            Assembly assembly = _exported.Assembly;
            Assert.Equal(new Version(1, 2, 3, 4), assembly.GetName().Version);
            // A public key is present only because the assembly was signed with the key file.
            Assert.NotEmpty(assembly.GetName().GetPublicKey());
            Assert.Equal("Company", assembly.GetCustomAttribute<AssemblyCompanyAttribute>().Company);
            Assert.Equal("Product", assembly.GetCustomAttribute<AssemblyProductAttribute>().Product);
            Assert.Equal("Description", assembly.GetCustomAttribute<AssemblyDescriptionAttribute>().Description);
            Assert.NotEmpty(assembly.GetCustomAttributes(typeof(System.Runtime.CompilerServices.SuppressIldasmAttribute), false));
            // JaldeBex.Marshal.dll must sit beside the output, because the generated types derive
            // from its StructPtr, ArrayPtr and DelegatePtr.
            Assert.True(File.Exists(Path.Combine(_exported.Directory, "JaldeBex.Marshal.dll")));
        }

        [Fact]
        public void PInvokeMethod_ReachesSharedLibraryBuiltFromSameSource()
        {
            // Adding 2 and 3 happens in the native code and returns 5.
            Assert.Equal(5, _exported.PInvoke("Add").Invoke(null, new object[] { 2, 3 }));

            // Eight bytes hold a Point as two 32-bit ints, x = 3 at offset 0 and y = 4 at offset
            // 4, so the native sum is 7.
            IntPtr point = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
            try
            {
                System.Runtime.InteropServices.Marshal.WriteInt32(point, 0, 3);
                System.Runtime.InteropServices.Marshal.WriteInt32(point, 4, 4);
                Assert.Equal(7, _exported.PInvoke("PointSum").Invoke(null, new object[] { point }));
            }
            finally
            {
                // The buffer is freed in finally so that a failed assertion does not leak it.
                System.Runtime.InteropServices.Marshal.FreeHGlobal(point);
            }
        }

        [Fact]
        public void VariableProperty_ReadsAndWritesDllVariable()
        {
            PropertyInfo counter = _exported.Assembly.GetType("TestLib.Variables", true).GetProperty("Counter");
            // The stand-in opens testlib.dll as ./libtestlib.so when the loader's path has none.
            string currentDirectory = Environment.CurrentDirectory;
            Environment.CurrentDirectory = _exported.Directory;
            try
            {
                // The library's Counter starts at 7. After 9 is set it must read back as 9, so the
                // property reaches the native variable on every access.
                Assert.Equal(7, counter.GetValue(null));
                counter.SetValue(null, 9);
                Assert.Equal(9, counter.GetValue(null));
            }
            finally
            {
                // The directory is restored in finally, because other tests resolve relative paths
                // against it.
                Environment.CurrentDirectory = currentDirectory;
            }
        }

        [Fact]
        public void PublicWrapper_StartsWithTrialMessageBox()
        {
            MethodInfo wrapper = _exported.Methods("PointSum").Single(m => m.IsPublic);
            // The wrapper's body is read as raw IL bytes.
            byte[] il = wrapper.GetMethodBody().GetILAsByteArray();

            // ldstr message, ldstr caption, ldc.i4 buttons, ldc.i4 icon, call MessageBox.Show
            Assert.Equal(0x72, il[0]);
            // The four bytes after the first opcode are the string token, which resolves to the
            // message text.
            Assert.Contains("trial", wrapper.Module.ResolveString(BitConverter.ToInt32(il, 1)));
            // Two ldstr and two ldc.i4 of 5 bytes each fill offsets 0 to 19, so the call opcode is
            // at 20 and its method token starts at 21.
            Assert.Equal(0x28, il[20]);
            MethodBase show = wrapper.Module.ResolveMethod(BitConverter.ToInt32(il, 21));
            Assert.Equal("System.Windows.Forms.MessageBox", show.DeclaringType.FullName);
            Assert.Equal("Show", show.Name);
        }

        [Fact]
        public void FunctionRejectedByValidation_IsWarnedAndLeftOut()
        {
            // The name in parentheses is the typedef that made validation fail.
            Assert.Contains("Unable to output function Twice : Typedeffed references are not supported (IntRef)", _exported.Warnings);
            Assert.Contains("Unable to output function Invoke : Only function pointer declarations are supported, not pointer to pointer or by value (CallbackRef)", _exported.Warnings);
            // Neither an import nor a wrapper is written for a rejected function.
            Assert.Empty(_exported.Methods("Twice"));
            Assert.Empty(_exported.Methods("Invoke"));
            // The save still produced types, so a rejected function does not stop the rest of the
            // output.
            Assert.NotEmpty(_exported.Assembly.GetTypes());
        }
    }
}
