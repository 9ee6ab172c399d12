/*
 * Walks parsed definitions with the ISwitchOnType visitor and validates each one through
 * ValidatorCollection.Validate. Each On method first marks its definition as visited and returns
 * at once if an earlier result failed. Otherwise it stores the new result and, while that result
 * is still valid, passes itself to child definitions through SwitchOnType. The children include
 * scope members, enum values, return and parameter types, and the types that typedefs and
 * variables refer to. One instance shares _result and _doneMap across the whole walk. Reusing an
 * instance for a second walk skips every definition it has already seen.
 */
using System;
using System.Collections.Generic;
using JaldeBex.Parser;

namespace JaldeBex.Export.Validation
{
    /// <summary>
    /// Walks definitions recursively, stopping at the first invalid result, which stays in Result.
    /// </summary>
    class ValidationSwitcher : ISwitchOnType
    {
        /// <summary>
        /// Read this after the walk. It stays valid unless a validator, or the function pointer
        /// check in OnVariable, produced a failure.
        /// </summary>
        public ValidationResult Result
        {
            get { return _result; }
        }

        #region ISwitchOnType Members
        /// <summary>
        /// Classes and interfaces are routed through OnStruct, so they share its validation path
        /// and its single visited entry.
        /// </summary>
        public void OnClass(IClassStructBase instance)
        {
            OnStruct(instance);
        }

        public void OnEnum(IEnum instance)
        {
            // HasDone runs before the validity check, so a definition reached after a failure is
            // still marked as visited and will not be validated later by this instance.
            if (HasDone(instance))
            {
                return;
            }

            // Once any definition fails, later visits do nothing so the first failure is
            // preserved.
            if (!_result.IsValid)
            {
                return;
            }

            // A valid result here replaces the earlier valid one, so Result ends up holding the
            // last successful validation when nothing fails.
            _result = ValidatorCollection.Validate(instance);

            if (!_result.IsValid)
            {
                return;
            }

            // Enum values are visited only when the enum itself passed validation.
            foreach (IEnumValue member in instance.Members)
            {
                member.SwitchOnType(this);
            }
        }

        public void OnEnumValue(IEnumValue instance)
        {
            if (HasDone(instance))
            {
                return;
            }

            if (!_result.IsValid)
            {
                return;
            }

            // An enum value has no children, so its own result is the last step.
            _result = ValidatorCollection.Validate(instance);
        }

        public void OnFunction(IFunction instance)
        {
            if (HasDone(instance))
            {
                return;
            }

            if (!_result.IsValid)
            {
                return;
            }

            _result = ValidatorCollection.Validate(instance);

            if (!_result.IsValid)
            {
                return;
            }

            // The return type is walked before the parameters. If it fails, each parameter visit
            // returns without validating.
            instance.ReturnType.SwitchOnType(this);

            foreach (IFunctionParameter member in instance.Parameters)
            {
                member.SwitchOnType(this);
            }
        }

        public void OnFunctionParameter(IFunctionParameter instance)
        {
            if (HasDone(instance))
            {
                return;
            }

            if (!_result.IsValid)
            {
                return;
            }
            
            _result = ValidatorCollection.Validate(instance);

            if (!_result.IsValid)
            {
                return;
            }

            // Follows the parameter's type definition, so a struct used only as a parameter type
            // still gets validated.
            instance.Type.Definition.SwitchOnType(this);
        }

        public void OnInterface(IInterface instance)
        {
            OnStruct(instance);
        }

        public void OnNamespace(INamespace instance)
        {
            if (HasDone(instance))
            {
                return;
            }

            if (!_result.IsValid)
            {
                return;
            }

            _result = ValidatorCollection.Validate(instance);

            if (!_result.IsValid)
            {
                return;
            }

            OnScope(instance.Members);
        }

        /// <summary>
        /// Standard types are neither validated nor marked as visited, and they leave Result
        /// unchanged.
        /// </summary>
        public void OnStandardType(IStandardType instance)
        {
        }

        public void OnStruct(IClassStructBase instance)
        {
            if (HasDone(instance))
            {
                return;
            }

            if (!_result.IsValid)
            {
                return;
            }

            _result = ValidatorCollection.Validate(instance);
            
            if (!_result.IsValid)
            {
                return;
            }

            OnScope(instance.Members);
        }

        public void OnTypedef(ITypedef instance)
        {
            if (HasDone(instance))
            {
                return;
            }

            if (!_result.IsValid)
            {
                return;
            }

            _result = ValidatorCollection.Validate(instance);

            if (!_result.IsValid)
            {
                return;
            }

            // A typedef is valid only if the definition it names also validates.
            instance.Type.Definition.SwitchOnType(this);
        }

        public void OnUnion(IUnion instance)
        {
            if (HasDone(instance))
            {
                return;
            }

            if (!_result.IsValid)
            {
                return;
            }

            _result = ValidatorCollection.Validate(instance);
            
            if (!_result.IsValid)
            {
                return;
            }

            OnScope(instance.Members);
        }

        public void OnVariable(IVariable instance)
        {
            if (HasDone(instance))
            {
                return;
            }

            if (!_result.IsValid)
            {
                return;
            }

            _result = ValidatorCollection.Validate(instance);

            if (!_result.IsValid)
            {
                return;
            }

            // For example, if the variable's type is a struct that fails, Result keeps that
            // struct's message and the function pointer check below does not overwrite it.
            instance.Type.Definition.SwitchOnType(this);

            // Checked after the type walk; a failure from that walk is kept.
            IFunctionPointer instanceAsFunctionPointer = instance.Type.Definition as IFunctionPointer;
            if (instanceAsFunctionPointer != null && _result.IsValid)
            {
                _result = new ValidationResult(false, "Non-typedeffed function pointer declarations are not supported", instance);
            }
        }
        #endregion

        /// <summary>
        /// Members are visited in a fixed order: classes, enums, functions, interfaces, namespaces,
        /// structs, typedefs, unions, variables. Because the first failure wins, this order decides
        /// which failure is reported when several members are invalid.
        /// </summary>
        private void OnScope(IScope scope)
        {
            foreach (IDefinition member in scope.Classes)
            {
                member.SwitchOnType(this);
            }
            foreach (IDefinition member in scope.Enums)
            {
                member.SwitchOnType(this);
            }
            foreach (IDefinition member in scope.Functions)
            {
                member.SwitchOnType(this);
            }
            foreach (IDefinition member in scope.Interfaces)
            {
                member.SwitchOnType(this);
            }
            foreach (IDefinition member in scope.Namespaces)
            {
                member.SwitchOnType(this);
            }
            foreach (IDefinition member in scope.Structs)
            {
                member.SwitchOnType(this);
            }
            foreach (IDefinition member in scope.Typedefs)
            {
                member.SwitchOnType(this);
            }
            foreach (IDefinition member in scope.Unions)
            {
                member.SwitchOnType(this);
            }
            foreach (IDefinition member in scope.Variables)
            {
                member.SwitchOnType(this);
            }
        }

        /// <summary>
        /// Marks the definition as visited on first sight, which also stops cycles through
        /// self-referencing types.
        /// </summary>
        private bool HasDone(IDefinition definition)
        {
            // Lookups use the dictionary's default equality for IDefinition, so two distinct
            // objects describing the same type count as separate definitions.
            if (_doneMap.ContainsKey(definition))
            {
                return true;
            }

            _doneMap.Add(definition, true);
            return false;
        }

        /// <summary>
        /// Starts valid with no message; each validation overwrites it.
        /// </summary>
        private ValidationResult _result = new ValidationResult(true, String.Empty, null);
        /// <summary>
        /// Holds every definition this instance has entered, whether or not its validation passed.
        /// </summary>
        private Dictionary<IDefinition, bool> _doneMap = new Dictionary<IDefinition, bool>();
    }
}
