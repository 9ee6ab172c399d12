/*
 * Enum keeps its enumerator values in the order AddValue receives them and hands them out only
 * through a read-only view. Visitors reach it through SwitchOnType, which calls OnEnum.
 */
namespace JaldeBex.Parser
{
using System;
using System.Collections.Generic;


	internal class Enum : Definition, IEnum
	{
		public Enum(IDefinition parent, string name, IntPtr definitionStart) : base(parent, name, definitionStart)
		{
			mValues = new List<IEnumValue>();
		}

        /// <summary>
        /// Each read wraps the live list, so values added later also show in a view taken earlier.
        /// </summary>
        virtual public System.Collections.Generic.IList<IEnumValue> Members { get { return new System.Collections.ObjectModel.ReadOnlyCollection<IEnumValue>(mValues); } }

        public void AddValue(IEnumValue value)
		{
			mValues.Add(value);
		}

		public override void SwitchOnType(ISwitchOnType switcher)
		{
			switcher.OnEnum(this);
		}

	
		private List<IEnumValue> mValues;
	}
	
}
