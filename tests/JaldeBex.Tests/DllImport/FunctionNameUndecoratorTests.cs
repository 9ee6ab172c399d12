/*
 * Checks that a C++ decorated name becomes a full declaration or a qualified name, and that a
 * stdcall C name loses its underscore and its @8 suffix.
 */
using JaldeBex.DllImport;
using Xunit;

namespace JaldeBex.Tests.DllImport
{
    public class FunctionNameUndecoratorTests
    {
        [Fact]
        public void Undecorate_CppNameGivesDeclarationAndQualifiedName_CNameLosesStdcallDecoration()
        {
            Assert.Equal("int __cdecl Sum(int, int)", FunctionNameUndecorator.UndecorateToDeclaration("?Sum@@YAHHH@Z"));
            Assert.Equal("Bar::operator()", FunctionNameUndecorator.UndecorateToName("??RBar@@QAEHH@Z"));
            Assert.Equal("Multiply", FunctionNameUndecorator.UndecorateToDeclaration("_Multiply@8"));
        }
    }
}
