/*
 * Creates and remembers the writers for named structs, unions, enums, typedefs and
 * function-pointer typedefs under one parent. Each Create method looks the name up first. A new
 * writer is registered in the name dictionary, the writer list and the assembly writer before it
 * is initialised. An existing writer is checked against the expected kind and appended to the list
 * again. WriteStructsOnly and Write walk that list, and the static CreateType routes nested
 * definitions through the writers of the types that contain them.
 */
using System;
using System.Collections.Generic;
using JaldeBex.Parser;

namespace JaldeBex.Export
{
    /// <summary>
    /// Represents a class is used to create other types writers. Entities can store an anonymous types reference
    /// and then create anonymous types as required.
    /// </summary>
    class TypeWriterFactory
    {
        /// <summary>
        /// Maps each name to the single writer of whatever kind first claimed it.
        /// </summary>
        Dictionary<string, ITypeWriter> _types = new Dictionary<string, ITypeWriter>();
        /// <summary>
        /// Holds every writer created or handed out, in that order. A writer is appended again each
        /// time an existing one is returned, so the list can hold duplicates.
        /// </summary>
        List<ITypeWriter> _typeWriters = new List<ITypeWriter>();
        IExportWriter _parent;
        bool _written;

        public TypeWriterFactory(IExportWriter parent)
        {
            _parent = parent;
        }

        public StructWriter CreateStruct(IClassStructBase definition)
        {
            // Some structures are anonymous (such as those referenced
            // from arrays) so if they don't have a name we just return
            // nothing
            if (string.IsNullOrEmpty(definition.Name))
            {
                return null;
            }

            ITypeWriter existingWriter = FindType(definition.Name);
            StructWriter writer = existingWriter as StructWriter;

            // A name already held by a writer of another kind, such as an enum, is an error rather
            // than a second type.
            if (writer == null && existingWriter != null)
            {
                throw new JaldeBexExportException("Type is not a Struct", definition);
            }

            if (writer != null)
            {
                _typeWriters.Add(writer);
                return writer;
            }
            else
            {
                // A struct with no member variables gets a writer built with an extra argument of
                // 1. Both branches apply the definition's packing, falling back to
                // ParserConstants.DefaultPackingSize.
                if (definition.Members.Variables.Count == 0)
                {
                    writer = new StructWriter(_parent.AssemblyWriter, _parent, definition.Name, 1);
                    writer.PackingSize = (System.Reflection.Emit.PackingSize)DefinitionPackingHelper.GetPackingSize(definition, ParserConstants.DefaultPackingSize);
                }
                else
                {
                    writer = new StructWriter(_parent.AssemblyWriter, _parent, definition.Name);
                    writer.PackingSize = (System.Reflection.Emit.PackingSize)DefinitionPackingHelper.GetPackingSize(definition, ParserConstants.DefaultPackingSize);
                }
                // Registering before Initialise and CreateVariables means any lookup of this name
                // made while the members are created finds this writer instead of starting
                // another.
                AddType(writer.Name, definition, writer);
                writer.Initialise();
                writer.CreateVariables(definition.Members);

                return writer;
            }
        }

        public DelegateWriter CreateTypedefDelegate(ITypedef functionPointer)
        {
            DelegateWriter delegateWriter = null;
            ITypeWriter writer = FindType(functionPointer.Name);

            if (writer == null)
            {
                delegateWriter = new DelegateWriter(_parent.AssemblyWriter, _parent, functionPointer);
                AddType(delegateWriter.Name, functionPointer, delegateWriter);
                // Parameters are initialised only after registration, the same order used for
                // structs.
                delegateWriter.InitialiseParameters();
            }
            else
            {
                delegateWriter = writer as DelegateWriter;
                if (delegateWriter == null)
                {
                    throw new JaldeBexExportException(string.Format("Name {0} is not a delegate", functionPointer.Name), functionPointer);
                }

                _typeWriters.Add(delegateWriter);
            }

            return delegateWriter;
        }

        public TypedefWriter CreateTypedef(ITypedef typedef)
        {
            TypedefWriter typedefWriter = null;

            ITypeWriter writer = FindType(typedef.Name);

            if (writer == null)
            {
                typedefWriter = new TypedefWriter(_parent.AssemblyWriter, _parent, typedef);
                AddType(typedefWriter.Name, typedef, typedefWriter);
                typedefWriter.Initialise();
            }
            else
            {
                typedefWriter = writer as TypedefWriter;
                if (typedefWriter == null)
                {
                    throw new JaldeBexExportException(string.Format("Name {0} is not a typedef", typedef.Name), typedef);
                }

                _typeWriters.Add(typedefWriter);
            }

            return typedefWriter;
        }

        public EnumWriter CreateEnum(IEnum definition)
        {
            EnumWriter enumWriter = null;

            ITypeWriter writer = FindType(definition.Name);

            if (writer == null)
            {
                enumWriter = new EnumWriter(_parent.AssemblyWriter, _parent, definition, System.Reflection.TypeAttributes.Public);
                AddType(enumWriter.Name, definition, enumWriter);
            }
            else
            {
                enumWriter = writer as EnumWriter;
                if (enumWriter == null)
                {
                    throw new JaldeBexExportException(string.Format("Name {0} is not an enum", definition.Name), definition);
                }

                _typeWriters.Add(enumWriter);
            }

            return enumWriter;
        }

        public StructWriter CreateUnion(IUnion definition)
        {
            StructWriter unionWriter = null;

            // An unnamed union returns null without any lookup.
            if (!string.IsNullOrEmpty(definition.Name))
            {
                ITypeWriter writer = FindType(definition.Name);
                if (writer == null)
                {
                    // A new union gets a UnionWriter, but the lookup accepts any StructWriter, so
                    // an existing struct with this name is returned as the union.
                    unionWriter = new UnionWriter(_parent.AssemblyWriter, _parent, definition.Name, definition);
                    AddType(unionWriter.Name, definition, unionWriter);
                    unionWriter.Initialise();
                    unionWriter.CreateVariables(definition.Members);
                }
                else
                {
                    unionWriter = writer as StructWriter;
                    if (unionWriter == null)
                    {
                        throw new JaldeBexExportException(string.Format("Name {0} is not a union", definition.Name), definition);
                    }

                    _typeWriters.Add(unionWriter);
                }
            }

            return unionWriter;
        }

        public ITypeWriter FindType(string name)
        {
            ITypeWriter writer;
            // A missing name yields null rather than an exception.
            _types.TryGetValue(name, out writer);

            return writer;
        }

        public void AddType(string name, IDefinition definition, ITypeWriter writer)
        {
            // Dictionary.Add throws ArgumentException on a duplicate name. Every Create method
            // here calls FindType first, so it only reaches this point for a new name.
            _types.Add(name, writer);
            _typeWriters.Add(writer);

            _parent.AssemblyWriter.AddType(definition, writer);
        }

        /// <summary>
        /// Lets struct and typedef writers emit their layout in list order. Other writer kinds are
        /// skipped, and duplicated entries are visited each time they appear.
        /// </summary>
        public void WriteStructsOnly()
        {
            foreach (ITypeWriter typeWriter in _typeWriters)
            {
                StructWriter structWriter = typeWriter as StructWriter;
                if (structWriter != null)
                {
                    structWriter.WriteStructOnly();
                }

                TypedefWriter typedefWriter = typeWriter as TypedefWriter;
                if (typedefWriter != null)
                {
                    typedefWriter.WriteStructOnly();
                }
            }
        }

        public void Write()
        {
            if (!_written)
            {
                // Set before writing starts, so a call to Write made while the loop below is
                // running returns at once.
                _written = true;

                List<ITypeWriter> oldWriters = new List<ITypeWriter>(_typeWriters);

                int added = 0;
                // Writing one type can create further writers, so the list is copied and written
                // again until a pass ends with the count it started with. For example, 3 writers
                // whose writing adds one give a second pass over 4, and if that pass adds none the
                // loop stops. Each pass calls Write on every entry, including entries already
                // written.
                while (added != oldWriters.Count)
                {
                    added = oldWriters.Count;
                    foreach (ITypeWriter typeWriter in oldWriters)
                    {
                        typeWriter.Write();
                    }

                    oldWriters = new List<ITypeWriter>(_typeWriters);
                }
            }
        }

        /// <summary>
        /// Containing definitions are created in the order the navigator returns them, and each new
        /// writer becomes the creator for the next. The final definition is therefore created by
        /// the writer of the last container in that list. A container whose writer cannot create
        /// types stops the export with JaldeBexExportException.
        /// </summary>
        public static ITypeWriter CreateType(IDefinition definition, ITypeCreator typeCreator)
        {
            IStandardType standardType = definition as IStandardType;

            if (standardType == null)
            {
                IList<IDefinition> types = ExportNamespaceNavigator.GetContainingTypes(definition);
                foreach (IDefinition containingDefinition in types)
                {
                    ITypeWriter innerType = CreateTypeInternal(containingDefinition, typeCreator);
                    typeCreator = innerType as ITypeCreator;
                    if (typeCreator == null)
                    {
                        throw new JaldeBexExportException(string.Format("Types of {0} cannot contain type definitions", containingDefinition.GetType().Name), containingDefinition);
                    }
                }

                return CreateTypeInternal(definition, typeCreator);
            }
            else
            {
                // Built-in standard types never get a writer from this factory.
                throw new InvalidOperationException("Cannot create a standard type");
            }
        }

        private static ITypeWriter CreateTypeInternal(IDefinition definition, ITypeCreator typeCreator)
        {
            IInterface @interface = definition as IInterface;
            if (@interface != null)
            {
                throw new JaldeBexExportException("Interfaces not implemented yet", definition);
            }

            IEnum @enum = definition as IEnum;
            if (@enum != null)
            {
                return typeCreator.CreateEnum(@enum);
            }

            ITypedef typedef = definition as ITypedef;
            if (typedef != null)
            {             
                // A typedef whose target is a function pointer becomes a delegate, and any other
                // typedef gets a TypedefWriter.
                IFunctionPointer functionPointer = typedef.Type.Definition as IFunctionPointer;
                if (functionPointer == null)
                {
                    return typeCreator.CreateTypedef(typedef);
                }
                else
                {
                    return typeCreator.CreateTypedefDelegate(typedef);
                }
            }

            // Unions are tested before the general IClassStructBase case, so a union is never
            // handed to CreateStruct.
            IUnion union = definition as IUnion;
            if (union != null)
            {
                return typeCreator.CreateUnion(union);
            }

            IClassStructBase structBase = definition as IClassStructBase;
            if (structBase != null)
            {
                return typeCreator.CreateStruct(structBase);
            }

            // Any other definition kind stops the export here, as interfaces do above.
            throw new JaldeBexExportException(string.Format("Type of {0} is not supported", definition.GetType().Name), definition);
        }
    }
}
