// Stand-in for the PowerShell engine (System.Management.Automation): parameter metadata of
// cmdlets and scripts, and the binding of arguments to parameters (named, positional, switches,
// parameter sets, pipeline input, mandatory prompting through the host, validation).

using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Management.Automation.Host;
using System.Reflection;
using System.Text;

namespace System.Management.Automation.Internal
{
    /// <summary>One parameter of a cmdlet or script.</summary>
    internal sealed class ParameterMeta
    {
        public string Name;
        public readonly List<string> Aliases = new List<string>();
        public Type Type = typeof(object);
        public readonly Dictionary<string, ParameterAttribute> Sets = new Dictionary<string, ParameterAttribute>(StringComparer.OrdinalIgnoreCase);
        public readonly List<ValidateArgumentsAttribute> Validators = new List<ValidateArgumentsAttribute>();
        public MemberInfo Member;
        public ParamDecl Declaration;
        public bool IsCommon;
        public bool AllowNull;
        public bool AllowEmptyString;

        public bool IsSwitch
        {
            get { return Type == typeof(SwitchParameter); }
        }

        public bool InSet(string set)
        {
            return Sets.ContainsKey(set) || Sets.ContainsKey(ParameterAttribute.AllParameterSets);
        }

        public ParameterAttribute For(string set)
        {
            ParameterAttribute a;
            if (Sets.TryGetValue(set, out a) || Sets.TryGetValue(ParameterAttribute.AllParameterSets, out a))
            {
                return a;
            }

            return null;
        }

        public bool IsMandatory(string set)
        {
            ParameterAttribute a = For(set);
            return a != null && a.Mandatory;
        }

        public bool FromPipeline(string set)
        {
            ParameterAttribute a = For(set);
            return a != null && a.ValueFromPipeline;
        }

        public bool FromPipelineByName(string set)
        {
            ParameterAttribute a = For(set);
            return a != null && a.ValueFromPipelineByPropertyName;
        }

        public string HelpMessage(string set)
        {
            ParameterAttribute a = For(set);
            return a != null ? a.HelpMessage : null;
        }

        /// <summary>The position in any of the sets, int.MinValue when named only.</summary>
        public int PositionIn(IEnumerable<string> sets)
        {
            int best = int.MaxValue;
            foreach (string s in sets)
            {
                ParameterAttribute a = For(s);
                if (a != null && a.Position != int.MinValue && a.Position < best)
                {
                    best = a.Position;
                }
            }

            return best == int.MaxValue ? int.MinValue : best;
        }

        public bool RemainingIn(IEnumerable<string> sets)
        {
            foreach (string s in sets)
            {
                ParameterAttribute a = For(s);
                if (a != null && a.ValueFromRemainingArguments)
                {
                    return true;
                }
            }

            return false;
        }

        public bool Matches(string name)
        {
            if (string.Equals(Name, name, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            foreach (string alias in Aliases)
            {
                if (string.Equals(alias, name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        public void SetValue(object target, object value)
        {
            var property = Member as PropertyInfo;
            if (property != null)
            {
                property.SetValue(target, value, null);
                return;
            }

            ((FieldInfo)Member).SetValue(target, value);
        }

        public object GetValue(object target)
        {
            var property = Member as PropertyInfo;
            if (property != null)
            {
                return property.CanRead ? property.GetValue(target, null) : null;
            }

            return ((FieldInfo)Member).GetValue(target);
        }
    }

    /// <summary>The parameters and parameter sets of a command.</summary>
    internal sealed class CommandMeta
    {
        private static readonly Dictionary<Type, CommandMeta> CmdletCache = new Dictionary<Type, CommandMeta>();

        public readonly List<ParameterMeta> Parameters = new List<ParameterMeta>();
        public readonly List<string> SetNames = new List<string>();
        public string DefaultSet;
        public bool SupportsShouldProcess;
        public bool IsAdvanced;

        public static CommandMeta ForCmdlet(Type type)
        {
            lock (CmdletCache)
            {
                CommandMeta meta;
                if (CmdletCache.TryGetValue(type, out meta))
                {
                    return meta;
                }

                meta = new CommandMeta();
                var attribute = (CmdletAttribute)type.GetCustomAttributes(typeof(CmdletAttribute), true).FirstOrDefault();
                if (attribute != null)
                {
                    meta.DefaultSet = attribute.DefaultParameterSetName;
                    meta.SupportsShouldProcess = attribute.SupportsShouldProcess;
                }

                var members = new List<MemberInfo>();
                members.AddRange(type.GetProperties(BindingFlags.Public | BindingFlags.Instance));
                members.AddRange(type.GetFields(BindingFlags.Public | BindingFlags.Instance));
                var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (MemberInfo member in members)
                {
                    object[] parameterAttributes = member.GetCustomAttributes(typeof(ParameterAttribute), true);
                    if (parameterAttributes.Length == 0 || !seen.Add(member.Name))
                    {
                        continue;
                    }

                    var p = new ParameterMeta { Name = member.Name, Member = member };
                    p.Type = member is PropertyInfo ? ((PropertyInfo)member).PropertyType : ((FieldInfo)member).FieldType;
                    foreach (ParameterAttribute pa in parameterAttributes)
                    {
                        p.Sets[pa.ParameterSetName] = pa;
                    }

                    p.AllowNull = member.IsDefined(typeof(AllowNullAttribute), true);
                    p.AllowEmptyString = member.IsDefined(typeof(AllowEmptyStringAttribute), true);
                    foreach (AliasAttribute alias in member.GetCustomAttributes(typeof(AliasAttribute), true))
                    {
                        p.Aliases.AddRange(alias.AliasNames);
                    }

                    foreach (ValidateArgumentsAttribute validator in member.GetCustomAttributes(typeof(ValidateArgumentsAttribute), true))
                    {
                        p.Validators.Add(validator);
                    }

                    meta.Parameters.Add(p);
                }

                meta.AddCommonParameters();
                meta.CollectSets();
                CmdletCache[type] = meta;
                return meta;
            }
        }

        public static CommandMeta ForScript(ParamBlock block)
        {
            var meta = new CommandMeta();
            if (block == null)
            {
                return meta;
            }

            bool anyPosition = block.Parameters.Any(d => d.Position != int.MinValue);
            int index = 0;
            foreach (ParamDecl decl in block.Parameters)
            {
                Type type = typeof(object);
                if (!string.IsNullOrEmpty(decl.TypeName))
                {
                    type = TypeResolver.Resolve(decl.TypeName);
                    if (type == null)
                    {
                        throw new RuntimeException("Unable to find type [" + decl.TypeName + "]. Make sure that the assembly that contains this type is loaded.");
                    }
                }

                var p = new ParameterMeta { Name = decl.Name, Type = type, Declaration = decl, AllowNull = decl.AllowNull, AllowEmptyString = decl.AllowEmptyString };
                p.Aliases.AddRange(decl.Aliases);
                var pa = new ParameterAttribute
                {
                    Mandatory = decl.Mandatory,
                    HelpMessage = decl.HelpMessage,
                    ValueFromPipeline = decl.ValueFromPipeline,
                    ValueFromPipelineByPropertyName = decl.ValueFromPipelineByPropertyName,
                    ParameterSetName = decl.ParameterSetName,
                };
                if (decl.Position != int.MinValue)
                {
                    pa.Position = decl.Position;
                }
                else if (!anyPosition && type != typeof(SwitchParameter))
                {
                    pa.Position = index;
                }

                p.Sets[pa.ParameterSetName] = pa;
                if (decl.ValidateNotNullOrEmpty)
                {
                    p.Validators.Add(new ValidateNotNullOrEmptyAttribute());
                }

                if (decl.ValidateNotNull)
                {
                    p.Validators.Add(new ValidateNotNullAttribute());
                }

                meta.Parameters.Add(p);
                index++;
            }

            meta.IsAdvanced = block.IsAdvanced;
            // ForScript never sets SupportsShouldProcess, so an advanced script never gets -WhatIf
            // or -Confirm here. In PowerShell, a function declared with
            // [CmdletBinding(SupportsShouldProcess)] gets both parameters.
            if (block.IsAdvanced)
            {
                meta.AddCommonParameters();
            }

            meta.CollectSets();
            return meta;
        }

        private void AddCommonParameters()
        {
            // This stub's common parameters stop at OutBuffer (plus WhatIf and Confirm).
            // PowerShell 5 and later also give every cmdlet and advanced function
            // InformationAction, InformationVariable and PipelineVariable, so binding any of those
            // names here fails or falls to a prefix match.
            AddCommon("Verbose", typeof(SwitchParameter), "vb");
            AddCommon("Debug", typeof(SwitchParameter), "db");
            AddCommon("ErrorAction", typeof(ActionPreference), "ea");
            AddCommon("WarningAction", typeof(ActionPreference), "wa");
            AddCommon("ErrorVariable", typeof(string), "ev");
            AddCommon("WarningVariable", typeof(string), "wv");
            AddCommon("OutVariable", typeof(string), "ov");
            AddCommon("OutBuffer", typeof(int), "ob");
            if (SupportsShouldProcess)
            {
                AddCommon("WhatIf", typeof(SwitchParameter), "wi");
                AddCommon("Confirm", typeof(SwitchParameter), "cf");
            }
        }

        private void AddCommon(string name, Type type, string alias)
        {
            if (Parameters.Any(p => p.Matches(name)))
            {
                return;
            }

            var meta = new ParameterMeta { Name = name, Type = type, IsCommon = true };
            meta.Aliases.Add(alias);
            meta.Sets[ParameterAttribute.AllParameterSets] = new ParameterAttribute();
            Parameters.Add(meta);
        }

        private void CollectSets()
        {
            foreach (ParameterMeta p in Parameters)
            {
                foreach (string set in p.Sets.Keys)
                {
                    if (set != ParameterAttribute.AllParameterSets && !SetNames.Contains(set, StringComparer.OrdinalIgnoreCase))
                    {
                        SetNames.Add(set);
                    }
                }
            }

            if (!string.IsNullOrEmpty(DefaultSet) && !SetNames.Contains(DefaultSet, StringComparer.OrdinalIgnoreCase))
            {
                SetNames.Add(DefaultSet);
            }
        }

        /// <summary>The parameter by name or alias (case-insensitive), or by a prefix matching only one.</summary>
        public ParameterMeta Find(string name)
        {
            foreach (ParameterMeta p in Parameters)
            {
                if (p.Matches(name))
                {
                    return p;
                }
            }

            var prefixed = Parameters.Where(p => p.Name.StartsWith(name, StringComparison.OrdinalIgnoreCase)).ToList();
            if (prefixed.Count == 1)
            {
                return prefixed[0];
            }

            if (prefixed.Count > 1)
            {
                var nonCommon = prefixed.Where(p => !p.IsCommon).ToList();
                if (nonCommon.Count == 1)
                {
                    return nonCommon[0];
                }

                throw new ParameterBindingException(string.Format(
                    CultureInfo.InvariantCulture,
                    "Parameter cannot be processed because the parameter name '{0}' is ambiguous. Possible matches include: {1}.",
                    name, string.Join(" ", prefixed.Select(p => "-" + p.Name).ToArray()))) { ParameterName = name };
            }

            return null;
        }
    }

    /// <summary>The result of binding a command line.</summary>
    internal sealed class BindingResult
    {
        public readonly Dictionary<ParameterMeta, object> Bound = new Dictionary<ParameterMeta, object>();
        public readonly List<object> Remaining = new List<object>();
        public string ParameterSet = ParameterAttribute.AllParameterSets;
        public List<string> CandidateSets = new List<string>();
    }

    /// <summary>Binds arguments to the parameters of cmdlets and scripts.</summary>
    internal static class Binder
    {
        /// <summary>
        /// Binds named and positional arguments and chooses the parameter set. Values are not yet
        /// converted. Positional values no parameter takes are left in Remaining (an error for
        /// cmdlets, $args for scripts).
        /// </summary>
        public static BindingResult BindArguments(CommandMeta meta, List<BindArgument> args, bool expectingInput, bool allowRemaining)
        {
            var result = new BindingResult();
            var positional = new List<BindArgument>();
            for (int i = 0; i < args.Count; i++)
            {
                BindArgument arg = args[i];
                if (arg.Name == null)
                {
                    positional.Add(arg);
                    continue;
                }

                ParameterMeta p = meta.Find(arg.Name);
                if (p == null && allowRemaining && !meta.IsAdvanced)
                {
                    // A plain script takes the names it doesn't declare into $args, as PowerShell does.
                    result.Remaining.Add("-" + arg.Name);
                    if (arg.FromApi || arg.HasValue)
                    {
                        result.Remaining.Add(arg.Value);
                    }
                    continue;
                }

                if (p == null)
                {
                    throw new ParameterBindingException(string.Format(
                        CultureInfo.InvariantCulture,
                        "A parameter cannot be found that matches parameter name '{0}'.",
                        arg.Name)) { ParameterName = arg.Name };
                }

                if (result.Bound.ContainsKey(p))
                {
                    throw new ParameterBindingException(string.Format(
                        CultureInfo.InvariantCulture,
                        "Cannot bind parameter because parameter '{0}' is specified more than once. To provide multiple values to parameters that can accept multiple values, use the array syntax.",
                        p.Name)) { ParameterName = p.Name };
                }

                object value;
                if (arg.FromApi)
                {
                    value = arg.Value == null && p.IsSwitch ? (object)SwitchParameter.Present : arg.Value;
                }
                else if (arg.HasValue)
                {
                    value = arg.Value;
                }
                else if (p.IsSwitch)
                {
                    value = SwitchParameter.Present;
                }
                else if (i + 1 < args.Count && args[i + 1].Name == null)
                {
                    value = args[i + 1].Value;
                    i++;
                }
                else
                {
                    throw new ParameterBindingException(string.Format(
                        CultureInfo.InvariantCulture,
                        "Missing an argument for parameter '{0}'. Specify a parameter of type '{1}' and try again.",
                        p.Name, p.Type.FullName)) { ParameterName = p.Name };
                }

                result.Bound[p] = value;
            }

            List<string> candidates = meta.SetNames.Count > 0 ? new List<string>(meta.SetNames) : new List<string> { ParameterAttribute.AllParameterSets };
            foreach (ParameterMeta p in result.Bound.Keys)
            {
                if (p.IsCommon)
                {
                    continue;
                }

                candidates = candidates.Where(p.InSet).ToList();
                if (candidates.Count == 0)
                {
                    throw new ParameterBindingException("Parameter set cannot be resolved using the specified named parameters.");
                }
            }

            // Positional values go to the unbound parameters in order of position.
            if (positional.Count > 0)
            {
                var positionalParameters = meta.Parameters
                    .Where(p => !p.IsCommon && !result.Bound.ContainsKey(p) && p.PositionIn(candidates) != int.MinValue && !p.RemainingIn(candidates))
                    .OrderBy(p => p.PositionIn(candidates))
                    .ToList();
                int next = 0;
                foreach (BindArgument value in positional)
                {
                    ParameterMeta target = null;
                    while (next < positionalParameters.Count)
                    {
                        ParameterMeta candidate = positionalParameters[next++];
                        if (!result.Bound.ContainsKey(candidate) && candidates.Any(candidate.InSet))
                        {
                            target = candidate;
                            break;
                        }
                    }

                    if (target != null)
                    {
                        result.Bound[target] = value.Value;
                        candidates = candidates.Where(target.InSet).ToList();
                    }
                    else
                    {
                        result.Remaining.Add(value.Value);
                    }
                }
            }

            if (result.Remaining.Count > 0)
            {
                ParameterMeta remaining = meta.Parameters.FirstOrDefault(p => p.RemainingIn(candidates) && !result.Bound.ContainsKey(p));
                if (remaining != null)
                {
                    // In this stub, a single leftover value is bound to the remaining-arguments
                    // parameter on its own, and several values become an object array. PowerShell
                    // binds a ValueFromRemainingArguments parameter as a collection even when only
                    // one value is left.
                    result.Bound[remaining] = result.Remaining.Count == 1 ? result.Remaining[0] : result.Remaining.ToArray();
                    result.Remaining.Clear();
                }
                else if (!allowRemaining)
                {
                    throw new ParameterBindingException(string.Format(
                        CultureInfo.InvariantCulture,
                        "A positional parameter cannot be found that accepts argument '{0}'.",
                        Converter.ToStringValue(result.Remaining[0])));
                }
            }

            result.CandidateSets = candidates;
            result.ParameterSet = ChooseSet(meta, result, candidates, expectingInput);
            return result;
        }

        private static string ChooseSet(CommandMeta meta, BindingResult result, List<string> candidates, bool expectingInput)
        {
            if (meta.SetNames.Count == 0)
            {
                return ParameterAttribute.AllParameterSets;
            }

            if (candidates.Count == 1)
            {
                return candidates[0];
            }

            if (!string.IsNullOrEmpty(meta.DefaultSet))
            {
                string found = candidates.FirstOrDefault(c => string.Equals(c, meta.DefaultSet, StringComparison.OrdinalIgnoreCase));
                if (found != null)
                {
                    return found;
                }
            }

            var satisfied = candidates.Where(set => meta.Parameters.All(p =>
                !p.IsMandatory(set) || !p.InSet(set) || result.Bound.ContainsKey(p)
                || (expectingInput && (p.FromPipeline(set) || p.FromPipelineByName(set))))).ToList();
            if (satisfied.Count == 1)
            {
                return satisfied[0];
            }

            if (satisfied.Count == 0)
            {
                return candidates[0];
            }

            throw new ParameterBindingException("Parameter set cannot be resolved using the specified named parameters.");
        }

        /// <summary>Converts a value for a parameter and runs its validation attributes.</summary>
        public static object Convert(ParameterMeta p, object value, string set)
        {
            object converted;
            try
            {
                converted = Converter.Convert(value, p.Type, true);
            }
            catch (Exception ex)
            {
                Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                throw new ParameterBindingException(
                    string.Format(CultureInfo.InvariantCulture, "Cannot bind parameter '{0}'. {1}", p.Name, inner.Message),
                    inner) { ParameterName = p.Name };
            }

            if (set != null && p.IsMandatory(set) && !p.IsSwitch)
            {
                object unwrapped = Operators.Unwrap(converted);
                if (unwrapped == null && !p.AllowNull)
                {
                    throw new ParameterBindingException(string.Format(CultureInfo.InvariantCulture, "Cannot bind argument to parameter '{0}' because it is null.", p.Name)) { ParameterName = p.Name };
                }

                if (unwrapped is string && ((string)unwrapped).Length == 0 && !p.AllowEmptyString && !p.AllowNull)
                {
                    throw new ParameterBindingException(string.Format(CultureInfo.InvariantCulture, "Cannot bind argument to parameter '{0}' because it is an empty string.", p.Name)) { ParameterName = p.Name };
                }
            }

            foreach (ValidateArgumentsAttribute validator in p.Validators)
            {
                try
                {
                    validator.InternalValidate(converted, null);
                }
                catch (ValidationMetadataException ex)
                {
                    throw new ParameterBindingException(
                        string.Format(CultureInfo.InvariantCulture, "Cannot validate argument on parameter '{0}'. {1}", p.Name, ex.Message),
                        ex) { ParameterName = p.Name };
                }
            }

            return converted;
        }

        /// <summary>
        /// Asks the host for the missing mandatory parameters (credentials with
        /// PromptForCredential, the others in one Prompt); throws when the host cannot prompt or
        /// a value is not given.
        /// </summary>
        public static Dictionary<ParameterMeta, object> PromptForMissing(ExecutionContext context, string commandName, int pipelinePosition, List<ParameterMeta> missing, string set)
        {
            var values = new Dictionary<ParameterMeta, object>();
            SessionContext session = context.Session;
            PSHostUserInterface ui = session.HasHost ? session.Host.UI : null;
            if (ui == null)
            {
                throw MissingMandatory(missing);
            }

            string caption = string.Format(CultureInfo.InvariantCulture, "cmdlet {0} at command pipeline position {1}", commandName, Math.Max(1, pipelinePosition));
            const string message = "Supply values for the following parameters:";

            var fields = new Collection<FieldDescription>();
            var byField = new List<ParameterMeta>();
            foreach (ParameterMeta p in missing)
            {
                if (p.Type == typeof(PSCredential))
                {
                    PSCredential credential = ui.PromptForCredential(caption, message, string.Empty, string.Empty);
                    if (credential == null)
                    {
                        throw MissingMandatory(new List<ParameterMeta> { p });
                    }

                    values[p] = credential;
                    continue;
                }

                var field = new FieldDescription(p.Name) { Label = p.Name, IsMandatory = true };
                field.SetParameterType(p.Type);
                string help = p.HelpMessage(set);
                if (!string.IsNullOrEmpty(help))
                {
                    field.HelpMessage = help;
                }

                fields.Add(field);
                byField.Add(p);
            }

            if (fields.Count > 0)
            {
                Dictionary<string, PSObject> answers = ui.Prompt(caption, message, fields);
                var stillMissing = new List<ParameterMeta>();
                foreach (ParameterMeta p in byField)
                {
                    object value = null;
                    if (answers != null)
                    {
                        foreach (KeyValuePair<string, PSObject> answer in answers)
                        {
                            if (string.Equals(answer.Key, p.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                value = answer.Value == null ? null : Operators.Unwrap(answer.Value);
                                break;
                            }
                        }
                    }

                    if (value == null || (value is string && ((string)value).Length == 0))
                    {
                        stillMissing.Add(p);
                    }
                    else
                    {
                        values[p] = value;
                    }
                }

                if (stillMissing.Count > 0)
                {
                    throw MissingMandatory(stillMissing);
                }
            }

            return values;
        }

        public static ParameterBindingException MissingMandatory(List<ParameterMeta> missing)
        {
            var ex = new ParameterBindingException(string.Format(
                CultureInfo.InvariantCulture,
                "Cannot process command because of one or more missing mandatory parameters: {0}.",
                string.Join(" ", missing.Select(p => p.Name).ToArray())));
            ex.ParameterName = missing.Count > 0 ? missing[0].Name : null;
            ex.SetErrorId("MissingMandatoryParameter");
            ex.SetErrorCategory(ErrorCategory.InvalidArgument);
            return ex;
        }

        /// <summary>
        /// Binds a script's parameters into the current scope (defaults for the others) and
        /// returns the positional values no parameter took ($args).
        /// </summary>
        public static List<object> BindScript(ExecutionContext context, ParamBlock block, List<BindArgument> args, CommandInfo info, Node callSite, int pipelinePosition, InvocationInfo invocation)
        {
            CommandMeta meta = CommandMeta.ForScript(block);
            BindingResult result = BindArguments(meta, args, false, true);
            string set = result.ParameterSet;
            var bound = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            foreach (KeyValuePair<ParameterMeta, object> pair in result.Bound)
            {
                if (pair.Key.IsCommon)
                {
                    continue;
                }

                object value = Convert(pair.Key, pair.Value, set);
                SetScriptVariable(context, pair.Key, value);
                bound[pair.Key.Name] = value;
            }

            var missing = new List<ParameterMeta>();
            foreach (ParameterMeta p in meta.Parameters)
            {
                if (p.IsCommon || result.Bound.ContainsKey(p))
                {
                    continue;
                }

                if (p.IsMandatory(set) && p.InSet(set))
                {
                    missing.Add(p);
                    continue;
                }

                object value = null;
                if (p.Declaration != null && p.Declaration.Default != null)
                {
                    value = p.Declaration.Default.Evaluate(context);
                    if (value == AutomationNull.Value)
                    {
                        value = null;
                    }
                }

                value = p.Type == typeof(object) ? value : Converter.Convert(value, p.Type, false);
                SetScriptVariable(context, p, value);
            }

            if (missing.Count > 0)
            {
                string name = info != null && !string.IsNullOrEmpty(info.Name) ? info.Name : string.Empty;
                Dictionary<ParameterMeta, object> answers = PromptForMissing(context, name, pipelinePosition, missing, set);
                foreach (KeyValuePair<ParameterMeta, object> pair in answers)
                {
                    object value = Convert(pair.Key, pair.Value, set);
                    SetScriptVariable(context, pair.Key, value);
                    bound[pair.Key.Name] = value;
                }
            }

            foreach (KeyValuePair<string, object> pair in bound)
            {
                invocation.BoundParameters[pair.Key] = pair.Value;
            }

            context.CurrentScope.Set("PSBoundParameters", bound);
            return result.Remaining;
        }

        private static void SetScriptVariable(ExecutionContext context, ParameterMeta p, object value)
        {
            if (p.Type != typeof(object))
            {
                context.CurrentScope.SetConstrained(p.Name, value, p.Type);
            }
            else
            {
                context.CurrentScope.Set(p.Name, value);
            }
        }

        /// <summary>The value of a property of a pipeline object by name (for ValueFromPipelineByPropertyName).</summary>
        public static bool TryGetPropertyByName(object input, ParameterMeta p, out object value)
        {
            input = Operators.Unwrap(input);
            value = null;
            if (input == null)
            {
                return false;
            }

            var names = new List<string> { p.Name };
            names.AddRange(p.Aliases);
            Type type = input.GetType();
            foreach (string name in names)
            {
                PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property != null && property.GetIndexParameters().Length == 0 && property.CanRead)
                {
                    value = property.GetValue(input, null);
                    return true;
                }

                FieldInfo field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (field != null)
                {
                    value = field.GetValue(input);
                    return true;
                }
            }

            return false;
        }
    }
}
