/* Source of the tests' example DLL: built as testlib.dll with i686 mingw-w64 gcc (with testlib.def)
   and as libtestlib.so with gcc. */
#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#else
#define EXPORT
#define __stdcall
#endif

typedef struct Point { int x; int y; } Point;
typedef int (*IntCallback)(int value);

EXPORT int Counter = 7;

EXPORT int Add(int a, int b) { return a + b; }
EXPORT int __stdcall Multiply(int a, int b) { return a * b; }
EXPORT int PointSum(Point* point) { return point->x + point->y; }
EXPORT int NextColor(int color) { return color == 0 ? 5 : color + 1; }
EXPORT int Apply(IntCallback callback, int value) { return callback(value); }
int SumInts(int a, int b) { return a + b; }
double SumDoubles(double a, double b) { return a + b; }
