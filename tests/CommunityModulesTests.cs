/*
 * Runs the Common and Community modules against a real database and, for replication, against
 * separate host processes. Most tests pass a lambda to InSite, which makes sure the database
 * script has run once and then starts the modules in a fresh application domain before the body
 * runs, so each test begins with newly started modules. Tests that need Community features past
 * the licence checks call StartCommunityTrusted first, which also waits for the connection link
 * graph. The farm tests start CommunityHost processes, plus the replication service for files, and
 * talk to them through standard input and output, polling with WaitFor. Users and groups get names
 * from Unique, so they do not clash with rows from earlier tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using LormeVexServer.Common;
using LormeVexServer.Common.Attributes.DataTypes;
using LormeVexServer.Common.Cache;
using LormeVexServer.Common.Exceptions;
using LormeVexServer.Common.Security;
using LormeVexServer.Community;
using LormeVexServer.Community.ConnectionLink;
using LormeVexServer.Community.Contact;
using LormeVexServer.Community.ImageGallery;
using LormeVexServer.Community.Licensing;
using LormeVexServer.Community.Moblog;
using LormeVexServer.Community.Moblog.ContentProviders.Unwire;
using LormeVexServer.Community.MyPage;
using Npgsql;
using Xunit;

namespace LormeVexServer.Tests
{
    /// <summary>
    /// The Common and Community modules (003 security, 005 connection link, 034/030 moblog, 027/031/004
    /// replication) joined to the framework stand-in the way a site joins them: each test body runs in
    /// an application domain configured by CommunityHost.exe.config (the host's configuration) on the
    /// database setup-db.sh makes.
    /// </summary>
    public class CommunityModulesTests
    {
        /// <summary>
        /// Two folders above the deployment folder; SetUpDatabase looks for the setup script under
        /// its stubs folder.
        /// </summary>
        private static readonly string Root = Path.GetFullPath(Path.Combine(DeploymentCenter.Folder, "../.."));
        /// <summary>
        /// Lazy, so the setup script runs once for the whole test class; InSite reads Value before
        /// each body, and the first read runs SetUpDatabase.
        /// </summary>
        private static readonly Lazy<bool> Database = new Lazy<bool>(SetUpDatabase);

        // 003: self-registration, activation, sign-in, current user of a request.
        [Fact]
        public void RegisteredUserIsActivatedAndSignsIn()
        {
            InSite(() =>
            {
                ISecurityHandler security = Settings.DefaultSecurity;
                IUser user = NewUser(security, "anna");
                // The user is not stored as a normal user yet; it waits under the returned Guid
                // and can be found by its user name.
                Guid activation = security.AddUserToActivate(user);
                Assert.Equal(user.UserName, security.GetUserToActivateByUserName(user.UserName).UserName);

                // Activation uses up the Guid: afterwards the pending entry is gone and the new
                // user is the latest activated one.
                IUser activated = security.ActivateUser(activation);
                Assert.Null(security.GetUserToActivate(activation));
                Assert.Equal(activated.ID, security.GetLatestActivatedUsers(1)[0].ID);

                IUser signedIn;
                // A wrong password gives false; the out user is only compared after the right one.
                Assert.False(security.AuthenticateUser(user.UserName, "wrong", out signedIn));
                Assert.True(security.AuthenticateUser(user.UserName, "secret", out signedIn));
                Assert.Equal(activated.ID, signedIn.ID);

                // CurrentUser is resolved from the current request's principal, so the test sets
                // up a bare request to localhost and names the user in a GenericPrincipal with no
                // roles.
                HttpContext.Current = NewRequest();
                HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(user.UserName), new string[0]);
                Assert.Equal(activated.ID, security.CurrentUser.ID);
            });
        }

        // 003: users and groups with their links, cached lookups, prefix search, update and removal.
        [Fact]
        public void UsersAndGroupsAreLinkedFoundUpdatedAndRemoved()
        {
            InSite(() =>
            {
                ISecurityHandler security = Settings.DefaultSecurity;
                IGroup editors = security.NewGroup;
                editors.Name = Unique("editors");
                editors = security.AddGroup(editors);
                IGroup juniors = security.NewGroup;
                juniors.Name = Unique("juniors");
                // The parent link is set before AddGroup, so juniors is stored as a child of
                // editors.
                juniors.ParentGroups.Add(editors);
                juniors = security.AddGroup(juniors);
                IUser user = NewUser(security, "bert");
                user.Groups.Add(juniors);
                user = security.AddUser(user);

                Assert.Equal(juniors.ID, security.GetChildGroups(editors)[0].ID);
                Assert.Equal(user.ID, security.GetGroupUsers(juniors)[0].ID);
                Assert.Equal(juniors.ID, security.GetUserGroups(user)[0].ID);
                // The user name is "bert" plus eight random characters, so its first eight
                // characters, such as "bert3f2a", carry part of the random suffix and point at
                // this test's user.
                Assert.Equal(user.ID, security.FindUsers(user.UserName.Substring(0, 8))[0].ID);
                // "editors" plus eight random characters is fifteen long; the first ten keep three
                // of the random characters.
                Assert.Equal(editors.ID, security.FindGroups(editors.Name.Substring(0, 10))[0].ID);

                string changedPassword = null;
                // The handler records the new password the event reports, to show UpdateUser
                // raises it when the password changes.
                security.ChangedUserPassword += delegate(ISecurityHandler sender, IChangeUserPasswordEventArgs args) { changedPassword = args.NewPassword; };
                user.Alias = Unique("bertie");
                user.Password = "secret2";
                security.UpdateUser(user);
                Assert.Equal("secret2", changedPassword);
                Assert.Equal(user.ID, security.GetUsersByAlias(user.Alias)[0].ID);
                IUser signedIn;
                Assert.True(security.AuthenticateUser(user.UserName, "secret2", out signedIn));

                // Removal marks the user: GetUser still finds it, with Removed set, but it can no
                // longer sign in.
                security.RemoveUser(user);
                Assert.False(security.AuthenticateUser(user.UserName, "secret2", out signedIn));
                Assert.True(security.GetUser(user.ID).Removed);
                // Removing juniors also drops it from the children of editors and from lookup by
                // name.
                security.RemoveGroup(juniors);
                Assert.Null(security.GetGroupByName(juniors.Name));
                Assert.Empty(security.GetChildGroups(editors));
            });
        }

        // 003: a right granted is seen through the cached lists, and gone once removed.
        [Fact]
        public void AdministrativeAccessRightIsRemoved()
        {
            InSite(() =>
            {
                ISecurityHandler security = Settings.DefaultSecurity;
                IUser user = security.AddUser(NewUser(security, "carl"));
                // The right is written straight into the table, outside the security handler, and
                // then read back through the user's total rights.
                GrantSystemSettings(user.ID);
                Assert.True(user.TotalAdministrativeAccessRights.SystemSettings.Read);
                // The same user object reports the right as gone right after removal, so the read
                // does not keep the earlier answer.
                security.RemoveUserAdministrativeAccessRights(SecurityHandler.SystemSettingsSection, user);
                Assert.False(user.TotalAdministrativeAccessRights.SystemSettings.Read);
            });
        }

        // 003: a missing field, a duplicate user or group name and a group cycle get the code's errors.
        [Fact]
        public void InvalidUsersAndGroupsAreRefused()
        {
            InSite(() =>
            {
                ISecurityHandler security = Settings.DefaultSecurity;
                IUser nameless = NewUser(security, "dora");
                nameless.GivenName = null;
                // A null GivenName is refused with an ArgumentNullException naming the field.
                Assert.Contains("GivenName can not be null for a user", Assert.Throws<ArgumentNullException>(() => security.AddUser(nameless)).Message);

                IUser dora = security.AddUser(NewUser(security, "dora"));
                IUser twin = NewUser(security, "x");
                // The twin's name differs from dora's only in case and is still refused as a
                // duplicate.
                twin.UserName = dora.UserName.ToUpperInvariant();
                Assert.Contains("A user with that name already exists", Assert.Throws<ArgumentException>(() => security.AddUser(twin)).Message);

                IGroup parent = security.NewGroup;
                parent.Name = Unique("parent");
                parent = security.AddGroup(parent);
                IGroup same = security.NewGroup;
                same.Name = parent.Name;
                Assert.Contains("There is already a group with the name", Assert.Throws<ArgumentException>(() => security.AddGroup(same)).Message);

                IGroup child = security.NewGroup;
                child.Name = Unique("child");
                child.ParentGroups.Add(parent);
                child = security.AddGroup(child);
                // parent is made a child of child, a cycle parent, child, parent; UpdateGroup
                // refuses it, and GetParentGroups shows nothing of it was stored.
                parent.ParentGroups.Add(child);
                Assert.Contains("infinite iteration", Assert.Throws<FrameworkException>(() => security.UpdateGroup(parent)).Message);
                Assert.Empty(security.GetParentGroups(parent));
            });
        }

        // 003: users and groups as attribute values, through the data type provider the site configures.
        [Fact]
        public void UsersAndGroupsAreAttributeValues()
        {
            InSite(() =>
            {
                ISecurityHandler security = Settings.DefaultSecurity;
                IUser user = security.AddUser(NewUser(security, "emil"));
                IGroup group = security.NewGroup;
                group.Name = Unique("group");
                group = security.AddGroup(group);

                // GetDataType takes the value type and a list of IDs; Values then holds the loaded
                // user or group for each ID.
                IAttributeDataType users = AttributeDataTypeHandler.GetDataType(typeof(IUser), new List<object> { user.ID });
                IAttributeDataType groups = AttributeDataTypeHandler.GetDataType(typeof(IGroup), new List<object> { group.ID });
                Assert.Equal(user.UserName, ((IUser)users.Values[0]).UserName);
                Assert.Equal(group.Name, ((IGroup)groups.Values[0]).Name);
            });
        }

        // 005: two users with a friend between them get the path through that friend.
        [Fact]
        public void ShortestPathGoesThroughTheFriend()
        {
            InSite(() =>
            {
                IUser[] users = Friends(3);
                StartCommunityTrusted();
                // Friends(3) links friend0 to friend1 to friend2; the path from users[0] to
                // users[2] lists the target first, so with IDs 10, 11 and 12 Ids gives "12 11 10".
                Assert.Equal(Ids(users[2], users[1], users[0]), Ids(ConnectionLinkHandler.GetShortestPath(users[0], users[2])));
            });
        }

        // 005: a cached path asked the other way round, and a relation to a user who had none yet.
        [Fact]
        public void ShortestPathIsReversedAndFollowsNewRelations()
        {
            InSite(() =>
            {
                IUser[] users = Friends(3);
                IUser newcomer = Settings.DefaultSecurity.AddUser(NewUser(Settings.DefaultSecurity, "fred"));
                // The newcomer is added before the graph is built and has no relations at that
                // time.
                StartCommunityTrusted();
                Assert.Equal(Ids(users[2], users[1], users[0]), Ids(ConnectionLinkHandler.GetShortestPath(users[0], users[2])));
                // Asked the other way round, the same three users come back in reverse order,
                // still target first.
                Assert.Equal(Ids(users[0], users[1], users[2]), Ids(ConnectionLinkHandler.GetShortestPath(users[2], users[0])));

                // The relation is added after the graph is built, from the newcomer's container to
                // users[2].
                ContactHandler.AddContactRelation(new ContactRelation(ContactHandler.GetContactContainer(newcomer), users[2], ContactType.Friend));
                // The path to the newcomer is now direct, and from the newcomer to users[0] it
                // runs through users[2] and users[1].
                Assert.Equal(Ids(newcomer, users[2]), Ids(ConnectionLinkHandler.GetShortestPath(users[2], newcomer)));
                Assert.Equal(Ids(users[0], users[1], users[2], newcomer), Ids(ConnectionLinkHandler.GetShortestPath(newcomer, users[0])));
            });
        }

        // 005, 034: without a licence the graph is not built and Moblog refuses its data.
        [Fact]
        public void UnlicensedModulesRefuse()
        {
            InSite(() =>
            {
                IUser[] users = Friends(2);
                // Reading Modules starts the Community system without trusted mode, so the licence
                // checks apply.
                Assert.NotEmpty(CommunitySystem.CurrentContext.Modules);
                // Waits half a second before asking for a path, so the empty result is checked
                // after the module has had time to start.
                Thread.Sleep(500);
                Assert.Empty(ConnectionLinkHandler.GetShortestPath(users[0], users[1]));
                Assert.Throws<System.ComponentModel.LicenseException>(() => MoblogHandler.GetDestinationFilters(typeof(MmsDestinationFilter)));
            });
        }

        // 030 feeding 034: an MMS pulled from the gateway lands in the sender's MyPage gallery.
        [Fact]
        public void MmsFromTheGatewayLandsInTheSendersGallery()
        {
            InSite(() =>
            {
                StartCommunityTrusted();
                IUser sender = Settings.DefaultSecurity.AddUser(NewUser(Settings.DefaultSecurity, "gina"));
                // A number unique to the sender: for user ID 5 it is "46700000005"; the pull XML
                // carries it, and the stored sender's MsIsdn must equal it.
                string msisdn = "46" + (sender.ID + 700000000);
                sender.SetAttributeValue("MsIsdn", msisdn);
                string shortCode = Unique("sc");
                // A filter on the unique short code with media code "PIC"; the pull below uses
                // "pic".
                MoblogHandler.AddDestinationFilter(new MmsDestinationFilter(shortCode, "PIC", MmsContentDestination.MyPage, MmsContentDestination.Ignore, MmsContentDestination.Ignore));

                byte[] photo = new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
                Mms received;
                using (ContentServer content = new ContentServer(photo, "PIC On the beach"))
                {
                    UnwireContentProvider provider = (UnwireContentProvider)Array.Find(MoblogModule.Instance.ContentProviders, p => p is UnwireContentProvider);
                    // The gateway's content URLs point at the local ContentServer, so the provider
                    // fetches the parts from it while the using block keeps it open.
                    received = provider.OnMessageReceived(PullXml(msisdn, shortCode, "pic", content.Url));
                }

                // The photo and the caption without its "PIC " prefix end up as one image in the
                // sender's MyPage gallery.
                Image[] images = ImageGalleryHandler.GetImages(MyPageHandler.GetMyPage(sender).ImageGallery);
                Assert.Single(images);
                Assert.Equal(photo, images[0].Data);
                Assert.Equal("On the beach", images[0].Description);

                IMessage stored = MoblogHandler.GetMessage(received.ID);
                Assert.Equal(msisdn, stored.Sender.MsIsdn);
                Assert.Equal("Telco", stored.Sender.Operator);
                Assert.Empty(stored.Recipients);
                MmsContentCollection parts = ((Mms)stored).Content;
                // The stored message keeps the text and the image part, and the image part refers
                // to the gallery image just created; the audio named in the pull is not among
                // them.
                Assert.Equal(2, parts.Count);
                Assert.Equal("PIC On the beach", ((MmsTextContent)parts[0]).Text);
                Assert.Equal(images[0].ID, ((MmsImageContent)parts[1]).Image.ID);
            });
        }

        // 034: filters are stored and read back, matched without regard to case, changed only on a
        // clone, and a message no filter matches is refused.
        [Fact]
        public void DestinationFiltersAreStoredMatchedAndRequired()
        {
            InSite(() =>
            {
                StartCommunityTrusted();
                string shortCode = Unique("sc");
                ImageGallery gallery = ImageGalleryHandler.AddImageGallery(new ImageGallery("selected"));
                IMessageDestinationFilter added = MoblogHandler.AddDestinationFilter(new MmsDestinationFilter(shortCode, "VID", null,
                    MmsContentDestination.Selected, gallery, MmsContentDestination.Ignore, null, MmsContentDestination.MyPage, null));
                MmsDestinationFilter filter = (MmsDestinationFilter)MoblogHandler.GetDestinationFilter(added.ID);
                Assert.Equal(gallery.ID, filter.ImageGallery.ID);
                Assert.Equal(MmsContentDestination.MyPage, filter.VideoDestination);

                // The message's short code is upper-cased and its media code is "vid" against the
                // filter's "VID", yet MatchFilter still returns the filter.
                Mms message = new Mms(shortCode.ToUpperInvariant(), "vid", null, new MessageRecipient("4611", "Telco"), new MmsContentCollection());
                Assert.Equal(added.ID, MoblogHandler.MatchFilter(message).ID);

                // The filter read back from the handler cannot be updated directly; the change has
                // to go through a clone.
                Assert.Throws<InvalidOperationException>(() => MoblogHandler.UpdateDestinationFilter(filter));
                MmsDestinationFilter clone = (MmsDestinationFilter)filter.Clone();
                clone.MediaCode = "MOV";
                MoblogHandler.UpdateDestinationFilter(clone);
                Assert.Equal("MOV", MoblogHandler.GetDestinationFilter(added.ID).MediaCode);
                // Once the media code is "MOV", the "vid" message matches no filter and
                // MatchFilter gives null.
                Assert.Null(MoblogHandler.MatchFilter(message));

                UnwireContentProvider provider = (UnwireContentProvider)Array.Find(MoblogModule.Instance.ContentProviders, p => p is UnwireContentProvider);
                // The provider refuses the unmatched message with a FrameworkException instead of
                // storing it.
                Assert.Contains("No matching filter", Assert.Throws<FrameworkException>(() => provider.OnMessageReceived(message)).Message);
            });
        }

        // 027 with 031: a cache removal in one server of the farm reaches the other.
        [Fact]
        public void CacheRemovalReachesTheOtherServer()
        {
            using (Farm farm = new Farm(false))
            {
                // A removal written to A's standard input has to show up as a matching "removed"
                // line in B's output within WaitFor's 20 seconds; then the same goes from B to A.
                farm.A.StandardInput.WriteLine("remove LormeVexServer.Common.Security|User|42");
                Assert.True(farm.B.WaitForLine("removed LormeVexServer.Common.Security|User|42"));
                farm.B.StandardInput.WriteLine("remove moblog|Message|7");
                Assert.True(farm.A.WaitForLine("removed moblog|Message|7"));
            }
        }

        // 027 with 031 and 004: a file written in one server's section reaches the other's through the
        // replication service, and is not sent back.
        [Fact]
        public void FileReachesTheOtherServer()
        {
            using (Farm farm = new Farm(true))
            {
                File.WriteAllText(Path.Combine(farm.SectionA, "note.txt"), "first");
                Directory.CreateDirectory(Path.Combine(farm.SectionA, "sub"));
                File.WriteAllText(Path.Combine(farm.SectionA, "sub", "deep.txt"), "deep");
                // The nested file is checked first; both must arrive in B's section within 20
                // seconds each.
                Assert.True(WaitFor(() => ReadOrNull(Path.Combine(farm.SectionB, "sub", "deep.txt")) == "deep"));
                Assert.True(WaitFor(() => ReadOrNull(Path.Combine(farm.SectionB, "note.txt")) == "first"));
                // Gives any copy coming back from B three seconds to reach A before A's file is
                // read again.
                Thread.Sleep(3000);
                Assert.Equal("first", ReadOrNull(Path.Combine(farm.SectionA, "note.txt")));
            }
        }

        #region Helpers

        private static string Unique(string name)
        {
            // Appends the first eight hex digits of a new GUID: "bert" becomes, say,
            // "bert3f2a9c1d".
            return name + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// Fills a new user object with every field the tests rely on, including the password
        /// "secret"; nothing is stored until the caller adds or activates it.
        /// </summary>
        private static IUser NewUser(ISecurityHandler security, string name)
        {
            IUser user = security.NewUser;
            user.UserName = Unique(name);
            user.GivenName = name;
            user.SurName = "Test";
            // E-mail and alias are built from the unique user name, so they are unique as well.
            user.EMail = user.UserName + "@example.org";
            user.Alias = user.UserName;
            user.Culture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
            user.BirthDate = new DateTime(1980, 5, 17);
            user.Password = "secret";
            return user;
        }

        private static HttpContext NewRequest()
        {
            return new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
        }

        private static void GrantSystemSettings(int userId)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(LormeVexServer.Common.Data.DatabaseHandler.ConnectionString))
            {
                connection.Open();
                // Section 1 is the one the test then reads back as SystemSettings; the ID goes in
                // as a parameter.
                NpgsqlCommand command = new NpgsqlCommand("INSERT INTO tblLormeVexServerCommonAdministrativeAccessRightUser (intSectionID, intUserID) VALUES (1, @id)", connection);
                command.Parameters.AddWithValue("id", userId);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>Users in a row, each a friend of the next.</summary>
        private static IUser[] Friends(int count)
        {
            // Each user after the first is added as a Friend to the previous user's contact
            // container, so count 3 gives the chain friend0, friend1, friend2.
            IUser[] users = new IUser[count];
            for (int i = 0; i < count; i++)
            {
                users[i] = Settings.DefaultSecurity.AddUser(NewUser(Settings.DefaultSecurity, "friend" + i));
                if (i > 0)
                    ContactHandler.AddContactRelation(new ContactRelation(ContactHandler.GetContactContainer(users[i - 1]), users[i], ContactType.Friend));
            }
            return users;
        }

        /// <summary>
        /// Starts the Community system as trusted code, so the licence checks do not apply, and waits
        /// until the connection link graph is built (on its own thread), so that the unload of the
        /// site's domain does not abort that thread.
        /// </summary>
        private static void StartCommunityTrusted()
        {
            // Trusted mode begins before the first read of Modules, so the Community modules start
            // without the licence checks.
            LicenseProvider.BeginTrustedMode();
            Assert.NotEmpty(CommunitySystem.CurrentContext.Modules);
            // The graph property is not public, so it is read through reflection.
            PropertyInfo graph = typeof(ConnectionLinkModule).GetProperty("ConnectionLinkGraph", BindingFlags.Instance | BindingFlags.NonPublic);
            // The graph counts as ready only when no build is running and the property is not
            // null; after 20 seconds the assertion fails.
            Assert.True(WaitFor(() => !ConnectionLinkModule.Instance.IsBuildingGraph && graph.GetValue(ConnectionLinkModule.Instance, null) != null));
        }

        private static string Ids(params IUser[] users)
        {
            // Joins the IDs with single spaces, so users 12, 11 and 10 give "12 11 10"; comparing
            // strings shows order and content in one assertion.
            return string.Join(" ", Array.ConvertAll(users, u => u.ID.ToString()));
        }

        /// <summary>
        /// Copies the collection into an array so paths from ConnectionLinkHandler can be compared
        /// with the params overload.
        /// </summary>
        private static string Ids(UserCollection users)
        {
            List<IUser> list = new List<IUser>();
            foreach (IUser user in users)
                list.Add(user);
            return Ids(list.ToArray());
        }

        private static XmlDataDocument PullXml(string msisdn, string shortCode, string mediaCode, string url)
        {
#pragma warning disable 618
            // XmlDataDocument is obsolete, so the compiler's obsolete warning 618 is turned off
            // around it.
            XmlDataDocument document = new XmlDataDocument();
#pragma warning restore 618
            // In the pull XML, each item of the presentation names a content entry by its name
            // attribute; each entry's text is the content server URL plus photo, caption or tune.
            document.LoadXml("<pull><msisdn>" + msisdn + "</msisdn><operator>Telco</operator><shortcode>" + shortCode + "</shortcode>"
                + "<mediacode>" + mediaCode + "</mediacode><message><presentation><smil><body><par><img src=\"photo.png\"/>"
                + "<text src=\"caption%2Etxt\"/><audio src=\"tune.amr\"/></par></body></smil></presentation><content>"
                + "<image name=\"photo.png\">" + url + "photo</image><text name=\"caption%2Etxt\">" + url + "caption</text>"
                + "<sound name=\"tune.amr\">" + url + "tune</sound></content></message></pull>");
            return document;
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Polls every 100 ms until the condition holds, returning true at once; once more than
            // 20 seconds have passed it returns false.
            DateTime until = DateTime.UtcNow.AddSeconds(20);
            while (!condition())
            {
                if (DateTime.UtcNow > until)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }

        private static string ReadOrNull(string path)
        {
            // A missing file or folder, or one still in use, throws an IOException and yields
            // null, so WaitFor keeps polling instead of failing.
            try
            {
                return File.ReadAllText(path);
            }
            catch (IOException)
            {
                return null;
            }
        }

        private static bool SetUpDatabase()
        {
            SiteDomains.SetUpDatabase(Path.Combine(Root, "stubs/LormeVexServer.Common/setup-db.sh"), "");
            return true;
        }

        /// <summary>
        /// Runs the body in a new application domain set up like the site CommunityHost.exe.config
        /// describes, so each test starts the framework afresh.
        /// </summary>
        private static void InSite(CrossAppDomainDelegate body)
        {
            // Reading Value runs the database setup before the first body and later returns the
            // stored result.
            Assert.True(Database.Value);
            // StartModules runs in the new domain before the body, so every body finds the modules
            // already started.
            SiteDomains.Run("site", Path.Combine(DeploymentCenter.Folder, "CommunityHost.exe.config"), body, StartModules);
        }

        /// <summary>
        /// Starts the framework's modules in the site's domain before the body runs.
        /// </summary>
        internal static void StartModules()
        {
            int modules = Settings.ModuleContext.Modules.Length;
        }

        /// <summary>
        /// Serves the parts of an MMS on loopback, as the gateway does: /photo, /caption, /tune.
        /// </summary>
        private class ContentServer : IDisposable
        {
            /// <summary>
            /// Listens on loopback at a port from WebHost.FreePort, and a background thread answers
            /// each request by path: "photo" gets the photo bytes, "caption" the caption in
            /// ISO-8859-1, and any other path two fixed bytes.
            /// </summary>
            private readonly HttpListener m_listener = new HttpListener();
            internal readonly string Url;

            internal ContentServer(byte[] photo, string caption)
            {
                Url = "http://127.0.0.1:" + WebHost.FreePort() + "/";
                m_listener.Prefixes.Add(Url);
                m_listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            // GetContext blocks for the next request; once Dispose closes the
                            // listener it throws, and the empty catch ends the thread.
                            HttpListenerContext context = m_listener.GetContext();
                            string name = context.Request.Url.AbsolutePath.Trim('/');
                            // The trimmed path chooses the body; "/tune" falls to the last case.
                            byte[] body = name == "photo" ? photo : name == "caption" ? Encoding.GetEncoding("ISO-8859-1").GetBytes(caption) : new byte[] { 1, 2 };
                            context.Response.OutputStream.Write(body, 0, body.Length);
                            context.Response.Close();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                // Closing the listener stops new requests and makes the serving thread leave its
                // loop.
                m_listener.Close();
            }
        }

        /// <summary>
        /// Two servers of a farm (CommunityHost processes with the replication module) and, for files,
        /// the replication service, on loopback.
        /// </summary>
        private class Farm : IDisposable
        {
            /// <summary>
            /// Each farm gets its own scratch folder holding the two configs and the two replicated
            /// sections.
            /// </summary>
            private readonly string m_folder = Scratch.NewFolder();
            private readonly List<HostProcess> m_processes = new List<HostProcess>();
            internal readonly HostProcess A;
            internal readonly HostProcess B;
            internal readonly string SectionA;
            internal readonly string SectionB;

            internal Farm(bool files)
            {
                // Each server listens on its own port and has the other's as alternate port;
                // without files the service port stays 0.
                int port1 = WebHost.FreePort(), port2 = WebHost.FreePort(), servicePort = files ? WebHost.FreePort() : 0;
                if (files)
                {
                    // The service must report that it is listening on its port before the servers,
                    // which are given its address, start.
                    HostProcess service = Start("ReplicationService.exe", servicePort.ToString());
                    Assert.True(service.WaitForLine("listening on " + servicePort));
                }
                SectionA = Path.Combine(m_folder, "a");
                SectionB = Path.Combine(m_folder, "b");
                A = Start("CommunityHost.exe", Config("web-a", port1, port2, servicePort, SectionA));
                // A has to report its one module started before B is launched.
                Assert.True(A.WaitForLine("started 1 modules"));
                B = Start("CommunityHost.exe", Config("web-b", port2, port1, servicePort, SectionB));
                Assert.True(B.WaitForLine("started 1 modules"));
                Thread.Sleep(1500);
            }

            private string Config(string server, int port, int alternatePort, int servicePort, string section)
            {
                Directory.CreateDirectory(section);
                string path = Path.Combine(m_folder, server + ".config");
                // Writes a config whose only module is the replication module, with the
                // subscriber's name, ports, loopback broadcast and service address, and a
                // replicationSections entry mapping "files" to this server's section folder.
                File.WriteAllText(path, "<configuration><configSections>"
                    + "<section name=\"lormeVexServerCommon\" type=\"LormeVexServer.Common.Configuration.LormeVexServerCommonSection, LormeVexServer.Common\" />"
                    + "<section name=\"replicationSections\" type=\"System.Configuration.DictionarySectionHandler, System\" /></configSections>"
                    + "<lormeVexServerCommon><modules><add type=\"LormeVexServer.Common.Replication.ReplicationModule, LormeVexServer.Common.Replication\" /></modules>"
                    + "<replication><subscriber serverName=\"" + server + "\" siteName=\"site\" port=\"" + port + "\" alternatePort=\"" + alternatePort
                    + "\" broadcastAddress=\"127.0.0.1\" serviceAddress=\"" + (servicePort > 0 ? "127.0.0.1" : "") + "\" servicePort=\"" + servicePort + "\" />"
                    + "</replication></lormeVexServerCommon>"
                    + "<replicationSections><add key=\"files\" value=\"" + section + "\" /></replicationSections></configuration>");
                return path;
            }

            private HostProcess Start(string exe, string argument)
            {
                HostProcess process = new HostProcess(exe, argument);
                // Every started process is kept in the list so Dispose can stop it.
                m_processes.Add(process);
                return process;
            }

            public void Dispose()
            {
                foreach (HostProcess process in m_processes)
                    process.Dispose();
            }
        }

        private class HostProcess : IDisposable
        {
            private readonly Process m_process;
            private readonly List<string> m_lines = new List<string>();

            internal HostProcess(string exe, string argument)
            {
                // Runs the executable under mono in the deployment folder, with the argument in
                // quotes so a path with spaces stays one argument.
                ProcessStartInfo start = new ProcessStartInfo("mono", exe + " \"" + argument + "\"");
                start.WorkingDirectory = DeploymentCenter.Folder;
                start.UseShellExecute = false;
                start.RedirectStandardInput = true;
                start.RedirectStandardOutput = true;
                m_process = Process.Start(start);
                // Output lines arrive on another thread, so they are added under a lock that
                // WaitForLine also takes; the null Data that ends the stream is skipped.
                m_process.OutputDataReceived += (sender, e) => { lock (m_lines) { if (e.Data != null) m_lines.Add(e.Data); } };
                m_process.BeginOutputReadLine();
            }

            internal StreamWriter StandardInput
            {
                get { return m_process.StandardInput; }
            }

            internal bool WaitForLine(string line)
            {
                // Matches whole lines exactly, and since every line is kept, one printed before
                // the call still counts.
                return WaitFor(() => { lock (m_lines) { return m_lines.Contains(line); } });
            }

            public void Dispose()
            {
                try
                {
                    // Closing standard input asks the host to end; if it has not exited within
                    // five seconds it is killed.
                    m_process.StandardInput.Close();
                    if (!m_process.WaitForExit(5000))
                        m_process.Kill();
                }
                catch (Exception)
                {
                }
                // Errors while stopping are swallowed so the process object is still released and
                // the farm goes on to its other processes.
                m_process.Dispose();
            }
        }

        #endregion
    }
}
