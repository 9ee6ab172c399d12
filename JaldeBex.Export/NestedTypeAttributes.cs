using System.Reflection;

namespace JaldeBex.Export
{
    /// <summary>
    /// Assist class to determine the correct type attributes used for managed nested types.
    /// </summary>
    static internal class NestedTypeAttributes
    {
        /// <summary>
        /// Turns top-level visibility into nested visibility: Public becomes NestedPublic and
        /// NotPublic becomes NestedPrivate.
        /// </summary>
        static public TypeAttributes Get(TypeAttributes normal)
        {
            if ((normal & TypeAttributes.Public) != 0)
            {
                normal &= ~TypeAttributes.Public;
                normal |= TypeAttributes.NestedPublic;
            }

            // NotPublic is zero, so the visibility mask is compared rather than testing the flag
            // bit.
            if ((normal & TypeAttributes.VisibilityMask) == TypeAttributes.NotPublic)
            {
                normal &= ~TypeAttributes.NotPublic;
                normal |= TypeAttributes.NestedPrivate;
            }

            return normal;
        }
    }
}
