/*
 * A struct pointer writer for unions that places every field at offset zero, so all members
 * overlap.
 */
using System;
using System.Reflection;

namespace JaldeBex.Export
{
    internal class UnionPtrWriter : StructPtrWriter
    {
        public UnionPtrWriter(AssemblyWriter assemblyWriter, IExportWriter parent, ITypeWriter container)
            : base(assemblyWriter, parent, container)
        {
        }

        public UnionPtrWriter(AssemblyWriter assemblyWriter, string name, IExportWriter parent, ITypeWriter container)
            : base(assemblyWriter, name, parent, container)
        {
        }

        /// <summary>
        /// Ignores the type, field and offset arguments, bypassing the base offset computation.
        /// </summary>
        protected override long GetFieldOffset(Type type, System.Reflection.FieldInfo field, int offsetFromField)
        {
            return 0;
        }
    }
}
