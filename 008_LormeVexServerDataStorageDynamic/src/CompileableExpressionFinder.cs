/*
 * Walks an expression tree and collects the subexpressions that can be replaced by their evaluated
 * value. A node is collected only if nothing processed beneath it failed and it is not a
 * parameter, a lambda or a call to a method on Queryable. One failure marks every enclosing node
 * as not evaluable. The static entry point builds a finder, runs it over the tree and returns the
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;


namespace LormeVexServer.DataStorage.Dynamic
{
    /// <summary>
    /// Gets the expressions that could be substituted with its result evaluation. 
    /// </summary>
    /// <typeparam name="T">The type of the result returned by the query expression.</typeparam>
    internal class CompileableExpressionFinder<T> : Query<T>
    {
        private HashSet<Expression> _compileableExpressions;

        /// <summary>
        /// Gets the compileable expressions.
        /// </summary>
        /// <value>The compileable expressions.</value>
        private HashSet<Expression> CompileableExpressions
        {
            get { return _compileableExpressions; }
        }

        private bool CannotBeEvaluated { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompileableExpressionFinder&lt;T&gt;"/> class.
        /// </summary>
        private CompileableExpressionFinder(DynamicDataStoreBase store)
            : base(store)
        {
            _compileableExpressions = new HashSet<Expression>();
        }

        internal static HashSet<Expression> FindCompileableExpressions(Expression expression, DynamicDataStoreBase store)
        {
            CompileableExpressionFinder<T> finder = new CompileableExpressionFinder<T>(store);
            finder.Process(expression);

            return finder.CompileableExpressions;
        }

        protected override Expression Process(Expression expression)
        {
            if (expression != null)
            {
                // The parent's flag is saved and reset so that this node's verdict depends only on
                // its own subtree. The OR at the end then passes any failure upward. Example: in
                // x.Age > 5, the parameter x fails, so x.Age and the comparison are skipped, while
                // the constant 5 is still collected.
                bool orgCannotBeEvaluated = CannotBeEvaluated;
                CannotBeEvaluated = false;
                base.Process(expression);

                if (!CannotBeEvaluated)
                {
                    if (CanBeEvaluated(expression))
                        CompileableExpressions.Add(expression);
                    else
                        CannotBeEvaluated = true;
                }
                CannotBeEvaluated |= orgCannotBeEvaluated;
            }
            return expression;
        }

        private static bool CanBeEvaluated(Expression expression)
        {
            MethodCallExpression methodCallExpression = expression as MethodCallExpression;

            // A call whose declaring type is Queryable, or a base of it, is part of the query
            // itself and is never evaluated early.
            if (methodCallExpression != null
                && methodCallExpression.Method.DeclaringType.IsAssignableFrom(typeof(Queryable)))
                return false;

            return expression.NodeType != ExpressionType.Parameter && expression.NodeType != ExpressionType.Lambda;
        }

        /// <summary>
        /// The finder only classifies nodes, so it produces no query text.
        /// </summary>
        public override string GenerateQueryString()
        {
            return String.Empty;
        }

        public override Dictionary<MethodInfo, LambdaExpression> StoreIndependentExpressions
        {
            get { return null; }
        }
    }
}
