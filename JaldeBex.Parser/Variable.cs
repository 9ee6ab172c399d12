/*
 * Variable holds one declared variable: its type, its constness, its pointer and reference marks
 * as a string, its initializer text and value, its array dimensions and an optional bit-field
 * width. Typedef builds on it, and FunctionParameter wraps an IVariable to expose the same facts.
 */
namespace JaldeBex.Parser
{
using System;


	internal class Variable : Definition, IVariable
	{
        public Variable(IDefinition parent, IType type, string name, bool isConst, string pointersAndReferences, string valueString, object value, 
			int[] arrayDimensions, int? bitfield, IntPtr definitionStart) : base(parent, name, definitionStart)
		{
			mType = type;
			mIsConst = isConst;
			mPointersAndReferences = pointersAndReferences;
			mValueString = valueString;
			mArrayDimensions = arrayDimensions;
			// Null means the variable is not a bit-field.
			mBitfield = bitfield;
			mValue = value;
		}

		virtual public bool IsConst { get { return mIsConst; } }
        virtual public IType Type { get { return mType; } }
		virtual public string PointersAndReferences { get { return mPointersAndReferences; } }
		virtual public string ValueString { get { return mValueString; } }
		virtual public object Value { get { return mValue; } }
		/// <summary>
		/// Only null dimensions mean no array, so an empty dimension array still counts as one.
		/// </summary>
		virtual public bool IsArray { get { return mArrayDimensions != null; } }
		virtual public int[] ArrayDimensions { get { return mArrayDimensions; } }
		virtual public int? Bitfield { get { return mBitfield; } }


		public override void SwitchOnType(ISwitchOnType callback)
		{
			callback.OnVariable(this);
		}



		private IType mType;
		private bool mIsConst;
		private string mPointersAndReferences;
		private string mValueString;
		private int[] mArrayDimensions;
		private object mValue;
		private int? mBitfield;
	}
}
