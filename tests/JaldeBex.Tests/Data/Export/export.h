/* Declarations parsed with testlib.h by the export tests. */
const int Limit = 10;

/* Not in testlib: validation rejects the typedeffed reference and the pointer to a function
   pointer they take. */
typedef int& IntRef;
int __cdecl Twice(IntRef value);
typedef int (__cdecl **CallbackRef)(int value);
int __cdecl Invoke(CallbackRef callback);

/* Not in testlib either: written only to check the types and property they give. */
typedef int Handle;
typedef Color Shade;
typedef int Triple[3];
typedef union Number { int i; double d; } Number;
int __cdecl Describe(const char* text, Handle handle, Number* number, Shade shade, Triple triple);
extern Point Origin;
/* Not in testlib either: overloads whose public methods take the same types (long is 32 bits),
   a typedef declared in a struct, and an array typedef of a typedef. */
int __cdecl Scale(int value);
int __cdecl Scale(long value);
struct Reading { typedef int Level; Level level; };
int __cdecl Measure(Reading* reading);
typedef Handle HandlePair[2];
int __cdecl Compare(HandlePair handles);
namespace Geometry
{
    struct Size { int width; int height; };
    int __cdecl Area(Size* size);
}
