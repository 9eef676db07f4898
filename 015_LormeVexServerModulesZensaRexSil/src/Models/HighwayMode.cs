/*
 * Four highway modes: Off, Global, and the directional To and From.
 */
namespace LormeVexServer.Modules.ZensaRex.Silverlight.Models
{
    public enum HighwayMode
    {
        Off,
        Global,
        To,
        From
    }
}
