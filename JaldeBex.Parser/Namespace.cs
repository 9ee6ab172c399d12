/*
 * Namespace owns one Scope, created with the namespace itself as its argument. It returns that
 * same object through Members as IScope and through InnerScope as the concrete Scope.
 */
namespace JaldeBex.Parser
{
using System;


internal class Namespace : Definition, INamespace
{
	public Namespace(IDefinition parent, string name, IntPtr definitionStart) : base(parent, name, definitionStart)
	{
		mScope = new Scope(this);
	}

	virtual public IScope Members { get { return mScope; } }

	public Scope InnerScope { get { return mScope; } }

	public override void SwitchOnType(ISwitchOnType callback)
	{
		callback.OnNamespace(this);
	}
	

	private Scope mScope;
}
	
}
