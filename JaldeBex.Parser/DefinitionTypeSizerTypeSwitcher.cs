using System;

namespace JaldeBex.Parser
{
    /// <summary>
    /// Works out the size in bytes of a definition for a 32-bit target by being passed to its
    /// SwitchOnType; read Size after the switch. Structures lay their members out with the
    /// alignment and packing of StructByteAligner. Use a fresh instance for each query.
    /// </summary>
    internal class DefinitionTypeSizerTypeSwitcher : ISwitchOnType
    {
        public int Size
        {
            get { return _size; }
        }

        void ISwitchOnType.OnClass(IClassStructBase instance)
        {
            // An empty structure still takes one byte.
            if (instance.Members.Variables.Count == 0)
            {
                _size = 1;
                return;
            }

            int offset = 0;
            foreach (IVariable variable in instance.Members.Variables)
            {
                offset = StructByteAligner.GetAlignedSize(offset, StructByteAligner.GetAlignment(variable));
                offset += DefinitionTypeSizer.GetDefinitionSize(variable);
            }
            _size = StructByteAligner.GetAlignedSize(offset, StructByteAligner.GetAlignment(instance));
        }

        void ISwitchOnType.OnStruct(IClassStructBase instance)
        {
            ((ISwitchOnType)this).OnClass(instance);
        }

        void ISwitchOnType.OnUnion(IUnion instance)
        {
            int size = 0;
            foreach (IVariable variable in instance.Members.Variables)
            {
                size = Math.Max(size, DefinitionTypeSizer.GetDefinitionSize(variable));
            }
            _size = StructByteAligner.GetAlignedSize(size, StructByteAligner.GetAlignment(instance));
        }

        void ISwitchOnType.OnEnum(IEnum instance)
        {
            _size = 4;
        }

        void ISwitchOnType.OnEnumValue(IEnumValue instance)
        {
            _size = 4;
        }

        /// <summary>
        /// A function pointer is pointer sized; a function has no size.
        /// </summary>
        void ISwitchOnType.OnFunction(IFunction instance)
        {
            _size = (instance is IFunctionPointer) ? 4 : 0;
        }

        void ISwitchOnType.OnFunctionParameter(IFunctionParameter instance)
        {
            ((ISwitchOnType)this).OnVariable(instance);
        }

        void ISwitchOnType.OnInterface(IInterface instance)
        {
        }

        void ISwitchOnType.OnNamespace(INamespace instance)
        {
        }

        void ISwitchOnType.OnStandardType(IStandardType instance)
        {
            switch (instance.Type)
            {
                case StandardTypes.VoidType:
                    _size = 0;
                    break;
                case StandardTypes.BoolType:
                case StandardTypes.CharType:
                case StandardTypes.Int8Type:
                    _size = 1;
                    break;
                case StandardTypes.ShortType:
                case StandardTypes.ShortIntType:
                case StandardTypes.WCharType:
                case StandardTypes.Int16Type:
                    _size = 2;
                    break;
                case StandardTypes.Int64Type:
                case StandardTypes.DoubleType:
                case StandardTypes.Ptr64Type:
                    _size = 8;
                    break;
                default:
                    _size = 4;
                    break;
            }

            // As in StructByteAlignerTypeSwitcher, "long long" is a long with the long flag.
            if (instance.IsLong)
            {
                _size <<= 1;
            }
        }

        void ISwitchOnType.OnTypedef(ITypedef instance)
        {
            ((ISwitchOnType)this).OnVariable(instance);
        }

        /// <summary>
        /// A pointer is 4 bytes whatever it points to; an array multiplies its element size by
        /// each dimension.
        /// </summary>
        void ISwitchOnType.OnVariable(IVariable instance)
        {
            if (TypeHelpers.GetPointerCount(instance) > 0)
            {
                _size = 4;
            }
            else
            {
                instance.Type.Definition.SwitchOnType(this);
            }

            if (instance.IsArray)
            {
                foreach (int dimension in instance.ArrayDimensions)
                {
                    _size *= dimension;
                }
            }
        }

        private int _size;
    }
}
