/*
 * Collects the member definitions found inside one parent definition and hands each kind out
 * through a read-only view. The Add methods and SetLastAddedDefinitionAccess work as a pair: a
 * member is added, then its access level is set. Because of this, the order of calls decides which
 * member receives a given access level. Access levels are kept in a dictionary apart from the
 * lists, keyed by the definition object itself, so a member's access is found without knowing its
 * kind.
 */
using System.Collections.Generic;

namespace JaldeBex.Parser
{
  /// <summary>
  /// Members are kept in separate lists per kind, and an access level is recorded only for
  /// definitions given one explicitly.
  /// </summary>
  internal class Scope : IScope
  {
    /// <summary>
    /// The owning definition, stored as passed to the constructor and never changed afterwards.
    /// </summary>
    private IDefinition mParent;
    /// <summary>
    /// Stays null until the first Add call, and after that holds whichever item was added last,
    /// whatever its kind.
    /// </summary>
    private IDefinition mLastAddedDefinition;
    private List<IFunction> mFunctions;
    private List<IVariable> mVariables;
    private List<IClass> mClasses;
    private List<IStruct> mStructs;
    private List<IEnum> mEnums;
    private List<IUnion> mUnions;
    private List<IInterface> mInterfaces;
    private List<INamespace> mNamespaces;
    private List<ITypedef> mTypedefs;
    /// <summary>
    /// Written only through SetLastAddedDefinitionAccess, so it holds entries just for members that
    /// were given an access level.
    /// </summary>
    private Dictionary<IDefinition, AccessTypes> mMapDefinitionToAccessType;

    public virtual IDefinition Parent
    {
      get
      {
        return this.mParent;
      }
    }

    /// <summary>
    /// AsReadOnly wraps the live list rather than copying it, so a view taken earlier still shows
    /// members added later, but callers cannot add through it.
    /// </summary>
    public virtual IList<IFunction> Functions
    {
      get
      {
        return this.mFunctions.AsReadOnly();
      }
    }

    public virtual IList<IVariable> Variables
    {
      get
      {
        return this.mVariables.AsReadOnly();
      }
    }

    public virtual IList<IClass> Classes
    {
      get
      {
        return this.mClasses.AsReadOnly();
      }
    }

    public virtual IList<IStruct> Structs
    {
      get
      {
        return this.mStructs.AsReadOnly();
      }
    }

    public virtual IList<IEnum> Enums
    {
      get
      {
        return this.mEnums.AsReadOnly();
      }
    }

    public virtual IList<IUnion> Unions
    {
      get
      {
        return this.mUnions.AsReadOnly();
      }
    }

    public virtual IList<IInterface> Interfaces
    {
      get
      {
        return this.mInterfaces.AsReadOnly();
      }
    }

    public virtual IList<INamespace> Namespaces
    {
      get
      {
        return this.mNamespaces.AsReadOnly();
      }
    }

    public virtual IList<ITypedef> Typedefs
    {
      get
      {
        return this.mTypedefs.AsReadOnly();
      }
    }

    /// <summary>
    /// Every list and the dictionary are created empty here, so the getters and Add methods never
    /// meet a null collection.
    /// </summary>
    public Scope(IDefinition parent)
    {
      this.mParent = parent;
      this.mFunctions = new List<IFunction>();
      this.mVariables = new List<IVariable>();
      this.mClasses = new List<IClass>();
      this.mStructs = new List<IStruct>();
      this.mEnums = new List<IEnum>();
      this.mUnions = new List<IUnion>();
      this.mInterfaces = new List<IInterface>();
      this.mNamespaces = new List<INamespace>();
      this.mTypedefs = new List<ITypedef>();
      this.mMapDefinitionToAccessType = new Dictionary<IDefinition, AccessTypes>();
    }

    public void AddFunction(IFunction item)
    {
      this.mFunctions.Add(item);
      // Every Add method records the item so that a following access specifier can apply to it.
      this.mLastAddedDefinition = item;
    }

    public void AddVariable(IVariable item)
    {
      this.mVariables.Add(item);
      this.mLastAddedDefinition = item;
    }

    public void AddClass(IClass item)
    {
      this.mClasses.Add(item);
      this.mLastAddedDefinition = item;
    }

    public void AddStruct(IStruct item)
    {
      this.mStructs.Add(item);
      this.mLastAddedDefinition = item;
    }

    public void AddEnum(IEnum item)
    {
      this.mEnums.Add(item);
      this.mLastAddedDefinition = item;
    }

    public void AddUnion(IUnion item)
    {
      this.mUnions.Add(item);
      this.mLastAddedDefinition = item;
    }

    public void AddInterface(IInterface item)
    {
      this.mInterfaces.Add(item);
      this.mLastAddedDefinition = item;
    }

    public void AddNamespace(INamespace item)
    {
      this.mNamespaces.Add(item);
      this.mLastAddedDefinition = item;
    }

    public void AddTypedef(ITypedef item)
    {
      this.mTypedefs.Add(item);
      this.mLastAddedDefinition = item;
    }

    /// <summary>
    /// Applies to the most recently added member of any kind, and does nothing before anything has
    /// been added.
    /// </summary>
    public void SetLastAddedDefinitionAccess(AccessTypes accessType)
    {
      // The target is read from the field at call time, so a call made after a further Add applies
      // to that newer member instead.
      IDefinition lastAdded = this.mLastAddedDefinition;
      if (lastAdded == null)
        return;
      // The indexer overwrites any earlier entry instead of throwing on a duplicate key. For
      // example, adding f, then setting Private and then Protected, leaves f at Protected.
      this.mMapDefinitionToAccessType[lastAdded] = accessType;
    }

    public virtual AccessTypes GetMemberDefinitionAccessType(IDefinition definition)
    {
      // Members without a recorded access default to Public, because TryGetValue leaves the preset
      // value untouched when the key is missing.
      AccessTypes accessType = AccessTypes.Public;
      this.mMapDefinitionToAccessType.TryGetValue(definition, out accessType);
      return accessType;
    }
  }
}
