using System.Runtime.InteropServices;

namespace JaldeBex.Parser
{
  public static class CallingConventionConverter
  {
    /// <summary>
    /// Values 0 and 2 both map to Cdecl, and value 4 and any unknown value fall back to Winapi.
    /// </summary>
    public static System.Runtime.InteropServices.CallingConvention GetCallingConvention(int parserCallingConvention)
    {
      switch (parserCallingConvention)
      {
        case 0:
          return System.Runtime.InteropServices.CallingConvention.Cdecl;
        case 1:
          return System.Runtime.InteropServices.CallingConvention.StdCall;
        case 2:
          return System.Runtime.InteropServices.CallingConvention.Cdecl;
        case 3:
          return System.Runtime.InteropServices.CallingConvention.FastCall;
        case 5:
          return System.Runtime.InteropServices.CallingConvention.ThisCall;
        default:
          return System.Runtime.InteropServices.CallingConvention.Winapi;
      }
    }
  }
}
