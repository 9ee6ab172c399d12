/* Constant expressions that enum values are evaluated from. */
const int Base = 0x10;
struct Pair { int a; short b; };

enum Values
{
    Hex = 0x1FUL,
    Octal = 010,
    Shifted = (Base << 2) >> 1,
    Mixed = -7 / 2 + 7 % 4 * ~0,
    Compared = (3 > 2) + (1 == 2) + !0,
    Bits = 6 & 3 | 8 ^ 1,
    Cast = (unsigned long)Octal + 1,
    Size = sizeof(Pair) + sizeof(double),
    Qualified = Values::Hex + 1
};
