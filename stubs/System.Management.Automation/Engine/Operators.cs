// Stand-in for the PowerShell engine (System.Management.Automation): the script operators
// (arithmetic, comparison, -like/-match/-replace/-split/-join/-f, -is/-as).

using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management.Automation.Internal
{
    /// <summary>Implements the operators of the script language.</summary>
    internal static class Operators
    {
        public static object Negate(object value)
        {
            value = Unwrap(value);
            if (value == null)
            {
                return 0;
            }

            if (value is string)
            {
                value = ToNumber(value);
            }

            if (value is int)
            {
                int i = (int)value;
                return i == int.MinValue ? (object)(-(long)i) : -i;
            }

            if (value is long)
            {
                return -(long)value;
            }

            if (value is double)
            {
                return -(double)value;
            }

            if (value is float)
            {
                return -(float)value;
            }

            if (value is decimal)
            {
                return -(decimal)value;
            }

            if (LanguagePrimitives.IsNumeric(value.GetType()))
            {
                return -Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }

            return Negate(ToNumber(value));
        }

        public static object Add(object left, object right)
        {
            left = Unwrap(left);
            right = Unwrap(right);
            if (left == null)
            {
                return right;
            }

            string s = left as string;
            if (s != null)
            {
                return s + Converter.ToStringValue(right);
            }

            if (left is char)
            {
                return left.ToString() + Converter.ToStringValue(right);
            }

            IDictionary leftDict = left as IDictionary;
            if (leftDict != null)
            {
                IDictionary rightDict = right as IDictionary;
                if (rightDict == null)
                {
                    throw new RuntimeException("A hash table can only be added to another hash table.");
                }

                var result = new Hashtable(StringComparer.OrdinalIgnoreCase);
                foreach (DictionaryEntry e in leftDict)
                {
                    result[e.Key] = e.Value;
                }

                foreach (DictionaryEntry e in rightDict)
                {
                    if (result.ContainsKey(e.Key))
                    {
                        throw new RuntimeException("Item has already been added. Key in dictionary: '" + e.Key + "'  Key being added: '" + e.Key + "'");
                    }

                    result[e.Key] = e.Value;
                }

                return result;
            }

            IEnumerable items = LanguagePrimitives.GetEnumerable(left);
            if (items != null)
            {
                var list = new List<object>();
                foreach (object o in items)
                {
                    list.Add(o);
                }

                IEnumerable rightItems = LanguagePrimitives.GetEnumerable(right);
                if (rightItems != null)
                {
                    foreach (object o in rightItems)
                    {
                        list.Add(o);
                    }
                }
                else
                {
                    list.Add(right);
                }

                return list.ToArray();
            }

            if (left is DateTime && right is TimeSpan)
            {
                return (DateTime)left + (TimeSpan)right;
            }

            if (left is TimeSpan && right is TimeSpan)
            {
                return (TimeSpan)left + (TimeSpan)right;
            }

            if (LanguagePrimitives.IsNumeric(left.GetType()) || left is bool)
            {
                return Arithmetic(ToNumber(left), ToNumber(right), '+');
            }

            return InvokeOperator("op_Addition", left, right, "+");
        }

        public static object Subtract(object left, object right)
        {
            left = Unwrap(left);
            right = Unwrap(right);
            if (left is DateTime && right is DateTime)
            {
                return (DateTime)left - (DateTime)right;
            }

            if (left is DateTime && right is TimeSpan)
            {
                return (DateTime)left - (TimeSpan)right;
            }

            if (left is TimeSpan && right is TimeSpan)
            {
                return (TimeSpan)left - (TimeSpan)right;
            }

            if (left != null && !(left is string) && !LanguagePrimitives.IsNumeric(left.GetType()) && !(left is bool) && !(left is char))
            {
                return InvokeOperator("op_Subtraction", left, right, "-");
            }

            return Arithmetic(ToNumber(left ?? 0), ToNumber(right ?? 0), '-');
        }

        public static object Multiply(object left, object right)
        {
            left = Unwrap(left);
            right = Unwrap(right);
            string s = left as string;
            if (s != null)
            {
                int n = (int)Converter.Convert(right, typeof(int), false);
                var sb = new StringBuilder();
                for (int i = 0; i < n; i++)
                {
                    sb.Append(s);
                }

                return sb.ToString();
            }

            IEnumerable items = LanguagePrimitives.GetEnumerable(left);
            if (items != null)
            {
                int n = (int)Converter.Convert(right, typeof(int), false);
                var list = new List<object>();
                var once = new List<object>();
                foreach (object o in items)
                {
                    once.Add(o);
                }

                for (int i = 0; i < n; i++)
                {
                    list.AddRange(once);
                }

                return list.ToArray();
            }

            return Arithmetic(ToNumber(left ?? 0), ToNumber(right ?? 0), '*');
        }

        public static object Divide(object left, object right)
        {
            return Arithmetic(ToNumber(Unwrap(left) ?? 0), ToNumber(Unwrap(right) ?? 0), '/');
        }

        public static object Remainder(object left, object right)
        {
            return Arithmetic(ToNumber(Unwrap(left) ?? 0), ToNumber(Unwrap(right) ?? 0), '%');
        }

        private static object InvokeOperator(string opName, object left, object right, string symbol)
        {
            foreach (var m in left.GetType().GetMethods(Reflection.BindingFlags.Public | Reflection.BindingFlags.Static))
            {
                if (m.Name == opName && m.GetParameters().Length == 2 && m.GetParameters()[0].ParameterType.IsInstanceOfType(left))
                {
                    object r;
                    if (LanguagePrimitives.TryConvertTo(right, m.GetParameters()[1].ParameterType, out r))
                    {
                        return m.Invoke(null, new[] { left, r });
                    }
                }
            }

            throw new RuntimeException(string.Format(
                CultureInfo.InvariantCulture,
                "Method invocation failed because [{0}] does not contain a method named '{1}'.",
                left.GetType().FullName, opName));
        }

        /// <summary>A number from a value (text is parsed; null is 0).</summary>
        public static object ToNumber(object value)
        {
            value = Unwrap(value);
            if (value == null)
            {
                return 0;
            }

            if (LanguagePrimitives.IsNumeric(value.GetType()))
            {
                return value;
            }

            if (value is bool)
            {
                return (bool)value ? 1 : 0;
            }

            if (value is SwitchParameter)
            {
                return ((SwitchParameter)value).IsPresent ? 1 : 0;
            }

            if (value is char)
            {
                return (int)(char)value;
            }

            if (value.GetType().IsEnum)
            {
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }

            string s = value as string;
            if (s != null)
            {
                if (s.Trim().Length == 0)
                {
                    return 0;
                }

                object n = Converter.ParseNumber(s);
                if (n != null)
                {
                    return n;
                }
            }

            throw new PSInvalidCastException(string.Format(
                CultureInfo.InvariantCulture,
                "Cannot convert value \"{0}\" to a number.",
                Converter.ToStringValue(value)));
        }

        private static object Arithmetic(object a, object b, char op)
        {
            if (a is double || b is double || a is float || b is float)
            {
                double x = Convert.ToDouble(a, CultureInfo.InvariantCulture);
                double y = Convert.ToDouble(b, CultureInfo.InvariantCulture);
                switch (op)
                {
                    case '+': return x + y;
                    case '-': return x - y;
                    case '*': return x * y;
                    // Dividing by a floating-point zero here yields infinity or NaN in this stub,
                    // unlike PowerShell, which throws "Attempted to divide by zero." for double
                    // operands as well.
                    case '/': return x / y;
                    default: return x % y;
                }
            }

            if (a is decimal || b is decimal || a is ulong || b is ulong)
            {
                decimal x = Convert.ToDecimal(a, CultureInfo.InvariantCulture);
                decimal y = Convert.ToDecimal(b, CultureInfo.InvariantCulture);
                switch (op)
                {
                    case '+': return x + y;
                    case '-': return x - y;
                    case '*': return x * y;
                    case '/':
                        if (y == 0)
                        {
                            throw new RuntimeException("Attempted to divide by zero.", new DivideByZeroException());
                        }

                        return x / y;
                    default: return x % y;
                }
            }

            long l = Convert.ToInt64(a, CultureInfo.InvariantCulture);
            long r = Convert.ToInt64(b, CultureInfo.InvariantCulture);
            bool wide = a is long || b is long || a is uint || b is uint;
            switch (op)
            {
                case '+':
                case '-':
                case '*':
                    try
                    {
                        long v = checked(op == '+' ? l + r : op == '-' ? l - r : l * r);
                        if (!wide && v >= int.MinValue && v <= int.MaxValue)
                        {
                            return (int)v;
                        }

                        return v;
                    }
                    catch (OverflowException)
                    {
                        double dl = l;
                        double dr = r;
                        return op == '+' ? dl + dr : op == '-' ? dl - dr : dl * dr;
                    }

                case '/':
                    if (r == 0)
                    {
                        throw new RuntimeException("Attempted to divide by zero.", new DivideByZeroException());
                    }

                    if (l % r == 0)
                    {
                        long q = l / r;
                        return !wide && q >= int.MinValue && q <= int.MaxValue ? (object)(int)q : q;
                    }

                    return (double)l / r;

                default:
                    if (r == 0)
                    {
                        throw new RuntimeException("Attempted to divide by zero.", new DivideByZeroException());
                    }

                    long m = l % r;
                    return !wide && m >= int.MinValue && m <= int.MaxValue ? (object)(int)m : m;
            }
        }

        /// <summary>
        /// A comparison operator: op is the name without the dash (eq, ine, clike...). A
        /// collection on the left gives the items for which the comparison holds.
        /// </summary>
        public static object Compare(string op, object left, object right, ExecutionContext context)
        {
            bool ignoreCase = true;
            string name = op.ToLowerInvariant();
            if (name.Length > 2 && name[0] == 'c' && IsCaseVariant(name.Substring(1)))
            {
                ignoreCase = false;
                name = name.Substring(1);
            }
            else if (name.Length > 2 && name[0] == 'i' && IsCaseVariant(name.Substring(1)))
            {
                name = name.Substring(1);
            }

            left = Unwrap(left);
            right = Unwrap(right);

            switch (name)
            {
                case "contains":
                    return ContainsValue(left, right, ignoreCase);
                case "notcontains":
                    return !ContainsValue(left, right, ignoreCase);
                case "in":
                    return ContainsValue(right, left, ignoreCase);
                case "notin":
                    return !ContainsValue(right, left, ignoreCase);
                case "replace":
                    return Replace(left, right, ignoreCase);
                case "split":
                    return Split(left, right, ignoreCase);
                case "join":
                    return Join(left, right);
                case "is":
                    return IsType(left, right);
                case "isnot":
                    return !IsType(left, right);
                case "as":
                    return As(left, right);
            }

            IEnumerable items = LanguagePrimitives.GetEnumerable(left);
            if (items != null)
            {
                var matches = new List<object>();
                foreach (object item in items)
                {
                    if (CompareScalar(name, Unwrap(item), right, ignoreCase, null))
                    {
                        matches.Add(item);
                    }
                }

                return matches.ToArray();
            }

            return CompareScalar(name, left, right, ignoreCase, context);
        }

        private static bool IsCaseVariant(string name)
        {
            switch (name)
            {
                case "eq":
                case "ne":
                case "gt":
                case "ge":
                case "lt":
                case "le":
                case "like":
                case "notlike":
                case "match":
                case "notmatch":
                case "contains":
                case "notcontains":
                case "in":
                case "notin":
                case "replace":
                case "split":
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsComparisonOperator(string op)
        {
            string name = op.ToLowerInvariant();
            if (IsCaseVariant(name))
            {
                return true;
            }

            if (name.Length > 2 && (name[0] == 'c' || name[0] == 'i') && IsCaseVariant(name.Substring(1)))
            {
                return true;
            }

            return name == "join" || name == "is" || name == "isnot" || name == "as";
        }

        private static bool CompareScalar(string name, object left, object right, bool ignoreCase, ExecutionContext context)
        {
            switch (name)
            {
                case "eq":
                    return LanguagePrimitives.Equals(left, right, ignoreCase);
                case "ne":
                    return !LanguagePrimitives.Equals(left, right, ignoreCase);
                case "gt":
                    return LanguagePrimitives.Compare(left, right, ignoreCase) > 0;
                case "ge":
                    return LanguagePrimitives.Compare(left, right, ignoreCase) >= 0;
                case "lt":
                    return LanguagePrimitives.Compare(left, right, ignoreCase) < 0;
                case "le":
                    return LanguagePrimitives.Compare(left, right, ignoreCase) <= 0;
                case "like":
                    return Like(left, right, ignoreCase);
                case "notlike":
                    return !Like(left, right, ignoreCase);
                case "match":
                    return Match(left, right, ignoreCase, context);
                case "notmatch":
                    return !Match(left, right, ignoreCase, context);
                default:
                    throw new RuntimeException("Unknown operator -" + name);
            }
        }

        private static bool ContainsValue(object collection, object value, bool ignoreCase)
        {
            IEnumerable items = LanguagePrimitives.GetEnumerable(collection);
            if (items == null)
            {
                return LanguagePrimitives.Equals(collection, value, ignoreCase);
            }

            foreach (object item in items)
            {
                if (LanguagePrimitives.Equals(item, value, ignoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Wildcard pattern (* ? [set]) to a regular expression.</summary>
        public static Regex WildcardToRegex(string pattern, bool ignoreCase)
        {
            var sb = new StringBuilder("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                switch (c)
                {
                    case '*':
                        sb.Append(".*");
                        break;
                    case '?':
                        sb.Append('.');
                        break;
                    case '[':
                        int close = pattern.IndexOf(']', i + 1);
                        if (close > i + 1)
                        {
                            sb.Append('[').Append(pattern.Substring(i + 1, close - i - 1).Replace("\\", "\\\\")).Append(']');
                            i = close;
                        }
                        else
                        {
                            sb.Append("\\[");
                        }

                        break;
                    case '`':
                        if (i + 1 < pattern.Length)
                        {
                            i++;
                            sb.Append(Regex.Escape(pattern[i].ToString()));
                        }

                        break;
                    default:
                        sb.Append(Regex.Escape(c.ToString()));
                        break;
                }
            }

            sb.Append('$');
            return new Regex(sb.ToString(), RegexOptions.Singleline | (ignoreCase ? RegexOptions.IgnoreCase | RegexOptions.CultureInvariant : RegexOptions.None));
        }

        public static bool Like(object left, object right, bool ignoreCase)
        {
            string text = Converter.ToStringValue(left);
            string pattern = Converter.ToStringValue(right);
            return WildcardToRegex(pattern, ignoreCase).IsMatch(text);
        }

        private static bool Match(object left, object right, bool ignoreCase, ExecutionContext context)
        {
            string text = Converter.ToStringValue(left);
            Regex regex = right as Regex ?? new Regex(Converter.ToStringValue(right), ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
            Match m = regex.Match(text);
            if (m.Success && context != null)
            {
                var matches = new Hashtable(StringComparer.OrdinalIgnoreCase);
                string[] names = regex.GetGroupNames();
                foreach (string groupName in names)
                {
                    Group g = m.Groups[groupName];
                    if (g.Success)
                    {
                        int index;
                        if (int.TryParse(groupName, NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
                        {
                            matches[index] = g.Value;
                        }
                        else
                        {
                            matches[groupName] = g.Value;
                        }
                    }
                }

                context.SetVariable("matches", matches);
            }

            return m.Success;
        }

        private static object Replace(object left, object right, bool ignoreCase)
        {
            string pattern;
            string replacement = string.Empty;
            IList list = right as IList;
            if (list != null)
            {
                if (list.Count == 0 || list.Count > 2)
                {
                    throw new RuntimeException("The -replace operator allows only two elements to follow it, not " + list.Count + ".");
                }

                pattern = Converter.ToStringValue(list[0]);
                if (list.Count == 2)
                {
                    replacement = Converter.ToStringValue(list[1]);
                }
            }
            else
            {
                pattern = Converter.ToStringValue(right);
            }

            var regex = new Regex(pattern, ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
            IEnumerable items = LanguagePrimitives.GetEnumerable(left);
            if (items != null)
            {
                var result = new List<object>();
                foreach (object item in items)
                {
                    result.Add(regex.Replace(Converter.ToStringValue(item), replacement));
                }

                return result.ToArray();
            }

            return regex.Replace(Converter.ToStringValue(left), replacement);
        }

        private static object Split(object left, object right, bool ignoreCase)
        {
            // The whole right operand is read as a single regular-expression string. PowerShell
            // instead accepts a list of delimiter, maximum substring count and options for -split,
            // and that form is not handled here.
            string pattern = Converter.ToStringValue(right);
            var regex = new Regex(pattern, ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
            var result = new List<object>();
            IEnumerable items = LanguagePrimitives.GetEnumerable(left);
            if (items != null)
            {
                foreach (object item in items)
                {
                    result.AddRange(regex.Split(Converter.ToStringValue(item)));
                }
            }
            else
            {
                result.AddRange(regex.Split(Converter.ToStringValue(left)));
            }

            return result.ToArray();
        }

        public static string Join(object left, object right)
        {
            string separator = Converter.ToStringValue(right);
            IEnumerable items = LanguagePrimitives.GetEnumerable(left);
            if (items == null)
            {
                return Converter.ToStringValue(left);
            }

            var parts = new List<string>();
            foreach (object item in items)
            {
                parts.Add(Converter.ToStringValue(item));
            }

            return string.Join(separator, parts.ToArray());
        }

        private static Type ToType(object right)
        {
            Type t = right as Type;
            if (t != null)
            {
                return t;
            }

            string name = Converter.ToStringValue(right);
            t = TypeResolver.Resolve(name);
            if (t == null)
            {
                throw new RuntimeException("Unable to find type [" + name + "].");
            }

            return t;
        }

        private static bool IsType(object left, object right)
        {
            Type t = ToType(right);
            if (left == null)
            {
                return false;
            }

            return t.IsInstanceOfType(left) || (t == typeof(PSObject));
        }

        private static object As(object left, object right)
        {
            Type t = ToType(right);
            object result;
            return LanguagePrimitives.TryConvertTo(left, t, out result) ? result : null;
        }

        /// <summary>The -f operator: left is the .NET format string, right the argument(s).</summary>
        public static string Format(object left, object right)
        {
            string format = Converter.ToStringValue(left);
            object[] args;
            IEnumerable items = LanguagePrimitives.GetEnumerable(right);
            if (items != null && right is IList)
            {
                var list = new List<object>();
                foreach (object o in items)
                {
                    list.Add(Unwrap(o));
                }

                args = list.ToArray();
            }
            else
            {
                args = new[] { Unwrap(right) };
            }

            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        public static object Bitwise(string op, object left, object right)
        {
            left = Unwrap(left);
            right = Unwrap(right);
            if (left != null && left.GetType().IsEnum)
            {
                long l = Convert.ToInt64(left, CultureInfo.InvariantCulture);
                long r = Convert.ToInt64(Converter.Convert(right, left.GetType(), false), CultureInfo.InvariantCulture);
                long v = op == "band" ? l & r : op == "bor" ? l | r : l ^ r;
                return Enum.ToObject(left.GetType(), v);
            }

            long a = Convert.ToInt64(ToNumber(left), CultureInfo.InvariantCulture);
            long b = Convert.ToInt64(ToNumber(right), CultureInfo.InvariantCulture);
            long result = op == "band" ? a & b : op == "bor" ? a | b : a ^ b;
            return result >= int.MinValue && result <= int.MaxValue ? (object)(int)result : result;
        }

        public static object Unwrap(object value)
        {
            value = PSObject.Unwrap(value);
            return value == AutomationNull.Value ? null : value;
        }
    }
}
