/*
 * Defines the base for parsed declarations and the class, struct and interface kinds built on it.
 * A Definition's identity is a private hash object rather than the instance itself: Equals and
 * GetHashCode both use it. ReplaceDefinition copies a full definition's hash object into a forward
 * declaration, so the two then compare equal. SwitchOnType hands each concrete kind to the
 * matching ISwitchOnType callback.
 */
using System;
using System.Collections.Generic;

namespace JaldeBex.Parser
{
  internal abstract class Definition : IDefinition
  {
    private IDefinition mParent;
    private string mName;
    /// <summary>
    /// Identity token: a fresh object per instance unless replaced through the protected HashObject
    /// setter.
    /// </summary>
    private object mHashObject;
    /// <summary>
    /// Position in the parsed source where this declaration starts; TypeBuilder passes it to
    /// ParserException when reporting clashes.
    /// </summary>
    private IntPtr mDefinitionStart;

    public virtual IDefinition Parent
    {
      get
      {
        return this.mParent;
      }
    }

    public virtual string Name
    {
      get
      {
        return this.mName;
      }
    }

    public object HashObject
    {
      get
      {
        return this.mHashObject;
      }
      protected set
      {
        this.mHashObject = value;
      }
    }

    public virtual IntPtr DefinitionStartPointer
    {
      get
      {
        return this.mDefinitionStart;
      }
    }

    public Definition(IDefinition parent, string name, IntPtr definitionStart)
    {
      this.mParent = parent;
      this.mName = name;
      this.mHashObject = new object();
      this.mDefinitionStart = definitionStart;
    }

    /// <summary>
    /// Allows the parent to change after construction; ReplaceDefinition uses it to adopt the full
    /// definition's parent.
    /// </summary>
    public void SetParent(IDefinition parent)
    {
      this.mParent = parent;
    }

    /// <summary>
    /// Hashes the identity token rather than any field, so the hash stays consistent with Equals
    /// even after ReplaceDefinition.
    /// </summary>
    public override int GetHashCode()
    {
      return this.mHashObject.GetHashCode();
    }

    /// <summary>
    /// Two definitions are equal only when they hold the same hash object; names and parents are
    /// not compared, and anything that is not a Definition is unequal.
    /// </summary>
    public override bool Equals(object obj)
    {
      Definition definition = obj as Definition;
      if (definition == null)
        return false;
      object hashObject = definition.mHashObject;
      return object.ReferenceEquals(this.mHashObject, hashObject);
    }

    /// <summary>
    /// Visitor dispatch: each concrete subclass calls the ISwitchOnType method for its own kind.
    /// </summary>
    public abstract void SwitchOnType(ISwitchOnType callback);
  }
  /// <summary>
  /// Shared shape of classes, structs and interfaces: an ordered base-class list, a member scope,
  /// and forward-declaration and template flags.
  /// </summary>
  internal abstract class ClassStructBase : Definition, IClassStructBase
  {
    private List<IInheritedType> mBaseClasses;
    private Scope mMembers;
    private bool mIsForwardDeclaration;
    private bool mIsTemplated;

    public virtual IList<IInheritedType> BaseClasses
    {
      get
      {
        // A read-only view over the live list, so bases added later through AddBaseClass still
        // show through it, but callers cannot add to it.
        return this.mBaseClasses.AsReadOnly();
      }
    }

    public virtual IScope Members
    {
      get
      {
        return this.mMembers;
      }
    }

    public virtual bool IsForwardDeclaration
    {
      get
      {
        return this.mIsForwardDeclaration;
      }
    }

    public virtual bool IsTemplated
    {
      get
      {
        return this.mIsTemplated;
      }
    }

    public ClassStructBase(IDefinition parent, string name, bool isForwardDeclaration, bool isTemplated, IntPtr definitionStart)
      : base(parent, name, definitionStart)
    {
      this.mBaseClasses = new List<IInheritedType>();
      this.mMembers = new Scope(this);
      this.mIsForwardDeclaration = isForwardDeclaration;
      this.mIsTemplated = isTemplated;
    }

    public void AddBaseClass(IClassStructBase baseClass, AccessTypes access)
    {
      this.mBaseClasses.Add(new InheritedType(baseClass, access));
    }

    public Scope GetScope()
    {
      return this.mMembers;
    }

    /// <summary>
    /// Completes a forward declaration in place. The base-class list and member scope are shared by
    /// reference with the other definition. The hash object is taken over so Equals treats both as
    /// one, and the parent moves as well. Anything that is not a ClassStructBase throws a
    /// ParserException at the other definition's start.
    /// </summary>
    public virtual void ReplaceDefinition(IDefinition definition)
    {
      ClassStructBase classStructBase = definition as ClassStructBase;
      if (classStructBase == null)
        throw new ParserException("Forward declare type mismatch", definition.DefinitionStartPointer);
      this.mBaseClasses = classStructBase.mBaseClasses;
      this.mMembers = classStructBase.mMembers;
      this.mIsForwardDeclaration = classStructBase.mIsForwardDeclaration;
      this.HashObject = classStructBase.HashObject;
      this.mIsTemplated = classStructBase.IsTemplated;
      this.SetParent(definition.Parent);
    }
  }
  internal class Class : ClassStructBase, IClass
  {
    /// <summary>
    /// Packing value fixed at construction and exposed through Pack.
    /// </summary>
    private int mPacking;

    public virtual int Pack
    {
      get
      {
        return this.mPacking;
      }
    }

    public Class(IDefinition parent, string name, bool isForwardDeclaration, bool isTemplated, int packing, IntPtr definitionStart)
      : base(parent, name, isForwardDeclaration, isTemplated, definitionStart)
    {
      this.mPacking = packing;
    }

    public override void SwitchOnType(ISwitchOnType callback)
    {
      callback.OnClass(this);
    }
  }
  internal class Struct : ClassStructBase, IStruct
  {
    /// <summary>
    /// Packing value fixed at construction and exposed through Pack.
    /// </summary>
    private int mPacking;

    public virtual int Pack
    {
      get
      {
        return this.mPacking;
      }
    }

    public Struct(IDefinition parent, string name, bool isForwardDeclaration, bool isTemplated, int packing, IntPtr definitionStart)
      : base(parent, name, isForwardDeclaration, isTemplated, definitionStart)
    {
      this.mPacking = packing;
    }

    public override void SwitchOnType(ISwitchOnType callback)
    {
      callback.OnStruct(this);
    }
  }
  internal class Interface : ClassStructBase, IInterface
  {
    public Interface(IDefinition parent, string name, bool isForwardDeclaration, bool isTemplated, IntPtr definitionStart)
      : base(parent, name, isForwardDeclaration, isTemplated, definitionStart)
    {
    }

    public override void SwitchOnType(ISwitchOnType callback)
    {
      callback.OnInterface(this);
    }
  }
}
