/*
 * Flattens anonymous unions and structs into concrete members through
 * StructPtrWriter.CreateVariable, giving each named member a byte offset relative to the field
 * that holds it. WriteVariable recurses through nameless members: union members all share the
 * incoming offset, while struct members advance it by the aligned size of the previous member. The
 * _fieldName state persists across the recursion, so members reached through a union keep
 * reporting the name chosen first, while plain struct members each report their own.
 */
using System;
using JaldeBex.Parser;

namespace JaldeBex.Export
{
    class StructPtrAnonymousVariableWriter
    {
        private StructPtrWriter _writer;
        /// <summary>
        /// Set by the first named member and replaced only for struct members not under an
        /// anonymous union; it is never cleared, so it carries over between calls on the same
        /// instance.
        /// </summary>
        private string _fieldName;

        public StructPtrAnonymousVariableWriter(StructPtrWriter writer)
        {
            _writer = writer;
        }

        public void WriteVariable(IVariable variable, AccessTypes accessType)
        {
            // A top-level call starts at offset 0 from the field.
            WriteVariable(variable, accessType, 0);
        }

        private void WriteVariable(IVariable variable, AccessTypes accessType, int offsetFromField)
        {
            if (string.IsNullOrEmpty(variable.Name))
            {
                IUnion union = variable.Type.Definition as IUnion;
                IStruct structDefinition = variable.Type.Definition as IStruct;
                if (union != null)
                {
                    foreach (IVariable unionVariable in union.Members.Variables)
                    {
                        // Every union member gets the same offset, e.g. a union reached at offset
                        // 8 writes all of its members at 8.
                        WriteVariable(unionVariable, union.Members.GetMemberDefinitionAccessType(unionVariable), offsetFromField);
                    }
                }
                else if (structDefinition != null)
                {
                    int lastMemberSize = 0;
                    int offset = offsetFromField;
                    bool first = true;
                    foreach (IVariable structVariable in structDefinition.Members.Variables)
                    {
                        // The first member sits at offsetFromField; each later one adds the
                        // previous member's size padded by StructByteAligner for its own
                        // alignment, so with a start of 8 the second member lands at 8 plus the
                        // first member's aligned size.
                        if (!first)
                        {
                            int alignment = StructByteAligner.GetAlignment(structVariable);
                            offset += StructByteAligner.GetAlignedSize(lastMemberSize, alignment);
                        }
                        else
                            first = false;

                        WriteVariable(structVariable, structDefinition.Members.GetMemberDefinitionAccessType(structVariable), offset);
                        // Recorded after the recursive call so the next iteration pads past this
                        // member.
                        lastMemberSize = DefinitionTypeSizer.GetDefinitionSize(structVariable);
                    }
                }
                else
                    throw new JaldeBexExportException("Only anonymous unions & structs are supported", variable);
            }
            else
            {
                IUnion union = variable.Parent as IUnion;
                IStruct structDefinition = variable.Parent as IStruct;
                if (union != null)
                {
                    if (string.IsNullOrEmpty(_fieldName))
                        _fieldName = variable.Name;
                }
                else if (structDefinition != null)
                {
                    // A struct member takes its own name unless IsPartOfUnion finds that its chain
                    // of anonymous parents leads up to a union, in which case it keeps the name
                    // already chosen for that storage.
                    if (string.IsNullOrEmpty(_fieldName) || !IsPartOfUnion(variable))
                        _fieldName = variable.Name;
                }
              
                _writer.CreateVariable(variable, _fieldName, accessType, offsetFromField);
            }
        }

        private bool IsPartOfUnion(IVariable variable)
        {
            IDefinition definition = variable.Parent;
            // Climbs through nameless ancestors and stops at the definition whose parent is named
            // or absent; only that outermost anonymous definition decides the result.
            while (definition.Parent != null && string.IsNullOrEmpty(definition.Parent.Name))
            {
                definition = definition.Parent;
            }

            return definition is IUnion;
        }
    }
}
