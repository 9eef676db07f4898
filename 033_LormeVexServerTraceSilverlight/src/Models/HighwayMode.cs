/*
 * Names four highway modes: Off, then Global, To and From.
 */
namespace LormeVexServer.Trace.Silverlight.Models
{
    public enum HighwayMode
    {
        Off,
        Global,
        To,
        From
    }
}
