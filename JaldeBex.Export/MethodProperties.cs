/*
 * A mutable value type grouping a method's name with whether it is private and static. Being a
 * struct, each assignment copies all three values.
 */
namespace JaldeBex.Export
{
    struct MethodProperties
    {
        bool _isPrivate;
        bool _isStatic;
        string _name;

        public bool IsPrivate
        {
            get { return _isPrivate; }
            set { _isPrivate = value; }
        }

        public bool IsStatic
        {
            get { return _isStatic; }
            set { _isStatic = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
