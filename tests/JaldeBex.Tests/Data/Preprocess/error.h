#include "shapes.h"
int Broken(int;
