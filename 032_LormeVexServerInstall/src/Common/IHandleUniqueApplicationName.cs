namespace LormeVexServer.Install.Common
{
    /// <summary>
    ///  Returns true if given name is unique
    /// </summary>
    /// <param name="name">Name for checking</param>
    /// <returns>if given name is unique</returns>
    public delegate bool IsUniqueNameDelegate(string name);

    /// <summary>
    ///  Set unique name for component
    /// </summary>
    /// <param name="uniqueName">Unique name to set</param>
    public delegate void SetUniqueNameDelegate(string uniqueName);

}
