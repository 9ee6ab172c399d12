/*
 * Exposes a written type and its builder; Write emits its contents.
 */
using System;
using System.Reflection.Emit;

namespace JaldeBex.Export
{
    public interface ITypeWriter
    {
        Type Type { get; }
        TypeBuilder TypeBuilder { get; }
        void Write();
    }
}
