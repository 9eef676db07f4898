/*
 * Builds objects from string-keyed dictionaries by matching each key to a property looked up
 * through TypeInfoCache, and ignores keys with no matching property. CreateInstance makes the
 * object with the type's parameterless constructor and then fills it. Each IDynamicData property
 * either takes a ready IDynamicData value or is built recursively from a nested dictionary. Other
 * properties are either converted or assigned as they are. SetProperties copies matching values
 * onto an existing object with no conversion or recursion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;


namespace LormeVexServer.DataStorage.Dynamic
{
    public static class DynamicDataActivator
    {
        public static T CreateInstance<T>(IDictionary<string, object> values) where T : IDynamicData, new()
        {
            return (T)CreateInstance(values, typeof(T));
        }

        public static object CreateInstance(IDictionary<string, object> values, Type type)
        {
            var obj = Activator.CreateInstance(type);

            var props = TypeInfoCache.GetProperties(type);

            foreach (var key in values.Keys)
            {
                PropertyInfo pi = null;
                if (props.TryGetValue(key, out pi))
                {
                    var value = values[key];
                    if (typeof(IDynamicData).IsAssignableFrom(pi.PropertyType))
                    {
                        if (value is IDynamicData)
                        {
                            pi.SetValue(obj, value, null);
                        }
                        else
                        {
                            // Only a Dictionary<string, object> is recursed into; null or any
                            // other dictionary type leaves the property at its default.
                            var subValues = values[key] as Dictionary<string, object>;
                            if (subValues != null)
                            {
                                var subObj = CreateInstance(subValues, pi.PropertyType);
                                pi.SetValue(obj, subObj, null);
                            }
                        }
                    }
                    else
                    {
                        // ConvertValue changes only bool, so any other basic type must already
                        // match the property type.
                        if (TypeInfoCache.IsBasicType(pi.PropertyType))
                            pi.SetValue(obj, ConvertValue(values[key], pi.PropertyType), null);
                        else
                            pi.SetValue(obj, values[key], null);
                    }
                }
            }

            return obj;
        }

        public static void SetProperties(object target, IDictionary<string, object> values, Type type)
        {
            var props = TypeInfoCache.GetProperties(type);

            foreach (var key in values.Keys)
            {
                PropertyInfo pi = null;
                if (props.TryGetValue(key, out pi))
                {
                    // Values go in raw, so nested dictionaries are not turned into objects here.
                    pi.SetValue(target, values[key], null);
                }
            }
        }

        private static object ConvertValue(object v, Type t) {
            if (t == typeof(bool)) {
                // For example, the string "true" or the int 1 both become true.
                return Convert.ToBoolean(v, CultureInfo.InvariantCulture);
            }
            return v;
        }

    }
}
