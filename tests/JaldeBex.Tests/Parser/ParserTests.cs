using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using JaldeBex.Parser;
using JaldeBex.Tests.TestSupport;
using Xunit;

namespace JaldeBex.Tests.Parser
{
    /// <summary>
    /// Headers parsed through FileParser (preprocessed by the cl.exe stand-in, found through
    /// VS90COMNTOOLS) into the IRootNamespace model.
    /// </summary>
    public class ParserTests : IDisposable
    {
        /// <summary>
        /// Parse fills this collection, and the tests query it for definition line numbers. xUnit
        /// builds a new instance per test, so each test parses the header afresh.
        /// </summary>
        private readonly DefinitionFileLineCollection _lines = new DefinitionFileLineCollection();
        private readonly FileParser _parser = new FileParser();
        private readonly IRootNamespace _root;

        public ParserTests()
        {
            _root = _parser.Parse(_lines, Path.Combine(NativeBuild.DataDirectory, "Parser", "constructs.h"));
        }

        public void Dispose()
        {
            _lines.Dispose();
        }

        /// <summary>
        /// Joins definition names with commas so that an ordered member list can be compared as one
        /// string.
        /// </summary>
        private static string Names<T>(System.Collections.Generic.IEnumerable<T> items) where T : IDefinition
        {
            return String.Join(",", items.Select(item => item.Name));
        }

        [Fact]
        public void Parse_StructWithPackingBitfieldArrayAndAnonymousUnion()
        {
            // Pack is read per struct, so Packed and Later each carry the packing in force at
            // their definition.
            IStruct packed = _root.Members.Structs.Single(s => s.Name == "Packed");
            Assert.Equal(1, packed.Pack);
            Assert.Equal(8, _root.Members.Structs.Single(s => s.Name == "Later").Pack);

            var members = packed.Members.Variables;
            // ArrayDimensions holds one entry per dimension in declaration order, so a
            // two-dimensional member gives two numbers.
            Assert.Equal(new[] { 3, 2 }, members.Single(v => v.Name == "values").ArrayDimensions);
            Assert.Equal(3, members.Single(v => v.Name == "flags").Bitfield);
            IUnion union = packed.Members.Unions.Single();
            Assert.Equal("asInt,asFloat", Names(union.Members.Variables));
            // The anonymous union is also reachable through a member variable named like the
            // union, whose type resolves to the same union object.
            Assert.Same(union, members.Single(v => v.Name == union.Name).Type.Definition);
            IVariable next = members.Single(v => v.Name == "next");
            Assert.Equal("*", next.PointersAndReferences);
            // A pointer member whose type is its own struct resolves to that struct, with the
            // pointer kept as "*" text.
            Assert.Equal(packed, next.Type.Definition);

            ITypedef pointer = _root.Members.Typedefs.Single(t => t.Name == "PPacked");
            Assert.Equal("*", pointer.PointersAndReferences);
            Assert.Equal(packed, pointer.Type.Definition);
        }

        [Fact]
        public void Parse_ForwardDeclaredStruct_IsReplacedByItsDefinition()
        {
            // The typedef PLater resolves to the full definition, and the forward declaration
            // leaves no second Later entry behind.
            IStruct later = (IStruct) ((ITypedef) _root.FindType("PLater")).Type.Definition;
            Assert.False(later.IsForwardDeclaration);
            Assert.Equal("value", later.Members.Variables.Single().Name);
            Assert.Single(_root.Members.Structs, s => s.Name == "Later");
        }

        [Fact]
        public void Parse_EnumValuesCountOnFromAssignedExpressions()
        {
            IEnum flags = _root.Members.Enums.Single();
            // IntValue holds each member's computed number, while Value keeps the assigned
            // expression as its source text.
            Assert.Equal(new[] { 0, 4, 5, 6 }, flags.Members.Select(value => value.IntValue));
            Assert.Equal("Size * 2", flags.Members[3].Value);
            // The line collection records where each enum member was defined, down to this
            // member's line in the header.
            Assert.Equal(22, _lines.GetDefinitionLineNumber(flags.Members[3]));
        }

        [Fact]
        public void Parse_Typedefs_OfArraysVoidAndFunctionPointers()
        {
            Assert.Equal(new[] { 4 }, ((ITypedef) _root.FindType("Row")).ArrayDimensions);
            Assert.True(((ITypedef) _root.FindType("VOID_T")).IsNoPointerVoidType);
            // VOID_T already stands for void*, so HANDLE_T adds no pointer.
            Assert.Equal(String.Empty, ((ITypedef) _root.FindType("HANDLE_T")).PointersAndReferences);

            // A function pointer typedef's type definition is an IFunction carrying the
            // convention, parameters and return type.
            IFunction callback = (IFunction) ((ITypedef) _root.FindType("Callback")).Type.Definition;
            Assert.Equal(CallingConvention.StdCall, callback.CallingConvention);
            Assert.Equal("code,data", Names(callback.Parameters));
            Assert.Equal("*", callback.Parameters[1].PointersAndReferences);
            Assert.Equal("int", callback.ReturnType.Type.Definition.Name);
        }

        [Fact]
        public void Parse_NamespaceClassesInheritanceAccessConstructorsAndMethods()
        {
            INamespace shapes = _root.FindNamespace("Shapes");
            // Namespaces get recorded line numbers just as types do.
            Assert.Equal(29, _lines.GetDefinitionLineNumber(shapes));
            IClass shape = shapes.Members.Classes.Single(c => c.Name == "Shape");
            IClass circle = shapes.Members.Classes.Single(c => c.Name == "Circle");

            // Constructors and destructors are named __ctor and __dtor and keep their declaration
            // order among the functions.
            Assert.Equal("__ctor,__dtor,Area", Names(shape.Members.Functions));
            Assert.True(shape.Members.Functions[0].IsConstructor);
            Assert.True(shape.Members.Functions[1].IsDestructor);
            Assert.True(shape.Members.Functions[2].IsConst);
            // Access is looked up through the member collection, not stored on the variable
            // itself.
            Assert.Equal(AccessTypes.Protected, shape.Members.GetMemberDefinitionAccessType(shape.Members.Variables.Single()));

            Assert.Same(shape, circle.BaseClasses.Single().Type);
            Assert.Equal(AccessTypes.Public, circle.BaseClasses.Single().Access);
            Assert.Equal(AccessTypes.Private, circle.Members.GetMemberDefinitionAccessType(circle.Members.Variables.Single()));
            // Default argument values are kept as text, not parsed to numbers.
            Assert.Equal("1.0", circle.Members.Functions.Single(f => f.IsConstructor).Parameters.Single().ValueString);
            Assert.True(circle.Members.Functions.Single(f => f.Name == "Radius").IsInline);

            // a one-letter namespace is joined to the type name with "::"
            IStruct box = _root.FindNamespace("N").Members.Structs.Single();
            // ParseFunction resolves N::Box against the model from this parser's earlier Parse
            // call, returning the same struct object.
            Assert.Same(box, _parser.ParseFunction("int __cdecl Open(struct N::Box *)").Parameters.Single().Type.Definition);
        }

        [Fact]
        public void Parse_Functions_CallingConventionsParametersAndReturns()
        {
            Assert.Equal(CallingConvention.Cdecl, _root.FindFunction("Add").CallingConvention);
            IFunction multiply = _root.FindFunction("Multiply");
            Assert.Equal(CallingConvention.StdCall, multiply.CallingConvention);
            // Unnamed parameters receive generated names parameter0, parameter1 and so on.
            Assert.Equal("parameter0,parameter1", Names(multiply.Parameters));
            Assert.Equal("int", multiply.ReturnType.Type.Definition.Name);

            IFunction fill = _root.FindFunction("Fill");
            Assert.Equal(CallingConvention.FastCall, fill.CallingConvention);
            Assert.Equal("2", fill.Parameters[1].ValueString);

            // A function pointer parameter gets a delegate typedef of its own.
            IFunctionParameter filter = _root.FindFunction("Register").Parameters[1];
            // The parameter's type is a typedef whose definition is the function describing the
            // pointer's signature.
            IFunction filterType = (IFunction) ((ITypedef) filter.Type.Definition).Type.Definition;
            Assert.Equal("name", filterType.Parameters.Single().Name);

            // A function pointer return type is reached through a typedef as well, with its own
            // Cdecl convention and double parameter.
            IFunction handler = (IFunction) ((ITypedef) _root.FindFunction("GetHandler").ReturnType.Type.Definition).Type.Definition;
            Assert.Equal(CallingConvention.Cdecl, handler.CallingConvention);
            Assert.Equal("double", handler.Parameters.Single().Type.Definition.Name);

            Assert.Equal("Counter", _root.Members.Variables.Single(v => v.Name == "Counter").Name);
            // Inline functions outside a class are left out.
            Assert.Null(_root.FindFunction("Twice"));
            // Scale is declared twice; one declaration is returned by FindFunction and the other
            // is its single overload.
            Assert.Single(_root.FindFunction("Scale").Overloads);
        }

        [Fact]
        public void ParseFunction_UndecoratedDeclaration_MatchesItsOverload()
        {
            IFunction scale = _root.FindFunction("Scale");
            IFunction parsed = _parser.ParseFunction("int __cdecl Scale(int,class Shapes::Circle *)");

            // FunctionComparer compares signatures, so the int version matches only the overload
            // and the double version only the primary Scale.
            Assert.False(FunctionComparer.AreEqual(scale, parsed));
            Assert.True(FunctionComparer.AreEqual(scale.Overloads.Single(), parsed));
            Assert.True(FunctionComparer.AreEqual(scale, _parser.ParseFunction("double __cdecl Scale(double)")));
        }

        [Theory]
        [InlineData("struct S { int a b; };", "',' expected")]
        [InlineData("enum E { A = , B };", "Expression expected")]
        [InlineData("Unknown x;", "Unknown type")]
        [InlineData("#pragma pack(3)\n", "Invalid packing value")]
        public void Parse_Error_ThrowsParserException(string text, string message)
        {
            string header = Path.Combine(NativeBuild.NewDirectory(), "error.h");
            File.WriteAllText(header, text);
            // A new FileParser reads the snippet, but it reuses the shared line collection.
            ParserException e = Assert.Throws<ParserException>(() => new FileParser().Parse(_lines, header));
            Assert.Contains(message, e.Message);
            Assert.Equal(1, e.LineNumber);
        }
    }
}
