/*
 * Caches the public instance Dispose method of the IDisposable type held by Types, looked up once
 * when the class is first used.
 */
using System;
using System.Reflection;

namespace JaldeBex.Export
{
    static internal class IDisposeMethods
    {
        private static MethodInfo GetDisposeMethodInfo()
        {
            MethodInfo disposeMethod = Types.IDisposableType.GetMethod("Dispose", BindingFlags.Instance | BindingFlags.Public);
            // The throw happens during type initialization, so callers see it wrapped in
            // TypeInitializationException on first access to DisposeMethodInfo.
            if (disposeMethod == null)
            {
                throw new InvalidOperationException("Couldn't get IPin::Dispose MethodInfo");
            }

            return disposeMethod;
        }

        static public readonly MethodInfo DisposeMethodInfo = GetDisposeMethodInfo();
    }
}
