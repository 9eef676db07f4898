/*
 * Names the kinds of message; MMS is the only one, with value zero.
 */
namespace LormeVexServer.Community.Moblog
{
    public enum MessageType
    {
        Mms = 0
    }
}
