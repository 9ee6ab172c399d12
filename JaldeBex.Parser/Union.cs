/*
 * Union holds a union's members in its own Scope, along with its packing, templated and
 * forward-declaration flags. ReplaceDefinition lets this object take over another union's member
 * scope, forward-declaration flag, hash object and parent. Its own Pack and IsTemplated stay as
 * they were.
 */
namespace JaldeBex.Parser
{
using System;

internal class Union : Definition, IUnion
{
	public Union(IDefinition parent, string name, bool isForwardDeclaration, bool isTemplated, int packing, IntPtr definitionStart) : base(parent, name, definitionStart)
	{
		mIsForwardDeclaration = isForwardDeclaration;
		mMembers = new Scope(this);
		mIsTemplated = isTemplated;
		mPacking = packing;
	}

	virtual public IScope Members { get { return mMembers; } }
	virtual public bool IsForwardDeclaration { get { return mIsForwardDeclaration; } }
	virtual public bool IsTemplated { get { return mIsTemplated; } }
    virtual public int Pack { get { return mPacking; } }

    virtual public void ReplaceDefinition(IDefinition definition)
	{
		// The argument must be a Union; any other definition makes the cast throw.
		Union original = (Union) definition;
		// The same Scope object is shared, not copied, so both unions see the same members
		// afterwards.
		mMembers = original.mMembers;
		mIsForwardDeclaration = original.IsForwardDeclaration;
		HashObject = original.HashObject;
		SetParent(definition.Parent);
	}

	public override void SwitchOnType(ISwitchOnType callback)
	{
		callback.OnUnion(this);
	}

	public Scope GetScope()
	{
		return mMembers;
	}

	Scope mMembers;
	bool mIsForwardDeclaration;
	bool mIsTemplated;
	int mPacking;
}
	
}
