/*
 * Selects a calling convention override; Options starts it at None.
 */
namespace JaldeBex.Configuration
{
    public enum CallingConventionOverride
    {
        None,
        Stdcall,
        Cdecl
    };
}
