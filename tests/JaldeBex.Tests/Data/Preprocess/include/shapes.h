/* Found through the include folder; SIZE uses COUNT, given as a define. */
#define SIZE (COUNT * 2)

struct Shape
{
    int corners[SIZE];
};
