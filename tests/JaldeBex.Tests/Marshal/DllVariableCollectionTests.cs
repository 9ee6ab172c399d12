/*
 * Builds a small shared library from C at test time and checks that DllVariableCollection, given
 * the library's full path, reads and writes its exported variables by name. The variables cover
 * ints, a struct, and a char pointer wrapped as ByteArrayPtr. Setting a pointer variable returns
 * an IPin that keeps the new value pinned while the library holds its address. Unknown names and
 * missing libraries raise InvalidOperationException.
 */
using System;
using System.IO;
using JaldeBex.Marshal;
using JaldeBex.Tests.TestSupport;
using Xunit;

namespace JaldeBex.Tests.MarshalRuntime
{
    public class DllVariableCollectionTests
    {
        /// <summary>
        /// C# structs default to sequential layout, so X and Y sit at offsets 0 and 4 as in a
        /// two-int C struct.
        /// </summary>
        public struct Point { public int X; public int Y; }

        /// <summary>Builds Data/Marshal/dllvariables.c; its full path is the DLL name handed to DllLoader.</summary>
        static string BuildLibrary()
        {
            string directory = NativeBuild.NewDirectory();
            // BuildSharedLibrary writes lib + name + .so, so "Marshal/dllvariables" lands in libMarshal/.
            Directory.CreateDirectory(Path.Combine(directory, "libMarshal"));
            return NativeBuild.BuildSharedLibrary("Marshal/dllvariables", directory);
        }

        [Fact]
        public void Variables_ReadAndWrittenInTheLibrary()
        {
            var variables = new DllVariableCollection(BuildLibrary());

            // The starting values 7 and Origin.Y == 2 come from the C source.
            Assert.Equal(7, variables.GetInt32Value("Counter"));
            variables.SetInt32Value("Counter", 11);
            Assert.Equal(11, variables.GetInt32Value("Counter"));

            Point origin = variables.GetStructValue<Point>("Origin");
            Assert.Equal(2, origin.Y);
            variables.SetStructValue("Origin", new Point { X = 3, Y = 4 });
            Assert.Equal(3, variables.GetStructValue<Point>("Origin").X);
        }

        [Fact]
        public void PointerVariable_WrappedAndSetToPinnedValue()
        {
            var variables = new DllVariableCollection(BuildLibrary());

            Assert.Equal((byte)'e', variables.GetIPinnableValue<ByteArrayPtr>("Greeting")[1]);

            // While this pin is open, the library's variable holds exactly the pinned buffer's
            // address, and reading it wraps that buffer.
            using (IPin pin = variables.SetIPinnableValue("Greeting", new ByteArrayPtr("bye")))
            {
                Assert.Equal(pin.Pointer, variables.GetIntPtrValue("Greeting"));
                Assert.Equal((byte)'y', variables.GetIPinnableValue<ByteArrayPtr>("Greeting")[1]);
            }
            // Setting null returns no pin, and the variable then reads back as null.
            Assert.Null(variables.SetIPinnableValue("Greeting", null));
            Assert.Null(variables.GetIPinnableValue<ByteArrayPtr>("Greeting"));
        }

        [Fact]
        public void UnknownVariableOrLibrary_Throws()
        {
            var variables = new DllVariableCollection(BuildLibrary());
            // Constructing a collection for an absent file does not throw; the failure comes on
            // the first variable access.
            var missing = new DllVariableCollection(Path.Combine(NativeBuild.NewDirectory(), "missing.dll"));

            var error = Assert.Throws<InvalidOperationException>(() => variables.GetInt32Value("Unknown"));
            Assert.Contains("Unknown", error.Message);
            Assert.Throws<InvalidOperationException>(() => missing.GetInt32Value("Counter"));
        }
    }
}
