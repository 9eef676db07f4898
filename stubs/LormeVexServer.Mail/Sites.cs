// Stand-in for the Mail core (LormeVexServer.Mail.Core.Site): the sites mailings are made for. They
// are the Common framework's sites (tblLormeVexServerCommonSite); AddSite and RemoveSite (Schema.sql)
// tell the SiteAdded and SiteRemoved handlers. A user's rights on a site come from the framework's
// site access rights: a user given access to the site, or in a group given access, may change and
// administrate it.

using System;
using LormeVexServer.Common;
using LormeVexServer.Common.Cache;
using LormeVexServer.Common.Security;
using LormeVexServer.Data;
using LormeVexServer.ServiceLocation;

namespace LormeVexServer.Mail.Core.Site
{
    public interface ISite : LormeVexServer.Common.ISite
    {
    }

    [Serializable]
    public class Site : EntityBase, ISite
    {
        private readonly string m_name;

        public Site(int id, string name) : base(id)
        {
            m_name = name;
        }

        public string Name
        {
            get { return m_name; }
        }
    }

    [Serializable]
    public class SiteCollection : CacheableCollectionBase<ISite, SiteCollection>
    {
    }

    public class SiteEventArgs : EventArgs
    {
        private readonly ISite m_site;

        public SiteEventArgs(ISite site)
        {
            m_site = site;
        }

        public ISite Site
        {
            get { return m_site; }
        }
    }

    public delegate void SiteEventHandler(SiteEventArgs args);

    public class SiteAccessRights
    {
        private readonly bool m_granted;

        public SiteAccessRights(bool granted)
        {
            m_granted = granted;
        }

        public bool Change
        {
            get { return m_granted; }
        }

        public bool Administrate
        {
            get { return m_granted; }
        }
    }

    public class SiteHandler
    {
        private static readonly SiteHandler m_instance = new SiteHandler();

        public static SiteHandler Instance
        {
            get { return m_instance; }
        }

        public event SiteEventHandler SiteAdded;

        public event SiteEventHandler SiteRemoved;

        /// <summary>
        /// The site, or null when there is none of that ID.
        /// </summary>
        public ISite GetSite(int id)
        {
            LormeVexServer.Common.ISite site = LormeVexServer.Common.SiteHandler.GetSite(id);
            return site == null ? null : new Site(site.ID, site.Name);
        }

        public SiteCollection GetSiteList()
        {
            SiteCollection sites = new SiteCollection();
            foreach (LormeVexServer.Common.Site site in LormeVexServer.Common.SiteHandler.GetSiteList())
            {
                sites.Add(new Site(site.ID, site.Name));
            }
            return sites;
        }

        public ISite AddSite(string name)
        {
            IDatabaseHandler databaseHandler = ServiceLocator.Current.GetInstance<IDatabaseHandler>();
            Site site = new Site((int)databaseHandler.GetScalar("spLormeVexServerMailAddSite", name), name);
            if (SiteAdded != null)
                SiteAdded(new SiteEventArgs(site));
            return site;
        }

        public void RemoveSite(ISite site)
        {
            IDatabaseHandler databaseHandler = ServiceLocator.Current.GetInstance<IDatabaseHandler>();
            databaseHandler.ExecuteNonQuery("spLormeVexServerMailRemoveSite", site.ID);
            if (SiteRemoved != null)
                SiteRemoved(new SiteEventArgs(site));
        }

        public SiteAccessRights GetTotalUserSiteAccessRights(IUser user, ISite site)
        {
            ISecurityHandler security = Settings.DefaultSecurity;
            foreach (IUser siteUser in security.GetSiteUsers(site))
            {
                if (siteUser.ID == user.ID)
                    return new SiteAccessRights(true);
            }
            foreach (IGroup siteGroup in security.GetSiteGroups(site))
            {
                foreach (IGroup userGroup in user.Groups)
                {
                    if (userGroup.ID == siteGroup.ID)
                        return new SiteAccessRights(true);
                }
            }
            return new SiteAccessRights(false);
        }
    }
}
