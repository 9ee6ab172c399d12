/*
 * Finds the name of the first variable inside a class, struct or union definition by visiting it
 * with a type switcher. Typedefs are followed to their target, and variables of anonymous type are
 * entered, so the first named field inside a nested anonymous struct can be the result. Other
 * definition kinds yield null.
 */
using System;
using JaldeBex.Parser;

namespace JaldeBex.Export
{
	internal static class UnionFirstVariableNameFinder
	{
		public static string GetFirstVariableName(IDefinition definition)
		{
			FirstVariableNameSwitcher switcher = new FirstVariableNameSwitcher();
			definition.SwitchOnType(switcher);
			return switcher.Name;
		}

		private class FirstVariableNameSwitcher : ISwitchOnType
		{
			private string _name;

			public string Name { get { return _name; } }

			#region ISwitchOnType Members

			public void OnClass(IClassStructBase instance)
			{
				OnScope(instance.Members);
			}

			public void OnEnum(IEnum instance)
			{
			}

			public void OnEnumValue(IEnumValue instance)
			{
			}

			public void OnFunction(IFunction instance)
			{
			}

			public void OnFunctionParameter(IFunctionParameter instance)
			{
			}

			public void OnInterface(IInterface instance)
			{
			}

			public void OnNamespace(INamespace instance)
			{
			}

			public void OnStandardType(IStandardType instance)
			{
			}

			public void OnStruct(IClassStructBase instance)
			{
				OnClass(instance);
			}

			public void OnTypedef(ITypedef instance)
			{
				// Follows the typedef to the definition it names and visits that instead.
				instance.Type.Definition.SwitchOnType(this);
			}

			public void OnUnion(IUnion instance)
			{
				OnScope(instance.Members);
			}

			public void OnVariable(IVariable instance)
			{
				// Keeps only the first non-empty name; later variables in the scope are still
				// visited but do not overwrite it.
				if (string.IsNullOrEmpty(_name))
				{
					_name = instance.Name;
				}
			}

			void OnScope(IScope scope)
			{
				foreach (IVariable variable in scope.Variables)
                {
                    // A variable of anonymous type is not taken by its own name; its type's
                    // members are searched instead.
                    if (VariableType.IsAnonymousTypeVariable(variable))
                        variable.Type.Definition.SwitchOnType(this);
                    else
					    variable.SwitchOnType(this);
				}
			}
			#endregion
		}
	}
}
