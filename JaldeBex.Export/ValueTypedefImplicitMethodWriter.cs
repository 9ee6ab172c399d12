namespace JaldeBex.Export
{
    using System;
    using System.Reflection;
    using System.Reflection.Emit;

    /// <summary>
    /// Provides implicit conversion methods for writing object from validTypedefs.
    /// </summary>
    internal static class ValueTypedefImplicitMethodWriter
    {
        /// <summary>
        /// Defines the arithmetic operator methods available.
        /// </summary>
        private enum ArithmeticOperatorMethods
        {
            Add,
            Subtract,
            Multiply,
            Divide
        }

        /// <summary>
        /// Defines the comparison operator methods available.
        /// </summary>
        private enum ComparisonOperatorMethods
        {
            LessThan,
            GreaterThan,
            LessThanOrEqual,
            GreaterThanOrEqual
        }

        /// <summary>
        /// Defines the logical operator methods available.
        /// </summary>
        private enum LogicalOperatorMethods
        {
            And,
            Or,
            Xor
        }

        /// <summary>
        /// Writes the equality operator methods onto the typedef represented by baseType.
        /// </summary>
        /// <param name="typeBuilder">Typebuilder of the typedef being written.</param>
        /// <param name="baseType">Base type of the typedef.</param>
        public static void WriteEqualityOperatorMethods(
            TypeBuilder typeBuilder,
            Type baseType)
        {
            // The equality operator is written before the inequality operator, so both names exist
            // once this returns; calling it twice for one type would define duplicate methods.
            WriteEqualityOperatorMethod(typeBuilder, baseType, false);
            WriteEqualityOperatorMethod(typeBuilder, baseType, true);
        }

        /// <summary>
        /// Writes the equality or inequality operator method.
        /// </summary>
        /// <param name="typeBuilder">Typebuilder of the typedef being written.</param>
        /// <param name="baseType">Base type of the typedef.</param>
        /// <param name="notEquals">Writes the inequality operator method if true, the equality operator method otherwise.</param>
        public static void WriteEqualityOperatorMethod(
            TypeBuilder typeBuilder,
            Type baseType,
            bool notEquals)
        {
            var methodBuilder = WriteOperatorMethod(
                typeBuilder, baseType, Types.BoolType, notEquals ? Constants.ImplicitNotEqualsMethodName : Constants.ImplicitEqualsMethodName);

            var ilGenerator = methodBuilder.GetILGenerator();
            // The left operand is boxed so the typedef can be called through the equality
            // interface for the base type; the right operand stays as a raw base-type value.
            ilGenerator.Emit(OpCodes.Ldarg_0);
            ilGenerator.Emit(OpCodes.Box, typeBuilder);
            ilGenerator.Emit(OpCodes.Ldarg_1);
            ilGenerator.Emit(OpCodes.Callvirt, IEquatableMethods.GetEqualsMethod(baseType));

            if (notEquals)
            {
                // Comparing the equality result with zero inverts it, so a true result of 1
                // becomes 0 and a false result of 0 becomes 1.
                ilGenerator.Emit(OpCodes.Ldc_I4_0);
                ilGenerator.Emit(OpCodes.Ceq);
            }

            ilGenerator.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// Writes the comparison operator methods onto the typedef represented by baseType.
        /// </summary>
        /// <param name="typeBuilder">Typebuilder of the typedef being written.</param>
        /// <param name="baseType">Base type of the typedef.</param>
        public static void WriteComparisonOperatorMethods(
            TypeBuilder typeBuilder, Type baseType)
        {
            WriteComparisonOperatorMethod(typeBuilder, baseType, ComparisonOperatorMethods.LessThan);
            WriteComparisonOperatorMethod(typeBuilder, baseType, ComparisonOperatorMethods.GreaterThan);
            WriteComparisonOperatorMethod(typeBuilder, baseType, ComparisonOperatorMethods.LessThanOrEqual);
            WriteComparisonOperatorMethod(typeBuilder, baseType, ComparisonOperatorMethods.GreaterThanOrEqual);
        }

        /// <summary>
        /// Returns whether to write the arithmetic methods for the given base type.
        /// </summary>
        /// <param name="baseType">Base type to test.</param>
        /// <returns>True if arithmetic methods can be written, false otherwise.</returns>
        public static bool CanWriteArtihmeticMethods(Type baseType)
        {
            // Only these primitive base types receive arithmetic operators, because the emitted
            // add, sub, mul and div opcodes need numeric operands on the stack.
            if (baseType == Types.ByteType ||
                baseType == Types.CharType ||
                baseType == Types.ShortType ||
                baseType == Types.IntType ||
                baseType == Types.LongType ||
                baseType == Types.FloatType ||
                baseType == Types.DoubleType)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes the arithmetic operator methods onto the typedef represented by baseType.
        /// </summary>
        /// <param name="typeBuilder">Typebuilder of the typedef being written.</param>
        /// <param name="typeConstructor">The constructor for this type (typeBuilder).</param>
        /// <param name="baseType">Base type of the typedef.</param>
        public static void WriteArithmeticOperatorMethods(
            TypeBuilder typeBuilder,
            ConstructorInfo typeConstructor,
            Type baseType)
        {
            WriteArithmeticOperatorMethod(typeBuilder, typeConstructor, baseType, ArithmeticOperatorMethods.Add);
            WriteArithmeticOperatorMethod(typeBuilder, typeConstructor, baseType, ArithmeticOperatorMethods.Subtract);
            WriteArithmeticOperatorMethod(typeBuilder, typeConstructor, baseType, ArithmeticOperatorMethods.Multiply);
            WriteArithmeticOperatorMethod(typeBuilder, typeConstructor, baseType, ArithmeticOperatorMethods.Divide);
        }

        /// <summary>
        /// Returns whether to write the logical methods for the given base type.
        /// </summary>
        /// <param name="baseType">Base type to test.</param>
        /// <returns>True if logical methods can be written, false otherwise.</returns>
        public static bool CanWriteLogicalMethods(Type baseType)
        {
            // Floating-point types are left out here because the and, or and xor opcodes only work
            // on integer operands.
            if (baseType == Types.ByteType ||
                baseType == Types.CharType ||
                baseType == Types.ShortType ||
                baseType == Types.IntType ||
                baseType == Types.LongType)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes the logical operator methods onto the typedef represented by baseType.
        /// </summary>
        /// <param name="typeBuilder">Typebuilder of the typedef being written.</param>
        /// <param name="typeConstructor">The constructor for this type (typeBuilder).</param>
        /// <param name="baseType">Base type of the typedef.</param>
        public static void WriteLogicalOperatorMethods(
            TypeBuilder typeBuilder,
            ConstructorInfo typeConstructor,
            Type baseType)
        {
            WriteLogicalOperatorMethod(typeBuilder, typeConstructor, baseType, LogicalOperatorMethods.And);
            WriteLogicalOperatorMethod(typeBuilder, typeConstructor, baseType, LogicalOperatorMethods.Or);
            WriteLogicalOperatorMethod(typeBuilder, typeConstructor, baseType, LogicalOperatorMethods.Xor);
        }

        /// <summary>
        /// Gets the method name of the given comparison operator method type.
        /// </summary>
        /// <param name="methodType">ComparisonOperatorMethods type to return name for.</param>
        /// <returns>Name of the method.</returns>
        /// <exception cref="InvalidOperationException">If methodType is invalid.</exception>
        private static string GetComparisonOperatorMethodName(ComparisonOperatorMethods methodType)
        {
            switch (methodType)
            {
                case ComparisonOperatorMethods.LessThan:
                    return Constants.ImplicitLessThanMethodName;

                case ComparisonOperatorMethods.LessThanOrEqual:
                    return Constants.ImplicitLessThanOrEqualMethodName;

                case ComparisonOperatorMethods.GreaterThan:
                    return Constants.ImplicitGreaterThanMethodName;

                case ComparisonOperatorMethods.GreaterThanOrEqual:
                    return Constants.ImplicitGreaterThanOrEqualMethodName;
            }

            // This is reached only if an enum value has no case above.
            throw new InvalidOperationException("Invalid method type");
        }

        /// <summary>
        /// Writes the comparison operator method for the given TypeBuilder object and base type.
        /// </summary>
        /// <param name="typeBuilder">TypeBuilder object to write the method on.</param>
        /// <param name="baseType">Base type to implicitly convert from.</param>
        /// <param name="methodType">Method type to write.</param>
        private static void WriteComparisonOperatorMethod(
            TypeBuilder typeBuilder,
            Type baseType,
            ComparisonOperatorMethods methodType)
        {
            var methodName = GetComparisonOperatorMethodName(methodType);
            var methodBuilder = WriteOperatorMethod(typeBuilder, baseType, Types.BoolType, methodName);

            var ilGenerator = methodBuilder.GetILGenerator();
            ilGenerator.Emit(OpCodes.Ldarg_0);
            ilGenerator.Emit(OpCodes.Box, typeBuilder);
            ilGenerator.Emit(OpCodes.Ldarg_1);
            ilGenerator.Emit(OpCodes.Callvirt, IComparableMethods.GetCompareMethod(baseType));
            // The comparison result is compared against zero; for example a result of -1 with clt
            // gives 1, so the operand is less than the base value.
            ilGenerator.Emit(OpCodes.Ldc_I4, 0);

            // Return appropriate comparison
            switch (methodType)
            {
                case ComparisonOperatorMethods.LessThan:
                    ilGenerator.Emit(OpCodes.Clt);
                    ilGenerator.Emit(OpCodes.Ret);
                    break;

                case ComparisonOperatorMethods.LessThanOrEqual:
                    // Less-than-or-equal is written as "not greater than": cgt gives 0 or 1, and
                    // comparing that with zero inverts it.
                    ilGenerator.Emit(OpCodes.Cgt);
                    ilGenerator.Emit(OpCodes.Ldc_I4_0);
                    ilGenerator.Emit(OpCodes.Ceq);
                    ilGenerator.Emit(OpCodes.Ret);
                    break;

                case ComparisonOperatorMethods.GreaterThan:
                    ilGenerator.Emit(OpCodes.Cgt);
                    ilGenerator.Emit(OpCodes.Ret);
                    break;

                case ComparisonOperatorMethods.GreaterThanOrEqual:
                    // Greater-than-or-equal is written as "not less than", using the same
                    // inversion with zero.
                    ilGenerator.Emit(OpCodes.Clt);
                    ilGenerator.Emit(OpCodes.Ldc_I4_0);
                    ilGenerator.Emit(OpCodes.Ceq);
                    ilGenerator.Emit(OpCodes.Ret);
                    break;

                default:
                    throw new InvalidOperationException("Invalid method type");
            }
        }

        /// <summary>
        /// Writes an operator method.
        /// </summary>
        /// <param name="typeBuilder">TypeBuilder object to write the method on.</param>
        /// <param name="baseType">Base type to implicitly convert from.</param>
        /// <param name="returnType">Return type of the method.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <returns>Created MethodBuilder object.</returns>
        private static MethodBuilder WriteOperatorMethod(
            TypeBuilder typeBuilder, Type baseType, Type returnType, string methodName)
        {
            // Every operator takes the typedef as its first operand and the base type as its
            // second, so the generated operators only accept a typedef on the left.
            var parameterTypes = new Type[] { typeBuilder, baseType };

            // FamANDAssem combined with Family gives public access, and SpecialName with an op_
            // name lets compilers treat the method as an operator.
            var methodBuilder = typeBuilder.DefineMethod(
                methodName,
                MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Static |
                MethodAttributes.HideBySig | MethodAttributes.SpecialName,
                CallingConventions.Standard,
                returnType,
                parameterTypes);

            methodBuilder.DefineParameter(1, ParameterAttributes.None, "value1");
            methodBuilder.DefineParameter(2, ParameterAttributes.None, "value2");

            return methodBuilder;
        }

        /// <summary>
        /// Gets the method name of the given arithmetic operator method type.
        /// </summary>
        /// <param name="method">ArithmeticOperatorMethods type to return name for.</param>
        /// <returns>Name of the method.</returns>
        /// <exception cref="InvalidOperationException">If method is invalid.</exception>
        private static string GetArithmeticOperatorMethodName(ArithmeticOperatorMethods method)
        {
            switch (method)
            {
                case ArithmeticOperatorMethods.Add:
                    return Constants.OpAdditionMethodName;

                case ArithmeticOperatorMethods.Subtract:
                    return Constants.OpSubtractionMethodName;

                case ArithmeticOperatorMethods.Multiply:
                    return Constants.OpMultiplyMethodName;

                case ArithmeticOperatorMethods.Divide:
                    return Constants.OpDivisionMethodName;
            }

            throw new InvalidOperationException("Invalid arithmetic operation");
        }

        /// <summary>
        /// Emits IL code for the given arithmetic method type.
        /// </summary>
        /// <param name="ilGenerator">ILGenerator instance to emit with.</param>
        /// <param name="method">Arithmeic method to emit.</param>
        /// <exception cref="InvalidOperationException">If method is invalid.</exception>
        private static void EmitArithmeticOperationCode(
            ILGenerator ilGenerator, ArithmeticOperatorMethods method)
        {
            switch (method)
            {
                case ArithmeticOperatorMethods.Add:
                    ilGenerator.Emit(OpCodes.Add);
                    break;

                case ArithmeticOperatorMethods.Subtract:
                    ilGenerator.Emit(OpCodes.Sub);
                    break;

                case ArithmeticOperatorMethods.Multiply:
                    ilGenerator.Emit(OpCodes.Mul);
                    break;

                case ArithmeticOperatorMethods.Divide:
                    ilGenerator.Emit(OpCodes.Div);
                    break;

                default:
                    throw new InvalidOperationException("Invalid arithmetic operation");
            }
        }

        /// <summary>
        /// Writes an arithmetic operator method.
        /// </summary>
        /// <param name="typeBuilder">TypeBuilder object to write the method on.</param>
        /// <param name="typeConstructor">The constructor for this type (typeBuilder).</param>
        /// <param name="baseType">Base type to implicitly convert from.</param>
        /// <param name="method">Arithmetic method to write.</param>
        private static void WriteArithmeticOperatorMethod(
            TypeBuilder typeBuilder,
            ConstructorInfo typeConstructor,
            Type baseType,
            ArithmeticOperatorMethods method)
        {
            var methodBuilder = WriteOperatorMethod(
                typeBuilder, baseType, typeBuilder, GetArithmeticOperatorMethodName(method));

            var ilGenerator = methodBuilder.GetILGenerator();
            // The typedef is boxed so that its Value getter can be called through the typedef
            // interface; this puts the base value on the stack before the right operand.
            ilGenerator.Emit(OpCodes.Ldarg_0);
            ilGenerator.Emit(OpCodes.Box, typeBuilder);
            ilGenerator.Emit(OpCodes.Callvirt, ITypedefMethods.GetValuePropertyMethod(Types.TypedefType.MakeGenericType(baseType)));
            ilGenerator.Emit(OpCodes.Ldarg_1);
            // Overflow is not checked, and integer division by zero raises an exception at run
            // time inside the generated operator.
            EmitArithmeticOperationCode(ilGenerator, method);
            // The raw result is wrapped again by the typedef constructor, so the caller must pass
            // a constructor that takes exactly one base-type value.
            ilGenerator.Emit(OpCodes.Newobj, typeConstructor);
            ilGenerator.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// Gets the method name of the given logical operator method type.
        /// </summary>
        /// <param name="method">LogicalOperatorMethods type to return name for.</param>
        /// <returns>Name of the method.</returns>
        /// <exception cref="InvalidOperationException">If method is invalid.</exception>
        private static string GetLogicalOperatorMethodName(LogicalOperatorMethods method)
        {
            switch (method)
            {
                case LogicalOperatorMethods.And:
                    return Constants.OpAndMethodName;
                case LogicalOperatorMethods.Or:
                    return Constants.OpOrMethodName;
                case LogicalOperatorMethods.Xor:
                    return Constants.OpXorMethodName;
            }

            throw new InvalidOperationException("Invalid logical operator");
        }

        /// <summary>
        /// Emits IL code for the given logical method type.
        /// </summary>
        /// <param name="ilGenerator">ILGenerator instance to emit with.</param>
        /// <param name="method">Logical method to emit.</param>
        /// <exception cref="InvalidOperationException">If method is invalid.</exception>
        private static void EmitLogicalOperationCode(
            ILGenerator ilGenerator, LogicalOperatorMethods method)
        {
            switch (method)
            {
                case LogicalOperatorMethods.And:
                    ilGenerator.Emit(OpCodes.And);
                    break;
                case LogicalOperatorMethods.Or:
                    ilGenerator.Emit(OpCodes.Or);
                    break;
                case LogicalOperatorMethods.Xor:
                    ilGenerator.Emit(OpCodes.Xor);
                    break;
                default:
                    throw new InvalidOperationException("Invalid logical operator");
            }
        }

        /// <summary>
        /// Writes a logical operator method.
        /// </summary>
        /// <param name="typeBuilder">TypeBuilder object to write the method on.</param>
        /// <param name="typeConstructor">The constructor for this type (typeBuilder).</param>
        /// <param name="baseType">Base type to implicitly convert from.</param>
        /// <param name="method">Logical method to write.</param>
        private static void WriteLogicalOperatorMethod(
            TypeBuilder typeBuilder,
            ConstructorInfo typeConstructor,
            Type baseType,
            LogicalOperatorMethods method)
        {
            var methodBuilder = WriteOperatorMethod(
                typeBuilder, baseType, typeBuilder, GetLogicalOperatorMethodName(method));

            var ilGenerator = methodBuilder.GetILGenerator();
            // This follows the same unwrap, operate and rewrap sequence as the arithmetic
            // operators.
            ilGenerator.Emit(OpCodes.Ldarg_0);
            ilGenerator.Emit(OpCodes.Box, typeBuilder);
            ilGenerator.Emit(OpCodes.Callvirt, ITypedefMethods.GetValuePropertyMethod(Types.TypedefType.MakeGenericType(baseType)));
            ilGenerator.Emit(OpCodes.Ldarg_1);
            EmitLogicalOperationCode(ilGenerator, method);
            ilGenerator.Emit(OpCodes.Newobj, typeConstructor);
            ilGenerator.Emit(OpCodes.Ret);
        }
    }
}
