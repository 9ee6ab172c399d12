/*
 * Records parameter names in call order and substitutes __paramN for a null or empty name, where N
 * is one plus the number of names recorded so far; the indexer returns the name recorded at a
 * given position.
 */
using System.Collections.Generic;

using JaldeBex.Parser;
using System.Reflection.Emit;

namespace JaldeBex.Export
{
	internal class ParameterNamer
	{
		List<string>	_names;
	
		public ParameterNamer()
		{
			_names = new List<string>();
		}

		public string this[int index] => _names[index];
		
		public string GetParameterName(IFunctionParameter parameter)
		{
			return GetParameterName(parameter.Name);
		}

		public string GetParameterName(string parameterName)
		{
			string name = string.Empty;

			if (string.IsNullOrEmpty(parameterName))
			{
				// Named parameters count too, so an unnamed third parameter after two recorded
				// names becomes __param3.
				name = $"__param{1 + _names.Count}";
			}
			else
			{
				name = parameterName;
			}

			_names.Add(name);

			return name;
		}
	}
}
