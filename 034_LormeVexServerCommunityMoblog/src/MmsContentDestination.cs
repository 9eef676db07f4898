/*
 * Names three destination choices for MMS content, numbered zero to two.
 */
namespace LormeVexServer.Community.Moblog
{
    public enum MmsContentDestination
    {
        Ignore = 0,
        MyPage = 1,
        Selected = 2
    }
}
