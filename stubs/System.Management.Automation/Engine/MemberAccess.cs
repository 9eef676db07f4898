// Stand-in for the PowerShell engine (System.Management.Automation): reading and writing members
// of .NET objects from scripts (properties, fields, dictionary keys, XML elements), indexing, and
// calling methods with overload resolution.

using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace System.Management.Automation.Internal
{
    /// <summary>Member access and method calls on .NET objects.</summary>
    internal static class MemberAccess
    {
        private const BindingFlags InstanceFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
        private const BindingFlags StaticFlags = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase | BindingFlags.FlattenHierarchy;

        public static object GetMember(object target, string name)
        {
            target = Operators.Unwrap(target);
            if (target == null)
            {
                // Every member of null gives null here, while PowerShell gives 0 for Count and
                // Length on null.
                return null;
            }

            IDictionary dictionary = target as IDictionary;
            if (dictionary != null)
            {
                object key = FindDictionaryKey(dictionary, name);
                if (key != null)
                {
                    return dictionary[key];
                }
            }

            XmlNode node = target as XmlNode;
            if (node != null)
            {
                object xmlValue;
                if (TryGetXmlMember(node, name, out xmlValue))
                {
                    return xmlValue;
                }
            }

            Type type = target.GetType();
            PropertyInfo property = FindProperty(type, name, InstanceFlags);
            if (property != null)
            {
                return GetPropertyValue(property, target);
            }

            FieldInfo field = type.GetField(name, InstanceFlags);
            if (field != null)
            {
                return field.GetValue(target);
            }

            // Count and Length of any collection (arrays implement Count only explicitly).
            ICollection collection = target as ICollection;
            if (collection != null && (string.Equals(name, "Count", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "Length", StringComparison.OrdinalIgnoreCase)))
            {
                return collection.Count;
            }

            // A name that matches nothing gives null here, even on a collection and for Count or
            // Length on a single object. PowerShell instead enumerates a collection to collect
            // that member from each item, and gives a Count and Length of 1 for a single
            // non-collection object.
            return null;
        }

        private static object FindDictionaryKey(IDictionary dictionary, string name)
        {
            try
            {
                if (dictionary.Contains(name))
                {
                    return name;
                }
            }
            catch (Exception)
            {
                // Keys of another type than string.
            }

            foreach (object key in dictionary.Keys)
            {
                string s = key as string;
                if (s != null && string.Equals(s, name, StringComparison.OrdinalIgnoreCase))
                {
                    return key;
                }
            }

            return null;
        }

        private static PropertyInfo FindProperty(Type type, string name, BindingFlags flags)
        {
            PropertyInfo found = null;
            foreach (PropertyInfo p in type.GetProperties(flags))
            {
                if (p.GetIndexParameters().Length == 0 && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    // The most derived declaration wins (properties hidden with "new").
                    if (found == null || p.DeclaringType.IsSubclassOf(found.DeclaringType))
                    {
                        found = p;
                    }
                }
            }

            if (found == null && type.IsInterface)
            {
                foreach (Type i in type.GetInterfaces())
                {
                    found = FindProperty(i, name, flags);
                    if (found != null)
                    {
                        break;
                    }
                }
            }

            return found;
        }

        private static object GetPropertyValue(PropertyInfo property, object target)
        {
            try
            {
                return property.GetValue(target, null);
            }
            catch (TargetInvocationException ex)
            {
                Exception inner = ex.InnerException ?? ex;
                throw new GetValueInvocationException(
                    string.Format(CultureInfo.InvariantCulture, "Exception getting \"{0}\": \"{1}\"", property.Name, inner.Message),
                    inner);
            }
        }

        /// <summary>XML elements and attributes as properties: text-only elements read as their text.</summary>
        private static bool TryGetXmlMember(XmlNode node, string name, out object value)
        {
            var results = new List<object>();
            XmlElement element = node as XmlElement;
            if (element != null)
            {
                XmlAttribute attribute = element.Attributes[name];
                if (attribute == null)
                {
                    foreach (XmlAttribute a in element.Attributes)
                    {
                        if (string.Equals(a.LocalName, name, StringComparison.OrdinalIgnoreCase) || string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase))
                        {
                            attribute = a;
                            break;
                        }
                    }
                }

                if (attribute != null)
                {
                    results.Add(attribute.Value);
                }
            }

            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && (string.Equals(child.LocalName, name, StringComparison.OrdinalIgnoreCase) || string.Equals(child.Name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    results.Add(XmlChildValue((XmlElement)child));
                }
            }

            if (results.Count == 0)
            {
                value = null;
                return false;
            }

            value = results.Count == 1 ? results[0] : results.ToArray();
            return true;
        }

        private static object XmlChildValue(XmlElement child)
        {
            if (child.Attributes.Count == 0)
            {
                bool textOnly = true;
                foreach (XmlNode n in child.ChildNodes)
                {
                    if (n.NodeType != XmlNodeType.Text && n.NodeType != XmlNodeType.CDATA && n.NodeType != XmlNodeType.Whitespace && n.NodeType != XmlNodeType.SignificantWhitespace)
                    {
                        textOnly = false;
                        break;
                    }
                }

                if (textOnly && child.HasChildNodes)
                {
                    return child.InnerText;
                }
            }

            return child;
        }

        public static void SetMember(object target, string name, object value)
        {
            target = Operators.Unwrap(target);
            if (target == null)
            {
                throw new RuntimeException("The property '" + name + "' cannot be found on this object. Verify that the property exists and can be set.");
            }

            IDictionary dictionary = target as IDictionary;
            if (dictionary != null)
            {
                object key = FindDictionaryKey(dictionary, name) ?? name;
                dictionary[key] = value;
                return;
            }

            XmlElement element = target as XmlElement;
            if (element != null)
            {
                XmlAttribute attribute = element.Attributes[name];
                if (attribute != null)
                {
                    attribute.Value = Converter.ToStringValue(value);
                    return;
                }

                foreach (XmlNode child in element.ChildNodes)
                {
                    if (child.NodeType == XmlNodeType.Element && string.Equals(child.LocalName, name, StringComparison.OrdinalIgnoreCase))
                    {
                        child.InnerText = Converter.ToStringValue(value);
                        return;
                    }
                }
            }

            Type type = target.GetType();
            PropertyInfo property = FindProperty(type, name, InstanceFlags);
            if (property != null && property.CanWrite)
            {
                SetPropertyValue(property, target, value);
                return;
            }

            FieldInfo field = type.GetField(name, InstanceFlags);
            if (field != null && !field.IsInitOnly)
            {
                field.SetValue(target, Converter.Convert(value, field.FieldType, false));
                return;
            }

            if (property != null)
            {
                throw new RuntimeException("'" + name + "' is a ReadOnly property.");
            }

            throw new RuntimeException("The property '" + name + "' cannot be found on this object. Verify that the property exists and can be set.");
        }

        private static void SetPropertyValue(PropertyInfo property, object target, object value)
        {
            object converted = Converter.Convert(value, property.PropertyType, false);
            try
            {
                property.SetValue(target, converted, null);
            }
            catch (TargetInvocationException ex)
            {
                Exception inner = ex.InnerException ?? ex;
                throw new SetValueInvocationException(
                    string.Format(CultureInfo.InvariantCulture, "Exception setting \"{0}\": \"{1}\"", property.Name, inner.Message),
                    inner);
            }
        }

        public static object GetStaticMember(Type type, string name)
        {
            PropertyInfo property = FindProperty(type, name, StaticFlags);
            if (property != null)
            {
                return GetPropertyValue(property, null);
            }

            FieldInfo field = type.GetField(name, StaticFlags);
            if (field != null)
            {
                return field.GetValue(null);
            }

            Type nested = type.GetNestedType(name, BindingFlags.Public | BindingFlags.IgnoreCase);
            if (nested != null)
            {
                return nested;
            }

            return null;
        }

        public static void SetStaticMember(Type type, string name, object value)
        {
            PropertyInfo property = FindProperty(type, name, StaticFlags);
            if (property != null && property.CanWrite)
            {
                SetPropertyValue(property, null, value);
                return;
            }

            FieldInfo field = type.GetField(name, StaticFlags);
            if (field != null && !field.IsInitOnly && !field.IsLiteral)
            {
                field.SetValue(null, Converter.Convert(value, field.FieldType, false));
                return;
            }

            throw new RuntimeException("The property '" + name + "' cannot be found on type [" + type.FullName + "] or cannot be set.");
        }

        public static object Invoke(object target, string name, object[] args)
        {
            target = Operators.Unwrap(target);
            if (target == null)
            {
                throw new RuntimeException("You cannot call a method on a null-valued expression.");
            }

            Type type = target.GetType();
            var candidates = new List<MethodBase>();
            AddNamed(candidates, type.GetMethods(InstanceFlags), name);
            if (candidates.Count == 0)
            {
                foreach (Type i in type.GetInterfaces())
                {
                    AddNamed(candidates, i.GetMethods(), name);
                }
            }

            return InvokeNamed(candidates, type, target, name, args);
        }

        public static object InvokeStatic(Type type, string name, object[] args)
        {
            if (string.Equals(name, "new", StringComparison.OrdinalIgnoreCase))
            {
                return Construct(type, args);
            }

            var candidates = new List<MethodBase>();
            AddNamed(candidates, type.GetMethods(StaticFlags), name);
            return InvokeNamed(candidates, type, null, name, args);
        }

        private static void AddNamed(List<MethodBase> candidates, MethodInfo[] methods, string name)
        {
            foreach (MethodInfo m in methods)
            {
                if (string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    candidates.Add(m);
                }
            }
        }

        /// <summary>Calls the best of the methods of type named name; there must be one at least.</summary>
        private static object InvokeNamed(List<MethodBase> candidates, Type type, object target, string name, object[] args)
        {
            // A collection that lacks the method fails here, while PowerShell calls the method on
            // each item of the collection and returns the results.
            if (candidates.Count == 0)
            {
                throw new RuntimeException(string.Format(
                    CultureInfo.InvariantCulture,
                    "Method invocation failed because [{0}] does not contain a method named '{1}'.",
                    type.FullName, name));
            }

            return InvokeBest(candidates, target, name, args);
        }

        /// <summary>Creates an object with the constructor that fits the arguments (New-Object, [T]::new).</summary>
        public static object Construct(Type type, object[] args)
        {
            args = args ?? new object[0];
            if (type.IsValueType && args.Length == 0)
            {
                return Activator.CreateInstance(type);
            }

            var candidates = new List<MethodBase>(type.GetConstructors());
            if (candidates.Count == 0)
            {
                throw new RuntimeException("A constructor was not found. Cannot find an appropriate constructor for type " + type.FullName + ".");
            }

            return InvokeBest(candidates, null, "new", args);
        }

        private static object InvokeBest(List<MethodBase> candidates, object target, string name, object[] args)
        {
            MethodBase best = null;
            object[] bestArgs = null;
            int bestScore = int.MaxValue;
            foreach (MethodBase method in candidates)
            {
                int score;
                object[] converted = TryConvertArguments(method, args, out score);
                if (converted != null && score < bestScore)
                {
                    best = method;
                    bestArgs = converted;
                    bestScore = score;
                }
            }

            if (best == null)
            {
                throw new MethodException(string.Format(CultureInfo.InvariantCulture, "Cannot find an overload for \"{0}\" and the argument count: \"{1}\".", name, args.Length));
            }

            try
            {
                object result;
                var ctor = best as ConstructorInfo;
                if (ctor != null)
                {
                    result = ctor.Invoke(bestArgs);
                }
                else
                {
                    result = best.Invoke(target, bestArgs);
                    if (((MethodInfo)best).ReturnType == typeof(void))
                    {
                        return AutomationNull.Value;
                    }
                }

                return result;
            }
            catch (TargetInvocationException ex)
            {
                Exception inner = ex.InnerException ?? ex;
                string message = string.Format(
                    CultureInfo.InvariantCulture,
                    "Exception calling \"{0}\" with \"{1}\" argument(s): \"{2}\"",
                    best is ConstructorInfo ? ".ctor" : best.Name, args.Length, inner.Message);
                throw new MethodInvocationException(message, inner);
            }
        }

        /// <summary>
        /// The arguments converted to the method's parameter types, or null when they do not fit.
        /// score is lower for a better fit (0 when every argument already has the exact type).
        /// </summary>
        private static object[] TryConvertArguments(MethodBase method, object[] args, out int score)
        {
            score = 0;
            ParameterInfo[] ps = method.GetParameters();
            bool hasParams = ps.Length > 0 && ps[ps.Length - 1].IsDefined(typeof(ParamArrayAttribute), false);
            int fixedCount = hasParams ? ps.Length - 1 : ps.Length;
            if (args.Length < fixedCount)
            {
                // Missing trailing optional parameters are filled with their defaults.
                for (int i = args.Length; i < fixedCount; i++)
                {
                    if (!ps[i].IsOptional)
                    {
                        return null;
                    }
                }
            }

            if (!hasParams && args.Length > ps.Length)
            {
                return null;
            }

            var result = new object[ps.Length];
            for (int i = 0; i < fixedCount; i++)
            {
                if (i >= args.Length)
                {
                    result[i] = ps[i].DefaultValue == DBNull.Value ? Type.Missing : ps[i].DefaultValue;
                    score += 5;
                    continue;
                }

                object converted;
                int cost;
                if (!TryConvertArgument(args[i], ps[i].ParameterType, out converted, out cost))
                {
                    return null;
                }

                result[i] = converted;
                score += cost;
            }

            if (hasParams)
            {
                Type elementType = ps[ps.Length - 1].ParameterType.GetElementType();
                int extra = Math.Max(0, args.Length - fixedCount);

                // An array passed alone in the params position goes in as the array.
                if (extra == 1)
                {
                    object single = Operators.Unwrap(args[fixedCount]);
                    if (single != null && ps[ps.Length - 1].ParameterType.IsInstanceOfType(single))
                    {
                        result[ps.Length - 1] = single;
                        return result;
                    }
                }

                Array array = Array.CreateInstance(elementType, extra);
                for (int i = 0; i < extra; i++)
                {
                    object converted;
                    int cost;
                    if (!TryConvertArgument(args[fixedCount + i], elementType, out converted, out cost))
                    {
                        return null;
                    }

                    array.SetValue(converted, i);
                    score += cost;
                }

                result[ps.Length - 1] = array;
                score += 1;
            }

            return result;
        }

        private static bool TryConvertArgument(object arg, Type parameterType, out object converted, out int cost)
        {
            Type type = parameterType.IsByRef ? parameterType.GetElementType() : parameterType;
            object value = Operators.Unwrap(arg);
            if (value == null)
            {
                converted = null;
                cost = type.IsValueType && Nullable.GetUnderlyingType(type) == null ? 100 : 1;
                if (cost == 100)
                {
                    converted = Activator.CreateInstance(type);
                }

                return true;
            }

            if (type.IsInstanceOfType(value))
            {
                converted = value;
                cost = value.GetType() == type ? 0 : (type == typeof(object) ? 3 : 1);
                return true;
            }

            if (LanguagePrimitives.IsNumeric(value.GetType()) && LanguagePrimitives.IsNumeric(type))
            {
                try
                {
                    converted = Converter.Convert(value, type, false);
                    cost = 2;
                    return true;
                }
                catch (Exception)
                {
                    converted = null;
                    cost = 0;
                    return false;
                }
            }

            try
            {
                converted = Converter.Convert(value, type, false);
                cost = value is string && type != typeof(string) ? 20 : 10;
                if (type == typeof(string))
                {
                    cost = 15;
                }

                return true;
            }
            catch (Exception)
            {
                converted = null;
                cost = 0;
                return false;
            }
        }

        public static object GetIndex(object target, object index)
        {
            target = Operators.Unwrap(target);
            index = Operators.Unwrap(index);
            if (target == null)
            {
                throw new RuntimeException("Cannot index into a null array.");
            }

            IDictionary dictionary = target as IDictionary;
            if (dictionary != null)
            {
                if (index == null)
                {
                    return null;
                }

                if (dictionary.Contains(index))
                {
                    return dictionary[index];
                }

                string s = index as string;
                if (s != null)
                {
                    object key = FindDictionaryKey(dictionary, s);
                    if (key != null)
                    {
                        return dictionary[key];
                    }
                }

                try
                {
                    Type keyType = GetDictionaryKeyType(dictionary.GetType());
                    if (keyType != null && keyType != typeof(object))
                    {
                        object converted = Converter.Convert(index, keyType, false);
                        if (dictionary.Contains(converted))
                        {
                            return dictionary[converted];
                        }
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }

            IList indices = index as IList;
            if (indices != null && !(target is XmlNode))
            {
                var slice = new List<object>();
                foreach (object i in indices)
                {
                    object item = GetIndex(target, i);
                    if (item != null)
                    {
                        slice.Add(item);
                    }
                }

                return slice.ToArray();
            }

            string text = target as string;
            if (text != null)
            {
                int i = ToIndex(index, text.Length);
                return i >= 0 && i < text.Length ? (object)text[i] : null;
            }

            IList list = target as IList;
            if (list != null)
            {
                int i = ToIndex(index, list.Count);
                return i >= 0 && i < list.Count ? list[i] : null;
            }

            PropertyInfo indexer = FindIndexer(target.GetType(), index);
            if (indexer != null)
            {
                object converted = Converter.Convert(index, indexer.GetIndexParameters()[0].ParameterType, false);
                try
                {
                    return indexer.GetValue(target, new[] { converted });
                }
                catch (TargetInvocationException ex)
                {
                    throw new GetValueInvocationException((ex.InnerException ?? ex).Message, ex.InnerException ?? ex);
                }
            }

            IEnumerable items = LanguagePrimitives.GetEnumerable(target);
            if (items != null)
            {
                var all = new List<object>();
                foreach (object o in items)
                {
                    all.Add(o);
                }

                int i = ToIndex(index, all.Count);
                return i >= 0 && i < all.Count ? all[i] : null;
            }

            if (index is int && ((int)index == 0 || (int)index == -1))
            {
                // A single object indexes as a one-item array.
                return target;
            }

            throw new RuntimeException("Unable to index into an object of type " + target.GetType().FullName + ".");
        }

        private static Type GetDictionaryKeyType(Type type)
        {
            foreach (Type i in type.GetInterfaces())
            {
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                {
                    return i.GetGenericArguments()[0];
                }
            }

            return null;
        }

        private static int ToIndex(object index, int count)
        {
            int i = (int)Converter.Convert(index, typeof(int), false);
            if (i < 0)
            {
                i += count;
            }

            return i;
        }

        private static PropertyInfo FindIndexer(Type type, object index)
        {
            PropertyInfo fallback = null;
            foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                ParameterInfo[] ps = p.GetIndexParameters();
                if (ps.Length == 1)
                {
                    if (index != null && ps[0].ParameterType.IsInstanceOfType(index))
                    {
                        return p;
                    }

                    fallback = fallback ?? p;
                }
            }

            return fallback;
        }

        public static void SetIndex(object target, object index, object value)
        {
            target = Operators.Unwrap(target);
            index = Operators.Unwrap(index);
            if (target == null)
            {
                throw new RuntimeException("Cannot index into a null array.");
            }

            IDictionary dictionary = target as IDictionary;
            if (dictionary != null)
            {
                object key = index;
                string s = index as string;
                if (s != null)
                {
                    key = FindDictionaryKey(dictionary, s) ?? s;
                }

                Type keyType = GetDictionaryKeyType(dictionary.GetType());
                if (keyType != null && keyType != typeof(object))
                {
                    key = Converter.Convert(key, keyType, false);
                }

                dictionary[key] = value;
                return;
            }

            Array array = target as Array;
            if (array != null)
            {
                int i = ToIndex(index, array.Length);
                if (i < 0 || i >= array.Length)
                {
                    throw new RuntimeException("Array assignment failed because index '" + index + "' was out of range.");
                }

                array.SetValue(Converter.Convert(value, array.GetType().GetElementType(), false), i);
                return;
            }

            IList list = target as IList;
            if (list != null)
            {
                int i = ToIndex(index, list.Count);
                list[i] = value;
                return;
            }

            PropertyInfo indexer = FindIndexer(target.GetType(), index);
            if (indexer != null && indexer.CanWrite)
            {
                object convertedIndex = Converter.Convert(index, indexer.GetIndexParameters()[0].ParameterType, false);
                object convertedValue = Converter.Convert(value, indexer.PropertyType, false);
                try
                {
                    indexer.SetValue(target, convertedValue, new[] { convertedIndex });
                }
                catch (TargetInvocationException ex)
                {
                    throw new SetValueInvocationException((ex.InnerException ?? ex).Message, ex.InnerException ?? ex);
                }

                return;
            }

            throw new RuntimeException("Unable to index into an object of type " + target.GetType().FullName + ".");
        }
    }
}
