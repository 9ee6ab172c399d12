/*
 * Builds a tree of namespace writers, each holding its nested namespaces, a factory for the types
 * it contains, and at most one class each for native functions, constants and native variables.
 * Callers create or find namespaces by path, add types and classes, and then call Write on the
 * root. Write goes depth first, writing child namespaces before this namespace's own types and
 * classes, and it runs only once per writer.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using JaldeBex.Parser;

namespace JaldeBex.Export
{
	class NamespaceWriter : ExportWriter, ITypeCreator
	{
		/// <summary>
		/// Child namespaces keyed by their single segment name; each key is added once and its
		/// writer is reused on later paths.
		/// </summary>
		private Dictionary<string, NamespaceWriter> _namespaces = new Dictionary<string, NamespaceWriter>();
		private TypeWriterFactory _typeFactory;
		private NativeFunctionClassWriter _nativeFunctionClassWriter;
		/// <summary>
		/// Set at the end of Write so that repeated calls emit nothing twice.
		/// </summary>
		private bool _written;
		private ConstantClassWriter _constantClassWriter;
		private NativeVariableClassWriter _nativeVariableClassWriter;
		public NamespaceWriter(AssemblyWriter assemblyWriter, NamespaceWriter parent, string name)
			: base(assemblyWriter, parent, name)
		{
			_typeFactory = new TypeWriterFactory(this);
		}

		public NamespaceWriter CreateNamespace(string path)
		{
			if (String.IsNullOrEmpty(path))
				return this;

			// Splits off the first segment, so "A" plus separator plus "B" creates or reuses child
			// A, then recurses into A with "B". An empty path returns this writer itself.
			int separatorIndex = path.IndexOf(ExportNamespaceNavigator.NamespaceSeperatorChar);
			string name = String.Empty;
			string remaining = String.Empty;

			if (separatorIndex < 0)
			{
				name = path;
				remaining = String.Empty;
			}
			else
			{
				name = path.Substring(0, separatorIndex);
				remaining = path.Substring(separatorIndex + 1);
			}

			NamespaceWriter namespaceWriter;
			if (!_namespaces.TryGetValue(name, out namespaceWriter))
			{
				namespaceWriter = new NamespaceWriter(AssemblyWriter, this, name);
				_namespaces.Add(name, namespaceWriter);
			}

			if (String.IsNullOrEmpty(remaining))
				return namespaceWriter;

			return namespaceWriter.CreateNamespace(remaining);
		}

		public TypeWriterFactory NestedTypes { get { return _typeFactory; } }

		public NamespaceWriter FindNamespace(string path)
		{
			// Splits only on '.', and every segment must already exist as a child, else the result
			// is null. No namespace is created here.
			string[] names = path.Split(new[] {'.'});

			NamespaceWriter currentNamespace = this;
			foreach(string name in names)
			{
				NamespaceWriter childNamespace;
				if(!currentNamespace._namespaces.TryGetValue(name, out childNamespace))
					return null;

				currentNamespace = childNamespace;
			}

			return currentNamespace;
		}
		
		public ITypeWriter FindType(string name)
		{
			return _typeFactory.FindType(name);
		}

		public NativeFunctionClassWriter CreateNativeFunctionClass(string className)
		{
			// The class is created and initialised on first request only; later calls return the
			// same writer and ignore the className argument. The constant and variable class
			// methods below follow the same rule.
			if (_nativeFunctionClassWriter == null)
			{
				_nativeFunctionClassWriter = new NativeFunctionClassWriter(AssemblyWriter, this, className);
				_nativeFunctionClassWriter.Initialise();
			}
			return _nativeFunctionClassWriter;
		}

		public ConstantClassWriter CreateConstantClass(string name)
		{
			if (_constantClassWriter == null)
			{
				_constantClassWriter = new ConstantClassWriter(AssemblyWriter, this, name);
				_constantClassWriter.Initialise();
			}
			return _constantClassWriter;
		}

		public NativeVariableClassWriter CreateNativeVariableClass(string dllName, string name)
		{
			if (_nativeVariableClassWriter == null)
			{
				_nativeVariableClassWriter = new NativeVariableClassWriter(AssemblyWriter, this, name, dllName);
				_nativeVariableClassWriter.Initialise();
			}
			return _nativeVariableClassWriter;
		}

		public StructWriter CreateUnion(IUnion definition)
		{
			return _typeFactory.CreateUnion(definition);
		}

		public EnumWriter CreateEnum(IEnum definition)
		{
			return _typeFactory.CreateEnum(definition);
		}

		public TypedefWriter CreateTypedef(ITypedef typedef)
		{
			return _typeFactory.CreateTypedef(typedef);
		}

		public DelegateWriter CreateTypedefDelegate(ITypedef functionPointer)
		{
			return _typeFactory.CreateTypedefDelegate(functionPointer);
		}

		public StructWriter CreateStruct(IClassStructBase definition)
		{
			return _typeFactory.CreateStruct(definition);
		}

		public void Write()
		{
			if (!_written)
			{
				// Child namespaces are written before this namespace's types, then the function,
				// constant and variable classes, each only if it was created.
				foreach (KeyValuePair<string, NamespaceWriter> kvp in _namespaces)
				{
					kvp.Value.Write();
				}

				_typeFactory.Write();

				if (_nativeFunctionClassWriter != null)
					_nativeFunctionClassWriter.Write();

				if (_constantClassWriter != null)
					_constantClassWriter.Write();

				if (_nativeVariableClassWriter != null)
					_nativeVariableClassWriter.Write();

				_written = true;
			}
		}
	}
}
