/*
 * Maps an integer calling-convention code from CppParser._CallingConvention onto the
 * System.Runtime.InteropServices.CallingConvention enum used by platform invoke.
 */
using System.Runtime.InteropServices;

namespace JaldeBex.Parser
{
  public static class CallingConventionConverter
  {
    public static System.Runtime.InteropServices.CallingConvention GetCallingConvention(int parserCallingConvention)
    {
      switch (parserCallingConvention)
      {
        case (int) CppParser._CallingConvention.__CDECL:
          return System.Runtime.InteropServices.CallingConvention.Cdecl;
        case (int) CppParser._CallingConvention.__STDCALL:
          return System.Runtime.InteropServices.CallingConvention.StdCall;
        // __C and __CDECL are two spellings that both yield Cdecl.
        case (int) CppParser._CallingConvention.__C:
          return System.Runtime.InteropServices.CallingConvention.Cdecl;
        case (int) CppParser._CallingConvention.__FASTCALL:
          return System.Runtime.InteropServices.CallingConvention.FastCall;
        case (int) CppParser._CallingConvention.__THISCALL:
          return System.Runtime.InteropServices.CallingConvention.ThisCall;
        // Any code not listed above, including a value outside the parser enum, falls back to
        // Winapi, the platform's default convention.
        default:
          return System.Runtime.InteropServices.CallingConvention.Winapi;
      }
    }
  }
}
