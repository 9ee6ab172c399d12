/*
 * Runs headers from Data/Preprocess through FileParser and checks that definitions keep the file
 * and line they came from after preprocessing. NewParser configures each parse with an include
 * directory and the symbol COUNT. Errors must name the original header and line.
 * OutputPreprocessorFile must keep the preprocessed text with its #line markers, and enum
 * initializers must follow constant expression rules.
 */
using System;
using System.IO;
using System.Linq;
using JaldeBex.Parser;
using JaldeBex.Tests.TestSupport;
using Xunit;

namespace JaldeBex.Tests.Preprocess
{
    /// <summary>
    /// Headers preprocessed through cl.exe (the stand-in under stubs/VisualStudio, found through
    /// VS90COMNTOOLS) and parsed, with positions mapped back to files and lines.
    /// </summary>
    public class PreprocessTests
    {
        private static readonly string Folder = Path.Combine(NativeBuild.DataDirectory, "Preprocess");

        /// <summary>
        /// Each test gets its own parser, so include paths and symbols do not carry over between
        /// parses.
        /// </summary>
        private static FileParser NewParser()
        {
            FileParser parser = new FileParser();
            parser.AddIncludePath(Path.Combine(Folder, "include"));
            // COUNT is substituted during preprocessing; the output-file test finds its value 3 in
            // the text.
            parser.AddSymbol("COUNT", "3");
            return parser;
        }

        [Fact]
        public void Parse_HeaderIncludingAnotherThroughIncludePath_UsesDefineAndMapsLines()
        {
            using (DefinitionFileLineCollection lines = new DefinitionFileLineCollection())
            {
                IRootNamespace root = NewParser().Parse(lines, Path.Combine(Folder, "main.h"));

                IStruct shape = root.Members.Structs.Single(s => s.Name == "Shape");
                // The array dimension is a plain number after preprocessing, not the macro text.
                Assert.Equal(new[] { 6 }, shape.Members.Variables.Single().ArrayDimensions);
                // The struct is defined in the included header, so its path and line point there
                // rather than at main.h.
                Assert.Equal(Path.Combine(Folder, "include", "shapes.h"), lines.GetDefinitionFilePath(shape));
                Assert.Equal(4, lines.GetDefinitionLineNumber(shape));
                // the #define SIZE is a constant too, at its own file and line
                IVariable size = root.Members.Variables.Single(v => v.Name == "SIZE");
                Assert.Equal(6, size.Value);
                Assert.Equal(Path.Combine(Folder, "include", "shapes.h"), lines.GetDefinitionFilePath(size));
                Assert.Equal(2, lines.GetDefinitionLineNumber(size));

                IFunction area = root.FindFunction("Area");
                Assert.Equal(Path.Combine(Folder, "main.h"), lines.GetDefinitionFilePath(area));
                Assert.Equal(3, lines.GetDefinitionLineNumber(area));
                // Parsing is expected to leave no file of this name behind in the data folder.
                Assert.False(File.Exists(Path.Combine(Folder, "__myfile__x_.h")));
            }
        }

        /// <summary>
        /// A syntax error after an include, a preprocessor error and an expression the evaluator
        /// cannot read.
        /// </summary>
        [Theory]
        [InlineData("error.h", "')' expected", 2)]
        [InlineData("missing.h", "absent.h", 2)]
        [InlineData("badconstant.h", "Missing", 3)]
        public void Parse_Error_ReportsHeaderPathAndLine(string header, string message, long line)
        {
            using (DefinitionFileLineCollection lines = new DefinitionFileLineCollection())
            {
                // Each error is reported against the header passed to Parse, with the line inside
                // that header, even when an include comes first.
                ParserException e = Assert.Throws<ParserException>(() => NewParser().Parse(lines, Path.Combine(Folder, header)));
                Assert.Contains(message, e.Message);
                Assert.Equal(Path.Combine(Folder, header), e.FilePath);
                Assert.Equal(line, e.LineNumber);
            }
        }

        [Fact]
        public void Parse_OutputPreprocessorFile_WritesPreprocessedText()
        {
            string output = Path.Combine(NativeBuild.NewDirectory(), "main.i");
            FileParser parser = NewParser();
            // Setting this before Parse makes the parser write the preprocessed text to that path.
            parser.OutputPreprocessorFile = output;
            using (DefinitionFileLineCollection lines = new DefinitionFileLineCollection())
            {
                parser.Parse(lines, Path.Combine(Folder, "main.h"));
            }

            string text = File.ReadAllText(output);
            // The #line marker naming the included header is how positions are mapped back to
            // files.
            Assert.Contains(string.Format("#line 1 \"{0}\"", Path.Combine(Folder, "include", "shapes.h")), text);
            Assert.Contains("3 * 2", text);
        }

        [Fact]
        public void Parse_EnumValues_FollowConstantExpressionRules()
        {
            using (DefinitionFileLineCollection lines = new DefinitionFileLineCollection())
            {
                IEnum values = NewParser().Parse(lines, Path.Combine(Folder, "constants.h")).Members.Enums.Single();
                // The expected numbers come from the initializers in constants.h, in member order.
                Assert.Equal(new[] { 31, 8, 32, -6, 2, 11, 9, 16, 32 }, values.Members.Select(value => value.IntValue));
            }
        }
    }
}
