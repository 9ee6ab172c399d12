/*
 * NamespaceNavigator works on C++ style names joined by "::", where a leading "::" roots a name at
 * the global namespace. The string helpers combine, shorten and root such names without any
 * lookup. The definition helpers walk Parent links upward to build qualified names or to find the
 * enclosing or topmost namespace. GetTypeName turns a native VariableTypeParser record into a
 * name, qualifying user types and leaving built-in ones at the root.
 */
namespace JaldeBex.Parser
{
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CppParser;

	public static partial class NamespaceNavigator
{
  static public string Combine(string namespaceName, string typeName)
  {
     int start;
     // A rooted typeName is already absolute and is returned as is, so Combine("A", "::T") gives
     // "::T".
     if (typeName.Length >= 2 && typeName[0] == ':' && typeName[1] == ':')
          start = 1;
     else
          start = 0;
     if (start != 0)
          return typeName;
     StringBuilder result = new StringBuilder();
     result.Append(namespaceName);
     // Adds "::" only when the namespace is not empty and does not already end in "::"; "::"
     // with "T" gives "::T", "A::B" with "T" gives "A::B::T", "A" with "T" gives "A::T". An empty
     // namespace gets no separator.
     if (namespaceName.Length >= 1)
     {
          if (namespaceName.Length == 1 || namespaceName[namespaceName.Length - 1] != ':' || namespaceName[namespaceName.Length - 2] != ':')
            result.Append("::");
     }
     result.Append(typeName);
     return result.ToString();
  }

  static public string Parent(string namespaceName)
  {
     // Returns everything before the last "::": "A::B::C" gives "A::B", while "::A" and a name
     // with no "::" both give an empty string.
     int index = namespaceName.LastIndexOf("::");
     if (index < 0) return string.Empty;
     return namespaceName.Substring(0, index);
  }

  static public string GetNamespaceOfDefinition(IDefinition definition)
  {
     List<string> parts = new List<string>();
     // The chain starts with the definition's own name, so a class C in namespace A under the
     // unnamed root collects "C", "A", "".
     while (definition != null)
     {
       parts.Add(definition.Name);
       definition = definition.Parent;
     }
     // An empty part is added when the top name is not empty, so after reversal the first joined
     // part is always the empty root; a null definition leaves just "".
     if (parts.Count == 0 || !string.IsNullOrEmpty(parts[parts.Count - 1])) 
       parts.Add(string.Empty);
     parts.Reverse();
	 return StringHelpers.Join("::", parts);
  }

  static public bool IsRooted(string namespaceName)
  {
	  int index;
	  if (namespaceName.Length >= 2 && namespaceName[0] == ':' && namespaceName[1] == ':')
			index = 1;
		else
			index = 0;
	  return index != 0;
  }

  static public string RootName(string name)
  {
		int index;
		if (name.Length >= 2 && name[0] == ':' && name[1] == ':')
            index = 1;
        else
            index = 0;
		if (index != 0) return name;
		// "A::B" becomes "::A::B"; an empty name becomes "::".
		return String.Format("::{0}", name);
  }

	static public IRootNamespace GetRootNamespace(IDefinition definition)
	{
        // The topmost definition must implement IRootNamespace, or the cast throws
        // InvalidCastException.
        if (definition.Parent != null)
			while(definition.Parent != null)
				definition = definition.Parent;
        return (IRootNamespace)definition;
	}


	static public string GetNestedTypeHierarchy(IDefinition definition)
	{
		List<string> parts = new List<string>();
		if (definition != null)
		{
			// Collects the names below the nearest namespace, outermost first, joined by "_".
			// Inner nested in Outer gives "Outer" then "Inner". A namespace passed in gives no
			// parts.
			while(!(definition is INamespace))
			{
				parts.Add(definition.Name);
				definition = definition.Parent;
				if (definition == null) break;
			}
		}
		parts.Reverse();
		return StringHelpers.Join("_", parts);
	}

	static public INamespace GetParentNamespace(IDefinition definition)
	{
		if (definition != null)
		{
			// A namespace passed in is returned itself; with no namespace above, the result is
			// null.
			while(!(definition is INamespace))
			{
				definition = definition.Parent;
				if (definition == null) break;
			}
		}
		return definition as INamespace;
	}

	static internal unsafe TypeName GetTypeName(IDefinition parent, VariableTypeParser* variableType)
	{
		string name = StringHelpers.GetString(variableType->TypeName);
		// Built-in types are placed at "::"; this overload adds only the "long " prefix, not
		// "unsigned ".
		if (variableType->UserType)
			return new TypeName(NamespaceNavigator.GetNamespaceOfDefinition(parent), GetTypeName(variableType));
		else if (variableType->LongLong)
			return new TypeName("::", string.Format("long {0}", name));
        else
            return new TypeName("::", name);
	}

	static internal unsafe string GetTypeName(VariableTypeParser* variableType)
	{
		string name = StringHelpers.GetString(variableType->TypeName);
		if (variableType->UserType)
			return NamespaceNavigator.Combine(NamespaceNavigator.GetNamespace(variableType->TypeQualifier), name);
		else
		{
			StringBuilder builder = new StringBuilder();
			// Unsigned comes before long, so both flags set with the name "long" give "unsigned
			// long long".
			if (variableType->Unsigned) builder.Append("unsigned ");
			if (variableType->LongLong) builder.Append("long ");
			builder.Append(name);
			return builder.ToString();
		}
	}
  

}
}
