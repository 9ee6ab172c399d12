/*
 * EnumValue stores an enumerator's value twice, as the text given and as an integer, both passed
 * in separately. It reports itself to visitors through OnEnumValue.
 */
namespace JaldeBex.Parser
{
using System;


	internal class EnumValue : Definition, IEnumValue
	{
		public EnumValue(IDefinition parent, string name, string value, int intValue, IntPtr definitionStart)
			: base(parent, name, definitionStart)
		{
			mValue = value;
			mIntValue = intValue;
		}

		virtual public string Value { get { return mValue; } }
		virtual public int IntValue { get { return mIntValue; } }

		public override void SwitchOnType(ISwitchOnType callback)
		{
			callback.OnEnumValue(this);
		}

		private string mValue;
		private int mIntValue;
	}
}
