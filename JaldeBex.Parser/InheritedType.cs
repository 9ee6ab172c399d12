/*
 * Pairs a base class, struct or interface with the access level it is inherited with;
 * ClassStructBase.AddBaseClass creates one for each call, in call order.
 */
using System;

namespace JaldeBex.Parser
{
  internal class InheritedType : IInheritedType
  {
    private IClassStructBase mType;
    private AccessTypes mAccess;

    public virtual IClassStructBase Type
    {
      get
      {
        return this.mType;
      }
    }

    public virtual AccessTypes Access
    {
      get
      {
        return this.mAccess;
      }
    }

    public InheritedType(IClassStructBase @base, AccessTypes access)
    {
      this.mType = @base;
      this.mAccess = access;
    }
  }
}
