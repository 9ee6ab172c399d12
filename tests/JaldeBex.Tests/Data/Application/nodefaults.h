/* Preprocesses only when the default symbols are left out (/nodefaultsymbols). */
#ifdef _M_IX86
#error default symbols given
#endif
int __cdecl Add(int a, int b);
