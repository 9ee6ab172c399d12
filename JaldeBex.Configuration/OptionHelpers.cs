namespace JaldeBex.Configuration
{
    internal static class OptionHelpers
    {
        /// <summary>
        /// returns true if the item begins with a meaningful option indicator
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static bool IsOption(string item)
        {
            if (item.Length > 0 && item[0] == '/')
                return true;
            return false;
        }
    }
}
