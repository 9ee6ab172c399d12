/*
 * FunctionParameter wraps an already built IVariable and adds a direction. Every type, constness,
 * marks, value and array property reads through to that variable, while Bitfield is always null.
 * Its name is copied from the variable at construction.
 */
using System;

namespace JaldeBex.Parser
{
	internal class FunctionParameter : Definition, IFunctionParameter
	{
        /// <summary>
        /// parameter must not be null, since its Name is read in the base constructor call before
        /// anything else runs.
        /// </summary>
        public FunctionParameter(IDefinition parent, ParameterDirection direction, IVariable parameter, IntPtr definitionStart)
			: base(parent, parameter.Name, definitionStart)
		{
			mDirection = direction;
			mParameter = parameter;
		}

        virtual public bool IsConst { get { return mParameter.IsConst; } }
        virtual public IType Type { get { return mParameter.Type; } }
        virtual public string PointersAndReferences { get { return mParameter.PointersAndReferences; } }
		virtual public string ValueString { get { return mParameter.ValueString; } }
		virtual public object Value { get { return mParameter.Value; } }
		virtual public bool IsArray { get { return mParameter.IsArray; } }
		virtual public int[] ArrayDimensions { get { return mParameter.ArrayDimensions; } }
		/// <summary>
		/// Function.AddParameter reads this to choose between the return slot and the parameter
		/// list.
		/// </summary>
		virtual public ParameterDirection Direction { get { return mDirection; } }
		virtual public int? Bitfield { get { return null; } }

		public override void SwitchOnType(ISwitchOnType callback)
		{
			callback.OnFunctionParameter(this);
		}


		

		private IVariable mParameter;
		private ParameterDirection mDirection;
	}
}
