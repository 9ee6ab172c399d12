namespace JaldeBex.Export
{
    using System;
    using System.Reflection;
    using System.Reflection.Emit;
    using JaldeBex.Parser;

    /// <summary>
    /// Writes implicit conversions for handling typedeffed delegates.
    /// </summary>
    internal class TypedefDelegateWriter : TypeWriter
    {
        /// <summary>
        /// Backing value for determining whether this type has been written.
        /// </summary>
        private bool _written;

        /// <summary>
        /// Base type of the typedeffed delegate.
        /// </summary>
        private DelegateWriter _baseDelegateWriter;

        /// <summary>
        /// Copy constructor for this type.
        /// </summary>
        private ConstructorBuilder _copyConstructor;

        /// <summary>
        /// Initializes a new instance of the TypedefDelegateWriter class.
        /// </summary>
        /// <param name="assemblyWriter">Assembly writer creating the code.</param>
        /// <param name="parent">Parent container of this type.</param>
        /// <param name="baseDelegateWriter">Writer of the delegate the typedef is based on.</param>
        /// <param name="name">Name of the typedef.</param>
        public TypedefDelegateWriter(
            AssemblyWriter assemblyWriter, IExportWriter parent, DelegateWriter baseDelegateWriter, string name)
            : base(assemblyWriter, parent, name, string.Empty, TypeAttributes, baseDelegateWriter.Type)
        {
            // Initialise runs before the base type is stored, so it must not depend on the base
            // writer field.
            Initialise();

            _baseDelegateWriter = baseDelegateWriter;
        }

        /// <summary>
        /// Writes the type.
        /// </summary>
        public override void Write()
        {
            // The guard keeps constructors and the conversion from being defined twice when Write
            // is called again, while the base write still runs each time.
            if (!_written)
            {
                WriteConstructors();
                WriteImplictConvert();

                _written = true;
            }

            base.Write();
        }

        /// <summary>
        /// Gets the typeattributes this type should have.
        /// </summary>
        private static TypeAttributes TypeAttributes
        {
            get
            {
                return TypeAttributes.Public | TypeAttributes.AutoClass;
            }
        }

        /// <summary>
        /// Writes a constructor for a base type with a single parameter.
        /// </summary>
        /// <param name="types">Array of types to write constructor overload for.</param>
        /// <param name="parameterNames">Array of names to assign to the constructor parameters.</param>
        /// <returns>Created construct builder.</returns>
        private ConstructorBuilder WriteConstructor(Type[] types, string[] parameterNames)
        {
            var constructor = TypeBuilder.DefineConstructor(
                MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig,
                CallingConventions.Standard,
                types);

            // Get Il Generator to emit code with
            var ilGenerator = constructor.GetILGenerator();

            // Emit base call to ctor
            ilGenerator.Emit(OpCodes.Ldarg_0);
            // Arguments are pushed in order after this, so the base constructor must take exactly
            // the same parameter types.
            for (int i = 0; i < types.Length; i++)
            {
                ILEmitter.PushArgumentOntoStack(ilGenerator, i + 1);
            }

            var baseCtor = BaseType.GetConstructor(types);
            // A missing base overload fails at generation time rather than producing invalid code.
            if (baseCtor == null)
            {
                throw new InvalidOperationException("Couldn't get ctor");
            }

            ilGenerator.Emit(OpCodes.Call, baseCtor);

            // End constructor
            ilGenerator.Emit(OpCodes.Ret);

            // Assign parameter names using reflection
            var argumentCount = 1;
            // Parameter positions start at 1 because position 0 refers to the return value.
            foreach (var parameterName in parameterNames)
            {
                constructor.DefineParameter(argumentCount, ParameterAttributes.None, parameterName);
                argumentCount++;
            }

            return constructor;
        }

        /// <summary>
        /// Writes the copy constructor for this type.
        /// </summary>
        private void WriteCopyConstructor()
        {
            // The copy constructor is protected, so outside code can reach it only through the
            // implicit conversion.
            _copyConstructor = TypeBuilder.DefineConstructor(
                MethodAttributes.Family | MethodAttributes.HideBySig,
                CallingConventions.Standard,
                new[] { BaseType });

            // Get Il Generator to emit code with
            var ilGenerator = _copyConstructor.GetILGenerator();
            ilGenerator.Emit(OpCodes.Ldarg_0);
            ilGenerator.Emit(OpCodes.Ldarg_1);
            ilGenerator.Emit(OpCodes.Call, _baseDelegateWriter.CopyConstructor);
            ilGenerator.Emit(OpCodes.Ret);

            _copyConstructor.DefineParameter(1, ParameterAttributes.None, "other");
        }

        /// <summary>
        /// Writes the constructors available on this type.
        /// </summary>
        private void WriteConstructors()
        {
            // Write constructor with method parameter
            var types = new[] { _baseDelegateWriter.PublicDelegateType };
            WriteConstructor(types, new[] { "handler" });

            // Write constructor with intptr parameter
            types = new[] { Types.IntPtrType };
            WriteConstructor(types, new[] { "pointer" });

            // Write constructor with method and pininternal parameters
            types = new[] { _baseDelegateWriter.PublicDelegateType, Types.BoolType };
            WriteConstructor(types, new[] { "handler", "accumulatePins" });

            // Write constructor with intptr and pininternal parameters
            types = new[] { Types.IntPtrType, Types.BoolType };
            WriteConstructor(types, new[] { "pointer", "accumulatePins" });

            // Write protected copy constructor
            WriteCopyConstructor();
        }

        /// <summary>
        /// Writes the implicit converter to convert from base type to this type.
        /// </summary>
        private void WriteImplictConvert()
        {
            var methodBuilder = TypeBuilder.DefineMethod(
                Constants.ImplicitConvertMethodName,
                MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Static |
                MethodAttributes.HideBySig | MethodAttributes.SpecialName,
                CallingConventions.Standard,
                Type,
                new[] { _baseDelegateWriter.Type });

            var ilGenerator = methodBuilder.GetILGenerator();
            ilGenerator.Emit(OpCodes.Ldarg_0);
            // The conversion wraps the base delegate object through the copy constructor, so
            // WriteConstructors must already have run.
            ilGenerator.Emit(OpCodes.Newobj, _copyConstructor);
            ilGenerator.Emit(OpCodes.Ret);
        }
    }
}
