/*
 * A named export writer node linked to its parent and assembly writer.
 */
using System.Runtime.CompilerServices;

namespace JaldeBex.Export
{
    internal interface IExportWriter
    {
        string Name { get; }
        IExportWriter Parent { get; }
        AssemblyWriter AssemblyWriter { get; }
    }
}
