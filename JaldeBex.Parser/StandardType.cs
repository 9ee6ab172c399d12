/*
 * StandardType represents a built-in type, with its kind looked up by name and no source position.
 */
namespace JaldeBex.Parser
{
using System;


internal class StandardType : Definition, IStandardType
{
	public StandardType(IDefinition parent, string type, bool isUnsigned, bool isLong) : base(parent, type, IntPtr.Zero)
	{
		// A null or empty name gives Int32Type and leaves IsUnsigned and IsLong false, even when
		// true is passed.
		if (String.IsNullOrEmpty(type))
			mType = StandardTypes.Int32Type;
		else
		{
			mType = StandardTypeCollection.GetFromName(type);
			mIsUnsigned = isUnsigned;
			mIsLong = isLong;
		}
	}
	
	
	virtual public StandardTypes Type { get { return mType; } }
	virtual public bool IsUnsigned { get { return mIsUnsigned; } }
	virtual public bool IsLong  { get { return mIsLong; } }

	override public void SwitchOnType(JaldeBex.Parser.ISwitchOnType callback)
	{
		callback.OnStandardType(this);
	}


	private StandardTypes mType;
	private bool mIsUnsigned;
	private bool mIsLong;
}
	
}
