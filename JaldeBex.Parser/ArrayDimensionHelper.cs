using System;
using System.Collections.Generic;

namespace JaldeBex.Parser
{
    internal static class ArrayDimensionHelper
    {
        /// <summary>
        /// Reads the "[n][m]" bounds written at a declarator's position and evaluates each as a
        /// constant expression. No brackets give null (not an array); empty brackets add no
        /// dimension, so "a[]" gives an empty array.
        /// </summary>
        public unsafe static int[] GetDimensions(TypeBuilder typeBuilder, string startNamespace, char** position)
        {
            if (position == null || *position == null)
                return null;
            List<int> dimensions = null;
            char* p = *position;
            while (true)
            {
                while (char.IsWhiteSpace(*p))
                    p++;
                if (*p != '[')
                    break;
                char* start = ++p;
                int depth = 0;
                while (*p != '\0' && (*p != ']' || depth > 0))
                {
                    if (*p == '[')
                        depth++;
                    else if (*p == ']')
                        depth--;
                    p++;
                }
                string bound = new string(start, 0, (int)(p - start)).Trim();
                if (*p == ']')
                    p++;
                if (dimensions == null)
                    dimensions = new List<int>();
                if (bound.Length > 0)
                    dimensions.Add(ConstantEvaluator.GetIntValue(typeBuilder, startNamespace, bound, start));
            }
            return dimensions == null ? null : dimensions.ToArray();
        }
    }
}
