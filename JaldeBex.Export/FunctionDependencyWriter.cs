/*
 * Makes sure the types that the recorded functions and variables refer to are created and written.
 * The public entry runs three stages over the same lists. The first creates missing type writers
 * without writing anything, the second writes struct and typedef layouts only, and the third
 * writes every known type fully. Each stage repeats passes through FunctionDependencySwitcher
 * until the number of definitions without a type writer stops changing. In each pass a fresh
 * SwitcherHandler decides what happens to every definition the switcher reports.
 */
using System.Collections.Generic;
using JaldeBex.Parser;

namespace JaldeBex.Export
{
    static internal class FunctionDependencyWriter
    {
        static public void WriteFunctionDependencies(
            AssemblyWriter assemblyWriter, 
            Dictionary<IDefinition, ITypeWriter> definitionToTypeWriterMap, 
            IList<IFunction> functions,
            IList<IVariable> variables)
        {
            // The algorithm to determining type dependency order requires 3 steps, each step will write the types in 
            //  a more complete form then the previous step. Each step is essentially same and the only difference
            //  is the delegate handler that is called.
            WriteFunctionDependencies(assemblyWriter, definitionToTypeWriterMap, functions, variables, new WriteTypeHandler(NoWriteHandler), new CreateTypeHandler(CreateType));
            // This stage and the next run after all creation is done, and neither of them creates
            // writers.
            WriteFunctionDependencies(assemblyWriter, definitionToTypeWriterMap, functions, variables, new WriteTypeHandler(WriteStructsOnlyHandler), new CreateTypeHandler(NoCreateType));
            WriteFunctionDependencies(assemblyWriter, definitionToTypeWriterMap, functions, variables, new WriteTypeHandler(WriteAllHandler), new CreateTypeHandler(NoCreateType));
        }

        static private void WriteFunctionDependencies(
            AssemblyWriter assemblyWriter,
            Dictionary<IDefinition, ITypeWriter> definitionToTypeWriterMap, 
            IList<IFunction> functions,
            IList<IVariable> variables,
            WriteTypeHandler writeTypeHandler,
            CreateTypeHandler createTypeHandler)
        {
            // The two starting values differ, so at least one pass always runs. The loop ends once
            // two consecutive passes leave the same count unresolved: counts 3, then 1, then 1
            // stop after the third pass, and a first pass with 0 stops at once.
            int priorCountOfDefinitionsNotHandled = -1;
            int currentCountOfDefinitionsNotHandled = 0;

            while (priorCountOfDefinitionsNotHandled != currentCountOfDefinitionsNotHandled)
            {
                // A new handler each pass resets the handled and not-found maps. Every definition
                // is therefore visited again and may now find a writer added to the map since the
                // earlier pass.
                SwitcherHandler switcherHandler = new SwitcherHandler(assemblyWriter, definitionToTypeWriterMap, writeTypeHandler, createTypeHandler);

                // Determine the core order methods reference types.
                FunctionDependencySwitcher switcher = new FunctionDependencySwitcher(switcherHandler.GetOnDefinitionHandler());
                foreach (IFunction function in functions)
                {
                    switcher.OnFunction(function);
                }

                // Repeat the process for variables.
                foreach (IVariable variable in variables)
                {
                    switcher.OnVariable(variable);
                }

                priorCountOfDefinitionsNotHandled = currentCountOfDefinitionsNotHandled;
                currentCountOfDefinitionsNotHandled = switcherHandler.NotFound;
            }
        }

        /// <summary>
        /// Only enums, classes or structs, unions and typedefs are passed on for creation. Other
        /// definitions the switcher reports stay in the not-found count.
        /// </summary>
        static private void CreateType(AssemblyWriter assemblyWriter, IDefinition definition)
        {
            if ((definition is IEnum) ||
                (definition is IClassStructBase) ||
                (definition is IUnion) ||
                (definition is ITypedef))
            {
                assemblyWriter.CreateType(definition);
            }
        }

        static private void NoCreateType(AssemblyWriter assemblyWriter, IDefinition definition)
        {
            // No handling...
        }

        static private void NoWriteHandler(ITypeWriter typeWriter)
        {
            // No handling...
        }

        /// <summary>
        /// Struct writers and typedef writers both get the struct-only write; any other writer is
        /// left alone in this stage.
        /// </summary>
        static private void WriteStructsOnlyHandler(ITypeWriter typeWriter)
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

        static private void WriteAllHandler(ITypeWriter typeWriter)
        {
            typeWriter.Write();
        }

        /// <summary>
        /// Per-pass state: it records which definitions were seen and which lacked a type writer,
        /// and applies the stage's two handlers.
        /// </summary>
        class SwitcherHandler
        {
            public SwitcherHandler(
                AssemblyWriter assemblyWriter,
                Dictionary<IDefinition, ITypeWriter> definitionToTypeWriterMap,
                WriteTypeHandler writeTypeHandler,
                CreateTypeHandler createTypeHandler)
            {
                _definitionToTypeWriterMap = definitionToTypeWriterMap;
                _writeTypeHandler = writeTypeHandler;
                _createTypeHandler = createTypeHandler;
                _assemblyWriter = assemblyWriter;
            }

            public OnDefinitionHandler GetOnDefinitionHandler()
            {
                return new OnDefinitionHandler(WriteHandler);
            }

            public int NotFound
            {
                // The number of definitions reported this pass that had no entry in the map; the
                // outer loop compares it between passes.
                get { return _notFoundMap.Count; }
            }

            private void WriteHandler(IDefinition definition)
            {
                // A definition already seen in this pass is ignored, so a type referenced by many
                // functions is handled once per pass.
                if (!_handledTypesMap.ContainsKey(definition))
                {
                    // Stop processing the same definition multiple times.
                    _handledTypesMap.Add(definition, true);

                    ITypeWriter typeWriter = null;
                    if (_definitionToTypeWriterMap.TryGetValue(definition, out typeWriter))
                    {
                        if (_notFoundMap.ContainsKey(definition))
                        {
                            _notFoundMap.Remove(definition);
                        }

                        // A found writer goes to the stage's write handler; in the first stage
                        // that handler does nothing.
                        _writeTypeHandler(typeWriter);
                    }
                    else
                    {
                        // It was possible a type writer was was not created... i.e. not referenced in the list of functions.

                        // This part creates the missing ones...
                        _createTypeHandler(_assemblyWriter, definition);

                        // This part is used to keep track of the not handled...
                        _notFoundMap[definition] = true;
                    }
                }
            }

            private Dictionary<IDefinition, bool> _handledTypesMap    = new Dictionary<IDefinition, bool>();
            private Dictionary<IDefinition, bool> _notFoundMap        = new Dictionary<IDefinition, bool>();
            private Dictionary<IDefinition, ITypeWriter> _definitionToTypeWriterMap = null;
            private WriteTypeHandler _writeTypeHandler;
            private AssemblyWriter _assemblyWriter;
            private CreateTypeHandler _createTypeHandler;
        }

        /// <summary>
        /// Stage strategies: what to do with an existing type writer, and how to react to a
        /// definition that has none.
        /// </summary>
        private delegate void WriteTypeHandler(ITypeWriter typeWriter);
        private delegate void CreateTypeHandler(AssemblyWriter assemblyWriter, IDefinition definition);
    }
}
