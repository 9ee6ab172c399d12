/*
 * Function records one parsed function: its qualifier flags and calling convention are fixed at
 * construction, and its parameters, return parameter and overloads are added afterwards.
 * AddParameter sorts by direction, so the return parameter never appears in Parameters, and
 * Parameters keeps the call order of the rest. FunctionComparer compares these objects through
 * ReturnType and Parameters. Visitors reach it through OnFunction.
 */
using System;
using System.Collections.Generic;
using CppParser;

namespace JaldeBex.Parser
{
	internal class Function : Definition, IFunction
	{
		public Function(IDefinition parent, string name, bool isConst, bool isVirtual, bool isPure, bool isInline, bool isConstructor, bool isDestructor, bool isTemplated, System.Runtime.InteropServices.CallingConvention callingConvention, IntPtr definitionStart) : base(parent, name, definitionStart)
		{
			mIsConst = isConst;
			mIsVirtual = isVirtual;
			mIsPure = isPure;
			mIsInline = isInline;
			mIsConstructor = isConstructor;
			mIsDestructor = isDestructor;
			mParameters = new List<IFunctionParameter>();
			mOverloads = new List<IFunction>();
			mIsTemplated = isTemplated;
			mCallingConvention = callingConvention;
		}

        /// <summary>
        /// Both list properties wrap the live lists on each read, so callers cannot change them but
        /// still see later additions.
        /// </summary>
        virtual public System.Collections.Generic.IList<IFunctionParameter> Parameters { get { return new System.Collections.ObjectModel.ReadOnlyCollection<IFunctionParameter>(mParameters); } }
		virtual public System.Collections.Generic.IList<IFunction> Overloads { get { return new System.Collections.ObjectModel.ReadOnlyCollection<IFunction>(mOverloads); } }
        /// <summary>
        /// Null until a parameter whose Direction is Return has been added.
        /// </summary>
        virtual public IFunctionParameter ReturnType { get { return mReturnParameter; } }
		virtual public bool IsConst { get { return mIsConst; } }
		virtual public bool IsVirtual { get { return mIsVirtual; } }
		virtual public bool IsPure { get { return mIsPure; } }
		virtual public bool IsInline { get { return mIsInline; } }
		virtual public bool IsConstructor { get { return mIsConstructor; } }
		virtual public bool IsDestructor { get { return mIsDestructor; } }
		virtual public bool IsTemplated { get { return mIsTemplated; } }
		virtual public System.Runtime.InteropServices.CallingConvention CallingConvention { get { return mCallingConvention; } }

		public void AddParameter(IFunctionParameter parameter)
		{
			// A second Return parameter replaces the first rather than being kept; any other
			// direction is appended to the ordered list.
			if (parameter.Direction == ParameterDirection.Return)
				mReturnParameter = parameter;
			else
				mParameters.Add(parameter);
		}

		public void AddOverload(IFunction function)
		{
			mOverloads.Add(function);
		}

		public override void SwitchOnType(ISwitchOnType callback)
		{
			callback.OnFunction(this);
		}



		private List<IFunctionParameter> mParameters;
		private List<IFunction> mOverloads;
		private System.Runtime.InteropServices.CallingConvention mCallingConvention;
		private IFunctionParameter mReturnParameter;
		private bool mIsConst;
		private bool mIsPure;
		private bool mIsInline;
		private bool mIsVirtual;
		private bool mIsConstructor;
		private bool mIsDestructor;
		private bool mIsTemplated;
	}
}
