/*
 * Emits a union as a sealed sequential struct whose size matches the native union: one private pad
 * field of the type chosen for the union's alignment, then a private byte array marshalled by
 * value for the remaining bytes. Member variables are written through union variable writers that
 * the base struct writer asks for, and pointer access goes through a union pointer writer.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using JaldeBex.Parser;
using JaldeBex.Marshal;
using System.Runtime.InteropServices;

namespace JaldeBex.Export
{
	internal class UnionWriter : StructWriter
	{
		private bool _written;
		private IUnion _union;
		
		private static TypeAttributes TypeAttributes
		{
			get
			{
				return TypeAttributes.Public | TypeAttributes.SequentialLayout | TypeAttributes.Sealed | TypeAttributes.BeforeFieldInit;
			}
		}

		public UnionWriter(AssemblyWriter assemblyWriter, IExportWriter parent, string name, IUnion union)
			: base(assemblyWriter, parent, TypeAttributes, name)
		{
			_union = union;
		}

		/// <summary>
		/// Holds every variable writer created for this union, in creation order.
		/// </summary>
		List<UnionVariableWriter> _variableWriters = new List<UnionVariableWriter>();

		protected override VariableWriter CreateVariableWriter(AccessTypes accessType, IVariable variable, string fieldName)
		{
			UnionVariableWriter variableWriter = new UnionVariableWriter(AssemblyWriter, this, TypeBuilder, variable, accessType);
			_variableWriters.Add(variableWriter);
			return variableWriter;
		}

		public override void WriteStructOnly()
		{
			// Guards the layout fields so they are defined only once; the base method is still
			// called on every call.
			if (!_written)
			{
                _written = true;

			    int unionSize = DefinitionTypeSizer.GetDefinitionSize(_union);

                // Alignment falls back to 2 when there is no union definition.
                int unionAlignment = _union == null ? 2 : StructByteAligner.GetAlignment(_union);
                
                Type alignerType = StructByteAligner.GetAlignerVariableType(unionAlignment);
                
                if (alignerType == null)
                    throw new JaldeBexExportException("Invalid largest variable size", _union);

                // The pad field comes first and carries the union's alignment in the sequential
                // layout.
                TypeBuilder.DefineField("padField", alignerType, FieldAttributes.Private);

                // Subtracts the alignment from the total size, so a union of size 8 with alignment
                // 4 leaves 4 bytes for the data array. When nothing is left, no array is defined.
                unionSize -= unionAlignment;

			    if (unionSize > 0)
			    {
                    FieldBuilder fieldBuilder = TypeBuilder.DefineField("data", Types.ByteType.MakeArrayType(), FieldAttributes.Private);
                    // Marks the byte array as a by-value array of the remaining size, so the
                    // marshalled struct takes up the full union size.
                    var attrBuilder = new CustomAttributeBuilder(MarshalAsAttributeWriter.MarshalAsAttributeConstructorInfo, new object[] { UnmanagedType.ByValArray }, new[] { MarshalAsAttributeWriter.MarshalAsAttributeSizeConstFieldInfo }, new object[] { unionSize });
                    fieldBuilder.SetCustomAttribute(attrBuilder);
			    }
			}

            base.WriteStructOnly();
		}

		protected override StructPtrWriter CreateStructPtrWriter(IExportWriter parent)
		{
			return new UnionPtrWriter(AssemblyWriter, parent, this);
		}
	}
}
