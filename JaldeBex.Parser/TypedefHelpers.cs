/*
 * GetBaseDefinitionOfTypedef follows one typedef after another to the first definition that is not
 * a typedef: typedef A of typedef B of struct S gives S, and null gives null.
 */
using System;

namespace JaldeBex.Parser
{
   internal static class TypedefHelpers
   {
		static public IDefinition GetBaseDefinitionOfTypedef(ITypedef definition)
		{
            IDefinition result = definition;
			ITypedef t = definition;
			if (definition != null)
            {
				while(t != null)
                {
					result = t.Type.Definition;
                    t = result as ITypedef;
                }
            }
            return result;
		}
	}
}
