/*
 * Holds the settings an assembly writer reads: the namespace and class names for generated native
 * constants, functions and variables, the output file name, assembly metadata strings, a key file,
 * an optional calling convention override and a trial licence flag. Every member is a plain
 * get/set pair except AssemblyFileName, which derives a default from DefaultNamespace.
 */
using System;
using System.Runtime.InteropServices;

namespace JaldeBex.Export
{
	public class AssemblyWriterOptions
	{
        private string _defaultNamespace;
        private string _nativeConstantClassName;
        private string _nativeFunctionsClassName;
        /// <summary>
        /// Unlike the other name fields, this one starts as an empty string rather than null, so
        /// readers get "" until a name is assigned.
        /// </summary>
        private string _nativeVariablesClassName = string.Empty;
        private string _assemblyFileName;
		
        private string _version;
		private string _product;
		private string _company;
		private string _copyright;
		private string _trademark;
		private string _keyfile;
        private string _description;
        /// <summary>
        /// Nullable so that "not set" (null) stays distinct from every CallingConvention value.
        /// </summary>
        private CallingConvention? _callingConventionOverride;
        private bool _trialLicense;
		
		public string DefaultNamespace
		{
			get { return _defaultNamespace; }
			set { _defaultNamespace = value; }
		}
		
        public string NativeConstantClassName
		{
			get { return _nativeConstantClassName; }
			set { _nativeConstantClassName = value; }
		}
		
		public string NativeFunctionsClassName
		{
			get { return _nativeFunctionsClassName; }
			set { _nativeFunctionsClassName = value; }
        }

        public string NativeVariablesClassName
        {
            get { return _nativeVariablesClassName; }
            set { _nativeVariablesClassName = value; }
        }
		
		public string AssemblyFileName
		{
			get
			{
				// An unset or empty name is built from DefaultNamespace and cached in the field,
				// e.g. "My.Native" gives "My.Native.dll"; because it is cached, changing
				// DefaultNamespace after the first read leaves it unchanged, and a null namespace
				// gives ".dll".
				if(string.IsNullOrEmpty(_assemblyFileName))
					_assemblyFileName = string.Format("{0}.dll", _defaultNamespace);

				return _assemblyFileName;
			}
			set { _assemblyFileName = value; }
		}
		
		public string Version
		{
			get { return _version; }
			set { _version = value; }
		}
		
		public string Product
		{
			get { return _product; }
			set { _product = value; }
		}
		
		public string Company
		{
			get { return _company; }
			set { _company = value; }
		}
		
		public string Copyright
		{
			get { return _copyright; }
			set { _copyright = value; }
		}
		
		public string Trademark
		{
			get { return _trademark; }
			set { _trademark = value; }
		}
		
		public string Keyfile
		{
			get { return _keyfile; }
			set { _keyfile = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public CallingConvention? CallingConventionOverride
        {
            get { return _callingConventionOverride; }
            set { _callingConventionOverride = value; }
        }

        public bool TrialLicense
        {
            get { return _trialLicense; }
            set { _trialLicense = value; }
        }
	}
}
