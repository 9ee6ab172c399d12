using System;

namespace JaldeBex.General
{
    /// <summary>
    /// Gives an enum member the name it is known by outside the code, e.g. its spelling in a
    /// header file. EnumItemNameMapper maps between these names and the values.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class EnumItemNameAttribute : Attribute
    {
        public EnumItemNameAttribute(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }

        private string _name;
    }
}
