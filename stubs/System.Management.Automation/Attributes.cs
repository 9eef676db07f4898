// Stand-in for the PowerShell engine (System.Management.Automation): the attributes that declare
// cmdlets and their parameters (Cmdlet, Parameter, Alias, Validate*).

using System.Collections;

namespace System.Management.Automation
{
    /// <summary>How much a cmdlet's action may affect the system (used with SupportsShouldProcess).</summary>
    public enum ConfirmImpact
    {
        None = 0,
        Low = 1,
        Medium = 2,
        High = 3,
    }

    /// <summary>Base of the attributes PowerShell reads from commands and parameters.</summary>
    public abstract class CmdletMetadataAttribute : Attribute
    {
        internal CmdletMetadataAttribute()
        {
        }
    }

    /// <summary>Settings shared by cmdlets and advanced functions.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public abstract class CmdletCommonMetadataAttribute : CmdletMetadataAttribute
    {
        protected CmdletCommonMetadataAttribute()
        {
            ConfirmImpact = ConfirmImpact.Medium;
        }

        /// <summary>The parameter set used when the supplied parameters fit more than one set.</summary>
        public string DefaultParameterSetName { get; set; }

        /// <summary>Whether the command accepts -WhatIf and -Confirm.</summary>
        public bool SupportsShouldProcess { get; set; }

        public bool SupportsPaging { get; set; }

        public bool SupportsTransactions { get; set; }

        public ConfirmImpact ConfirmImpact { get; set; }

        public string HelpUri { get; set; }
    }

    /// <summary>Marks a class as a cmdlet named Verb-Noun.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CmdletAttribute : CmdletCommonMetadataAttribute
    {
        public CmdletAttribute(string verbName, string nounName)
        {
            if (string.IsNullOrEmpty(verbName))
            {
                throw new ArgumentException("The verb name cannot be null or empty.", "verbName");
            }

            if (string.IsNullOrEmpty(nounName))
            {
                throw new ArgumentException("The noun name cannot be null or empty.", "nounName");
            }

            VerbName = verbName;
            NounName = nounName;
        }

        public string VerbName { get; private set; }

        public string NounName { get; private set; }
    }

    /// <summary>The types of the objects a cmdlet writes (informational only).</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public sealed class OutputTypeAttribute : CmdletMetadataAttribute
    {
        public OutputTypeAttribute(params Type[] type)
        {
            Type = type;
        }

        public OutputTypeAttribute(params string[] type)
        {
            TypeNames = type;
        }

        public Type[] Type { get; private set; }

        public string[] TypeNames { get; private set; }

        public string[] ParameterSetName { get; set; }
    }

    /// <summary>Base of the attributes that describe parameters.</summary>
    public abstract class ParsingBaseAttribute : CmdletMetadataAttribute
    {
    }

    /// <summary>Marks a public property or field of a cmdlet as a parameter.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class ParameterAttribute : ParsingBaseAttribute
    {
        /// <summary>The name of the parameter set a parameter without ParameterSetName belongs to.</summary>
        public const string AllParameterSets = "__AllParameterSets";

        private string _parameterSetName = AllParameterSets;

        public ParameterAttribute()
        {
            Position = int.MinValue;
        }

        /// <summary>The position for positional binding; int.MinValue when the parameter is named only.</summary>
        public int Position { get; set; }

        public string ParameterSetName
        {
            get { return _parameterSetName; }
            set { _parameterSetName = string.IsNullOrEmpty(value) ? AllParameterSets : value; }
        }

        public bool Mandatory { get; set; }

        public bool ValueFromPipeline { get; set; }

        public bool ValueFromPipelineByPropertyName { get; set; }

        public bool ValueFromRemainingArguments { get; set; }

        public string HelpMessage { get; set; }

        public string HelpMessageBaseName { get; set; }

        public string HelpMessageResourceId { get; set; }

        public bool DontShow { get; set; }
    }

    /// <summary>Other names a parameter can be given by.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AliasAttribute : ParsingBaseAttribute
    {
        public AliasAttribute(params string[] aliasNames)
        {
            AliasNames = aliasNames ?? new string[0];
        }

        public System.Collections.Generic.IList<string> AliasNames { get; private set; }
    }

    /// <summary>A mandatory parameter that accepts null.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AllowNullAttribute : CmdletMetadataAttribute
    {
    }

    /// <summary>A mandatory string parameter that accepts an empty string.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AllowEmptyStringAttribute : CmdletMetadataAttribute
    {
    }

    /// <summary>Gives access to the engine for validation attributes (nothing of it is used here).</summary>
    public class EngineIntrinsics
    {
        internal EngineIntrinsics()
        {
        }
    }

    /// <summary>Base of the attributes that check a parameter's value when it is bound.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public abstract class ValidateArgumentsAttribute : CmdletMetadataAttribute
    {
        /// <summary>Checks the value; throws ValidationMetadataException when it is not acceptable.</summary>
        protected abstract void Validate(object arguments, EngineIntrinsics engineIntrinsics);

        internal void InternalValidate(object arguments, EngineIntrinsics engineIntrinsics)
        {
            Validate(arguments, engineIntrinsics);
        }
    }

    /// <summary>The value must not be null.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ValidateNotNullAttribute : ValidateArgumentsAttribute
    {
        protected override void Validate(object arguments, EngineIntrinsics engineIntrinsics)
        {
            if (PSObject.Unwrap(arguments) == null)
            {
                throw new ValidationMetadataException("The argument is null. Provide a valid value for the argument, and then try running the command again.");
            }
        }
    }

    /// <summary>The value must not be null, an empty string or an empty collection.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ValidateNotNullOrEmptyAttribute : ValidateArgumentsAttribute
    {
        protected override void Validate(object arguments, EngineIntrinsics engineIntrinsics)
        {
            object value = PSObject.Unwrap(arguments);
            if (value == null)
            {
                throw new ValidationMetadataException("The argument is null or empty. Provide an argument that is not null or empty, and then try the command again.");
            }

            string text = value as string;
            if (text != null)
            {
                if (text.Length == 0)
                {
                    throw new ValidationMetadataException("The argument is null or empty. Provide an argument that is not null or empty, and then try the command again.");
                }

                return;
            }

            IEnumerable items = value as IEnumerable;
            if (items != null && !(value is IDictionary))
            {
                IEnumerator e = items.GetEnumerator();
                bool any = false;
                while (e.MoveNext())
                {
                    any = true;
                    object item = PSObject.Unwrap(e.Current);
                    if (item == null || (item is string && ((string)item).Length == 0))
                    {
                        throw new ValidationMetadataException("The argument is null, empty, or an element of the argument collection contains a null value. Supply a collection that does not contain any null values and then try the command again.");
                    }
                }

                if (!any)
                {
                    throw new ValidationMetadataException("The argument is null, empty, or an element of the argument collection contains a null value. Supply a collection that does not contain any null values and then try the command again.");
                }
            }
        }
    }
}
