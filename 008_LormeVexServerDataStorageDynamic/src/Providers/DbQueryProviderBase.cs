/*
 * Translates a chain of LINQ query expressions into one SQL SELECT statement for a dynamic data
 * store. GenerateQueryString preprocesses each recorded expression and visits it, and
 * ProcessMethodCall routes Queryable calls to ProcessQueryable, which sets the builder's clause
 * context and appends SQL fragments to the shared LinqStringBuilder. Skip, Take, Reverse and Count
 * are not written directly; they are tracked in the flag field and the _skip/_take fields, then
 * applied when the select, from, where and order by pieces are put together. Derived providers
 * supply paging, join syntax and the string, date and dictionary translations, and the finished
 * string is cached after the first build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;

namespace LormeVexServer.DataStorage.Dynamic.Providers
{
    /// <summary>
    /// Provides methods and utilities for translating LINQ queries into SQL for database backed stores.
    /// </summary>
    public abstract class DbQueryProviderBase<T> : Query<T>
    {
        #region Public Properties
        /// <summary>
        /// Lambdas taken from Where and the ordering calls, keyed by their Queryable MethodInfo;
        /// Reverse is recorded with a null value.
        /// </summary>
        public override Dictionary<System.Reflection.MethodInfo, LambdaExpression> StoreIndependentExpressions
        {
            get { return _storeIndependentExpressions; }
        }

        /// <summary>
        /// Bit flags that accumulate as Reverse, Take, Skip and Count are seen;
        /// ValidateMethodContext reads them to reject calls that come too late in the chain.
        /// </summary>
        protected RestrictedMethods RestrictedMethodState
        {
            get { return _restrictedMethodState; }
            set { _restrictedMethodState = value; }
        }
        
        public int? Take { get { return _take; } set { _take = value; } }
        
        public int? Skip { get { return _skip; } set { _skip = value; } }

        /// <summary>
        /// Current translation target; GenerateQueryString replaces it with a fresh builder before
        /// each build, so it is only meaningful during and after that build.
        /// </summary>
        protected LinqStringBuilder LinqStringBuilder
        {
            get { return _linqStringBuilder; }
            set { _linqStringBuilder = value; }
        }
        #endregion

        #region Fields
        private int? _skip;
        private int? _take;
        private RestrictedMethods _restrictedMethodState = RestrictedMethods.None;
        private LinqStringBuilder _linqStringBuilder;
        private Dictionary<System.Reflection.MethodInfo, LambdaExpression> _storeIndependentExpressions = new Dictionary<System.Reflection.MethodInfo, LambdaExpression>();
        /// <summary>
        /// Null or empty means not yet built; once set, GenerateQueryString returns it without
        /// re-translating.
        /// </summary>
        private string _cachedQueryString;
        #endregion Fields

        protected DbQueryProviderBase(DynamicDataStoreBase store) : base(store) { }

        /// <summary>
        /// Builds the SQL once and caches it, so setting Skip or Take after the first call does not
        /// change the returned string.
        /// </summary>
        public override string GenerateQueryString()
        {
            if (string.IsNullOrEmpty(_cachedQueryString))
            {
                // A new builder per build keeps fragments from an earlier pass out of this one.
                _linqStringBuilder = new LinqStringBuilder(Store.StoreName);
                foreach (Expression expression in Expressions)
                {
                    // Each expression is rewritten by PreProcess before translation, in the order
                    // the Expressions collection yields them.
                    Process(PreProcess(expression));
                }

                string select = _linqStringBuilder.Select;
                string from = _linqStringBuilder.From;
                string where = _linqStringBuilder.Where;
                string orderBy = _linqStringBuilder.OrderBy;

                // The select is mandatory.
                if (string.IsNullOrEmpty(select))
                {
                    // With no Select in the query, every row column is listed: for store People
                    // with one inline field Name this gives "People".Id,
                    // "People".UniqueId,"People".Name.
                    select = string.Format(CultureInfo.InvariantCulture, "\"{0}\".Id, \"{0}\".UniqueId", Store.StoreName);

                    foreach (var mapping in Store.FieldMappings.GetInline())
                    {
                        select += string.Format(",\"{0}\".{1}", Store.StoreName, mapping.FieldName);
                    }
                }

                // In the case that there is a reversing of ordering, make sure that the Order is overridden to the reverse.
                if (((_restrictedMethodState & RestrictedMethods.Reverse) == RestrictedMethods.Reverse))
                {
                    // Without an explicit ordering, reversing falls back to descending Id.
                    if (string.IsNullOrEmpty(orderBy))
                        orderBy = string.Format(CultureInfo.InvariantCulture, "\"{0}\".Id Desc", Store.StoreName);
                    else
                    {
                        Regex directionRegex = new Regex(@"\b(asc|desc)\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                        // Flips every direction word, so "A" ASC,"B" DESC becomes "A" DESC,"B"
                        // ASC; the word-boundary match leaves column names containing asc or desc
                        // untouched.
                        orderBy = directionRegex.Replace(orderBy, match => string.Compare(match.Value, "ASC", true) == 0 ? "DESC" : "ASC");
                    }
                }

                StringBuilder queryListBuilder = new StringBuilder();

                if (IsSkipOrTake)
                {
                    // The paging generator receives from, where, order by and joins and may
                    // rewrite the column list through ref; order by is then cleared so it is not
                    // appended a second time below.
                    queryListBuilder.Append(GenerateSkipAndTake(ref select, from, where, orderBy, this.LinqStringBuilder.Joins));
                    orderBy = null;
                }
                else
                {
                    // Without paging, the text is the aliased table, then any joins, then the
                    // WHERE clause.
                    queryListBuilder.AppendFormat(" {0} ", MakeFrom(from));
                    queryListBuilder.Append(GenerateJoins(this.LinqStringBuilder.Joins));

                    if (!string.IsNullOrEmpty(where))
                        queryListBuilder.AppendFormat("\r\nWHERE {0}", where);
                }

                StringBuilder queryBuilder = new StringBuilder();

                if ((_restrictedMethodState & RestrictedMethods.Count) == RestrictedMethods.Count)
                {
                    // Count ignores the column list and the ordering, counting over whatever FROM
                    // text was built, paged or not.
                    queryBuilder.AppendFormat("SELECT COUNT(*) FROM {0}", queryListBuilder.ToString());
                }
                else
                {
                    queryBuilder.AppendFormat("SELECT {0} FROM {1}", select, queryListBuilder.ToString());
                    if (!string.IsNullOrEmpty(orderBy))
                        queryBuilder.AppendFormat(" ORDER BY {0}", orderBy);
                }

                _cachedQueryString = queryBuilder.ToString();
            }
            return _cachedQueryString;
        }

        /// <summary>
        /// True when either Skip or Take has been given a value, including zero.
        /// </summary>
        protected virtual bool IsSkipOrTake { get { return _skip.HasValue || _take.HasValue; } }

        protected abstract string GenerateSkipAndTake(ref string columns, string from, string where, string orderBy, IEnumerable<JoinInformation> joins);
        protected abstract string GenerateJoins(IEnumerable<JoinInformation> joins);

        /// <summary>
        /// Enforces ordering rules: Take may appear once, Skip may repeat but not after Take,
        /// Reverse may not follow Reverse, Skip or Take, and any other method (Select, Where,
        /// ordering) is rejected after Reverse, Skip or Take. Count is always accepted and only
        /// sets its flag. Accepted calls return early; rejected ones fall through to the exception.
        /// </summary>
        protected virtual void ValidateMethodContext(string methodName)
        {
            string arguments = string.Empty;

            switch (methodName)
            {
                case "Reverse":
                    if ((_restrictedMethodState & (RestrictedMethods.Reverse | RestrictedMethods.Take | RestrictedMethods.Skip)) == RestrictedMethods.None)
                    {
                        _restrictedMethodState |= RestrictedMethods.Reverse;
                        return;
                    }
                    else
                        arguments = "Reverse(), Skip() or Take()";
                    break;
                case "Take":
                    if ((_restrictedMethodState & RestrictedMethods.Take) == RestrictedMethods.None)
                    {
                        _restrictedMethodState |= RestrictedMethods.Take;
                        return;
                    }
                    else
                        arguments = "Take()";
                    break;
                case "Skip":
                    if ((_restrictedMethodState & RestrictedMethods.Take) == RestrictedMethods.None)
                    {
                        _restrictedMethodState |= RestrictedMethods.Skip;
                        return;
                    }
                    else
                        arguments = "Take()";
                    break;
                case "Count":
                    _restrictedMethodState |= RestrictedMethods.Count;
                    return;
                default:
                    if ((_restrictedMethodState & (RestrictedMethods.Reverse | RestrictedMethods.Take | RestrictedMethods.Skip)) == RestrictedMethods.None)
                        return;
                    else
                        arguments = "Reverse(), Skip() or Take()";
                    break;
            }

            // The message names the method that already blocked this one, for example "Method
            // Where() is not allowed after a Reverse(), Skip() or Take()".
            throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, "Method {0}() is not allowed after a {1}", methodName, arguments));
        }

        #region Visitors
        #region Preprocess
        /// <summary>
        /// Subtrees that CompileableExpressionFinder reports for this store are handed to
        /// SubtreeLamdaCompiler, and the tree it returns is what gets translated.
        /// </summary>
        private Expression PreProcess(Expression expression)
        {
            return SubtreeLamdaCompiler<T>.Process(CompileableExpressionFinder<T>.FindCompileableExpressions(expression, Store), expression, Store);
        }
        #endregion Preprocess

        #region Process
        /// <summary>
        /// Dispatches on the method's exact declaring type; calls declared on any other type emit
        /// nothing and are passed through unchanged.
        /// </summary>
        protected override Expression ProcessMethodCall(MethodCallExpression expression)
        {
            if (expression.Method.DeclaringType == typeof(Queryable))
            {
                ProcessQueryable(expression);
            }
            else if (expression.Method.DeclaringType == typeof(string))
            {
                ProcessString(expression);
            }
            else if (expression.Method.DeclaringType == typeof(DateTime))
            {
                ProcessDateTime(expression);
            }
            else if (expression.Method.DeclaringType == typeof(IDictionary<string, object>))
            {
                ProcessDictionary(expression);
            }

            return expression;
        }

        protected abstract Expression ProcessString(MethodCallExpression expression);
        protected abstract Expression ProcessDictionary(MethodCallExpression expression);
        protected abstract Expression ProcessDateTime(MethodCallExpression expression);

        /// <summary>
        /// Only members declared on a type implementing IDynamicData (matched by interface name)
        /// are written, as column names.
        /// </summary>
        protected override Expression ProcessMemberAccess(MemberExpression expression)
        {
            if (expression.Member.DeclaringType.GetInterface(typeof(IDynamicData).Name) != null)
            {
                // A member reached through another member or a conversion is a nested object: the
                // inner expression is rendered into a separate buffer, and that text becomes the
                // join alias, registered against the store for the inner expression's type.
                if (expression.Expression is MemberExpression || expression.Expression is UnaryExpression)
                {
                    this.LinqStringBuilder.PushContextBuilder(new StringBuilder());
                    this.Process(expression.Expression);
                    string leftJoinClause = this.LinqStringBuilder.PopContextBuilder().ToString();

                    DynamicDataStore store = DynamicDataStore.GetStore(expression.Expression.Type);
                    this.LinqStringBuilder.AddJoin(leftJoinClause, store.StoreName);

                    // The alias is quoted only when writing into the main builder, not into a
                    // pushed context buffer.
                    if (!this.LinqStringBuilder.HasPushedContext)
                        this.LinqStringBuilder.Append("\"");
                    this.LinqStringBuilder.Append(leftJoinClause);
                    if (!this.LinqStringBuilder.HasPushedContext)
                        this.LinqStringBuilder.Append("\"");
                    this.LinqStringBuilder.Append(".");
                }
                this.LinqStringBuilder.Append(expression.Member.Name);
            }
            return expression;
        }

        protected override Expression ProcessUnary(UnaryExpression expression)
        {
            // Logical negation wraps the operand as NOT(...); other unary nodes use the base
            // handling.
            if (expression.NodeType == ExpressionType.Not)
            {
                _linqStringBuilder.Append(" NOT(");
                this.Process(expression.Operand);
                _linqStringBuilder.Append(")");
            }
            else
            {
                base.ProcessUnary(expression);
            }
            return expression;
        }

        /// <summary>
        /// Logical and arithmetic operators are parenthesised, so a &amp;&amp; (b || c) renders as
        /// (A AND (B OR C)); comparisons are not, and node types not listed here write nothing.
        /// </summary>
        protected override Expression ProcessBinary(BinaryExpression expression)
        {
            switch (expression.NodeType)
            {
                case ExpressionType.And:
                case ExpressionType.AndAlso:
                    ProcessBinary(expression, " AND ", true);
                    break;
                case ExpressionType.Or:
                case ExpressionType.OrElse:
                    ProcessBinary(expression, " OR ", true);
                    break;
                case ExpressionType.Equal:
                    ProcessBinaryComparison(expression, " = ");
                    break;
                case ExpressionType.NotEqual:
                    ProcessBinaryComparison(expression, " <> ");
                    break;
                case ExpressionType.LessThan:
                    ProcessBinaryComparison(expression, " < ");
                    break;
                case ExpressionType.LessThanOrEqual:
                    ProcessBinaryComparison(expression, " <= ");
                    break;
                case ExpressionType.GreaterThan:
                    ProcessBinaryComparison(expression, " > ");
                    break;
                case ExpressionType.GreaterThanOrEqual:
                    ProcessBinaryComparison(expression, " >= ");
                    break;
                case ExpressionType.Subtract:
                case ExpressionType.SubtractChecked:
                    ProcessBinary(expression, " - ", true);
                    break;
                case ExpressionType.Add:
                case ExpressionType.AddChecked:
                    ProcessBinary(expression, " + ", true);
                    break;
                case ExpressionType.Multiply:
                case ExpressionType.MultiplyChecked:
                    ProcessBinary(expression, " * ", true);
                    break;
                case ExpressionType.Divide:
                    ProcessBinary(expression, " / ", true);
                    break;
            }
            return expression;
        }

        /// <summary>
        /// Emits left operand, operator, right operand in that order into the current builder,
        /// optionally enclosed in parentheses.
        /// </summary>
        protected void ProcessBinary(BinaryExpression expression, string operation, bool parenthesis)
        {
            if (parenthesis)
                _linqStringBuilder.Append("(");

            this.Process(expression.Left);

            _linqStringBuilder.Append(operation);

            this.Process(expression.Right);

            if (parenthesis)
                _linqStringBuilder.Append(")");
        }

        /// <summary>
        /// The right side is rendered into a pushed buffer first so a null constant can be detected
        /// before the operator is written.
        /// </summary>
        protected virtual void ProcessBinaryComparison(BinaryExpression expression, string operation)
        {
            this.Process(expression.Left);

            _linqStringBuilder.PushContextBuilder(new StringBuilder());
            this.Process(expression.Right);
            string right = _linqStringBuilder.PopContextBuilder().ToString();

            // When the right side renders exactly as " NULL", x == null becomes "x IS NULL" and !=
            // becomes "IS NOT NULL"; any ordering comparison against null throws.
            if (right == " NULL")
            {
                switch (expression.NodeType)
                {
                    case ExpressionType.Equal:
                        {
                            operation = " IS";
                            break;
                        }
                    case ExpressionType.NotEqual:
                        {
                            operation = " IS NOT";
                            break;
                        }
                    default:
                        throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, "Operator '{0}' is not supported when comparing to constant NULL", operation));
                }
            }

            _linqStringBuilder.AppendFormat("{0}{1}", operation, right);
        }

        /// <summary>
        /// Handles each supported Queryable method by validating its position, switching the
        /// builder to the matching clause context and translating its lambda argument; unsupported
        /// methods throw. Arguments[1] is the quoted lambda, hence the unwrap from UnaryExpression
        /// before storing it. Because stored lambdas are keyed by MethodInfo through
        /// Dictionary.Add, a second call that resolves to the same generic method makes Add throw
        /// ArgumentException.
        /// </summary>
        protected virtual Expression ProcessQueryable(MethodCallExpression expression)
        {
            string methodName = expression.Method.Name;

            switch (methodName)
            {
                case "Select":
                    {
                        ValidateMethodContext("Select");
                        _linqStringBuilder.Context = QueryContext.Select;
                        this.Process(expression.Arguments[1]);

                        // A projection of just Id gets UniqueId appended, so both identifying
                        // columns are always selected together.
                        string selectBuffer = _linqStringBuilder.Builder.ToString();
                        if (selectBuffer.Trim() == "Id")
                        {
                            _linqStringBuilder.Append(",UniqueId");
                        }
                        break;
                    }
                case "Where":
                    {
                        ValidateMethodContext("Where");
                        _linqStringBuilder.Context = QueryContext.Where;
                        // Successive Where calls are combined with AND when the where buffer
                        // already holds text.
                        if (expression.Arguments.Count > 1)
                        {
                            if (_linqStringBuilder.Builder.Length > 0)
                                _linqStringBuilder.Append(" AND ");

                            _storeIndependentExpressions.Add(expression.Method, (LambdaExpression)((UnaryExpression)expression.Arguments[1]).Operand);

                            for (int index = 1; index < expression.Arguments.Count; index++)
                            {
                                this.Process(expression.Arguments[index]);
                            }
                        }
                        break;
                    }
                case "OrderBy":
                    {
                        ValidateMethodContext("OrderBy");
                        _linqStringBuilder.Context = QueryContext.OrderBy;
                        // OrderBy adds a comma only when an ordering is already present; ThenBy
                        // always adds one, since it always follows an ordering.
                        if (_linqStringBuilder.Builder.Length > 0)
                            _linqStringBuilder.Append(",");

                        _storeIndependentExpressions.Add(expression.Method, (LambdaExpression)((UnaryExpression)expression.Arguments[1]).Operand);
                        this.Process(expression.Arguments[1]);
                        _linqStringBuilder.Append(" ASC");
                        break;
                    }
                case "OrderByDescending":
                    {
                        ValidateMethodContext("OrderByDescending");
                        _linqStringBuilder.Context = QueryContext.OrderBy;
                        if (_linqStringBuilder.Builder.Length > 0)
                            _linqStringBuilder.Append(",");

                        _storeIndependentExpressions.Add(expression.Method, (LambdaExpression)((UnaryExpression)expression.Arguments[1]).Operand);
                        this.Process(expression.Arguments[1]);
                        _linqStringBuilder.Append(" DESC");
                        break;
                    }
                case "ThenBy":
                    {
                        ValidateMethodContext("ThenBy");
                        _linqStringBuilder.Context = QueryContext.OrderBy;
                        _linqStringBuilder.Append(",");

                        _storeIndependentExpressions.Add(expression.Method, (LambdaExpression)((UnaryExpression)expression.Arguments[1]).Operand);
                        this.Process(expression.Arguments[1]);
                        _linqStringBuilder.Append(" ASC");
                        break;
                    }
                case "ThenByDescending":
                    {
                        ValidateMethodContext("ThenByDescending");
                        _linqStringBuilder.Context = QueryContext.OrderBy;
                        _linqStringBuilder.Append(",");

                        _storeIndependentExpressions.Add(expression.Method, (LambdaExpression)((UnaryExpression)expression.Arguments[1]).Operand);
                        this.Process(expression.Arguments[1]);
                        _linqStringBuilder.Append(" DESC");
                        break;
                    }
                case "Count":
                    {
                        ValidateMethodContext("Count");
                        break;
                    }
                case "Skip":
                    {
                        ValidateMethodContext("Skip");

                        // There can be more than one skip, to make sure we don't drop any of the skips, sum them
                        if (!_skip.HasValue)
                            _skip = 0;
                        // The count expression is compiled into a parameterless lambda and
                        // evaluated; repeated Skips add up, so Skip(5).Skip(3) gives 8.
                        _skip += (int) Expression.Lambda(expression.Arguments[1], new ParameterExpression[] {}).Compile().DynamicInvoke(new object[] {});

                        break;
                    }
                case "Take":
                    {
                        ValidateMethodContext("Take");
                        // Take is evaluated the same way but overwrites, which is fine since
                        // ValidateMethodContext rejects a second Take.
                        _take = (int)Expression.Lambda(expression.Arguments[1]).Compile().DynamicInvoke(new object[] { });
                        break;
                    }
                case "Reverse":
                    {
                        ValidateMethodContext("Reverse");
                        // Reverse only flags state here; GenerateQueryString flips the ordering
                        // directions later.
                        _storeIndependentExpressions.Add(expression.Method, null);
                        break;
                    }
                default:
                    throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, "The method '{0}' is not supported", expression.Method.Name));
            }

            return expression;
        }

        #endregion Process
        #endregion Visitors

        #region Utilities
        protected abstract string GetSqlTimeString(object dateTime);

        /// <summary>
        /// Aliases the table as its own quoted name, so People becomes  People "People" .
        /// </summary>
        protected virtual string MakeFrom(string from)
        {
            return string.Format(CultureInfo.InvariantCulture, " {0} \"{0}\" ", from);
        }

        /// <summary>
        /// Adds one to the given position, so 0 becomes 1.
        /// </summary>
        protected virtual int ConvertPosition(int position)
        {
            return position += 1;
        }
        #endregion Utilities
    }
}
