/* Header with a syntax error on line 3. */
int __cdecl Add(int a, int b);
int __cdecl Multiply(int a int b);
