using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using LormeVexServer.Common.Sorting;
using LormeVexServer.Mail.Core;
using LormeVexServer.Mail.Core.Site;
using LormeVexServer.Mail.Core.Sources;
using Npgsql;
using Xunit;

namespace LormeVexServer.Tests
{
    /// <summary>
    /// The Mail recipient sources (011 saved searches, 012 sample, 029 Community users) as the Mail core
    /// loads them: each test body runs in an application domain configured by the mail site's web.config
    /// (bin/Debug/mail-site), on a database made afresh for the test with the site's sample data; the
    /// saved-search controls through the web host serving that site.
    /// </summary>
    public class MailSourcesTests
    {
        private static readonly Guid SavedSearches = new Guid("{41CE7091-A10A-46F6-B6F0-049E52480DFD}");
        private static readonly Guid Sample = new Guid("{F05111FB-D850-4EC8-ACB0-5E1A66DC81C8}");
        private static readonly Guid CommunityUsers = new Guid("{07A3CA4C-EA15-444F-9569-C8B9916E31A2}");
        private static readonly string Root = Path.GetFullPath(Path.Combine(DeploymentCenter.Folder, "../.."));
        private static readonly string SiteFolder = Path.Combine(DeploymentCenter.Folder, "mail-site");
        private static readonly Lazy<string> SiteConfig = new Lazy<string>(WriteSiteConfig);

        // 012: the mailing lists newest first, a list's recipients, one unsubscribed.
        [Fact]
        public void SampleSourceListsMailingListsAndTheirRecipients()
        {
            InMailSite(() =>
            {
                IRecipientSource source = RecipientSourceHandler.Instance.GetSource(Sample);
                int total;
                RecipientContainerCollection lists = source.GetRecipientContainers(null, 1, 10, out total,
                    new RecipientContainerSortOrder(RecipientContainerSortField.Date, SortingDirection.Reverse));
                Assert.Equal("Offers:1, Newsletter:2", NamesAndCounts(lists));
                Assert.Equal(2, total);

                RecipientCollection recipients = source.GetRecipients(lists[1]);
                Assert.Equal("dora@example.org -, erik@example.org -", Addresses(recipients));
                source.UnsubscribeRecipient(recipients[0], true);
                Assert.True(source.GetRecipient(recipients[0].ID).IsUnsubscribed);
            });
        }

        // 012: sorting on two fields, by name, paging, and the answers for what it does not have.
        [Fact]
        public void SampleSourceSortsPagesAndAnswersForWhatItHasNot()
        {
            InMailSite(() =>
            {
                IRecipientSource source = RecipientSourceHandler.Instance.GetSource(Sample);
                int total;
                Assert.Equal("Offers:1, Newsletter:2", NamesAndCounts(source.GetRecipientContainers(null, 1, 10, out total,
                    new RecipientContainerSortOrder(RecipientContainerSortField.Count, SortingDirection.Forward),
                    new RecipientContainerSortOrder(RecipientContainerSortField.Name, SortingDirection.Forward))));
                Assert.Equal("Newsletter:2, Offers:1", NamesAndCounts(source.GetRecipientContainers(null, 1, 10, out total,
                    new RecipientContainerSortOrder(RecipientContainerSortField.Name, SortingDirection.Forward))));
                Assert.Equal("Offers:1", NamesAndCounts(source.GetRecipientContainers(null, 2, 1, out total,
                    new RecipientContainerSortOrder(RecipientContainerSortField.Name, SortingDirection.Forward))));
                Assert.Equal(2, total);

                Assert.Equal(0, source.GetRecipientContainers(Site("North"), 1, 10, out total).Count);
                Assert.Equal(0, total);
                Assert.Null(source.GetRecipientContainer(Guid.NewGuid()));
                Assert.Null(source.GetRecipient(Guid.NewGuid()));
                Assert.Throws<Exception>(() => source.AddBouncedAddress(null, "dora@example.org"));
            });
        }

        // 029: the list of all users and one list a site, each with the subscribed users of its site.
        [Fact]
        public void CommunitySourceListsTheSubscribedUsersOfEachSite()
        {
            InMailSite(() =>
            {
                IRecipientSource source = RecipientSourceHandler.Instance.GetSource(CommunityUsers);
                int total;
                RecipientContainerCollection all = source.GetRecipientContainers(null, 1, 10, out total);
                RecipientContainerCollection north = source.GetRecipientContainers(Site("North"), 1, 10, out total);
                Assert.Equal("All users:2", NamesAndCounts(all));
                Assert.Equal("All users on North:1", NamesAndCounts(north));
                Assert.Equal("anna@example.org -, bert@example.org -", Addresses(source.GetRecipients(all[0])));
                Assert.Equal("anna@example.org -", Addresses(source.GetRecipients(north[0])));
            });
        }

        // 029: an unsubscribed user leaves the lists; lists follow sites added and removed; a site gone
        // from under its list leaves the lists after it in place; an unknown list.
        [Fact]
        public void CommunitySourceFollowsSubscriptionsAndSites()
        {
            InMailSite(() =>
            {
                IRecipientSource source = RecipientSourceHandler.Instance.GetSource(CommunityUsers);
                int total;
                RecipientContainer all = source.GetRecipientContainers(null, 1, 10, out total)[0];
                Recipient anna = source.GetRecipients(all)[0];
                source.UnsubscribeRecipient(anna, true);
                Assert.Equal("bert@example.org -", Addresses(source.GetRecipients(all)));
                Assert.True(source.GetRecipient(anna.ID).IsUnsubscribed);

                ISite east = SiteHandler.Instance.AddSite("East");
                Assert.Equal("All users on East:0", NamesAndCounts(source.GetRecipientContainers(east, 1, 10, out total)));
                Execute("DELETE FROM tblLormeVexServerCommonSite WHERE strName = 'North'");
                Assert.Equal("All users on South:1", NamesAndCounts(source.GetRecipientContainers(Site("South"), 1, 10, out total)));
                SiteHandler.Instance.RemoveSite(east);
                Assert.Equal(0, source.GetRecipientContainers(east, 1, 10, out total).Count);
                Assert.Null(source.GetRecipientContainer(Guid.NewGuid()));
            });
        }

        // 011: the member and the club search pages save their searches through the Mail controls; the
        // store lists them, club lists first, with their recipients (a club's full members only).
        [Fact]
        public void SearchesSavedFromTheSearchPagesAreListedWithTheirRecipients()
        {
            FreshDatabase();
            using (MailSite site = MailSite.Start())
            {
                site.LogIn("admin");
                Assert.Contains("The recipient list is saved.", site.SaveSearch("UserSearch.aspx", "textBoxValue=Oslo", "Oslo members", 0));
                Assert.Contains("The recipient list is saved.", site.SaveSearch("ClubSearch.aspx", "textBoxName=Chess", "Chess players", 1));
                Assert.Contains("already a list with the name", site.SaveSearch("ClubSearch.aspx", "textBoxName=Chess", "Chess players", 0));
            }
            InMailSite(() =>
            {
                IRecipientSource store = RecipientSourceHandler.Instance.GetSource(SavedSearches);
                int total;
                RecipientContainerCollection lists = store.GetRecipientContainers(null, 1, 10, out total,
                    new RecipientContainerSortOrder(RecipientContainerSortField.Name, SortingDirection.Ascending));
                Assert.Equal("[Club] - Chess players:2, [User] - Oslo members:2", NamesAndCounts(lists));
                Assert.Equal("anna@example.org -, carl@example.org -", Addresses(store.GetRecipients(lists[0])));
                Assert.Equal("anna@example.org -, bert@example.org -", Addresses(store.GetRecipients(lists[1])));
            }, false);
        }

        // 011: a dynamic list follows its search and keeps its recipients' unsubscriptions, a static one
        // keeps the users found when it was saved; lists by date, newest first; a list removed; what the
        // store does not do (adding and importing lists its own way).
        [Fact]
        public void SavedSearchListsFollowTheirKindAndAreRemoved()
        {
            FreshDatabase();
            using (MailSite site = MailSite.Start())
            {
                site.LogIn("admin");
                site.SaveSearch("UserSearch.aspx", "textBoxValue=Oslo", "Oslo then", 1);
                site.SaveSearch("UserSearch.aspx", "textBoxValue=Oslo", "Oslo now", 0);
            }
            InMailSite(() =>
            {
                IRecipientStore store = (IRecipientStore)RecipientSourceHandler.Instance.GetSource(SavedSearches);
                int total;
                RecipientContainerCollection lists = store.GetRecipientContainers(null, 1, 10, out total,
                    new RecipientContainerSortOrder(RecipientContainerSortField.StartTime, SortingDirection.Descending));
                Assert.Equal("[User] - Oslo now:2, [User] - Oslo then:2", NamesAndCounts(lists));

                LormeVexServer.Common.Settings.DefaultSecurity.GetUserByUserName("carl").SetAttributeValue("City", "Oslo");
                store.UnsubscribeRecipient(store.GetRecipients(lists[0])[0], true);
                Assert.Equal("anna@example.org unsubscribed, bert@example.org -, carl@example.org -", Addresses(store.GetRecipients(lists[0])));
                Assert.Equal("anna@example.org -, bert@example.org -", Addresses(store.GetRecipients(lists[1])));
                Assert.Equal(3, lists[0].RecipientCount);

                Assert.Equal(RecipientStoreCapabilities.RecipientRemovable, store.Capabilities);
                Assert.Null(store.AddRecipientContainer(lists[1]));
                store.ImportStream(lists[1], new MemoryStream(Encoding.UTF8.GetBytes("dora@example.org")));
                Assert.Null(store.GetInvalidImportRecordCollection(lists[1]));
                store.RemoveRecipientContainer(lists[1].ID);
                Assert.Null(store.GetRecipientContainer(lists[1].ID));
                Assert.Equal("[User] - Oslo now:3", NamesAndCounts(store.GetRecipientContainers(null, 1, 10, out total)));
            }, false);
        }

        #region Helpers

        private const string ConnectionString = "Host=127.0.0.1;Port=5432;Database=lvmailtest;Username=lvmail;Password=lvmail;Pooling=false";

        private static ISite Site(string name)
        {
            foreach (ISite site in SiteHandler.Instance.GetSiteList())
            {
                if (site.Name == name)
                    return site;
            }
            return null;
        }

        private static string NamesAndCounts(RecipientContainerCollection containers)
        {
            return string.Join(", ", containers.Cast<RecipientContainer>().Select(c => c.Name + ":" + c.RecipientCount));
        }

        private static string Addresses(RecipientCollection recipients)
        {
            return string.Join(", ", recipients.Cast<Recipient>().Select(r => r.Address + (r.IsUnsubscribed ? " unsubscribed" : " -")));
        }

        private static void Execute(string sql)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
            {
                connection.Open();
                new NpgsqlCommand(sql, connection).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The test database made afresh by the Mail stand-in's setup script, with the site's sample data.
        /// </summary>
        private static void FreshDatabase()
        {
            SiteDomains.SetUpDatabase(Path.Combine(Root, "stubs/LormeVexServer.Mail/setup-db.sh"), "lvmailtest");
            Execute(File.ReadAllText(Path.Combine(SiteFolder, "App_Data/sample-data.sql")));
        }

        /// <summary>
        /// The mail site's web.config on the test database.
        /// </summary>
        private static string WriteSiteConfig()
        {
            string path = Path.Combine(Scratch.NewFolder(), "web.config");
            File.WriteAllText(path, File.ReadAllText(Path.Combine(SiteFolder, "web.config")).Replace("Database=lvmail;", "Database=lvmailtest;"));
            return path;
        }

        /// <summary>
        /// Runs the body in a new application domain set up by the site's configuration, on a fresh
        /// database unless told otherwise.
        /// </summary>
        private static void InMailSite(CrossAppDomainDelegate body, bool freshDatabase = true)
        {
            if (freshDatabase)
                FreshDatabase();
            SiteDomains.Run("mail-site", SiteConfig.Value, body);
        }

        /// <summary>
        /// The web host serving a copy of the mail site on the test database, and a visitor of it.
        /// </summary>
        private sealed class MailSite : IDisposable
        {
            private readonly CookieContainer m_cookies = new CookieContainer();
            private Process m_process;
            private string m_url;

            internal static MailSite Start()
            {
                string folder = Scratch.NewFolder();
                WebHost.CopyFolder(SiteFolder, folder);
                File.Copy(SiteConfig.Value, Path.Combine(folder, "web.config"), true);
                MailSite site = new MailSite();
                site.m_process = WebHost.StartExe(folder, out site.m_url);
                return site;
            }

            internal void LogIn(string userName)
            {
                Assert.Contains("Logged in as " + userName, Send("Login.aspx", "userName=" + userName + "&password=" + userName));
            }

            /// <summary>
            /// Searches on the page and saves the search under the name, with the save option of that
            /// index (0 dynamic, 1 static), for all sites; gives the page that answers.
            /// </summary>
            internal string SaveSearch(string page, string search, string name, int option)
            {
                string form = Send(page, null);
                List<string> fields = new List<string>();
                foreach (Match hidden in Regex.Matches(form, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                {
                    fields.Add(hidden.Groups[1].Value + "=" + Uri.EscapeDataString(WebUtility.HtmlDecode(hidden.Groups[2].Value)));
                }
                string saveOption = Regex.Matches(form, "name=\"saveSearch\\$radioListSearchSaveOptions\" value=\"([^\"]*)\"")[option].Groups[1].Value;
                string saveButton = Regex.Match(form, "name=\"saveSearch\\$buttonSaveList\" value=\"([^\"]*)\"").Groups[1].Value;
                fields.Add(search);
                fields.Add("saveSearch$textBoxSaveName=" + Uri.EscapeDataString(name));
                fields.Add("saveSearch$dropDownSite=-1");
                fields.Add("saveSearch$radioListSearchSaveOptions=" + Uri.EscapeDataString(WebUtility.HtmlDecode(saveOption)));
                fields.Add("saveSearch$buttonSaveList=" + Uri.EscapeDataString(WebUtility.HtmlDecode(saveButton)));
                return Send(page, string.Join("&", fields));
            }

            /// <summary>
            /// GETs the page, or POSTs the form fields to it; gives the page, an error page too.
            /// </summary>
            private string Send(string page, string form)
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_url + page);
                request.CookieContainer = m_cookies;
                request.Timeout = 120000;
                return WebHost.Read(WebHost.SendForm(request, form));
            }

            public void Dispose()
            {
                m_process.Kill();
                m_process.WaitForExit();
            }
        }

        #endregion
    }
}
