/*
 * Wraps an ILGenerator exception block in a using scope. Construction opens the try region, and
 * BeginFinallyBlock switches to the finally handler at most once. Dispose starts that handler if
 * nobody did and then closes the block, so every try emitted through this class ends with a
 * finally. A second Dispose does nothing.
 */
using System;
using System.Reflection.Emit;

namespace JaldeBex.Export
{
    /// <summary>
    /// Provides helper methods to assist with writing Try/Catch/Finally blocks
    /// </summary>
    public class ILTryCatchFinallyBlock : IDisposable
    {
        ILGenerator _ilGenerator;
        bool _hasStartedFinallyBlock;
        bool _disposed;

        public ILTryCatchFinallyBlock(ILGenerator ilGenerator)
        {
            _ilGenerator = ilGenerator;
            _ilGenerator.BeginExceptionBlock();
        }

        public void BeginFinallyBlock()
        {
            if (!_hasStartedFinallyBlock)
            {
                _ilGenerator.BeginFinallyBlock();
                _hasStartedFinallyBlock = true;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (!_disposed)
            {
                BeginFinallyBlock();
                _ilGenerator.EndExceptionBlock();
                _disposed = true;
            }
        }

        #endregion
    }
}
