#include "shapes.h"

int __stdcall Area(Shape* shape);
