// Stand-in for the PowerShell engine (System.Management.Automation): the verb-name constant classes.
// Only the verbs the product's code uses are defined, each with the name PowerShell itself gives it.

namespace System.Management.Automation
{
    /// <summary>Verbs that apply to almost any cmdlet.</summary>
    public static class VerbsCommon
    {
        public const string Add = "Add";
        public const string Copy = "Copy";
        public const string Get = "Get";
        public const string Move = "Move";
        public const string New = "New";
        public const string Remove = "Remove";
        public const string Rename = "Rename";
        public const string Set = "Set";
    }

    /// <summary>Verbs for cmdlets that manipulate data.</summary>
    public static class VerbsData
    {
        public const string Update = "Update";
    }

    /// <summary>
    /// Verbs for cmdlets that manage the lifecycle of something. None of its verbs is used by the
    /// product's code; PowerShell has no "Execute" verb (a cmdlet named Execute-... passes the
    /// string "Execute").
    /// </summary>
    public static class VerbsLifecycle
    {
    }
}
