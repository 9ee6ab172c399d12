using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using JaldeBex.General;

namespace JaldeBex.Parser
{
	public partial class FileParser
	{
		/// <summary>
		/// Preprocesses header text with Visual Studio's C++ compiler (cl /E) and parses the result.
		/// </summary>
		/// <param name="fileLineCollection">Takes the preprocessed text and its #line positions.</param>
		/// <param name="text">The header text to preprocess.</param>
		/// <param name="tempFilePath">Where the text is written for the compiler, beside the headers it
		/// includes by relative path; the file is removed afterwards.</param>
		/// <returns>The root namespace of the definitions parsed.</returns>
		/// <remarks>
		/// Preprocessor failures (a missing include, #error) and syntax errors are ParserExceptions
		/// with the original file and line where these are known.
		/// </remarks>
		public unsafe IRootNamespace PreprocessAndParseLoadedFile(DefinitionFileLineCollection fileLineCollection, string text, string tempFilePath)
		{
			PerformanceTimer timer = new PerformanceTimer();
			string preprocessedText;
			File.WriteAllText(tempFilePath, text);
			try
			{
				preprocessedText = Preprocess(tempFilePath);
			}
			finally
			{
				File.Delete(tempFilePath);
			}
			if (mProgress != null)
				mProgress.OnTiming("Preprocess", timer.Seconds);

			if (!String.IsNullOrEmpty(mOutputPreprocessorFile))
				File.WriteAllText(mOutputPreprocessorFile, preprocessedText);

			timer = new PerformanceTimer();
			CppParser.ParserMemory memory = fileLineCollection.Load(preprocessedText);
			IRootNamespace rootNamespace;
			try
			{
				ElementLoader.LoadRoot(CppParser.HeaderParser.Parse(memory), mTypeBuilder);
				rootNamespace = (IRootNamespace)mTypeBuilder.FindNamespace(new TypeName("::", String.Empty));
				ElementLoader.PostProcessForwardDeclares(rootNamespace.Members, mTypeBuilder);
			}
			catch (ParserException e)
			{
				throw fileLineCollection.GetFileLineException(e);
			}
			if (mProgress != null)
				mProgress.OnTiming("Parse", timer.Seconds);
			return rootNamespace;
		}

		/// <summary>
		/// Parses one function declaration, such as an undecorated export name, against the types
		/// of the files parsed so far.
		/// </summary>
		/// <param name="declaration">The declaration, e.g. "int __cdecl Sum(int,int)".</param>
		/// <returns>The function, for comparison with the overloads parsed from the headers.</returns>
		public unsafe IFunction ParseFunction(string declaration)
		{
			using (CppParser.ParserMemory memory = new CppParser.ParserMemory(declaration))
			{
				return ElementLoader.LoadFunction(CppParser.HeaderParser.ParseFunctionDeclaration(memory), mTypeBuilder, AccessTypes.Public);
			}
		}

		/// <summary>
		/// Runs "cl.exe /nologo /E /d1PP" of the newest Visual Studio found, with an /I for each include
		/// folder, and returns what it writes.
		/// </summary>
		private string Preprocess(string filePath)
		{
			InstalledVisualStudioCollection visualStudios = InstalledVisualStudioCollection.Instance;
			string includeDirectory = visualStudios.GetIncludeDirectory(visualStudios.LatestVersion);
			if (String.IsNullOrEmpty(includeDirectory))
				throw new ParserException("Cannot find visual studio C++ compiler", 0, string.Empty);
			string compilerPath = Path.Combine(Path.Combine(Path.GetDirectoryName(includeDirectory), "bin"), "cl.exe");

			// /d1PP keeps the #define lines in the /E output, so the header's macros become constants.
			StringBuilder arguments = new StringBuilder("/nologo /E /d1PP");
			foreach (string includePath in mAdditionalIncludeDirectories)
			{
				// A trailing backslash would escape the closing quote.
				arguments.AppendFormat(" /I\"{0}\"", FilePathValidator.RemoveLastBackslashIfExists(includePath));
			}
			arguments.AppendFormat(" \"{0}\"", filePath);

			ProcessStartInfo startInfo = new ProcessStartInfo(compilerPath, arguments.ToString());
			startInfo.UseShellExecute = false;
			startInfo.CreateNoWindow = true;
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;
			using (Process process = Process.Start(startInfo))
			{
				Task<string> errors = process.StandardError.ReadToEndAsync();
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw GetPreprocessorException(errors.Result, output);
				return output;
			}
		}

		/// <summary>
		/// The first error the preprocessor reported, in cl's "file(line) : ... error ..." form,
		/// with its file and line; else the first line of its messages.
		/// </summary>
		private static ParserException GetPreprocessorException(string errors, string output)
		{
			Regex errorLine = new Regex(@"^(?<file>.+?)\((?<line>\d+)\)\s*:\s*(?<message>.*\berror\b.*?)\r?$", RegexOptions.Multiline);
			foreach (string messages in new string[] { errors, output })
			{
				Match match = errorLine.Match(messages);
				if (match.Success)
					return new ParserException(match.Groups["message"].Value, long.Parse(match.Groups["line"].Value), match.Groups["file"].Value);
			}
			string message = errors.Trim();
			int lineEnd = message.IndexOf('\n');
			if (lineEnd >= 0)
				message = message.Substring(0, lineEnd).Trim();
			return new ParserException(String.Format("Preprocessing failed : {0}", message), 0, string.Empty);
		}
	}
}
