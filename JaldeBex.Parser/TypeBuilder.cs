/*
 * Central registry for a parse: maps full names to type definitions, functions, namespaces and
 * integer constants. A lookup walks outward from the name's namespace to the root, then retries
 * with each namespace from a using directive, and finally checks types brought in by using
 * declarations. ScopeStart and ScopeEnd push and pop the using lists and are meant to be called in
 * pairs. Adding a type whose name is already taken either completes a pending forward declaration
 * or is rejected as a duplicate. The builder also hands out generated names for unnamed types and
 * delegates, and owns the current packing state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace JaldeBex.Parser
{
  internal class TypeBuilder
  {
    /// <summary>
    /// Type definitions keyed by their full rooted name.
    /// </summary>
    private Dictionary<string, IDefinition> mMapNameToDefinition;
    private Dictionary<string, Namespace> mMapNameToNamespace;
    /// <summary>
    /// Integer constants keyed by full name; a name may be added again only with the same value.
    /// </summary>
    private Dictionary<string, int> mMapSymbolToValue;
    private Dictionary<string, IDefinition> mMapNameToFunction;
    /// <summary>
    /// Counters for generated names; they only grow, so each generated name is unique within one
    /// builder.
    /// </summary>
    private int mTypeNameCount;
    private int mDelegateCount;
    private PackHandler mPackHandler;
    /// <summary>
    /// Stack of using-namespace lists, one level per open scope; index 0 is the outermost level,
    /// created by the constructor.
    /// </summary>
    private List<List<string>> mAdditionalNamespaces;
    /// <summary>
    /// Parallel stack of types brought in by using declarations, keyed by bare name, one dictionary
    /// per open scope.
    /// </summary>
    private List<Dictionary<string, IDefinition>> mAdditionalTypes;

    public PackHandler Packing
    {
      get
      {
        return this.mPackHandler;
      }
    }

    public TypeBuilder()
    {
      this.mMapNameToDefinition = new Dictionary<string, IDefinition>();
      this.mMapNameToFunction = new Dictionary<string, IDefinition>();
      this.mMapNameToNamespace = new Dictionary<string, Namespace>();
      this.mMapSymbolToValue = new Dictionary<string, int>();
      this.mAdditionalNamespaces = new List<List<string>>();
      // Seeds the outermost level, so usings can be recorded before any ScopeStart.
      this.mAdditionalNamespaces.Add(new List<string>());
      this.mAdditionalTypes = new List<Dictionary<string, IDefinition>>();
      this.mAdditionalTypes.Add(new Dictionary<string, IDefinition>());
      this.mPackHandler = new PackHandler(ParserConstants.DefaultPackingSize);
    }

    /// <summary>
    /// Returns true only when a new entry is stored. Suppose the name exists, the new definition is
    /// forward-declarable and the stored one is still a forward declaration. Then the stored object
    /// absorbs the new one through ReplaceDefinition, stays in the map, and false is returned. Any
    /// other clash returns false when noCheckDuplicates is set and throws otherwise; for example, a
    /// forward declaration that comes after the full definition counts as a clash.
    /// </summary>
    private bool AddType(Dictionary<string, IDefinition> map, TypeName typeName, IDefinition definition, bool noCheckDuplicates)
    {
      string fullName = typeName.FullName;
      if (map.ContainsKey(fullName))
      {
        if (!(definition is IForwardDeclarable))
        {
          if (noCheckDuplicates)
            return false;
          else
            throw new ParserException(string.Format("Type is multiply defined : {0}", fullName), definition.DefinitionStartPointer);
        }
        else
        {
          IForwardDeclarable forwardDeclarable = map[fullName] as IForwardDeclarable;
          if (forwardDeclarable != null && forwardDeclarable.IsForwardDeclaration)
          {
            forwardDeclarable.ReplaceDefinition(definition);
            return false;
          }
          else if (noCheckDuplicates)
            return false;
          else
            throw new ParserException(string.Format("Type is multiply defined : {0}", fullName), definition.DefinitionStartPointer);
        }
      }
      else
      {
        map.Add(typeName.FullName, definition);
        return true;
      }
    }

    public bool AddType(TypeName typeName, IDefinition definition, bool noCheckDuplicates)
    {
      return this.AddType(this.mMapNameToDefinition, typeName, definition, noCheckDuplicates);
    }

    public bool AddType(TypeName typeName, IDefinition definition)
    {
      return this.AddType(this.mMapNameToDefinition, typeName, definition, false);
    }

    /// <summary>
    /// String lookup: the name is rooted with RootName and tried as given, without walking to
    /// parent namespaces. On a miss, it is combined with each using namespace, from the outermost
    /// level inward. Types from using declarations are then checked under the same rooted name.
    /// </summary>
    private IDefinition FindType(Dictionary<string, IDefinition> map, string typeName)
    {
      IDefinition definition = null;
      typeName = NamespaceNavigator.RootName(typeName);
      if (!map.TryGetValue(typeName, out definition))
      {
        using (List<List<string>>.Enumerator enumerator = this.mAdditionalNamespaces.GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            using (List<string>.Enumerator enumerator2 = enumerator.Current.GetEnumerator())
            {
              while (enumerator2.MoveNext())
              {
                string fullTypeName = NamespaceNavigator.Combine(enumerator2.Current, typeName);
                if (map.TryGetValue(fullTypeName, out definition))
                  return definition;
              }
            }
          }
        }
        using (List<Dictionary<string, IDefinition>>.Enumerator enumerator = this.mAdditionalTypes.GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            if (enumerator.Current.TryGetValue(typeName, out definition))
              return definition;
          }
        }
      }
      return definition;
    }

    /// <summary>
    /// TypeName lookup: first walks outward from the name's namespace. On a miss, each using
    /// namespace is combined with the name, and the walk is repeated from the same namespace. Last,
    /// types from using declarations are checked by the bare Name. The first hit wins.
    /// </summary>
    private IDefinition FindType(Dictionary<string, IDefinition> map, TypeName typeName, bool replaceTypedefsInScope)
    {
      IDefinition definition = this.FindTypeInternal(map, typeName, replaceTypedefsInScope);
      if (definition == null)
      {
        using (List<List<string>>.Enumerator enumerator = this.mAdditionalNamespaces.GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            using (List<string>.Enumerator enumerator2 = enumerator.Current.GetEnumerator())
            {
              while (enumerator2.MoveNext())
              {
                string additionalNamespaceName = enumerator2.Current;
                TypeName combinedTypeName = new TypeName(typeName.Namespace, NamespaceNavigator.Combine(additionalNamespaceName, typeName.Name));
                definition = this.FindTypeInternal(map, combinedTypeName, replaceTypedefsInScope);
                if (definition != null)
                  return definition;
              }
            }
          }
        }
        using (List<Dictionary<string, IDefinition>>.Enumerator enumerator = this.mAdditionalTypes.GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            if (enumerator.Current.TryGetValue(typeName.Name, out definition))
              return definition;
          }
        }
      }
      return definition;
    }

    public IDefinition FindType(string typeName)
    {
      return this.FindType(this.mMapNameToDefinition, typeName);
    }

    public IDefinition FindType(TypeName typeName, bool replaceTypedefsInScope)
    {
      return this.FindType(this.mMapNameToDefinition, typeName, replaceTypedefsInScope);
    }

    public IDefinition FindType(TypeName typeName)
    {
      return this.FindType(this.mMapNameToDefinition, typeName, false);
    }

    /// <summary>
    /// Functions live in their own map, so a function and a type can share a name; an entry that is
    /// not an IFunction comes back as null.
    /// </summary>
    public IFunction FindFunction(TypeName typeName)
    {
      return this.FindType(this.mMapNameToFunction, typeName, false) as IFunction;
    }

    public IFunction FindFunction(string function)
    {
      return this.FindType(this.mMapNameToFunction, function) as IFunction;
    }

    public Namespace FindNamespace(TypeName typeName)
    {
      Namespace @namespace = null;
      this.mMapNameToNamespace.TryGetValue(typeName.FullName, out @namespace);
      return @namespace;
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException if a namespace with the same full name is added
    /// twice.
    /// </summary>
    public void AddNamespace(TypeName typeName, Namespace instance)
    {
      this.mMapNameToNamespace.Add(typeName.FullName, instance);
    }

    /// <summary>
    /// A null or empty name becomes UnnamedType__1, UnnamedType__2 and so on, in call order; a
    /// non-empty name is returned unchanged.
    /// </summary>
    public string GetTypeName(string name)
    {
      if (!string.IsNullOrEmpty(name))
        return name;
      return string.Format("UnnamedType__{0}", ++this.mTypeNameCount);
    }

    /// <summary>
    /// With no variable name the result is __Delegate1, __Delegate2 and so on. Otherwise _Delegate
    /// is appended, so Callback gives Callback_Delegate, and X_Delegate gives X_Delegate_Delegate.
    /// </summary>
    public string GetNewDelegateName(string variableName)
    {
      if (string.IsNullOrEmpty(variableName))
      {
        return string.Format("__Delegate{0}", ++this.mDelegateCount);
      }
      else
      {
        string suffix = "_Delegate";
        if (variableName.Length > suffix.Length && variableName.Substring(variableName.Length - suffix.Length) == suffix)
          Debug.WriteLine("");
        return string.Format("{0}_Delegate", variableName);
      }
    }

    /// <summary>
    /// Tries the full name, then the same name in each parent namespace up to the root; if nothing
    /// matches, returns an int? without a value.
    /// </summary>
    public int? FindSymbolValue(TypeName typeName)
    {
      while (typeName != null)
      {
        int value;
        if (this.mMapSymbolToValue.TryGetValue(typeName.FullName, out value))
          return new int?(value);
        typeName = typeName.GetInParentNamespace();
      }
      return new int?();
    }

    /// <summary>
    /// Re-adding an existing constant is accepted only when the value matches. A different value
    /// throws, reporting both values at the given definition's start.
    /// </summary>
    public void AddSymbolValue(TypeName typeName, int value, IDefinition definition)
    {
      int existingValue = 0;
      if (this.mMapSymbolToValue.TryGetValue(typeName.FullName, out existingValue))
      {
        if (value != existingValue)
          throw new ParserException(string.Format("Duplicate constant variable with different value : {0} ({1} != {2})", typeName.FullName, value, existingValue), definition.DefinitionStartPointer);
      }
      else
        this.mMapSymbolToValue.Add(typeName.FullName, value);
    }

    /// <summary>
    /// Opens a nested level for usings; usings recorded after this call stop applying when the
    /// matching ScopeEnd pops the level.
    /// </summary>
    public void ScopeStart()
    {
      this.mAdditionalNamespaces.Add(new List<string>());
      this.mAdditionalTypes.Add(new Dictionary<string, IDefinition>());
    }

    public void AddUsingNamespace(string name)
    {
      // Usings always go to the innermost open level.
      List<string> additionalNamespaces = this.mAdditionalNamespaces[this.mAdditionalNamespaces.Count - 1];
      additionalNamespaces.Add(name);
    }

    public void AddUsingTypeName(IDefinition definition)
    {
      // Keyed by the bare Name; Dictionary.Add throws if the same name is already using-declared
      // at this level.
      this.mAdditionalTypes[this.mAdditionalTypes.Count - 1].Add(definition.Name, definition);
    }

    public void ScopeEnd()
    {
      // Pops one level from each stack, skipping any stack that is already empty.
      if (this.mAdditionalNamespaces.Count > 0)
        this.mAdditionalNamespaces.RemoveAt(this.mAdditionalNamespaces.Count - 1);
      if (this.mAdditionalTypes.Count <= 0)
        return;
      this.mAdditionalTypes.RemoveAt(this.mAdditionalTypes.Count - 1);
    }

    public bool AddFunction(TypeName typeName, IFunction function)
    {
      return this.AddType(this.mMapNameToFunction, typeName, function, false);
    }

    /// <summary>
    /// Tries the full name, then the same name in each parent namespace up to the root. If that
    /// misses and replaceTypedefsInScope is set, the name is rebuilt with its typedefs resolved,
    /// and the same outward walk runs again.
    /// </summary>
    private IDefinition FindTypeInternal(Dictionary<string, IDefinition> map, TypeName typeName, bool replaceTypedefsInScope)
    {
      IDefinition definition = null;
      TypeName searchName = typeName;
      if (typeName != null)
      {
        while (!map.TryGetValue(searchName.FullName, out definition))
        {
          searchName = searchName.GetInParentNamespace();
          if (searchName == null)
            break;
        }
      }
      if (definition == null && replaceTypedefsInScope)
      {
        TypeName resolvedName = new TypeName(typeName.Namespace, this.GetNameReplacingTypedefs(map, typeName));
        if (resolvedName != null)
        {
          while (!map.TryGetValue(resolvedName.FullName, out definition))
          {
            resolvedName = resolvedName.GetInParentNamespace();
            if (resolvedName == null)
              break;
          }
        }
      }
      return definition;
    }

    /// <summary>
    /// Splits a qualified name on :: and rebuilds it from the root, one segment at a time. If a
    /// segment, looked up outward from the prefix built so far, is a typedef, the typedef chain is
    /// followed to its final non-typedef definition. The prefix then becomes that definition's
    /// namespace combined with its name. For example, with typedef T for a struct S, T::Inner
    /// becomes S's full path followed by ::Inner.
    /// </summary>
    private string GetNameReplacingTypedefs(Dictionary<string, IDefinition> map, TypeName typeName)
    {
      string[] parts = typeName.Name.Split(new string[1]
      {
        "::"
      }, StringSplitOptions.None);
      string resolvedName = "::";
      for (int index = 0; index < parts.Length; ++index)
      {
        string part = parts[index].Trim();
        ITypedef typedef = this.FindTypeInternal(map, new TypeName(resolvedName, part), false) as ITypedef;
        if (typedef != null)
        {
          ITypedef chainedTypedef = typedef;
          IDefinition definition;
          do
          {
            definition = chainedTypedef.Type.Definition;
            chainedTypedef = definition as ITypedef;
          }
          while (chainedTypedef != null);
          resolvedName = NamespaceNavigator.Combine(NamespaceNavigator.GetNamespaceOfDefinition(definition.Parent), definition.Name);
        }
        else
        {
          // Adds a separator unless the prefix already ends with :: (as the initial root does) or
          // the segment begins with one, so no doubled separators appear.
          if (!part.StartsWith("::") && !resolvedName.EndsWith("::"))
            resolvedName = resolvedName + "::";
          resolvedName = resolvedName + part;
        }
      }
      return resolvedName;
    }
  }
}
