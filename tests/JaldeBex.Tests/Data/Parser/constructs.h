/* One of each construct the header parser loads (Parser/ParserTests.cs). */
const int Size = 3;

#pragma pack(push, 1)
typedef struct Packed
{
    char tag;
    int values[Size][2];
    unsigned int flags : 3;
    union
    {
        int asInt;
        float asFloat;
    };
    struct Packed* next;
} Packed, *PPacked;
#pragma pack(pop)

typedef struct Later* PLater;
struct Later { int value; };

enum Flags { None, First = 1 << 2, Second, Third = Size * 2 };

typedef void VOID_T;
typedef VOID_T* HANDLE_T;
typedef int Row[4];
typedef int (__stdcall *Callback)(int code, void* data);

namespace Shapes
{
    class Shape
    {
    public:
        Shape();
        virtual ~Shape();
        virtual double Area() const;
    protected:
        int id;
    };

    class Circle : public Shape
    {
        double radius;
    public:
        Circle(double radius = 1.0);
        inline double Radius() { return radius; }
    };
}

using namespace Shapes;

namespace N { struct Box { int side; }; }

extern "C"
{
    int __cdecl Add(int a, int b);
    int __stdcall Multiply(int, int);
    void __fastcall Fill(Packed* packed, int count = 2);
    void Register(Callback callback, int (*filter)(const char* name));
    int (__cdecl *GetHandler(int code))(double value);
    extern int Counter;
}

static inline int Twice(int a) { return a * 2; }
double Scale(double value);
int Scale(int value, Circle* circle);
