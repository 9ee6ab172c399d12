/* Example header of testlib.dll (built from testlib.c and testlib.def). */
#define TESTLIB_VERSION 3
#define TESTLIB_MASK (0x10 | 2)

typedef enum Color
{
    Red,
    Green = 5,
    Blue
} Color;

typedef enum Mode { ModeOff, ModeOn } Mode;

typedef struct Point
{
    int x;
    int y;
} Point;

typedef int (__cdecl *IntCallback)(int value);

#ifdef __cplusplus
extern "C" {
#endif
int __cdecl Add(int a, int b);
int __stdcall Multiply(int a, int b);
int __cdecl PointSum(Point* point);
Color __cdecl NextColor(Color color);
int __cdecl Apply(IntCallback callback, int value);
extern int Counter;
#ifdef __cplusplus
}
#endif

int Sum(int a, int b);
double Sum(double a, double b);
