namespace LormeVexServer.Install
{
    /// <summary>
    /// T is whatever condition form an implementation checks.
    /// </summary>
    public interface IConditionValidator<T>
    {
        /// <summary>
        /// Executes the condition and returns true, if it was met.
        /// </summary>
        bool ValidateCondition(T condition);
    }
}
