using LormeVexServer.Modules.ZensaRex.Services;

namespace LormeVexServer.Modules.ZensaRex.CMS.Services
{
    /// <summary>
    /// Custom service factory for ZensaRex VisitorService
    /// </summary>
    public class VisitorServiceFactory : AbstractDuplexServiceFactory<VisitorService>
    {
    }
}
