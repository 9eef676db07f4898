using System.Management.Automation;

namespace LormeVexServer.Install.Packaging.Cmdlets
{
    /// <summary>
    /// Lists the feed names configured on the site. Those names are the values Get-LormeVexAddOns
    /// accepts as -FeedName.
    /// </summary>
    [Cmdlet("Get", "LormeVexAddOnFeeds")]
    public class GetAddOnFeedsCmdLet : PackagingCmdLet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
			// The cmdlet itself is passed so the implementation can write each feed name to the
			// pipeline.
			Commands.GetFeedNames(this);
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
        }

        protected override void StopProcessing()
        {
            base.StopProcessing();
        }
    }
}
