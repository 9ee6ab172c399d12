namespace JaldeBex.Export
{
    /// <summary>
    /// A reference implementation for <see cref="IExportWriter"/>.
    /// </summary>
    internal abstract class ExportWriter : IExportWriter
    {
        private string _name;
        private IExportWriter _parent;
        private AssemblyWriter _writer;

        /// <summary>
        /// Initializes a new <see cref="ExportWriter"/>.
        /// </summary>
        public ExportWriter(AssemblyWriter writer, IExportWriter parent, string name)
        {
            // These are set once here and read through get-only properties afterwards.
            _parent = parent;
            _name = name;
            _writer = writer;
        }

        /// <summary>
        /// Gets the name for this writer.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets the parent of this export writer.
        /// </summary>
        public IExportWriter Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Gets the associated <see cref="AssemblyWriter"/>.
        /// </summary>
        public AssemblyWriter AssemblyWriter
        {
            get { return _writer; }
        }
    }
}
