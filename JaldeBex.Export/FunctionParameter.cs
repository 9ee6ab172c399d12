/*
 * Plain holder for what is needed to define one emitted parameter: its type, attributes, name and
 * an optional custom attribute builder for marshalling. All properties are read-write with no
 * checks.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace JaldeBex.Export
{
    /// <summary>
    /// Used to assist with creating function parameters.
    /// </summary>
    internal class FunctionParameter
    {
        public Type Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public ParameterAttributes Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Stays null unless a caller assigns a builder.
        /// </summary>
        public CustomAttributeBuilder MarshalAttributes
        {
            get { return _marshalAttributes; }
            set { _marshalAttributes = value; }
        }

        private Type _type;
        private ParameterAttributes _attributes;
        private String _name;
        private CustomAttributeBuilder _marshalAttributes;
    }
}
