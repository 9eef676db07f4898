using System;
using System.Linq;
using LormeVexServer.Core;
using LormeVexServer.ServiceLocation;
using LormeVexServer.Web;

namespace LormeVexServer.Install.CMS.Modules
{
    /// <summary>
    /// Defines where a module root should reside in the tree
    /// </summary>
    [Serializable]
    public class DatabaseDestination
    {
        private DatabaseDestinationType _destinationType;
        /// <summary>
        /// This id is only read for ExplicitPage, and the other destination types ignore it.
        /// </summary>
        private int _destinationPage;

        /// <summary>
        /// Creates a new instance of the DatabaseDestination class
        /// </summary>
        /// <param name="type">The destination type</param>
        /// <param name="destinationPage">The id of the destination if it's ExplicitPage</param>
        public DatabaseDestination(DatabaseDestinationType type, int destinationPage)
        {
            _destinationType = type;
            _destinationPage = destinationPage;
        }

        /// <summary>
        /// Gets the pagereference of the destination
        /// </summary>
        /// <returns>Page reference of the destination</returns>
        public PageReference GetDestinationLink()
        {
            // RootPage resolves against the current site definition, so one must be available when
            // this runs.
            if (_destinationType == DatabaseDestinationType.RootPage)
            {
                return SiteDefinition.Current.RootPage.ToPageReference();
            }
            else if (_destinationType == DatabaseDestinationType.StartPage)
            {
                // StartPage takes the first listed site that has a start page set, which is not
                // necessarily the current site.
                var site = ServiceLocator.Current.GetInstance<SiteDefinitionRepository>().List().FirstOrDefault(s => !ContentReference.IsNullOrEmpty(s.StartPage));
                
                if (site == null)
                {
                    throw new InvalidOperationException("There is no site with a startpage defined");
                }
    
                return site.StartPage.ToPageReference();
            }
            else
            {
                // Any type other than RootPage or StartPage is treated as an explicit page. An id
                // of 0 counts as unset, so page 0 can never be targeted.
                if (_destinationPage == 0)
                {
                    throw new ArgumentException("When using Destination ExplicitPage the DestinationPage parameter must be set");
                }
                
                return new PageReference(_destinationPage);
            }
        }
    }
}
