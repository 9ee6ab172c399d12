using JaldeBex.DllImport;
using Xunit;

namespace JaldeBex.Tests.DllImport
{
    public class FunctionNameUndecoratorTests
    {
        [Fact]
        public void CppDecoratedName_GivesDeclarationAndQualifiedName()
        {
            Assert.Equal("int __cdecl Sum(int, int)", FunctionNameUndecorator.UndecorateToDeclaration("?Sum@@YAHHH@Z"));
            Assert.Equal("Bar::operator()", FunctionNameUndecorator.UndecorateToName("??RBar@@QAEHH@Z"));
        }

        [Fact]
        public void CName_GivesSameNameAndDeclaration()
        {
            Assert.Equal("Multiply", FunctionNameUndecorator.UndecorateToName("_Multiply@8"));
            Assert.Equal("Multiply", FunctionNameUndecorator.UndecorateToDeclaration("_Multiply@8"));
            Assert.Equal("Add", FunctionNameUndecorator.UndecorateToDeclaration("Add"));
        }
    }
}
