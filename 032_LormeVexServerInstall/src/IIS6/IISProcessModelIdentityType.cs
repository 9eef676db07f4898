namespace LormeVexServer.Install.IIS6
{
    /// <summary>
    /// The identity an application pool runs as, with the values of the metabase property
    /// AppPoolIdentityType.
    /// </summary>
    public enum IISProcessModelIdentityType
    {
        LocalSystem = 0,
        LocalService = 1,
        NetworkService = 2,
        SpecificUser = 3
    }
}
