/*
 * Typedef stores a typedef as a Variable with no value, bit-field or initializer text. A typedef
 * of plain void with no marks is stored with the marks "*" and flagged by IsNoPointerVoidType, so
 * it reads as a void pointer. PointersAndReferencesHelper.GetString then writes one '*' fewer
 * after such a type.
 */
using System;

namespace JaldeBex.Parser
{
	internal class Typedef : Variable, ITypedef
	{
        public Typedef(IDefinition parent, IType type, string name, bool isConst, string pointersAndReferences, int[] arrayDimensions, IntPtr definitionStart)
			: base(parent, type, name, isConst, GetPointersAndReferences(type, pointersAndReferences), null, null, arrayDimensions, null, definitionStart)
		{
			// The flag uses the marks as passed in, before "*" replaced them: "typedef void V"
			// gives marks "*" and true, while "typedef void* P" gives "*" and false.
			mIsNoPointerVoidType = GetIsNoPointerVoidType(type, pointersAndReferences);
		}

        public override void SwitchOnType(ISwitchOnType switchOnType)
		{
			switchOnType.OnTypedef(this);	
		}

		static private bool GetIsNoPointerVoidType(IType type, string pointersAndReferences)
		{
			IStandardType standardType = type.Definition as IStandardType;
			if (standardType != null && standardType.Type == StandardTypes.VoidType && string.IsNullOrEmpty(pointersAndReferences)) return true;
			return false;
		}

        virtual public bool IsNoPointerVoidType { get { return mIsNoPointerVoidType; } }

		private static string GetPointersAndReferences(IType type, string pointersAndReferences)
		{
			IStandardType standardType = type.Definition as IStandardType;
			if (standardType != null && standardType.Type == StandardTypes.VoidType && string.IsNullOrEmpty(pointersAndReferences)) return "*";
			return pointersAndReferences;
		}

		private bool mIsNoPointerVoidType;
	}
}
