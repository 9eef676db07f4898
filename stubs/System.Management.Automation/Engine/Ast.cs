// Stand-in for the PowerShell engine (System.Management.Automation): the syntax tree of scripts
// (statements, pipelines, commands, expressions), each node evaluating itself.

using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace System.Management.Automation.Internal
{
    /// <summary>Receives the objects a statement or command outputs.</summary>
    internal interface IPipe
    {
        void Write(object item);
    }

    /// <summary>Collects output objects.</summary>
    internal sealed class CollectingPipe : IPipe
    {
        public readonly List<object> Items = new List<object>();

        public void Write(object item)
        {
            Items.Add(item);
        }

        /// <summary>The output as a value: null for none, the object for one, object[] for more.</summary>
        public object ToValue()
        {
            if (Items.Count == 0)
            {
                return AutomationNull.Value;
            }

            if (Items.Count == 1)
            {
                return Items[0];
            }

            return Items.ToArray();
        }
    }

    /// <summary>Drops output.</summary>
    internal sealed class NullPipe : IPipe
    {
        public static readonly NullPipe Instance = new NullPipe();

        public void Write(object item)
        {
        }
    }

    /// <summary>A piece of a script, with where it is.</summary>
    internal abstract class Node
    {
        public ScriptSource Source;
        public int Start;
        public int End;

        public InvocationInfo MakeInvocationInfo(CommandInfo command)
        {
            return Source != null ? Source.MakeInvocationInfo(Start, End, command) : null;
        }

        public string Text
        {
            get { return Source != null && End > Start ? Source.Text.Substring(Start, End - Start) : string.Empty; }
        }
    }

    // ------------------------------------------------------------------ statements

    internal abstract class Statement : Node
    {
        /// <summary>Runs the statement, writing its output to output.</summary>
        public abstract void Execute(ExecutionContext context, IPipe output);

        /// <summary>Runs one pass of a loop's body; false when the body breaks out of the loop.</summary>
        protected static bool RunPass(StatementBlock body, ExecutionContext context, IPipe output)
        {
            try
            {
                body.Execute(context, output);
            }
            catch (BreakException)
            {
                return false;
            }
            catch (ContinueException)
            {
            }

            return true;
        }
    }

    /// <summary>Statements run in order.</summary>
    internal sealed class StatementBlock : Node
    {
        public readonly List<Statement> Statements = new List<Statement>();

        public void Execute(ExecutionContext context, IPipe output)
        {
            foreach (Statement s in Statements)
            {
                context.CheckStopped();
                try
                {
                    s.Execute(context, output);
                }
                catch (Exception ex)
                {
                    Exception wrapped = context.AttachPosition(ex, s);
                    if (wrapped != ex)
                    {
                        throw wrapped;
                    }

                    throw;
                }
            }
        }
    }

    /// <summary>The parameter block of a script.</summary>
    internal sealed class ParamBlock : Node
    {
        public readonly List<ParamDecl> Parameters = new List<ParamDecl>();
        public bool IsAdvanced;
    }

    /// <summary>One parameter declared in param(...).</summary>
    internal sealed class ParamDecl : Node
    {
        public string Name;
        public string TypeName;
        public Expression Default;
        public bool Mandatory;
        public int Position = int.MinValue;
        public bool ValueFromPipeline;
        public bool ValueFromPipelineByPropertyName;
        public string HelpMessage;
        public string ParameterSetName;
        public readonly List<string> Aliases = new List<string>();
        public bool ValidateNotNullOrEmpty;
        public bool ValidateNotNull;
        public bool AllowNull;
        public bool AllowEmptyString;
    }

    /// <summary>A whole script: the param block and the statements.</summary>
    internal sealed class ScriptAst : Node
    {
        public ParamBlock Params;
        public StatementBlock Body;
    }

    internal sealed class PipelineStatement : Statement
    {
        public PipelineAst Pipeline;

        public override void Execute(ExecutionContext context, IPipe output)
        {
            Pipeline.Execute(context, output);
        }
    }

    internal sealed class AssignmentStatement : Statement
    {
        public Expression Target;
        public string Operator;
        public Statement Value;

        public override void Execute(ExecutionContext context, IPipe output)
        {
            Assign(context);
        }

        /// <summary>Assigns and returns the value assigned.</summary>
        public object Assign(ExecutionContext context)
        {
            object value = EvaluateValue(context, Value);
            if (Operator != "=")
            {
                object current = Target.Evaluate(context);
                switch (Operator)
                {
                    case "+=":
                        value = Operators.Add(current, value);
                        break;
                    case "-=":
                        value = Operators.Subtract(current, value);
                        break;
                    case "*=":
                        value = Operators.Multiply(current, value);
                        break;
                    case "/=":
                        value = Operators.Divide(current, value);
                        break;
                    case "%=":
                        value = Operators.Remainder(current, value);
                        break;
                }
            }

            if (value == AutomationNull.Value)
            {
                value = null;
            }

            return ((IAssignable)Target).SetValue(context, value);
        }

        /// <summary>The value of the right side: an expression's value, or a pipeline's collected output.</summary>
        public static object EvaluateValue(ExecutionContext context, Statement statement)
        {
            var pipelineStatement = statement as PipelineStatement;
            if (pipelineStatement != null)
            {
                Expression single = pipelineStatement.Pipeline.SingleExpression;
                if (single != null)
                {
                    return single.Evaluate(context);
                }
            }

            var assignment = statement as AssignmentStatement;
            if (assignment != null)
            {
                return assignment.Assign(context);
            }

            var pipe = new CollectingPipe();
            statement.Execute(context, pipe);
            return pipe.ToValue();
        }
    }

    internal sealed class IfStatement : Statement
    {
        public readonly List<KeyValuePair<Statement, StatementBlock>> Clauses = new List<KeyValuePair<Statement, StatementBlock>>();
        public StatementBlock Else;

        public override void Execute(ExecutionContext context, IPipe output)
        {
            foreach (var clause in Clauses)
            {
                object condition = AssignmentStatement.EvaluateValue(context, clause.Key);
                if (LanguagePrimitives.IsTrue(condition))
                {
                    clause.Value.Execute(context, output);
                    return;
                }
            }

            if (Else != null)
            {
                Else.Execute(context, output);
            }
        }
    }

    internal sealed class ForeachStatement : Statement
    {
        public string Variable;
        public Statement Collection;
        public StatementBlock Body;

        public override void Execute(ExecutionContext context, IPipe output)
        {
            object value = AssignmentStatement.EvaluateValue(context, Collection);
            if (value == AutomationNull.Value)
            {
                return;
            }

            IEnumerable items = LanguagePrimitives.GetEnumerable(value);
            if (items == null)
            {
                items = new[] { value };
            }

            // The items are read first, so changing the collection in the loop does not break it.
            var list = new List<object>();
            foreach (object item in items)
            {
                list.Add(item);
            }

            // The loop walks a copy of the items, unlike PowerShell, which enumerates the
            // collection itself, so adding to an ArrayList inside the body throws there but not in
            // this stub.
            foreach (object item in list)
            {
                context.CheckStopped();
                // Only the loop variable is set here, unlike PowerShell, which also gives the body
                // the $foreach automatic variable holding the loop's enumerator.
                context.SetVariable(Variable, item);
                if (!RunPass(Body, context, output))
                {
                    break;
                }
            }
        }
    }

    internal sealed class WhileStatement : Statement
    {
        public Statement Condition;
        public StatementBlock Body;

        public override void Execute(ExecutionContext context, IPipe output)
        {
            while (LanguagePrimitives.IsTrue(AssignmentStatement.EvaluateValue(context, Condition)))
            {
                context.CheckStopped();
                if (!RunPass(Body, context, output))
                {
                    break;
                }
            }
        }
    }

    internal sealed class ReturnStatement : Statement
    {
        public Statement Value;

        public override void Execute(ExecutionContext context, IPipe output)
        {
            if (Value != null)
            {
                Value.Execute(context, output);
            }

            throw new ReturnException();
        }
    }

    internal sealed class ExitStatement : Statement
    {
        public Statement Value;

        public override void Execute(ExecutionContext context, IPipe output)
        {
            int code = 0;
            if (Value != null)
            {
                object v = AssignmentStatement.EvaluateValue(context, Value);
                if (v != AutomationNull.Value && v != null)
                {
                    code = (int)Converter.Convert(v, typeof(int), false);
                }
            }

            throw new ExitException(code);
        }
    }

    internal sealed class ThrowStatement : Statement
    {
        public Statement Value;

        public override void Execute(ExecutionContext context, IPipe output)
        {
            object value = Value != null ? Operators.Unwrap(AssignmentStatement.EvaluateValue(context, Value)) : null;
            if (value == null && Value == null)
            {
                // "throw" alone inside catch rethrows the error being handled.
                ErrorRecord current = context.CurrentCatchError;
                if (current != null)
                {
                    value = current;
                }
            }

            RuntimeException ex;
            var record = value as ErrorRecord;
            var exception = value as Exception;
            if (record != null)
            {
                ex = record.Exception as RuntimeException ?? new RuntimeException(record.Exception.Message, record.Exception);
                var copy = new ErrorRecord(record, null);
                copy.InvocationInfo = record.InvocationInfo ?? MakeInvocationInfo(null);
                ex.SetErrorRecord(copy);
            }
            else if (exception != null)
            {
                ex = exception as RuntimeException ?? new RuntimeException(exception.Message, exception);
                var er = new ErrorRecord(exception, exception.GetType().Name, ErrorCategory.OperationStopped, null);
                er.InvocationInfo = MakeInvocationInfo(null);
                ex.SetErrorRecord(er);
            }
            else
            {
                string message = value == null ? "ScriptHalted" : Converter.ToStringValue(value);
                ex = new RuntimeException(message);
                var er = new ErrorRecord(ex, value == null ? "ScriptHalted" : message, ErrorCategory.OperationStopped, value);
                er.InvocationInfo = MakeInvocationInfo(null);
                ex.SetErrorRecord(er);
            }

            ex.WasThrownFromThrowStatement = true;
            throw ex;
        }
    }

    /// <summary>
    /// Ends only the innermost loop: this stub's break carries no label, unlike PowerShell, where
    /// break with a label such as outer leaves the enclosing loop that has that label.
    /// </summary>
    internal sealed class BreakStatement : Statement
    {
        public override void Execute(ExecutionContext context, IPipe output)
        {
            throw new BreakException();
        }
    }

    /// <summary>
    /// Skips to the next pass of the innermost loop only: this stub's continue carries no label,
    /// unlike PowerShell, where continue with a label resumes the enclosing loop that has that
    /// label.
    /// </summary>
    internal sealed class ContinueStatement : Statement
    {
        public override void Execute(ExecutionContext context, IPipe output)
        {
            throw new ContinueException();
        }
    }

    internal sealed class CatchClause
    {
        public readonly List<string> TypeNames = new List<string>();
        public StatementBlock Body;
    }

    internal sealed class TryStatement : Statement
    {
        public StatementBlock Body;
        public readonly List<CatchClause> Catches = new List<CatchClause>();
        public StatementBlock Finally;

        public override void Execute(ExecutionContext context, IPipe output)
        {
            try
            {
                try
                {
                    Body.Execute(context, output);
                }
                catch (Exception ex) when (IsCatchable(ex))
                {
                    RuntimeException rte = context.AttachPosition(ex, Body) as RuntimeException;
                    if (rte == null)
                    {
                        throw;
                    }

                    CatchClause clause = FindClause(rte);
                    if (clause == null)
                    {
                        if (rte != ex)
                        {
                            throw rte;
                        }

                        throw;
                    }

                    ErrorRecord record = rte.ErrorRecord;
                    context.AddError(record);
                    object savedUnderscore = context.GetVariable("_");
                    ErrorRecord savedCatch = context.CurrentCatchError;
                    context.SetVariable("_", record);
                    context.CurrentCatchError = record;
                    try
                    {
                        clause.Body.Execute(context, output);
                    }
                    finally
                    {
                        context.CurrentCatchError = savedCatch;
                        context.SetVariable("_", savedUnderscore);
                    }
                }
            }
            finally
            {
                if (Finally != null)
                {
                    Finally.Execute(context, output);
                }
            }
        }

        private static bool IsCatchable(Exception ex)
        {
            return !(ex is FlowControlException) && !(ex is PipelineStoppedException) && !(ex is Threading.ThreadAbortException);
        }

        private CatchClause FindClause(RuntimeException ex)
        {
            foreach (CatchClause clause in Catches)
            {
                if (clause.TypeNames.Count == 0)
                {
                    return clause;
                }

                foreach (string typeName in clause.TypeNames)
                {
                    Type t = TypeResolver.Resolve(typeName);
                    if (t == null)
                    {
                        throw new RuntimeException("Unable to find type [" + typeName + "].");
                    }

                    if (Matches(t, ex))
                    {
                        return clause;
                    }
                }
            }

            return null;
        }

        private static bool Matches(Type t, RuntimeException ex)
        {
            if (t.IsInstanceOfType(ex))
            {
                return true;
            }

            Exception e = ex.ErrorRecord.Exception;
            while (e != null)
            {
                if (t.IsInstanceOfType(e))
                {
                    return true;
                }

                e = e.InnerException;
            }

            e = ex.InnerException;
            while (e != null)
            {
                if (t.IsInstanceOfType(e))
                {
                    return true;
                }

                e = e.InnerException;
            }

            return false;
        }
    }

    // ------------------------------------------------------------------ pipelines and commands

    /// <summary>Elements joined by |: the first may be an expression, the others are commands.</summary>
    internal sealed class PipelineAst : Node
    {
        public readonly List<Node> Elements = new List<Node>();

        /// <summary>The expression when the pipeline is just one expression; otherwise null.</summary>
        public Expression SingleExpression
        {
            get { return Elements.Count == 1 ? Elements[0] as Expression : null; }
        }

        public void Execute(ExecutionContext context, IPipe output)
        {
            Expression single = SingleExpression;
            if (single != null)
            {
                object value = single.Evaluate(context);
                if (single is IncrementExpression)
                {
                    // $i++ as a statement outputs nothing.
                    return;
                }

                WriteEnumerated(value, output);
                return;
            }

            context.RunPipeline(this, output);
        }

        /// <summary>Writes a value to output, item by item when PowerShell enumerates it.</summary>
        public static void WriteEnumerated(object value, IPipe output)
        {
            if (value == AutomationNull.Value)
            {
                return;
            }

            IEnumerable items = LanguagePrimitives.GetEnumerable(value);
            if (items != null)
            {
                foreach (object item in items)
                {
                    output.Write(item);
                }
            }
            else
            {
                output.Write(value);
            }
        }
    }

    /// <summary>One argument of a command: a parameter name (-Name / -Name:value) or a value.</summary>
    internal sealed class CommandArgument : Node
    {
        public string ParameterName;
        public Expression Value;
        public bool ColonForm;

        public bool IsParameter
        {
            get { return ParameterName != null; }
        }
    }

    /// <summary>A redirection such as > $null or 2>&amp;1.</summary>
    internal sealed class Redirection : Node
    {
        public int Stream = 1;
        public bool Append;
        public bool ToOutput;
        public Expression Target;
    }

    /// <summary>A command call: Name args..., or &amp; expr args..., or . expr args...</summary>
    internal sealed class CommandAst : Node
    {
        public string Name;
        public Expression NameExpression;
        public bool DotSource;
        public readonly List<CommandArgument> Arguments = new List<CommandArgument>();
        public readonly List<Redirection> Redirections = new List<Redirection>();

        public string ResolveName(ExecutionContext context)
        {
            if (Name != null)
            {
                return Name;
            }

            return Converter.ToStringValue(NameExpression.Evaluate(context));
        }
    }

    // ------------------------------------------------------------------ expressions

    internal abstract class Expression : Node
    {
        public abstract object Evaluate(ExecutionContext context);

        /// <summary>Runs an evaluation step; what it throws gets this expression's position.</summary>
        protected object Positioned(ExecutionContext context, Func<object> step)
        {
            try
            {
                return step();
            }
            catch (Exception ex)
            {
                Exception positioned = context.AttachPosition(ex, this);
                if (positioned != ex)
                {
                    throw positioned;
                }

                throw;
            }
        }
    }

    /// <summary>An expression that can be assigned to.</summary>
    internal interface IAssignable
    {
        object SetValue(ExecutionContext context, object value);
    }

    internal sealed class ConstantExpression : Expression
    {
        public object Value;

        public override object Evaluate(ExecutionContext context)
        {
            return Value;
        }
    }

    /// <summary>A "double-quoted" string, here-string or bare word with $var and $(...) in it.</summary>
    internal sealed class ExpandableStringExpression : Expression
    {
        public readonly List<object> Parts = new List<object>();

        public override object Evaluate(ExecutionContext context)
        {
            if (Parts.Count == 1 && Parts[0] is string)
            {
                return Parts[0];
            }

            var sb = new StringBuilder();
            foreach (object part in Parts)
            {
                string s = part as string;
                if (s != null)
                {
                    sb.Append(s);
                }
                else
                {
                    object value = ((Expression)part).Evaluate(context);
                    sb.Append(context.ToExpandedString(value));
                }
            }

            return sb.ToString();
        }
    }

    internal sealed class VariableExpression : Expression, IAssignable
    {
        public string Name;

        public override object Evaluate(ExecutionContext context)
        {
            return context.GetVariable(Name);
        }

        public object SetValue(ExecutionContext context, object value)
        {
            return context.SetVariable(Name, value);
        }
    }

    /// <summary>$x.Name, $x.Name(args), [T]::Name, [T]::Name(args).</summary>
    internal sealed class MemberExpression : Expression, IAssignable
    {
        public Expression Target;
        public string MemberName;
        public Expression MemberNameExpression;
        public bool Static;
        public List<Expression> Arguments;

        public bool IsInvocation
        {
            get { return Arguments != null; }
        }

        private string GetName(ExecutionContext context)
        {
            return MemberName ?? Converter.ToStringValue(MemberNameExpression.Evaluate(context));
        }

        public override object Evaluate(ExecutionContext context)
        {
            return Positioned(context, () => EvaluateMember(context));
        }

        private object EvaluateMember(ExecutionContext context)
        {
            object target = Target.Evaluate(context);
            string name = GetName(context);
            if (Arguments == null)
            {
                return Static ? MemberAccess.GetStaticMember(AsType(target), name) : MemberAccess.GetMember(target, name);
            }

            var args = new object[Arguments.Count];
            for (int i = 0; i < args.Length; i++)
            {
                object a = Arguments[i].Evaluate(context);
                args[i] = a == AutomationNull.Value ? null : a;
            }

            return Static ? MemberAccess.InvokeStatic(AsType(target), name, args) : MemberAccess.Invoke(target, name, args);
        }

        private Type AsType(object target)
        {
            Type t = Operators.Unwrap(target) as Type;
            if (t == null)
            {
                throw new RuntimeException("The static member operator :: needs a type on its left.");
            }

            return t;
        }

        public object SetValue(ExecutionContext context, object value)
        {
            if (Arguments != null)
            {
                throw new RuntimeException("A method call cannot be assigned to.");
            }

            object target = Target.Evaluate(context);
            string name = GetName(context);
            if (Static)
            {
                MemberAccess.SetStaticMember(AsType(target), name, value);
            }
            else
            {
                MemberAccess.SetMember(target, name, value);
            }

            return value;
        }
    }

    internal sealed class IndexExpression : Expression, IAssignable
    {
        public Expression Target;
        public Expression Index;

        public override object Evaluate(ExecutionContext context)
        {
            return Positioned(context, () => MemberAccess.GetIndex(Target.Evaluate(context), Index.Evaluate(context)));
        }

        public object SetValue(ExecutionContext context, object value)
        {
            MemberAccess.SetIndex(Target.Evaluate(context), Index.Evaluate(context), value);
            return value;
        }
    }

    /// <summary>A binary operator: arithmetic, comparison, -f, -and/-or/-xor, bitwise.</summary>
    internal sealed class BinaryExpression : Expression
    {
        public string Operator;
        public Expression Left;
        public Expression Right;

        public override object Evaluate(ExecutionContext context)
        {
            return Positioned(context, () => EvaluateBinary(context));
        }

        private object EvaluateBinary(ExecutionContext context)
        {
            switch (Operator)
            {
                case "and":
                    return LanguagePrimitives.IsTrue(Left.Evaluate(context)) && LanguagePrimitives.IsTrue(Right.Evaluate(context));
                case "or":
                    return LanguagePrimitives.IsTrue(Left.Evaluate(context)) || LanguagePrimitives.IsTrue(Right.Evaluate(context));
                case "xor":
                    return LanguagePrimitives.IsTrue(Left.Evaluate(context)) ^ LanguagePrimitives.IsTrue(Right.Evaluate(context));
            }

            object left = Left.Evaluate(context);
            object right = Right.Evaluate(context);
            switch (Operator)
            {
                case "+":
                    return Operators.Add(left, right);
                case "-":
                    return Operators.Subtract(left, right);
                case "*":
                    return Operators.Multiply(left, right);
                case "/":
                    return Operators.Divide(left, right);
                case "%":
                    return Operators.Remainder(left, right);
                case "f":
                    return Operators.Format(left, right);
                case "band":
                case "bor":
                case "bxor":
                    return Operators.Bitwise(Operator, left, right);
                default:
                    return Operators.Compare(Operator, left, right, context);
            }
        }
    }

    /// <summary>-not / ! / unary minus / unary plus.</summary>
    internal sealed class UnaryExpression : Expression
    {
        public string Operator;
        public Expression Operand;

        public override object Evaluate(ExecutionContext context)
        {
            object value = Operand.Evaluate(context);
            switch (Operator)
            {
                case "not":
                    return !LanguagePrimitives.IsTrue(value);
                case "-":
                    return Operators.Negate(value);
                case "bnot":
                    return Operators.Bitwise("bxor", value, -1);
                default:
                    return Operators.ToNumber(value);
            }
        }
    }

    /// <summary>++$x, --$x, $x++, $x--.</summary>
    internal sealed class IncrementExpression : Expression
    {
        public Expression Target;
        public int Delta;
        public bool Prefix;

        public override object Evaluate(ExecutionContext context)
        {
            object old = Target.Evaluate(context);
            object updated = Operators.Add(Operators.ToNumber(old), Delta);
            ((IAssignable)Target).SetValue(context, updated);
            return Prefix ? updated : (Operators.Unwrap(old) ?? 0);
        }
    }

    /// <summary>[Type] as a value.</summary>
    internal sealed class TypeExpression : Expression
    {
        public string TypeName;

        public override object Evaluate(ExecutionContext context)
        {
            Type t = TypeResolver.Resolve(TypeName);
            if (t == null)
            {
                throw new RuntimeException("Unable to find type [" + TypeName + "]. Make sure that the assembly that contains this type is loaded.");
            }

            return t;
        }
    }

    /// <summary>[Type]expr: a conversion (a typed variable when assigned to).</summary>
    internal sealed class ConvertExpression : Expression, IAssignable
    {
        public string TypeName;
        public Expression Operand;

        public Type ResolveType()
        {
            Type t = TypeResolver.Resolve(TypeName);
            if (t == null)
            {
                throw new RuntimeException("Unable to find type [" + TypeName + "]. Make sure that the assembly that contains this type is loaded.");
            }

            return t;
        }

        public override object Evaluate(ExecutionContext context)
        {
            return Positioned(context, () => EvaluateConvert(context));
        }

        private object EvaluateConvert(ExecutionContext context)
        {
            Type t = ResolveType();
            object value = Operand.Evaluate(context);
            if (t == typeof(void))
            {
                return AutomationNull.Value;
            }

            try
            {
                return Converter.Convert(value, t, false);
            }
            catch (PSInvalidCastException ex)
            {
                throw new RuntimeException(ex.Message, ex);
            }
        }

        public object SetValue(ExecutionContext context, object value)
        {
            var variable = Operand as VariableExpression;
            if (variable == null)
            {
                throw new RuntimeException("The assignment expression is not valid: only a variable can be given a type.");
            }

            Type t = ResolveType();
            object converted = Converter.Convert(value, t, false);
            context.SetVariable(variable.Name, converted, t);
            return converted;
        }
    }

    /// <summary>a, b, c</summary>
    internal sealed class ArrayLiteralExpression : Expression
    {
        public readonly List<Expression> Elements = new List<Expression>();

        public override object Evaluate(ExecutionContext context)
        {
            var result = new object[Elements.Count];
            for (int i = 0; i < result.Length; i++)
            {
                object v = Elements[i].Evaluate(context);
                result[i] = v == AutomationNull.Value ? null : v;
            }

            return result;
        }
    }

    /// <summary>@( statements ): the output as an array, always.</summary>
    internal sealed class ArrayExpression : Expression
    {
        public StatementBlock Body;

        public override object Evaluate(ExecutionContext context)
        {
            var pipe = new CollectingPipe();
            Body.Execute(context, pipe);
            return pipe.Items.ToArray();
        }
    }

    /// <summary>$( statements ): the output as a value.</summary>
    internal sealed class SubExpression : Expression
    {
        public StatementBlock Body;

        public override object Evaluate(ExecutionContext context)
        {
            var pipe = new CollectingPipe();
            Body.Execute(context, pipe);
            object v = pipe.ToValue();
            return v == AutomationNull.Value ? null : v;
        }
    }

    /// <summary>( pipeline ): an expression's value as it is, or a command's collected output.</summary>
    internal sealed class ParenExpression : Expression
    {
        public Statement Inner;

        public override object Evaluate(ExecutionContext context)
        {
            object v = AssignmentStatement.EvaluateValue(context, Inner);
            return v == AutomationNull.Value ? null : v;
        }
    }

    /// <summary>@{ key = value; ... } (keys are case-insensitive).</summary>
    internal sealed class HashtableExpression : Expression
    {
        public readonly List<KeyValuePair<Expression, Statement>> Entries = new List<KeyValuePair<Expression, Statement>>();

        public override object Evaluate(ExecutionContext context)
        {
            var table = new Hashtable(StringComparer.OrdinalIgnoreCase);
            foreach (var entry in Entries)
            {
                object key = Operators.Unwrap(entry.Key.Evaluate(context));
                object value = AssignmentStatement.EvaluateValue(context, entry.Value);
                if (key == null)
                {
                    throw new RuntimeException("A null key is not allowed in a hash literal.");
                }

                if (table.ContainsKey(key))
                {
                    throw new RuntimeException("Duplicate keys '" + key + "' are not allowed in hash literals.");
                }

                table[key] = value == AutomationNull.Value ? null : value;
            }

            return table;
        }
    }

    // ------------------------------------------------------------------ flow control

    /// <summary>Base of the exceptions used for return/break/continue/exit (never caught by try/catch).</summary>
    internal abstract class FlowControlException : Exception
    {
    }

    internal sealed class ReturnException : FlowControlException
    {
    }

    internal sealed class BreakException : FlowControlException
    {
    }

    internal sealed class ContinueException : FlowControlException
    {
    }

    internal sealed class ExitException : FlowControlException
    {
        public ExitException(int exitCode)
        {
            ExitCode = exitCode;
        }

        public int ExitCode { get; private set; }
    }
}
