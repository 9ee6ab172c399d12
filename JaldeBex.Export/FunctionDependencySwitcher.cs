using System.Collections.Generic;
using JaldeBex.Parser;

namespace JaldeBex.Export
{
    /// <summary>
    /// Walks the types that functions and variables use and hands each struct, class, union, enum
    /// and typedef definition to the handler after the definitions it depends on, so a member's
    /// type comes before the struct holding it.
    /// </summary>
    internal class FunctionDependencySwitcher : ISwitchOnType
    {
        private OnDefinitionHandler _handler;
        /// <summary>
        /// Each definition is walked once, so types that refer to themselves end the walk.
        /// </summary>
        private Dictionary<IDefinition, bool> _visited = new Dictionary<IDefinition, bool>();

        public FunctionDependencySwitcher(OnDefinitionHandler handler)
        {
            _handler = handler;
        }

        private void Visit(IDefinition definition)
        {
            if (definition != null && !_visited.ContainsKey(definition))
            {
                _visited.Add(definition, true);
                definition.SwitchOnType(this);
            }
        }

        private void OnMembers(IScope members)
        {
            foreach (IVariable variable in members.Variables)
            {
                OnVariable(variable);
            }
        }

        #region ISwitchOnType Members

        public void OnClass(IClassStructBase instance)
        {
            OnMembers(instance.Members);
            _handler(instance);
        }

        public void OnStruct(IClassStructBase instance)
        {
            OnClass(instance);
        }

        public void OnUnion(IUnion instance)
        {
            OnMembers(instance.Members);
            _handler(instance);
        }

        public void OnEnum(IEnum instance)
        {
            _handler(instance);
        }

        public void OnTypedef(ITypedef instance)
        {
            OnVariable(instance);
            _handler(instance);
        }

        /// <summary>
        /// Functions and function pointers depend on their return and parameter types.
        /// </summary>
        public void OnFunction(IFunction instance)
        {
            if (instance.ReturnType != null)
            {
                OnVariable(instance.ReturnType);
            }

            foreach (IFunctionParameter parameter in instance.Parameters)
            {
                OnVariable(parameter);
            }
        }

        public void OnVariable(IVariable instance)
        {
            Visit(instance.Type.Definition);
        }

        public void OnFunctionParameter(IFunctionParameter instance)
        {
            OnVariable(instance);
        }

        public void OnInterface(IInterface instance)
        {
        }

        public void OnNamespace(INamespace instance)
        {
        }

        public void OnStandardType(IStandardType instance)
        {
        }

        public void OnEnumValue(IEnumValue instance)
        {
        }

        #endregion
    }
}
