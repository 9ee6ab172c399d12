/*
 * Builds a sequential-layout value type for a parsed struct, along with a companion
 * pointer-wrapper type produced through StructPtrWriter. Each member gets a field writer when it
 * is created and is also recorded in _variables with its access type. Some bitfields are only
 * recorded and get no field writer: named ones of the same type that follow a field-owning
 * bitfield, and unnamed ones. On the first Write, the recorded list is replayed into the pointer
 * writer, which groups bitfield runs and members of anonymous structs and unions. Initialise must
 * run before CreateVariable or CreateVariables, because it allocates _variables and the pointer
 * writer.
 */
using System.Collections.Generic;
using System.Reflection;
using JaldeBex.Parser;

namespace JaldeBex.Export
{
	class StructWriter : TypeWriter
	{
		/// <summary>
		/// Built in Initialise; when the parent is itself a StructWriter, it is nested under the
		/// parent's pointer writer instead of the parent.
		/// </summary>
		private StructPtrWriter _structPtrWriter;
		/// <summary>
		/// Ordered member record replayed by WriteStructPtr, including bitfields that got no field
		/// writer.
		/// </summary>
		private List<VariableItem> _variables;
		/// <summary>
		/// Stops repeated Write calls from adding members to the pointer writer twice.
		/// </summary>
		private bool _written;

		public StructWriter(AssemblyWriter assemblyWriter, IExportWriter parent, string name)
			: base(assemblyWriter, parent, name, Constants.InternalNamespaceName, TypeAttributes, typeof(System.ValueType))
		{
			SetNoNestedTypes();
		}

		/// <summary>
		/// Same as the other public constructor, but forwards size to the base type writer.
		/// </summary>
		public StructWriter(AssemblyWriter assemblyWriter, IExportWriter parent, string name, int size)
			: base(assemblyWriter, parent, name, Constants.InternalNamespaceName, TypeAttributes, typeof(System.ValueType), size)
		{
			SetNoNestedTypes();
		}

		/// <summary>
		/// Lets subclasses supply their own type attributes instead of the public sealed sequential
		/// set.
		/// </summary>
		protected StructWriter(AssemblyWriter assemblyWriter, IExportWriter parent, TypeAttributes attributes, string name)
			: base(assemblyWriter, parent, name, Constants.InternalNamespaceName, attributes, typeof(System.ValueType))
		{
			SetNoNestedTypes();
		}

		public override void Initialise()
		{
			base.Initialise();

			_variables = new List<VariableItem>();

			CreateStructPtrWriter();
		}

		/// <summary>
		/// Uses the overridable factory, registers the writer and records the member for the
		/// pointer replay.
		/// </summary>
		public virtual VariableWriter CreateVariable(AccessTypes accessType, IVariable variable, string fieldName)
		{
			var result = CreateVariableWriter(accessType, variable, fieldName);
			AddVariable(result);
			_variables.Add(new VariableItem(variable, accessType));
			return result;
		}

		public void CreateVariables(IScope scope)
		{
			IVariable previousVariable = null;

			// Example: int a:3; int b:5; int :0; int c:2 gives a a field and makes it previous,
			// records b only, resets previous at :0 and records it, then gives c its own field.
			foreach (var variable in scope.Variables)
			{
				if (variable.Bitfield != null)
				{
					// A named bitfield of the same type as the last field-owning bitfield shares
					// that storage, so it is only recorded, with its access type taken from the
					// scope.
					if ((previousVariable != null) && (previousVariable.Type.Definition == variable.Type.Definition) && !string.IsNullOrEmpty(variable.Name))
					{
						_variables.Add(new VariableItem(variable, scope));
					}
					else
					{
						// Unnamed bitfields never get a field, and a zero width ends the current
						// storage unit.
						if (string.IsNullOrEmpty(variable.Name))
						{
							if (variable.Bitfield.Value == 0)
							{
								previousVariable = null;
							}

							_variables.Add(new VariableItem(variable, scope));
						}
						else
						{
							previousVariable = variable;
							CreateVariable(AccessTypes.Unknown, variable, variable.Name);
						}
					}
				}
				else
				{
					// A non-bitfield member ends any bitfield run.
					previousVariable = null;

					// Members of an anonymous struct or union are flattened into this struct
					// instead of getting a field of the anonymous type.
					if (VariableType.IsAnonymousTypeVariable(variable))
					{
						CreateAnonymousTypeVariable(AccessTypes.Unknown, variable);
					}
					else
					{
						CreateVariable(AccessTypes.Unknown, variable, variable.Name);
					}
				}
			}
		}

		/// <summary>
		/// Definitions that are neither a struct nor a union produce nothing.
		/// </summary>
		private void CreateAnonymousTypeVariable(AccessTypes accessType, IVariable variable)
		{
			if (variable.Type.Definition is IStruct structDefinition)
			{
				CreateAnonymousStructVariables(accessType, structDefinition);
			}
			else if (variable.Type.Definition is IUnion unionDefinition)
			{
				CreateAnonymousUnionVariables(accessType, unionDefinition);
			}
		}

		/// <summary>
		/// Recurses, so nested anonymous types are flattened too, and each member keeps the
		/// caller's access type.
		/// </summary>
		private void CreateAnonymousStructVariables(AccessTypes accessType, IStruct structDefinition)
		{
			foreach (var variable in structDefinition.Members.Variables)
			{
				if (VariableType.IsAnonymousTypeVariable(variable))
				{
					CreateAnonymousTypeVariable(accessType, variable);
				}
				else
				{
					CreateVariable(accessType, variable, variable.Name);
				}
			}
		}

		/// <summary>
		/// One group writer is created from the first union member, and later members join it so
		/// that they overlap.
		/// </summary>
		private void CreateAnonymousUnionVariables(AccessTypes accessType, IUnion unionDefinition)
		{
			UnionGroupVariableWriter unionVariableWriter = null;

			foreach (var variable in unionDefinition.Members.Variables)
			{
				if (unionVariableWriter == null)
				{
					unionVariableWriter = new UnionGroupVariableWriter(AssemblyWriter, this, TypeBuilder, variable, accessType);
					AddVariable(unionVariableWriter);
				}
				else
				{
					unionVariableWriter.AddVariable(variable);
				}

				// Union members enter the pointer replay only when the access type is Unknown.
				if (accessType == AccessTypes.Unknown)
				{
					_variables.Add(new VariableItem(variable, accessType));
				}
			}
		}

		/// <summary>
		/// Override point for subclasses that need a different field writer.
		/// </summary>
		protected virtual VariableWriter CreateVariableWriter(AccessTypes accessType, IVariable variable, string fieldName)
		{
			return new VariableWriter(AssemblyWriter, this, TypeBuilder, variable, fieldName, accessType);
		}

		public StructPtrWriter StructPtrType
		{
			get { return _structPtrWriter; }
		}

		private static TypeAttributes TypeAttributes
		{
			get { return TypeAttributes.Public | TypeAttributes.SequentialLayout | TypeAttributes.Sealed | TypeAttributes.BeforeFieldInit; }
		}

		private void CreateStructPtrWriter()
		{
			var structWriter = Parent as StructWriter;
			if (structWriter == null)
			{
				_structPtrWriter = CreateStructPtrWriter(Parent);
			}
			else
			{
				_structPtrWriter = CreateStructPtrWriter(structWriter.StructPtrType);
			}
			_structPtrWriter.Initialise();
		}

		protected virtual StructPtrWriter CreateStructPtrWriter(IExportWriter parent)
		{
			return new StructPtrWriter(AssemblyWriter, parent, this);
		}

		/// <summary>
		/// Writes the value type only, skipping the pointer writer and nested types.
		/// </summary>
		public virtual void WriteStructOnly()
		{
			base.Write();
		}

		public override void Write()
		{
			base.Write();

			if (!_written)
			{
				WriteStructPtr(_structPtrWriter);
				_written = true;
			}

			// Until the declaring type exists, the pointer writer and nested types wait for a
			// later Write call.
			if (Types.IsDeclaringTypeCreated(TypeBuilder))
			{
				_structPtrWriter.Write();
				NestedTypes.Write();
			}
		}

		public void WriteStructPtr(StructPtrWriter structPtrWriter)
		{
			// Consecutive bitfields of one type are collected and emitted as a single bitfield
			// variable, and consecutive members of one anonymous parent share a single anonymous
			// writer.
			var bitfieldVariables = new List<IVariable>();
			AccessTypes bitfieldAccessType = AccessTypes.Unknown;
			StructPtrAnonymousVariableWriter anonymousVariableWriter = null;
			IDefinition anonymousVariableWriterParent = null;

			foreach (var variable in _variables)
			{
				if (variable.Definition.Bitfield != null)
				{
					// A pending group is flushed when the type changes or when an unnamed
					// zero-width bitfield appears.
					if ((bitfieldVariables.Count > 0) && ((bitfieldVariables[0].Type.Definition != variable.Definition.Type.Definition) || (string.IsNullOrEmpty(variable.Definition.Name) && (variable.Definition.Bitfield.Value == 0))))
					{
						structPtrWriter.CreateBitfieldVariable(bitfieldVariables, bitfieldAccessType);
						bitfieldVariables.Clear();
					}

					// Unnamed bitfields with a nonzero width are still added, so padding bits take
					// space in the group, while zero-width ones only act as separators.
					if (variable.Definition.Bitfield.Value > 0)
					{
						if (bitfieldVariables.Count == 0)
						{
							// A group takes the access type of its first member.
							bitfieldAccessType = variable.AccessType;
						}
						bitfieldVariables.Add(variable.Definition);
					}
				}
				else
				{
					if (bitfieldVariables.Count > 0)
					{
						structPtrWriter.CreateBitfieldVariable(bitfieldVariables, bitfieldAccessType);
						bitfieldVariables.Clear();
					}

					// A member whose parent has no name comes from an anonymous struct or union.
					if (string.IsNullOrEmpty(variable.Definition.Parent.Name))
					{
						if ((anonymousVariableWriter == null) || (anonymousVariableWriterParent != variable.Definition.Parent))
						{
							anonymousVariableWriterParent = variable.Definition.Parent;
							anonymousVariableWriter = new StructPtrAnonymousVariableWriter(structPtrWriter);
						}
						anonymousVariableWriter.WriteVariable(variable.Definition, variable.AccessType);
					}
					else
					{
						structPtrWriter.CreateVariable(variable.Definition, variable.AccessType, variable.Definition.Name);
					}
				}

				// A member with a named parent ends the anonymous run, so a later anonymous member
				// starts a fresh writer even if its parent is the same.
				if (!string.IsNullOrEmpty(variable.Definition.Parent.Name))
				{
					anonymousVariableWriter = null;
					anonymousVariableWriterParent = null;
				}
			}

			// Flushes a bitfield group still pending at the end of the list.
			if (bitfieldVariables.Count > 0)
			{
				structPtrWriter.CreateBitfieldVariable(bitfieldVariables, bitfieldAccessType);
				bitfieldVariables.Clear();
			}
		}

		/// <summary>
		/// Each nested definition is handed to AssemblyWriter.CreateType; the other CreateNested
		/// methods do the same for their kinds.
		/// </summary>
		public void CreateNestedStructs(IList<IStruct> structs)
		{
			foreach (var nestedStructType in structs)
			{
				AssemblyWriter.CreateType(nestedStructType);
			}
		}

		public void CreateNestedClasses(IList<IClass> classes)
		{
			foreach (var nestedClass in classes)
			{
				AssemblyWriter.CreateType(nestedClass);
			}
		}

		public void CreateNestedUnions(IList<IUnion> unions)
		{
			foreach (var nestedUnionType in unions)
			{
				AssemblyWriter.CreateType(nestedUnionType);
			}
		}

		public void CreateNestedEnums(IList<IEnum> enums)
		{
			foreach (var nestedEnumType in enums)
			{
				AssemblyWriter.CreateType(nestedEnumType);
			}
		}

		public void CreateNestedTypedefs(IList<ITypedef> typedefs)
		{
			foreach (var nestedTypedefType in typedefs)
			{
				AssemblyWriter.CreateType(nestedTypedefType);
			}
		}

		/// <summary>
		/// Pairs a member with its access type, given directly or obtained from the scope.
		/// </summary>
		private class VariableItem
		{
			public VariableItem(IVariable variable, AccessTypes accessType)
			{
				Definition = variable;
				AccessType = accessType;
			}

			public VariableItem(IVariable variable, IScope scope)
			{
				Definition = variable;
				AccessType = scope.GetMemberDefinitionAccessType(variable);
			}

			public IVariable Definition { get; set; }

			public AccessTypes AccessType { get; set; }
		}
	}
}
