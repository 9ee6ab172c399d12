using System;
using System.Collections.Generic;
using JaldeBex.Parser;

namespace JaldeBex.Export
{
    /// <summary>
    /// Works out the managed namespaces that parsed definitions and export writers go into.
    /// </summary>
    internal static class ExportNamespaceNavigator
    {
        /// <summary>
        /// Separates the parts of a managed namespace, e.g. "A.B".
        /// </summary>
        public const char NamespaceSeperatorChar = '.';

        /// <summary>
        /// Gets the namespace path of a definition from the native namespaces around it, relative
        /// to the default namespace: a definition in namespace B inside namespace A gives "A.B".
        /// Types around the definition add nothing, and the root namespace gives an empty path.
        /// </summary>
        public static string GetNamespace(IDefinition definition)
        {
            var names = new List<string>();
            for (IDefinition parent = definition.Parent; parent != null; parent = parent.Parent)
            {
                if (parent is INamespace && !String.IsNullOrEmpty(parent.Name))
                    names.Add(parent.Name);
            }

            names.Reverse();
            return String.Join(NamespaceSeperatorChar.ToString(), names.ToArray());
        }

        /// <summary>
        /// Gets the full managed namespace of a writer from the namespace writers above it,
        /// starting with the default namespace; type writers on the way add nothing.
        /// </summary>
        public static string GetNamespace(IExportWriter writer)
        {
            var names = new List<string>();
            for (IExportWriter parent = writer; parent != null; parent = parent.Parent)
            {
                if (parent is NamespaceWriter && !String.IsNullOrEmpty(parent.Name))
                    names.Add(parent.Name);
            }

            names.Reverse();
            return String.Join(NamespaceSeperatorChar.ToString(), names.ToArray());
        }

        /// <summary>
        /// Joins a namespace and a name; an empty namespace gives the name alone.
        /// </summary>
        public static string Combine(string namespaceName, string name)
        {
            if (String.IsNullOrEmpty(namespaceName))
                return name;

            return String.Format("{0}{1}{2}", namespaceName, NamespaceSeperatorChar, name);
        }

        /// <summary>
        /// Gets the types that contain a definition, outermost first, up to its nearest namespace:
        /// a member of struct Inner inside struct Outer gives Outer, Inner.
        /// </summary>
        public static IList<IDefinition> GetContainingTypes(IDefinition definition)
        {
            var types = new List<IDefinition>();
            for (IDefinition parent = definition.Parent; parent != null && !(parent is INamespace); parent = parent.Parent)
            {
                types.Add(parent);
            }

            types.Reverse();
            return types;
        }
    }
}
