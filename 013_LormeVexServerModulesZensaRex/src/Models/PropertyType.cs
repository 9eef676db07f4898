/*
 * Kinds of value a VisitorProperty can hold; Link is the zero default.
 */
namespace LormeVexServer.Modules.ZensaRex.Models
{
    public enum PropertyType
    {
        Link,
        String
    }
}
