/*
 * Copies every IOptions setting from any implementation into a concrete Options by reflection. For
 * each interface property it reads the value, finds the Options property of the same name,
 * converts the value when the two types differ, and sets it.
 */
using System;
using System.Reflection;

namespace JaldeBex.Configuration
{
    /// <summary>
    /// Copies options from one to another
    /// </summary>
    public static class OptionsCopier
    {
        public static void Copy(IOptions from, Options to)
        {
            PropertyInfo[] getProperties = typeof(IOptions).GetProperties(BindingFlags.Instance | BindingFlags.Public); 

            foreach (PropertyInfo getProperty in getProperties)
            {
                // Invoking the interface getter also reaches explicit implementations, so list
                // values arrive as whatever IList<T> the source hands out.
                object value = getProperty.GetGetMethod().Invoke(from, new object[] { });
                
                PropertyInfo setProperty = typeof(Options).GetProperty(getProperty.Name, BindingFlags.Instance | BindingFlags.Public);

                // The list settings take this path, since IOptions exposes IList<T> and Options
                // takes List<T>; the List<T> setter then copies the elements, so to keeps its own
                // lists.
                if (setProperty.PropertyType != getProperty.PropertyType)
                {
                    value = ConvertValue(getProperty, value, setProperty);
                }

                setProperty.GetSetMethod().Invoke(to, new object[] { value });
            }
        }

        private static object ConvertValue(PropertyInfo getProperty, object value, PropertyInfo setProperty)
        {
            Type destType = setProperty.PropertyType;
            
            // attempt to use constructor of the destination type
            ConstructorInfo ci = destType.GetConstructor(new Type[] { getProperty.PropertyType });
            
            // The copy stops here with a ConfigurationException naming the property; properties
            // earlier in the walk have already been set on to.
            if (ci == null)
            {
                throw new ConfigurationException(string.Format("Unable to convert get property type to set property type for property {0}", getProperty.Name));
            }

            return ci.Invoke(new object[] { value });
        }
    }
}
