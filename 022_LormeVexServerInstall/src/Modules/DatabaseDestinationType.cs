/*
 * Declares DatabaseDestinationType, an enum naming three page destinations.
 */
namespace LormeVexServer.Install.Modules
{
	public enum DatabaseDestinationType
	{
		RootPage,
		StartPage,
		ExplicitPage
	}
}
