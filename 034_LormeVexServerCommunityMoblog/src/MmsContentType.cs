/*
 * Classifies MMS content as text, image, sound or video, numbered zero to three.
 */
namespace LormeVexServer.Community.Moblog
{
    public enum MmsContentType
    {
        Text = 0,
        Image = 1,
        Sound = 2,
        Video = 3
    }
}
