/*
 * Translates LINQ expression trees into Oracle SQL text for a dynamic data store by overriding the
 * SQL-generation hooks of DbQueryProviderBase. Paging wraps an ordered inner SELECT in two outer
 * SELECTs and filters on the ROWNUM alias rn, and joins go through rows of tblBigTableReference.
 * The Process* overrides write string, dictionary, string-length, DateTime and constant nodes into
 * the shared LinqStringBuilder. Strings, Guids, TimeSpans and DateTime constants become :p_N bind
 * parameters through AddParameter, while integers and doubles are written inline. Contains,
 * StartsWith and EndsWith emit their LIKE clause only while the builder's context is Where.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq.Expressions;
using System.Text;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Linq;

namespace LormeVexServer.DataStorage.Dynamic.Providers
{
    /// <summary>
    /// Oracle default database query provider
    /// </summary>
    public class OracleQueryProvider<T> : DbQueryProviderBase<T>
    {
        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="store">DynamicDataStore instance</param>
        public OracleQueryProvider(DynamicDataStoreBase store)
            : base(store)
        {
        }

        /// <summary>
        /// Generates the paging statement.
        /// </summary>
        /// <param name="columns">The columns.</param>
        /// <param name="from">From.</param>
        /// <param name="where">The where.</param>
        /// <returns></returns>
        protected override string GenerateSkipAndTake(ref string columns, string from, string where, string orderBy, System.Collections.Generic.IEnumerable<JoinInformation> joins)
        {

            // The inner query keeps the table-qualified columns, and the outermost SELECT uses the
            // stripped names that the derived table exposes. Because columns is passed by ref, the
            // caller also gets the stripped list back.
            StringBuilder mainQuery = new StringBuilder();

            // Take out the catalogue name, 
            var re = new Regex(@"[""][a-z0-9_.~]+[""][.]", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            // This copy is taken before the regex runs, so it still holds qualifiers such as
            // "Store".Name for the inner SELECT, where those qualifiers resolve.
            string modifiedColumns = columns;
            // Removes each double-quoted prefix that ends in a dot, so "Store"."Name", "Store".Id
            // becomes "Name", Id. The regex matches letters, digits, underscore, dot and tilde
            // inside the quotes, case-insensitively.
            columns = re.Replace(columns, new MatchEvaluator(m => ""));

            // Without an ORDER BY, ROWNUM would number the rows in no defined order, so paging
            // falls back to the Id column of the from table, for example "Store".Id.
            if (string.IsNullOrEmpty(orderBy))
            {
                orderBy = string.Format(CultureInfo.InvariantCulture, "\"{0}\".Id", from);
            }

            // The inner query is SELECT, then FROM, then the joins, then an optional WHERE, then
            // ORDER BY. The ordering must sit inside the subquery so that ROWNUM is assigned after
            // the rows are sorted.
            mainQuery.AppendFormat(CultureInfo.InvariantCulture, " SELECT {0} FROM {1} ", modifiedColumns, MakeFrom(from));
            mainQuery.Append(GenerateJoins(joins));
            if (!string.IsNullOrEmpty(where))
            {
                mainQuery.AppendFormat(CultureInfo.InvariantCulture, " WHERE {0}", where);
            }

            // The outer wrapper, built below, is ( select cols from ( Select t1.*, ROWNUM rn from
            // (inner) t1 ) limits ). The limits filter cannot go in the same SELECT that assigns
            // ROWNUM, which is why there are two levels.
            mainQuery.AppendFormat(CultureInfo.InvariantCulture, " ORDER BY {0} ", orderBy);

            string limits = string.Empty;

            // Skip is zero-based and rn is one-based. With Skip=10 and Take=5 this produces
            // BETWEEN 11 AND 15. Skip alone gives rn > 10, Take alone gives BETWEEN 1 AND 5, and
            // with neither set limits stays empty, so every row is returned.
            if (Skip != null && Take != null)
            {
                limits = string.Format(CultureInfo.InvariantCulture, " where rn  BETWEEN {0} AND {1} ", Skip + 1, Skip + Take);
            }
            else
            {
                if (Skip != null)
                {
                    limits = string.Format(CultureInfo.InvariantCulture, " where rn > {0}", Skip);
                }
                else if (Take != null)
                {
                    limits = string.Format(CultureInfo.InvariantCulture, " where rn  BETWEEN 1 AND {0}", Take);
                }
            }

            // Oracle does not have LIMIT OFFSTE functions.  
            return string.Format(CultureInfo.InvariantCulture, "( select {0} from ( Select t1.*, ROWNUM rn from  ({1})  t1 ) {2} )  ", columns, mainQuery, limits);

        }


        /// <summary>
        /// Each join adds two LEFT OUTER JOINs, which keeps owner rows that have no reference. The
        /// first join matches reference rows of Type=2 whose pkId equals the owner's Id, and the
        /// second reaches the target store through RefIdValue.
        /// </summary>
        protected override string GenerateJoins(IEnumerable<JoinInformation> joins)
        {
            StringBuilder joinString = new StringBuilder();
            int index = 1;
            string tableName;

            foreach (var join in joins)
            {
                // A name like "Orders.Customer" gives the owner table "Orders". A name with no
                // dot, or with a dot only at position 0, falls back to the store's own name.
                int lastDotIndex = join.Name.LastIndexOf('.');
                if (0 < lastDotIndex)
                {
                    tableName = join.Name.Substring(0, lastDotIndex);
                }
                else
                {
                    // Let's assume that the prefix is the store name if not specified
                    tableName = Store.StoreName;
                }

                // The format 0# pads the counter to two digits, so the aliases are JOIN01, JOIN02
                // and so on. This keeps the aliases distinct across several joins.
                joinString.AppendFormat(" \r\nLEFT OUTER JOIN tblBigTableReference JOIN{0:0#} ON \"{1}\".Id=JOIN{0:0#}.pkId AND JOIN{0:0#}.Type=2 ", index, tableName);
                // The target table is aliased by the full quoted join name, for example
                // "Orders.Customer". Column references elsewhere in the query must use that same
                // alias.
                joinString.AppendFormat(" \r\nLEFT OUTER JOIN {1} \"{2}\" ON JOIN{0:0#}.RefIdValue=\"{2}\".Id ", index, join.StoreName, join.Name);
                index++;
            }

            return joinString.ToString();

        }
        /// <summary>
        /// Processes the string functions.
        /// </summary>
        /// <param name="expression">The method call expression.</param>
        /// <returns>Expression copy</returns>
        protected override Expression ProcessString(MethodCallExpression expression)
        {
            // matchExpression stays null for every case except the three LIKE cases. The block
            // after the switch uses that to decide whether to append a LIKE clause.
            System.Linq.Expressions.ConstantExpression matchExpression = null;
            string likeFormat = null;

            switch (expression.Method.Name)
            {
                // These three cases only record the pattern. The column expression and the LIKE
                // clause are written after the switch. The pattern uses Oracle || to concatenate
                // the bound parameter with % wildcards.
                case "Contains":
                    matchExpression = expression.Arguments[0] as ConstantExpression;
                    // We can support only constant parameters and fields of captured variables
                    if (matchExpression == null)
                    {
                        throw new NotConstantExpressionException();
                    }
                    likeFormat = " Like '%' || :p_{0} || '%'";
                    break;
                case "StartsWith":
                    Debug.Assert(expression.Arguments.Count == 1, "Current linq implementation supports only simple 'StartsWith' method implementation");
                    matchExpression = expression.Arguments[0] as ConstantExpression;
                    // We can support only constant parameters and fields of captured variables
                    if (matchExpression == null)
                    {
                        throw new NotConstantExpressionException();
                    }
                    likeFormat = " LIKE :p_{0} || '%'";
                    break;
                case "EndsWith":
                    Debug.Assert(expression.Arguments.Count == 1, "Current linq implementation supports only simple 'EndsWith' method implementation");
                    matchExpression = expression.Arguments[0] as ConstantExpression;
                    // We can support only constant parameters and fields of captured variables
                    if (matchExpression == null)
                    {
                        throw new NotConstantExpressionException();
                    }
                    likeFormat = " LIKE '%' || :p_{0}";
                    break;
                // Writes SUBSTR(obj, start, ...), where the start position comes from
                // ConvertPosition. The argument's ToString must parse as an int, so only a literal
                // integer start index works; anything else makes int.Parse throw a
                // FormatException.
                case "Substring":
                    LinqStringBuilder.Append(" SUBSTR(");
                    Process(expression.Object);
                    if (expression.Arguments.Count == 1)
                    {
                        // With only a start index, the length argument is LENGTH of the same
                        // string, so the object expression is processed a second time.
                        LinqStringBuilder.AppendFormat(", {0},LENGTH(", ConvertPosition(int.Parse(expression.Arguments[0].ToString())));
                        Process(expression.Object);
                        LinqStringBuilder.Append("))");
                    }
                    else if (expression.Arguments.Count == 2)
                    {
                        // With two arguments, the length argument is written by its ToString, so
                        // it too has to be a literal.
                        LinqStringBuilder.AppendFormat(", {0}, {1})", ConvertPosition(int.Parse(expression.Arguments[0].ToString())), expression.Arguments[1]);

                    }
                    break;
                case "Trim":
                    Debug.Assert(expression.Arguments.Count == 0, "Current linq implementation supports only simple (no arguments) 'Trim' method implementation");
                    LinqStringBuilder.Append("TRIM(");
                    Process(expression.Object);
                    LinqStringBuilder.Append(")");
                    break;
                // Oracle stores an empty string as NULL, and TRIM of an all-space string yields
                // NULL. So this condition is also true for whitespace-only values, not just for
                // null or empty ones.
                case "IsNullOrEmpty":
                    LinqStringBuilder.Append("(");
                    Process(expression.Arguments[0]);
                    LinqStringBuilder.Append(" IS NULL OR TRIM(");
                    Process(expression.Arguments[0]);
                    LinqStringBuilder.Append(") IS NULL)");
                    break;
                case "ToUpper":
                    Debug.Assert(expression.Arguments.Count == 0, "Current linq implementation supports only simple (no arguments) 'ToUpper' method implementation");
                    LinqStringBuilder.Append("UPPER(");
                    Process(expression.Object);
                    LinqStringBuilder.Append(")");
                    break;
                case "ToLower":
                    Debug.Assert(expression.Arguments.Count == 0, "Current linq implementation supports only simple (no arguments) 'ToLower' method implementation");
                    LinqStringBuilder.Append("LOWER(");
                    Process(expression.Object);
                    LinqStringBuilder.Append(")");
                    break;
                default:
                    throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, "String function '{0}' is not supported", expression.Method.Name));
            }

            // Contains, StartsWith and EndsWith
            if (matchExpression != null)
            {
                // The column or expression is written first, followed by the LIKE clause, giving
                // for example Name LIKE :p_3 || '%'. Outside a Where context only the column is
                // written, and the parameter is never added.
                Process(expression.Object);
                if (LinqStringBuilder.Context == QueryContext.Where)
                {
                    LinqStringBuilder.AppendFormat(CultureInfo.InvariantCulture, likeFormat, AddParameter(Convert.ToString(matchExpression.Value, CultureInfo.CurrentCulture)));
                }

            }
            return expression;
        }


        /// <summary>
        /// Processes the dictionary functions.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>Expression copy.</returns>
        protected override Expression ProcessDictionary(MethodCallExpression expression)
        {
            // Only the indexer, as in x["Key"], is translated. Its constant key is written
            // unquoted as a bare SQL column name. Other dictionary methods write nothing and
            // return the expression unchanged.
            if (expression.Method.Name == "get_Item")
            {
                ConstantExpression attributeKeyExpression = expression.Arguments[0] as ConstantExpression;
                // We can support only constant parameters and fields of captured variables
                if (null == attributeKeyExpression)
                {
                    throw new NotConstantExpressionException();
                }

                LinqStringBuilder.AppendFormat(" {0}", attributeKeyExpression.Value);
            }

            return expression;
        }


        /// <summary>
        /// Processes the member access.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>Expression copy.</returns>
        protected override Expression ProcessMemberAccess(MemberExpression expression)
        {
            // For string members, only Length produces output, as LENGTH(expr). Any other string
            // property writes nothing at all.
            if (expression.Member.DeclaringType == typeof(string))
            {
                if (expression.Member.Name == "Length")
                {
                    this.LinqStringBuilder.Append("LENGTH(");
                    this.Process(expression.Expression);
                    this.LinqStringBuilder.Append(")");
                }
                return expression;
            }
            else
            {
                return base.ProcessMemberAccess(expression);
            }
        }


        /// <summary>
        /// Processes the date time calculation functions.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>Processed expression.</returns>
        /// <exception cref="NotSupportedException">Method is not supported</exception>
        protected override Expression ProcessDateTime(MethodCallExpression expression)
        {
            // A member-access argument contributes its member name, which is used as a column
            // name. A constant argument contributes its value. Any other argument shape throws.
            object Parameter = null;

            if (expression.Arguments[0].NodeType == ExpressionType.MemberAccess)
            {
                Parameter = ((MemberExpression)expression.Arguments[0]).Member.Name;
            }
            else if (expression.Arguments[0].NodeType == ExpressionType.Constant)
            {
                Parameter = ((ConstantExpression)expression.Arguments[0]).Value;
            }
            else
            {
                throw new NotConstantExpressionException();
            }

            string sqlFormat;

            switch (expression.Method.Name)
            {
                case "AddYears":
                    // The receiver is cast to MemberExpression, and its member name is used as the
                    // column. For years, the value is multiplied by 12: AddYears(2) on Created
                    // becomes add_months(Created, 24).
                    sqlFormat = string.Format(CultureInfo.InvariantCulture, " add_months({0}, {1})", ((MemberExpression)expression.Object).Member.Name, Convert.ToInt64(Parameter, CultureInfo.InvariantCulture) * 12);
                    break;
                case "AddMonths":
                    sqlFormat = string.Format(CultureInfo.InvariantCulture, " add_months({0}, {1})", ((MemberExpression)expression.Object).Member.Name, Convert.ToInt64(Parameter, CultureInfo.InvariantCulture));
                    break;
                case "AddDays":
                    // The value is converted to double and then truncated to Int64, so
                    // AddDays(1.5) becomes numtodsinterval(1,'DAY').
                    sqlFormat = string.Format(CultureInfo.InvariantCulture, " {0} + numtodsinterval({1},'DAY')", ((MemberExpression)expression.Object).Member.Name, (Int64)Convert.ToDouble(Parameter, CultureInfo.InvariantCulture));
                    break;
                case "AddHours":
                    sqlFormat = string.Format(CultureInfo.InvariantCulture, " {0} + numtodsinterval({1},'HOUR')", ((MemberExpression)expression.Object).Member.Name, (Int64)Convert.ToDouble(Parameter, CultureInfo.InvariantCulture));
                    break;
                case "AddMinutes":
                    sqlFormat = string.Format(CultureInfo.InvariantCulture, " {0} + numtodsinterval({1},'MINUTE')", ((MemberExpression)expression.Object).Member.Name, (Int64)Convert.ToDouble(Parameter, CultureInfo.InvariantCulture));
                    break;
                case "AddSeconds":
                    sqlFormat = string.Format(CultureInfo.InvariantCulture, " {0} + numtodsinterval({1},'SECOND')", ((MemberExpression)expression.Object).Member.Name, (Int64)Convert.ToDouble(Parameter, CultureInfo.InvariantCulture));
                    break;
                case "AddMilliseconds":
                    // The division happens in SQL, so AddMilliseconds(1500) becomes
                    // numtodsinterval((1500/1000),'SECOND'), which is 1.5 seconds.
                    sqlFormat = string.Format(CultureInfo.InvariantCulture, " {0} + numtodsinterval(({1}/1000),'SECOND')", ((MemberExpression)expression.Object).Member.Name, (Int64)Convert.ToDouble(Parameter, CultureInfo.InvariantCulture));
                    break;
                case "Add":
                    // The TimeSpan cast requires a constant argument. Its TotalSeconds is
                    // truncated, so 90.7 seconds becomes 90.
                    sqlFormat = string.Format(CultureInfo.InvariantCulture, " {0} + numtodsinterval({1},'SECOND')", ((MemberExpression)expression.Object).Member.Name, (Int64)(((TimeSpan)Parameter).TotalSeconds));
                    break;
                case "Subtract":
                    // Subtracting a TimeSpan adds a negated interval. Subtracting a DateTime
                    // produces (col - value), where the value is either a column name or a bind
                    // parameter, chosen by GetSqlTimeString.
                    if (expression.Arguments[0].Type == typeof(TimeSpan))
                        sqlFormat = string.Format(CultureInfo.InvariantCulture, " {0} + numtodsinterval({1},'SECOND')", ((MemberExpression)expression.Object).Member.Name, -(Int64)(((TimeSpan)Parameter).TotalSeconds));
                    else
                        sqlFormat = string.Format(CultureInfo.InvariantCulture, " ({0} - {1})", ((MemberExpression)expression.Object).Member.Name, GetSqlTimeString(Parameter));
                    break;

                default:
                    throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, "String function '{0}' is not supported", expression.Method.Name));
            }

            LinqStringBuilder.Append(sqlFormat);
            return expression;
        }

        /// <summary>
        /// Returns a string unchanged, because ProcessDateTime passes member names as strings and
        /// they must appear as column names. Any other value is registered as a bind parameter and
        /// returned as :p_N.
        /// </summary>
        protected override string GetSqlTimeString(object dateTime)
        {
            if (dateTime.GetType() == typeof(string))
                return (string)dateTime;

            return string.Format(CultureInfo.InvariantCulture, ":p_{0}", AddParameter(dateTime));
        }

        /// <summary>
        /// Processes the constant expressions.
        /// </summary>
        /// <param name="expression">The call expression.</param>
        /// <returns>Expression copy.</returns>
        protected override Expression ProcessConstant(ConstantExpression expression)
        {
            // Do not append expression to queryable
            if (expression.Value is IQueryable)
            {
            }
            else if (expression.Value == null)
            {
                // A null constant becomes a SQL NULL literal rather than a parameter.
                LinqStringBuilder.Append(" NULL");
            }
            else
            {
                // Dispatches on TypeCode. Byte, Boolean, Single, Decimal and other codes not
                // listed here reach the default branch and throw NotSupportedException.
                switch (Type.GetTypeCode(expression.Value.GetType()))
                {
                    case TypeCode.String:
                        LinqStringBuilder.AppendFormat(CultureInfo.InvariantCulture, " :p_{0}", AddParameter(expression.Value));
                        break;
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                    case TypeCode.Int64:
                    case TypeCode.Double:
                        // Numbers are written inline with the invariant culture, so a Double
                        // always uses a period as its decimal separator.
                        LinqStringBuilder.Append(Convert.ToString(expression.Value, CultureInfo.InvariantCulture));
                        break;
                    case TypeCode.DateTime:
                        // DateTime constants reach GetSqlTimeString as non-strings, so they are
                        // always bound as parameters.
                        LinqStringBuilder.Builder.AppendFormat(" {0}", GetSqlTimeString(expression.Value));
                        break;
                    // For TypeCode.Object, the runtime type's simple name chooses the branch. Any
                    // other object type throws.
                    case TypeCode.Object:
                        switch (expression.Value.GetType().Name)
                        {
                            case "TimeSpan":
                                this.LinqStringBuilder.Builder.AppendFormat(CultureInfo.InvariantCulture, " :p_{0}", AddParameter(expression.Value));
                                break;
                            case "Guid":
                                LinqStringBuilder.AppendFormat(CultureInfo.InvariantCulture, " :p_{0}", AddParameter(expression.Value));
                                break;
                            // Identity values are written as a quoted literal of their ToString
                            // output, not as a bind parameter.
                            case "Identity":
                                LinqStringBuilder.AppendFormat(" '{0}'", expression.Value);
                                break;
                            default:

                                throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, "The constant for '{0}' is not supported", expression.Value));
                        }
                        break;
                    default:
                        throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, "The constant for '{0}' is not supported", expression.Value));
                }
            }

            return expression;
        }

    }
}
