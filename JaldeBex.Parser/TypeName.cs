/*
 * A namespace and a name, plus a full name combined on first use; that full name is the key in
 * TypeBuilder's maps. The constructors prefix the namespace with :: unless it is already rooted. A
 * name that is already rooted leaves the namespace null. GetInParentNamespace yields the next
 * candidate for TypeBuilder's outward lookups and returns null once the root is reached.
 */
using System;

namespace JaldeBex.Parser
{
  internal class TypeName
  {
    private string mNamespaceName;
    private string mTypeName;
    private string mFullName;

    public string Namespace
    {
      get
      {
        return this.mNamespaceName;
      }
    }

    public string Name
    {
      get
      {
        return this.mTypeName;
      }
    }

    public string FullName
    {
      get
      {
        // Combined once and cached.
        if (this.mFullName == null)
          this.mFullName = NamespaceNavigator.Combine(this.mNamespaceName, this.mTypeName);
        return this.mFullName;
      }
    }

    public TypeName(IDefinition parent, string typeName)
    {
      this.mTypeName = typeName;
      // A rooted name is already complete, so the namespace stays null.
      if (NamespaceNavigator.IsRooted(typeName))
        return;
      string namespaceOfDefinition = NamespaceNavigator.GetNamespaceOfDefinition(parent);
      this.mNamespaceName = namespaceOfDefinition;
      if (NamespaceNavigator.IsRooted(namespaceOfDefinition))
        return;
      this.mNamespaceName = string.Format("::{0}", this.mNamespaceName);
    }

    public TypeName(string namespaceName, string typeName)
    {
      this.mTypeName = typeName;
      if (NamespaceNavigator.IsRooted(typeName))
        return;
      this.mNamespaceName = namespaceName;
      if (NamespaceNavigator.IsRooted(namespaceName))
        return;
      this.mNamespaceName = string.Format("::{0}", this.mNamespaceName);
    }

    public TypeName GetInParentNamespace()
    {
      // Ends the outward walk: a null or empty namespace, or the two-character root ::, has no
      // parent.
      if (string.IsNullOrEmpty(this.mNamespaceName))
        return null;
      if (this.mNamespaceName.Length == 2 && NamespaceNavigator.IsRooted(this.mNamespaceName))
        return null;
      else
        return new TypeName(NamespaceNavigator.Parent(this.mNamespaceName), this.mTypeName);
    }

    public override int GetHashCode()
    {
      // Hashes the combined full name.
      return this.FullName.GetHashCode();
    }

    /// <summary>
    /// Compares namespace and name with ordinal string equality; anything that is not a TypeName,
    /// null included, throws ArgumentException instead of returning false.
    /// </summary>
    public override bool Equals(object other)
    {
      TypeName typeName = other as TypeName;
      if (typeName == null)
        throw new ArgumentException("Invalid type for equals", "other");
      bool isEqual;
      if (this.mNamespaceName == typeName.mNamespaceName)
        isEqual = this.mTypeName == typeName.mTypeName;
      else
        isEqual = false;
      return isEqual;
    }

    public override string ToString()
    {
      return this.FullName;
    }

    private void ValidateNamespaceName()
    {
      if (!NamespaceNavigator.IsRooted(this.mNamespaceName))
        this.mNamespaceName = string.Format("::{0}", this.mNamespaceName);
    }
  }
}
