using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace JaldeBex.DllImport
{
	/// <summary>
	/// Turns exported symbol names back into the names and declarations of the header. C names
	/// decorated for __stdcall (_Name@8, Name@8) lose the decoration; MSVC-decorated C++ names
	/// ('?...') are undecorated by llvm-undname, run as a process.
	/// </summary>
	public static class FunctionNameUndecorator
	{
		private const string UndecorateProgram = "llvm-undname";

		private static readonly Regex StdcallName = new Regex(@"^_?([A-Za-z_$][A-Za-z0-9_$]*)@[0-9]+$");

		/// <summary>
		/// The qualified function name, e.g. Sum for ?Sum@@YAHHH@Z, Multiply for Multiply@8.
		/// </summary>
		public static string UndecorateToName(string symbol)
		{
			if (IsCppDecorated(symbol))
			{
				string name = Undecorate(symbol, "--no-access-specifier --no-calling-convention --no-member-type --no-return-type --no-variable-type");
				return name == null ? symbol : RemoveParameterList(name);
			}
			return RemoveStdcallDecoration(symbol);
		}

		/// <summary>
		/// The declaration, e.g. "int __cdecl Sum(int, int)" for ?Sum@@YAHHH@Z; a C name gives the
		/// same as UndecorateToName.
		/// </summary>
		public static string UndecorateToDeclaration(string symbol)
		{
			if (IsCppDecorated(symbol))
			{
				string declaration = Undecorate(symbol, "--no-access-specifier --no-member-type");
				return declaration == null ? symbol : declaration;
			}
			return RemoveStdcallDecoration(symbol);
		}

		private static bool IsCppDecorated(string symbol)
		{
			return symbol.StartsWith("?", StringComparison.Ordinal);
		}

		private static string RemoveStdcallDecoration(string symbol)
		{
			Match match = StdcallName.Match(symbol);
			return match.Success ? match.Groups[1].Value : symbol;
		}

		/// <summary>
		/// Returns null when llvm-undname does not take the symbol as a decorated name.
		/// </summary>
		private static string Undecorate(string symbol, string options)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(UndecorateProgram, String.Format("{0} \"{1}\"", options, symbol));
			startInfo.UseShellExecute = false;
			startInfo.CreateNoWindow = true;
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;
			try
			{
				using (Process process = Process.Start(startInfo))
				{
					// Prints the symbol on one line and its undecorated form on the next.
					string[] lines = process.StandardOutput.ReadToEnd().Split('\n');
					process.StandardError.ReadToEnd();
					process.WaitForExit();
					if (process.ExitCode != 0 || lines.Length < 2)
					{
						return null;
					}
					return lines[1].TrimEnd('\r');
				}
			}
			catch (Win32Exception e)
			{
				throw new DllImportException(String.Format("Unable to run {0} to undecorate {1} : {2}", UndecorateProgram, symbol, e.Message), e);
			}
		}

		/// <summary>
		/// Drops the trailing "(parameters)" and anything after it (e.g. const) from a function's
		/// name; a variable's name has none.
		/// </summary>
		private static string RemoveParameterList(string name)
		{
			int depth = 0;
			for (int i = name.LastIndexOf(')'); i >= 0; i--)
			{
				if (name[i] == ')')
				{
					depth++;
				}
				else if (name[i] == '(' && --depth == 0)
				{
					return name.Substring(0, i);
				}
			}
			return name;
		}
	}
}
