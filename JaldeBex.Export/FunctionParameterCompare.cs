namespace JaldeBex.Export
{
    using System;

    /// <summary>
    /// Provides an easy to use comparison function for determining if two <see cref="FunctionParameters"/> are equal to each other.
    /// </summary>
    internal static class FunctionParameterCompare
    {
        /// <summary>
        /// Returns true of the two <see cref="FunctionParameters"/> are equal; otherwise returns false.
        /// </summary>
        public static bool AreEqual(FunctionParameters first, FunctionParameters second)
        {
            // Determine if the return types are the same.
            if (first.ReturnParameter.Type != second.ReturnParameter.Type)
            {
                return false;
            }

            // Determine if the number of paramters are the same.
            if (first.Parameters.Length != second.Parameters.Length)
            {
                return false;
            }

            // Determine if the types for each parameter are identicle.
            // Parameter names don't matter.
            for (int index = 0; index < first.Parameters.Length; ++index)
            {
                // Parameter types are compared by full name, so two distinct Type objects with the
                // same name count as equal. Names, attributes and marshalling are not compared.
                if (first.Parameters[index].Type.FullName != second.Parameters[index].Type.FullName)
                {
                    return false;
                }
            }

            // They're identicle
            return true;
        }
    }
}
