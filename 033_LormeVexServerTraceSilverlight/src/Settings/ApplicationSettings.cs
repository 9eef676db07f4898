using System.Runtime.Serialization;
using LormeVexServer.Trace.Silverlight.Models;

namespace LormeVexServer.Trace.Silverlight.Settings
{
    /// <summary>
    /// The user's choices kept in isolated storage under "Settings".
    /// </summary>
    [DataContract]
    public class ApplicationSettings
    {
        [DataMember]
        public HighwayMode HighwayMode { get; set; }
    }
}
