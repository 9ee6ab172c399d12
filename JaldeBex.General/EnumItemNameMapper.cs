using System;
using System.Collections.Generic;
using System.Reflection;

namespace JaldeBex.General
{
    /// <summary>
    /// Maps between the values of an enum and the names given to its members by EnumItemName
    /// attributes. Members without the attribute are not mapped. Names compare case-sensitively.
    /// </summary>
    public class EnumItemNameMapper
    {
        private static Dictionary<Type, EnumItemNameMapper> _mappers = new Dictionary<Type, EnumItemNameMapper>();

        /// <summary>
        /// The mapper of an enum type, built on first use and kept.
        /// </summary>
        public static EnumItemNameMapper Get(Type enumType)
        {
            lock (_mappers)
            {
                EnumItemNameMapper mapper;
                if (!_mappers.TryGetValue(enumType, out mapper))
                {
                    mapper = new EnumItemNameMapper(enumType);
                    _mappers.Add(enumType, mapper);
                }
                return mapper;
            }
        }

        private EnumItemNameMapper(Type enumType)
        {
            foreach (FieldInfo field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                foreach (EnumItemNameAttribute attribute in field.GetCustomAttributes(typeof(EnumItemNameAttribute), false))
                {
                    int value = Convert.ToInt32(field.GetValue(null));
                    _valuesByName.Add(attribute.Name, value);
                    _namesByValue[value] = attribute.Name;
                }
            }
        }

        public bool HasName(string name)
        {
            return name != null && _valuesByName.ContainsKey(name);
        }

        /// <summary>
        /// The value of the member with this name; throws KeyNotFoundException for an unknown name.
        /// </summary>
        public int this[string name]
        {
            get { return _valuesByName[name]; }
        }

        /// <summary>
        /// The name of the member with this value; throws KeyNotFoundException for an unmapped value.
        /// </summary>
        public string this[int value]
        {
            get { return _namesByValue[value]; }
        }

        private Dictionary<string, int> _valuesByName = new Dictionary<string, int>();
        private Dictionary<int, string> _namesByValue = new Dictionary<int, string>();
    }
}
