namespace JaldeBex.Export
{
    /// <summary>
    /// Contains values used throughout the assembly writer that are considered constants.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// Assembly name that contains the support classes.
        /// </summary>
        public static readonly string MarshalAssemblyName = "JaldeBex.Marshal";

        /// <summary>
        /// Assembly name that contains the support classes.
        /// </summary>
        public static readonly string MarshalAssemblyDllName = "JaldeBex.Marshal.dll";

        /// <summary>
        /// Full name of the array class.
        /// </summary>
        public static readonly string ArrayPtrClassName = "JaldeBex.Marshal.ArrayPtr";

        /// <summary>
        /// Name of method to override.
        /// </summary>
        public static readonly string StructPtrCreateAbstractMethodName = "CreateStructPtr";

        /// <summary>
        /// Name of an internal indexer method.
        /// </summary>
        public static readonly string IndexerPropertyName = "Item";

        /// <summary>
        /// Name of an internal indexer get method.
        /// </summary>
        public static readonly string IndexerPropertyGetMethodName = "get_Item";

        /// <summary>
        /// Name of an internal indexer set method.
        /// </summary>
        public static readonly string IndexerPropertySetMethodName = "set_Item";

        /// <summary>
        /// Name of a creation method.
        /// </summary>
        public static readonly string StructPtrCreateInstanceMethodName = "CreateInstance";

        /// <summary>
        /// Name of namespace that private helper code should be contained in.
        /// </summary>
        public static readonly string InternalNamespaceName = "Internal";

        /// <summary>
        /// Suffix to append to delegate writers.
        /// </summary>
        public static readonly string DelegateSuffix = "Handler";

        /// <summary>
        /// Method name for implicit conversion method.
        /// </summary>
        public static readonly string ImplicitConvertMethodName = "op_Implicit";

        /// <summary>
        /// Method name for implicit equals conversion method.
        /// </summary>
        public static readonly string ImplicitEqualsMethodName = "op_Equality";

        /// <summary>
        /// Method name for implicit not equals conversion method.
        /// </summary>
        public static readonly string ImplicitNotEqualsMethodName = "op_Inequality";

        /// <summary>
        /// Method name for implicit less than conversion method.
        /// </summary>
        public static readonly string ImplicitLessThanMethodName = "op_LessThan";

        /// <summary>
        /// Method name for implicit greater than conversion method.
        /// </summary>
        public static readonly string ImplicitGreaterThanMethodName = "op_GreaterThan";

        /// <summary>
        /// Method name for implicit less than or equal to conversion method.
        /// </summary>
        public static readonly string ImplicitLessThanOrEqualMethodName = "op_LessThanOrEqual";

        /// <summary>
        /// Method name for implicit greater than or equal to conversion method.
        /// </summary>
        public static readonly string ImplicitGreaterThanOrEqualMethodName = "op_GreaterThanOrEqual";

        /// <summary>
        /// Method name for addition operator method.
        /// </summary>
        public static readonly string OpAdditionMethodName = "op_Addition";

        /// <summary>
        /// Method name for subtraction operator method.
        /// </summary>
        public static readonly string OpSubtractionMethodName = "op_Subtraction";

        /// <summary>
        /// Method name for division operator method.
        /// </summary>
        public static readonly string OpDivisionMethodName = "op_Division";

        /// <summary>
        /// Method name for multiplication operator method.
        /// </summary>
        public static readonly string OpMultiplyMethodName = "op_Multiply";

        /// <summary>
        /// Method name for and operator method.
        /// </summary>
        public static readonly string OpAndMethodName = "op_BitwiseAnd";

        /// <summary>
        /// Method name for or operator method.
        /// </summary>
        public static readonly string OpOrMethodName = "op_BitwiseOr";

        /// <summary>
        /// Method name for xor operator method.
        /// </summary>
        public static readonly string OpXorMethodName = "op_ExclusiveOr";
    }
}
