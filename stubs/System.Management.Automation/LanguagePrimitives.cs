// Stand-in for the PowerShell engine (System.Management.Automation): LanguagePrimitives, the
// engine's value conversions and comparisons (PowerShell's rules, simplified).

using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Management.Automation.Internal;
using System.Reflection;
using System.Text;
using System.Xml;

namespace System.Management.Automation
{
    /// <summary>How the engine converts, compares and tests values.</summary>
    public static class LanguagePrimitives
    {
        /// <summary>PowerShell's truth: null, false, 0, "" and empty collections are false.</summary>
        public static bool IsTrue(object obj)
        {
            obj = PSObject.Unwrap(obj);
            if (obj == null || obj == AutomationNull.Value)
            {
                return false;
            }

            if (obj is bool)
            {
                return (bool)obj;
            }

            if (obj is SwitchParameter)
            {
                return ((SwitchParameter)obj).IsPresent;
            }

            string s = obj as string;
            if (s != null)
            {
                return s.Length != 0;
            }

            if (IsNumeric(obj.GetType()))
            {
                return Convert.ToDouble(obj, CultureInfo.InvariantCulture) != 0.0;
            }

            if (obj is char)
            {
                return (char)obj != '\0';
            }

            IList list = obj as IList;
            if (list != null)
            {
                if (list.Count == 0)
                {
                    return false;
                }

                if (list.Count == 1)
                {
                    return IsTrue(list[0]);
                }

                return true;
            }

            return true;
        }

        /// <summary>Case-insensitive equality with the left operand's type deciding (as -eq).</summary>
        public static new bool Equals(object first, object second)
        {
            return Equals(first, second, true, CultureInfo.InvariantCulture);
        }

        public static bool Equals(object first, object second, bool ignoreCase)
        {
            return Equals(first, second, ignoreCase, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// In this stub, formatProvider is never read by this overload, so strings always compare
        /// under the invariant culture whatever provider is passed. PowerShell's
        /// LanguagePrimitives.Equals compares strings with the culture the provider supplies.
        /// </summary>
        public static bool Equals(object first, object second, bool ignoreCase, IFormatProvider formatProvider)
        {
            first = Operators.Unwrap(first);
            second = Operators.Unwrap(second);

            if (first == null)
            {
                return second == null;
            }

            if (second == null)
            {
                return false;
            }

            string s1 = first as string;
            if (s1 != null)
            {
                string s2 = second as string ?? ConvertToString(second);
                return string.Compare(s1, s2, StringComparisonFor(ignoreCase)) == 0;
            }

            if (IsNumeric(first.GetType()) && IsNumeric(second.GetType()))
            {
                return CompareNumbers(first, second) == 0;
            }

            if (first.Equals(second))
            {
                return true;
            }

            object converted;
            if (TryConvertTo(second, first.GetType(), out converted))
            {
                converted = PSObject.Unwrap(converted);
                if (converted is string && first is string)
                {
                    return string.Compare((string)first, (string)converted, StringComparisonFor(ignoreCase)) == 0;
                }

                return first.Equals(converted);
            }

            return false;
        }

        /// <summary>Compares with the left operand's type deciding (as -lt, -gt...), ignoring case.</summary>
        public static int Compare(object first, object second)
        {
            return Compare(first, second, true, CultureInfo.InvariantCulture);
        }

        public static int Compare(object first, object second, bool ignoreCase)
        {
            return Compare(first, second, ignoreCase, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// As in Equals, formatProvider is ignored here, and string ordering always uses the
        /// invariant culture. PowerShell orders strings with the culture taken from the provider.
        /// </summary>
        public static int Compare(object first, object second, bool ignoreCase, IFormatProvider formatProvider)
        {
            first = Operators.Unwrap(first);
            second = Operators.Unwrap(second);

            if (first == null)
            {
                if (second == null)
                {
                    return 0;
                }

                if (IsNumeric(second.GetType()))
                {
                    return CompareNumbers(0, second);
                }

                return -1;
            }

            if (second == null)
            {
                if (IsNumeric(first.GetType()))
                {
                    return CompareNumbers(first, 0);
                }

                return 1;
            }

            string s1 = first as string;
            if (s1 != null)
            {
                string s2 = second as string ?? ConvertToString(second);
                return string.Compare(s1, s2, StringComparisonFor(ignoreCase));
            }

            if (IsNumeric(first.GetType()))
            {
                if (IsNumeric(second.GetType()))
                {
                    return CompareNumbers(first, second);
                }

                object n;
                if (TryConvertTo(second, typeof(double), out n))
                {
                    return CompareNumbers(first, n);
                }
            }

            IComparable comparable = first as IComparable;
            if (comparable != null)
            {
                object converted;
                if (TryConvertTo(second, first.GetType(), out converted))
                {
                    return comparable.CompareTo(PSObject.Unwrap(converted));
                }
            }

            throw new PSInvalidOperationException(string.Format(
                CultureInfo.InvariantCulture,
                "Cannot compare \"{0}\" to \"{1}\" because the objects are not the same type or the object \"{0}\" does not implement \"IComparable\".",
                first, second));
        }

        /// <summary>Converts valueToConvert to resultType by PowerShell's rules; throws PSInvalidCastException.</summary>
        public static object ConvertTo(object valueToConvert, Type resultType)
        {
            return ConvertTo(valueToConvert, resultType, CultureInfo.InvariantCulture);
        }

        public static object ConvertTo(object valueToConvert, Type resultType, IFormatProvider formatProvider)
        {
            if (resultType == null)
            {
                throw new PSArgumentNullException("resultType");
            }

            // The formatProvider argument is ignored here, because the conversion always goes
            // through Converter.Convert with no culture. PowerShell's ConvertTo uses the given
            // provider when it parses or formats culture-sensitive values such as numbers and
            // dates.
            return Converter.Convert(valueToConvert, resultType, false);
        }

        public static T ConvertTo<T>(object valueToConvert)
        {
            return (T)ConvertTo(valueToConvert, typeof(T));
        }

        public static bool TryConvertTo(object valueToConvert, Type resultType, out object result)
        {
            try
            {
                result = ConvertTo(valueToConvert, resultType);
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }

        public static bool TryConvertTo<T>(object valueToConvert, out T result)
        {
            object o;
            if (TryConvertTo(valueToConvert, typeof(T), out o))
            {
                result = (T)o;
                return true;
            }

            result = default(T);
            return false;
        }

        /// <summary>
        /// The items of a value PowerShell enumerates (arrays, lists, other IEnumerables except
        /// strings, dictionaries and XML nodes); null for a value it treats as one object.
        /// </summary>
        public static IEnumerable GetEnumerable(object obj)
        {
            obj = PSObject.Unwrap(obj);
            if (obj == null || obj is string || obj is IDictionary || obj is XmlNode)
            {
                return null;
            }

            // A C# iterator is both; as an IEnumerable it starts from the beginning.
            IEnumerable enumerable = obj as IEnumerable;
            if (enumerable != null)
            {
                return enumerable;
            }

            IEnumerator enumerator = obj as IEnumerator;
            return enumerator != null ? new EnumeratorAdapter(enumerator) : null;
        }

        /// <summary>Lets an IEnumerator (such as $hashtable.GetEnumerator()) be enumerated once.</summary>
        private sealed class EnumeratorAdapter : IEnumerable
        {
            private readonly IEnumerator _enumerator;

            public EnumeratorAdapter(IEnumerator enumerator)
            {
                _enumerator = enumerator;
            }

            public IEnumerator GetEnumerator()
            {
                return _enumerator;
            }
        }

        private static StringComparison StringComparisonFor(bool ignoreCase)
        {
            return ignoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture;
        }

        internal static string ConvertToString(object value)
        {
            return (string)Converter.Convert(value, typeof(string), false);
        }

        internal static bool IsNumeric(Type t)
        {
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return !t.IsEnum;
                default:
                    return false;
            }
        }

        internal static int CompareNumbers(object a, object b)
        {
            if (a is decimal || b is decimal)
            {
                if (!(a is double || a is float || b is double || b is float))
                {
                    return Convert.ToDecimal(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(b, CultureInfo.InvariantCulture));
                }
            }

            if (IsInteger(a) && IsInteger(b) && !(a is ulong) && !(b is ulong))
            {
                return Convert.ToInt64(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToInt64(b, CultureInfo.InvariantCulture));
            }

            return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
        }

        internal static bool IsInteger(object o)
        {
            return o is int || o is long || o is short || o is byte || o is sbyte || o is ushort || o is uint || o is ulong;
        }
    }
}
