/*
 * Type pairs a definition with a const qualifier, as used for the type of a variable or typedef.
 */
using System;

namespace JaldeBex.Parser
{
	internal class Type : IType
	{
        public Type(IDefinition definition, bool isConst)
		{
			// Rejecting null here lets Definition be read without a check, as Typedef does.
			if (definition == null)
				throw new ArgumentException("Definition was null", "definition");
			mDefinition = definition;
			mIsConst = isConst;
		}

		virtual public bool IsConst { get { return mIsConst; } }
        virtual public IDefinition Definition { get { return mDefinition; } }

		private IDefinition mDefinition;
		private bool mIsConst;
	}
}
