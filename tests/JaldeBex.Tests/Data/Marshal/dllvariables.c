/* Test library for JaldeBex.Marshal's DllVariableCollection: exported variables, built with gcc as a
   Linux shared library during the test run. */
typedef struct Point { int x; int y; } Point;

int Counter = 7;
Point Origin = { 1, 2 };
const char *Greeting = "hello";
