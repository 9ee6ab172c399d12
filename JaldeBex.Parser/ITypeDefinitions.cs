/*
 * Models parsed C/C++ declarations as interfaces and provides helpers that work on that model.
 * VariableTypeComparer treats two types as equal when NamespaceNavigator gives equal results for
 * their definitions. For variables it first checks array shape, constness and pointer/reference
 * spelling. StructByteAlignerTypeSwitcher is a visitor: a definition's SwitchOnType calls one of
 * its On* methods, which records an alignment, and Alignment caps that value at the packing size.
 * Class, struct and union members are handled recursively through StructByteAligner.GetAlignment.
 * StandardTypeCollection maps between StandardTypes values and their names through
 * EnumItemNameMapper.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using JaldeBex.General;

namespace JaldeBex.Parser
{
    public static class VariableTypeComparer
    {
        /// <summary>
        /// The namespaces that NamespaceNavigator returns for the two definitions are compared with
        /// ==, so the result depends on how that return type defines equality.
        /// </summary>
        public static bool AreTypesEqual(IDefinition definition1, IDefinition definition2)
        {
            var namespace1 = NamespaceNavigator.GetNamespaceOfDefinition(definition1);
            var namespace2 = NamespaceNavigator.GetNamespaceOfDefinition(definition2);

            return namespace1 == namespace2;
        }

        /// <summary>
        /// A const mismatch returns false before the definitions are looked at. Both arguments must
        /// be non-null, because IsConst is read on each of them.
        /// </summary>
        public static bool AreTypesEqual(IType type1, IType type2)
        {
            if (type1.IsConst != type2.IsConst)
            {
                return false;
            }

            var namespace1 = NamespaceNavigator.GetNamespaceOfDefinition(type1.Definition);
            var namespace2 = NamespaceNavigator.GetNamespaceOfDefinition(type2.Definition);

            return namespace1 == namespace2;
        }

        /// <summary>
        /// Checks run cheapest first: array shape, constness, pointer/reference text, and only then
        /// the underlying type. The first mismatch returns false.
        /// </summary>
        public static bool AreTypesEqual(IVariable variable1, IVariable variable2)
        {
            if (!AreArraysEqual(variable1, variable2))
            {
                return false;
            }

            if (variable1.IsConst != variable2.IsConst)
            {
                return false;
            }

            var pointersAndReferences1 = variable1.PointersAndReferences;
            var pointersAndReferences2 = variable2.PointersAndReferences;
            // Null and empty strings count as the same, so null matches "" and "*" matches "*",
            // but "*" does not match "&". A non-empty string never matches an empty one.
            if (string.IsNullOrEmpty(pointersAndReferences1) != string.IsNullOrEmpty(pointersAndReferences2) ||
                (!string.IsNullOrEmpty(pointersAndReferences1) &&
                 pointersAndReferences1 != pointersAndReferences2))
            {
                return false;
            }

            return AreTypesEqual(variable1.Type, variable2.Type);
        }

        /// <summary>
        /// Two non-arrays are equal here. For two arrays, a null dimension list and an empty one
        /// match each other; otherwise the lists are compared element by element. For example,
        /// [2,3] matches [2,3] but not [3,2] or [2].
        /// </summary>
        private static bool AreArraysEqual(IVariable variable1, IVariable variable2)
        {
            if (variable1.IsArray != variable2.IsArray)
            {
                return false;
            }

            if (variable1.IsArray == false)
            {
                return true;
            }

            var array1 = variable1.ArrayDimensions;
            var array2 = variable2.ArrayDimensions;

            if (IsEmpty(array1) != IsEmpty(array2))
            {
                return false;
            }

            if (IsEmpty(array1))
            {
                return true;
            }

            var arrayLength = array1.Length;
            if (arrayLength != array2.Length)
            {
                return false;
            }

            for (var counter = 0; counter < arrayLength; counter++)
            {
                if (array1[counter] != array2[counter])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Null and zero length are both treated as empty.
        /// </summary>
        private static bool IsEmpty(Array item)
        {
            return item == null || item.Length == 0;
        }

        /// <summary>
        /// Null and "" are treated as equal; otherwise the strings are compared with ordinal ==.
        /// </summary>
        private static bool AreStringsEqual(string item1, string item2)
        {
            if (string.IsNullOrEmpty(item1) != string.IsNullOrEmpty(item2))
            {
                return false;
            }
            if (string.IsNullOrEmpty(item1))
            {
                return true;
            }

            return item1 == item2;
        }
    }

    /// <summary>
    /// Holds two independent integer counts that are never folded into each other.
    /// </summary>
    public struct MemorySize
    {
        public MemorySize(int bytesSize, int intPtrSize)
        {
            this._bytesSize = bytesSize;
            this._intPtrSize = intPtrSize;
        }

        public int BytesSize 
        { 
            get { return _bytesSize; } 
        }
        
        public int IntPtrSize 
        { 
            get { return _intPtrSize; } 
        }

        public static MemorySize operator +(MemorySize first, MemorySize second)
        {
            // The default struct value starts both fields at zero. Each field is then summed
            // separately, so (4,1) + (2,1) gives (6,2). In the default unchecked context an
            // overflow wraps silently.
            MemorySize sum = new MemorySize();
            sum._bytesSize = first._bytesSize + second._bytesSize;
            sum._intPtrSize = first._intPtrSize + second._intPtrSize;
            return sum;
        }

        // Members
        private int _bytesSize;
        private int _intPtrSize;
    }

    /// <summary>
    /// GetFromName casts the mapper's integer result to StandardTypes, and GetFromValue indexes the
    /// mapper by the enum's integer value. The explicit numbers on StandardTypes therefore link the
    /// two directions.
    /// </summary>
    internal static class StandardTypeCollection
    {
        public static bool IsStandardType(string name)
        {
            return EnumItemNameMapper.Get(typeof(StandardTypes)).HasName(name);
        }

        public static StandardTypes GetFromName(string name)
        {
            return (StandardTypes) EnumItemNameMapper.Get(typeof(StandardTypes))[name];
        }

        public static string GetFromValue(StandardTypes type)
        {
            return EnumItemNameMapper.Get(typeof(StandardTypes))[(int)type];
        }
    }

    /// <summary>
    /// After passing this object to a definition's SwitchOnType, read Alignment. The class and
    /// union handlers take Math.Max against the current _alignment, so a reused instance keeps its
    /// earlier value as a floor. A new instance starts at 0.
    /// </summary>
    internal class StructByteAlignerTypeSwitcher : ISwitchOnType
    {
        public StructByteAlignerTypeSwitcher(int packingSize)
        {
            _packingSize = packingSize;
        }

        public int Alignment
        {
            // Packing caps the natural alignment. A double (8) under packing 4 yields 4; under
            // packing 8 it yields 8. If no handler set a value, for example after a namespace
            // visit, the result is 0 for any positive packing.
            get { return Math.Min(_alignment, _packingSize); }
        }

        void ISwitchOnType.OnClass(IClassStructBase instance)
        {
            // A class with no data members gets alignment 1.
            if (instance.Members.Variables.Count == 0)
            {
                _alignment = 1;
                return;
            }

            foreach (var variable in instance.Members.Variables)
            {
                // The result is the largest member alignment, and each member is evaluated with
                // the same packing size.
                _alignment = Math.Max(_alignment, StructByteAligner.GetAlignment(variable, _packingSize));
            }
        }

        void ISwitchOnType.OnEnum(IEnum instance)
        {
            // Enums use a fixed alignment of 4.
            _alignment = 4;
        }

        void ISwitchOnType.OnEnumValue(IEnumValue instance)
        {
        }

        void ISwitchOnType.OnFunction(IFunction instance)
        {
            // Only function pointers set an alignment; other functions leave _alignment unchanged.
            if (instance is IFunctionPointer)
            {
                _alignment = 4;
            }
        }

        void ISwitchOnType.OnFunctionParameter(IFunctionParameter instance)
        {
        }

        void ISwitchOnType.OnInterface(IInterface instance)
        {
        }

        void ISwitchOnType.OnNamespace(INamespace instance)
        {
        }

        void ISwitchOnType.OnStandardType(IStandardType instance)
        {
            // Sets the natural alignment of each built-in type. Every named StandardTypes member
            // has a case, so the default branch is reached only by values outside the enum's named
            // members.
            switch (instance.Type)
            {
                case StandardTypes.BoolType:
                    _alignment = 1;
                    break;
                case StandardTypes.CharType:
                    _alignment = 1;
                    break;
                case StandardTypes.ShortType:
                    _alignment = 2;
                    break;
                case StandardTypes.WCharType:
                    _alignment = 2;
                    break;
                case StandardTypes.SizeType:
                    _alignment = 4;
                    break;
                case StandardTypes.IntType:
                    _alignment = 4;
                    break;
                case StandardTypes.Int32Type:
                    _alignment = 4;
                    break;
                case StandardTypes.Int64Type:
                    _alignment = 8;
                    break;
                case StandardTypes.LongType:
                    _alignment = 4;
                    break;
                case StandardTypes.DoubleType:
                    _alignment = 8;
                    break;
                case StandardTypes.FloatType:
                	_alignment = 4;
                	break;
                case StandardTypes.VoidType:
                	_alignment = 4;
                	break;
                case StandardTypes.ErrNoType:
                	_alignment = 4;
                	break;
                case StandardTypes.ShortIntType:
                	_alignment = 2;
                	break;
                case StandardTypes.Int8Type:
                    
                	_alignment = 1;
                	break;
                case StandardTypes.Int16Type:
                	_alignment = 2;
                	break;
                case StandardTypes.Ptr32Type:
                	_alignment = 4;
                	break;
                case StandardTypes.Ptr64Type:
                	_alignment = 8;
                	break;
                default:
                    _alignment = 2; // This could be platform dependent
                    break;
            }

            // IsLong doubles the base value: long goes from 4 to 8 and double from 8 to 16.
            // Alignment still caps the result at the packing size.
            if (instance.IsLong)
            {
                _alignment <<= 1; // Multiply by 2
            }
        }

        void ISwitchOnType.OnStruct(IClassStructBase instance)
        {
            ((ISwitchOnType)this).OnClass(instance);
        }

        /// <summary>
        /// A typedef is aligned like a variable of its target type, so a pointer typedef gets 4.
        /// </summary>
        void ISwitchOnType.OnTypedef(ITypedef instance)
        {
            ((ISwitchOnType)this).OnVariable(instance);
        }

        void ISwitchOnType.OnUnion(IUnion instance)
        {
            // Union alignment uses the same rule as classes: the largest member alignment, or 1
            // when there are no data members.
            if (instance.Members.Variables.Count == 0)
            {
                _alignment = 1;
                return;
            }

            foreach (var variable in instance.Members.Variables)
            {
                _alignment = Math.Max(_alignment, StructByteAligner.GetAlignment(variable, _packingSize));
            }	
        }

        /// <summary>
        /// Array dimensions are not consulted, so an array aligns like its element type.
        /// </summary>
        void ISwitchOnType.OnVariable(IVariable instance)
        {
            // Pointers require four byte alignment
            if (TypeHelpers.GetPointerCount(instance) > 0)
            {
                _alignment = 4;
            }
            else 
            {
                // Need the definition
                instance.Type.Definition.SwitchOnType(this);
            }
        }

        /// <summary>
        /// Written by whichever On* handler runs; starts at 0.
        /// </summary>
        private int _alignment;
        private int _packingSize;
    }

    public enum AccessTypes
    {
        Unknown = 3, // no access section given, as for the exporter's outermost members
        Private = 2, // default on C++ classes
        Protected = 1,
        Public = 0 // default on struct
    }

    public interface IClass : IClassStructBase
    {
        int Pack { get; }
    }

    /// <summary>
    /// Shared by classes and structs. Members holds nested declarations, and BaseClasses records
    /// each base type with its access level.
    /// </summary>
    public interface IClassStructBase : IDefinition, IForwardDeclarable
    {
        IList<IInheritedType> BaseClasses { get; }
        IScope Members { get; }
        bool IsTemplated { get; }
    }

    public interface IDefinition
    {
        IDefinition Parent { get; }
        string Name { get; }

        /// <summary>
        /// StructByteAlignerTypeSwitcher relies on this method to reach the On* callback for the
        /// definition's concrete kind.
        /// </summary>
        void SwitchOnType(ISwitchOnType callback);

        IntPtr DefinitionStartPointer { get; }
    }

    public interface IEnum : IDefinition
    {
        IList<IEnumValue> Members { get; }
    }

    public interface IEnumValue : IDefinition
    {
        string Value { get; }
        int IntValue { get; }
    }

    public interface IFileParserProgress
    {
        void OnProgress(string message);
        void OnTiming(string message, double seconds);
    }

    public interface IForwardDeclarable
    {
        bool IsForwardDeclaration { get; }
        void ReplaceDefinition(IDefinition definition);
    }

    public interface IFunction : IDefinition
    {
        IList<IFunctionParameter> Parameters { get; }
        IFunctionParameter ReturnType { get; }

        bool IsConst { get; }
        bool IsVirtual { get; }
        bool IsPure { get; }
        bool IsInline { get; }

        bool IsConstructor { get; }
        bool IsDestructor { get; }

        IList<IFunction> Overloads { get; }

        bool IsTemplated { get; }

        CallingConvention CallingConvention { get; }
    }

    public interface IFunctionParameter : IVariable
    {
        ParameterDirection Direction { get; }
    }

    public interface IInheritedType
    {
        IClassStructBase Type { get; }
        AccessTypes Access { get; }
    }

    public interface INamespace : IDefinition
    {
        IScope Members { get; }
    }

    public interface IRootNamespace : INamespace
    {
        IFunction FindFunction(string rootedNamespacedName);
        IDefinition FindType(string rootedNamespacedName);
        INamespace FindNamespace(string rootedNamespaceName);
    }

    /// <summary>
    /// GetMemberDefinitionAccessType reports the access section that applies to a definition
    /// declared in this scope.
    /// </summary>
    public interface IScope
    {
        IDefinition Parent { get;    }
        IList<IFunction> Functions { get; }
        IList<IVariable> Variables { get; }
        IList<IClass> Classes { get; }
        IList<IStruct> Structs { get; }
        IList<IEnum> Enums { get; }
        IList<IUnion> Unions { get; }
        IList<IInterface> Interfaces { get; }
        IList<INamespace> Namespaces { get; }
        IList<ITypedef> Typedefs { get; }

        AccessTypes GetMemberDefinitionAccessType(IDefinition definition);
    }

    /// <summary>
    /// The explicit numbers are used as integer keys by StandardTypeCollection.GetFromValue, so
    /// renumbering a member changes that lookup. The EnumItemName strings are the C/C++ spellings.
    /// </summary>
    public enum StandardTypes
    {
        [EnumItemName("__ptr64")]
        Ptr64Type = 17,
        [EnumItemName("__ptr32")]
        Ptr32Type = 16,
        [EnumItemName("__int16")]
        Int16Type = 15,
        [EnumItemName("__int8")]
        Int8Type = 14,
        [EnumItemName("short int")]
        ShortIntType = 13,
        [EnumItemName("errno_t")]
        ErrNoType = 12,
        [EnumItemName("void")]
        VoidType = 11,
        [EnumItemName("float")]
        FloatType = 10,
        [EnumItemName("double")]
        DoubleType = 9,
        [EnumItemName("long")]
        LongType = 8,
        [EnumItemName("__int64")]
        Int64Type = 7,
        [EnumItemName("__int32")]
        Int32Type = 6,
        [EnumItemName("int")]
        IntType = 5,
        [EnumItemName("size_t")]
        SizeType = 4,
        [EnumItemName("wchar_t")]
        WCharType = 3,
        [EnumItemName("short")]
        ShortType = 2,
        [EnumItemName("char")]
        CharType = 1,
        [EnumItemName("bool")]
        BoolType = 0,
    }

    public interface IStandardType : IDefinition
    {
        StandardTypes Type { get; }
        bool IsUnsigned { get; }
        bool IsLong { get; }
    }

    public interface IStruct : IClassStructBase
    {
        int Pack { get; }
    }

    /// <summary>
    /// Holds one callback per definition kind. OnStruct takes IClassStructBase, so the alignment
    /// switcher can forward it straight to OnClass.
    /// </summary>
    public interface ISwitchOnType
    {
        void OnClass(IClassStructBase instance);
        void OnStruct(IClassStructBase instance);
        void OnEnum(IEnum instance);
        void OnVariable(IVariable instance);
        void OnFunction(IFunction instance);
        void OnUnion(IUnion instance);
        void OnInterface(IInterface instance);
        void OnNamespace(INamespace instance);
        void OnStandardType(IStandardType instance);
        void OnTypedef(ITypedef instance);
        void OnFunctionParameter(IFunctionParameter instance);
        void OnEnumValue(IEnumValue instance);
    }

    public interface IType
    {
        bool IsConst { get; }
        IDefinition Definition { get; }
    }

    public interface ITypedef : IVariable
    {
        bool IsNoPointerVoidType { get; }
    }

    public interface IUnion : IDefinition, IForwardDeclarable
    {
        IScope Members { get; }
        bool IsTemplated { get; }
        int Pack { get; }
    }

    public enum ParameterDirection
    {
        In,
        Out,
        InOut,
        Return
    }

    public interface IVariable : IDefinition
    {
        bool IsConst { get; }
        IType Type { get; }
        /// <summary>
        /// VariableTypeComparer compares this text as a whole, treating null the same as empty.
        /// </summary>
        string PointersAndReferences { get; }
        string ValueString { get; }
        object Value { get; }
        bool IsArray { get; }
        /// <summary>
        /// VariableTypeComparer compares these element by element. The list may be null or empty
        /// even when IsArray is true.
        /// </summary>
        int[] ArrayDimensions { get; }
        int? Bitfield { get; }
    }
}
