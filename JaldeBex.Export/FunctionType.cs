/*
 * Decides whether a parsed native function, or one of its parameters, needs a value conversion at
 * the call boundary. Const references always need one. Standard, enum and pointer types need none.
 * A typedef needs none when it adds pointers or when the end of its typedef chain is one of those
 * types. Any other type needs conversion.
 */
using System;
using JaldeBex.Parser;

namespace JaldeBex.Export
{
	internal static class FunctionType
	{
		public static bool HasParameterNeedingConversion(IFunction function)
		{
			// Stops at the first parameter that needs conversion; a function with no parameters
			// yields false.
			foreach (IFunctionParameter parameter in function.Parameters)
			{
				if (ParameterNeedsConversion(parameter))
					return true;
			}

			return false;
		}

		public static bool ParameterNeedsConversion(IFunctionParameter parameter)
		{
			IVariable parameterVariable = parameter;
			// Checked first, so a const reference to a standard or enum type still counts as
			// needing conversion.
			if (VariableType.IsConst(parameterVariable) && VariableType.IsReference(parameterVariable))
				return true;

			if (VariableType.IsStandardType(parameterVariable))
				return false;

			if (VariableType.IsEnumType(parameterVariable))
				return false;

			if (VariableType.IsPointer(parameterVariable))
				return false;

			if (VariableType.IsTypedefType(parameterVariable))
			{
				ITypedef typedef = parameterVariable.Type.Definition as ITypedef;
				if(VariableType.GetTypedefPointerCount(typedef) > 0)
					return false;

				// Walks the typedef chain to its innermost typedef. For typedef int A and typedef
				// A B, a parameter of type B goes B then A, stops because A's type is int, and A's
				// int type then gives false.
				IVariable lastVariable = null;
				while(typedef != null)
				{
					lastVariable = typedef;
					typedef = lastVariable.Type.Definition as ITypedef;
				}

				if(VariableType.IsStandardType(lastVariable))
					return false;

				if(VariableType.IsEnumType(lastVariable))
					return false;

				if(VariableType.IsPointer(lastVariable))
					return false;
			}

			return true;
		}
	}
}
