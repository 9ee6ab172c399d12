/*
 * RootNamespace is the unnamed, parentless top of the definition tree. Function and type lookups
 * pass straight to the TypeBuilder given at construction. Namespace lookup walks the nested
 * namespaces one name part at a time, starting from this root.
 */
namespace JaldeBex.Parser
{
using System;

	internal class RootNamespace : Namespace, IRootNamespace
	{
		public RootNamespace(TypeBuilder typeBuilder) : base(null, string.Empty, IntPtr.Zero)
		{
			mTypeBuilder = typeBuilder;
		}

		virtual public IFunction FindFunction(string function)
		{
			return mTypeBuilder.FindFunction(function);
		}

		virtual public IDefinition FindType(string typeName)
		{
			return mTypeBuilder.FindType(typeName);
		}

		private INamespace FindNamespace(INamespace parent, string name)
		{
			foreach(INamespace oneNamespace in parent.Members.Namespaces)
				if (oneNamespace.Name == name)	
					return oneNamespace;
			return null;
		}

		
		virtual public INamespace FindNamespace(string namespaceName)
		{
			// Null, empty and "::" all return the root itself.
			if (string.IsNullOrEmpty(namespaceName) || namespaceName == "::") 
				return this;
			else
			{
				// Rooting makes the first split part always empty, and firstEmpty skips it: "A::B"
				// becomes "::A::B" and splits into "", "A", "B".
				namespaceName = NamespaceNavigator.RootName(namespaceName);
				System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("\\:\\:");
				string[] split = regex.Split(namespaceName);
				INamespace parent = this;
                bool firstEmpty = true;
				foreach(string name in split)
				{
                    if (firstEmpty)
                        firstEmpty = false;
                    else
                    {
                        INamespace next = FindNamespace(parent, name);
                        // One missing part makes the whole lookup return null, not the deepest
                        // namespace found.
                        if (next == null) return null;
                        parent = next;
                    }
				}
				return parent;
			}
		}

		TypeBuilder mTypeBuilder;


	}
}
