/*
 * Names three kinds of database destination: the root page, the start page or an explicit page.
 */
namespace LormeVexServer.Install.CMS.Modules


{
	public enum DatabaseDestinationType
	{
        RootPage,
        StartPage,
        ExplicitPage
	}
}
