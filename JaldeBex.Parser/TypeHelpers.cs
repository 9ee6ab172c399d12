namespace JaldeBex.Parser
{
    internal static class TypeHelpers
    {
        /// <summary>
        /// Counts every '*' in the variable's pointer and reference marks, so "**&amp;" gives 2.
        /// </summary>
        public static int GetPointerCount(IVariable variable)
        {
            int count = 0;
            string pointersAndReferences = variable.PointersAndReferences;
            if (pointersAndReferences != null)
            {
                foreach (char c in pointersAndReferences)
                {
                    if (c == '*')
                        count++;
                }
            }
            return count;
        }
    }
}
