using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace LormeVexServer.Tests
{
    /// <summary>
    /// The Shell and CMS plug-ins (039, 035, 017, 018, 028) as a browser meets them: requests to the
    /// sample site, served by the web host from a scratch copy, with a feed served on loopback.
    /// </summary>
    public class WebPartsTests : IClassFixture<WebSite>
    {
        /// <summary>
        /// One site serves every test in the class, so tests use fresh GUIDs and new files rather
        /// than relying on order.
        /// </summary>
        private readonly WebSite _site;

        public WebPartsTests(WebSite site)
        {
            _site = site;
        }

        [Fact]
        public void FlickrGadgetListsThePhotosOfTheStoredFeedAndShowsTheAddress()
        {
            // "{0}" takes the action name, and the last segment, a new GUID, is the gadget id.
            // Settings stored by one test therefore never reach another on the shared site.
            string gadget = "/FlickrGadget/{0}/" + Guid.NewGuid();

            Assert.Equal("true", _site.Post(string.Format(gadget, "StoreConfiguration"), null, "RSSUrl=" + _site.FeedUrl + "&GadgetId=" + gadget.Split('/').Last()).Body);

            string index = _site.Get(string.Format(gadget, "Index")).Body;
            Assert.Contains("<img src=\"" + _site.FeedBase + "p1.jpg\" alt=\"Sunset &amp; sea\"", index);
            Assert.DoesNotContain("photo2", index);
            Assert.Contains("value=\"" + _site.FeedUrl + "\"", _site.Get(string.Format(gadget, "Configure")).Body);
        }

        [Fact]
        public void FlickrGadgetShowsTheErrorViewForAnEmptyOrUnreadableFeedAddress()
        {
            // An empty address and one the feed listener answers with 404 must both give the error
            // view.
            foreach (string address in new[] { "", _site.FeedBase + "missing.xml" })
            {
                string gadget = "/FlickrGadget/{0}/" + Guid.NewGuid();
                _site.Post(string.Format(gadget, "StoreConfiguration"), null, "RSSUrl=" + address + "&GadgetId=" + gadget.Split('/').Last());

                Assert.Contains("The feed " + address + " could not be read.", _site.Get(string.Format(gadget, "Index")).Body);
            }
        }

        [Fact]
        public void ShellMenuHoldsTheItemsOfEveryProviderTheUserMaySee()
        {
            string anonymous = _site.Get("/").Body;
            string editor = _site.Get("/", _site.LogIn("editor")).Body;
            string admin = _site.Get("/", _site.LogIn("admin")).Body;

            Assert.Contains("<li id=\"menu-myAppMenuItem\"><span>My App</span><ul><li id=\"menu-lormevexWorld\"><a href=\"http://world.example/\">LormeVex World</a>", anonymous);
            Assert.DoesNotContain("menu-cms", anonymous);
            Assert.Contains("<li id=\"menu-cms\"><span>CMS</span><ul><li id=\"menu-cmsEdit\"><a href=\"/CMS/Edit\">Edit</a></li><li id=\"menu-zensarex\"><a href=\"/Zensarex\">ZensaRex</a></li></ul>", editor);
            Assert.Contains("<li id=\"menu-cmsAdmin\"><a href=\"/CMS/Admin\">Admin</a></li><li id=\"menu-zensarex\">", admin);
            Assert.DoesNotContain("menu-cmsEdit", _site.Get("/", _site.LogIn("visitor")).Body);
        }

        [Fact]
        public void ZensaRexPageRendersInTheShellMasterAndIsNotServedByItsPath()
        {
            string page = _site.Get("/Zensarex", _site.LogIn("editor")).Body;

            Assert.Contains("<ul class=\"shell-menu\">", page);
            Assert.Contains("type=\"application/x-silverlight-2\"", page);
            Assert.Contains("/ZensaRex/ClientBin/ZensaRex.xap", page);
            Assert.Equal(404, _site.Get("/ZensaRex/ZensaRex.aspx").Status);
        }

        [Fact]
        public void QuickLinksStartThePageGuidesWhosePageTypeExistsAndTheGuideShowsItsFields()
        {
            CookieContainer editor = _site.LogIn("editor");
            string links = _site.Get("/", editor).Body;

            Match guide = Regex.Match(links, "<a href=\"([^\"]*)\" title=\"Write a news item\">");
            Assert.True(guide.Success, links);
            Assert.Equal("/LormeVexUI/edit/default.aspx?mode=pageguide&parent=2&type=2&guideName=newsItem&pageGuideStartUrl=%2f", WebUtility.HtmlDecode(guide.Groups[1].Value));
            Assert.DoesNotContain("Announce an event", links);
            Assert.Contains("title=\"Open the edit mode of the CMS\">CMS Edit</a>", links);
            Assert.DoesNotContain("CMS Edit", _site.Get("/").Body);

            string fields = string.Join(",", Regex.Matches(_site.Get(WebUtility.HtmlDecode(guide.Groups[1].Value), editor).Body, "<label>(\\w+)( \\*)?").Cast<Match>().Select(m => m.Groups[1].Value + m.Groups[2].Value.Trim()));
            Assert.Equal("PageName*,MainIntro,MainBody*", fields);
        }

        [Fact]
        public void EditAndAdminTabsShowTheLegacyPagesThroughTheViewEngine()
        {
            Assert.Contains("<h1>Edit mode</h1>", _site.Get("/CMS/Edit", _site.LogIn("editor")).Body);

            string admin = _site.Get("/CMS/Admin", _site.LogIn("admin")).Body;
            Assert.Contains("<h1>Admin mode</h1>", admin);
            // The site must render the date in the same culture as the test process, since
            // ToShortDateString uses the current culture.
            Assert.Contains("<li>LormeVexServer.Shell.CMS, changes since " + DateTime.Now.AddMonths(-1).ToShortDateString() + "</li>", admin);
        }

        [Fact]
        public void EditIsRefusedToVisitorsAndAdminToEditors()
        {
            Assert.Equal(302, _site.Get("/CMS/Edit", _site.LogIn("visitor")).Status);
            Assert.Equal(302, _site.Get("/CMS/Admin", _site.LogIn("editor")).Status);
        }

        [Fact]
        public void FolderPickerListsRootsFavouritesRecentFoldersAndFolderContents()
        {
            CookieContainer editor = _site.LogIn("editor");
            byte[] logo = File.ReadAllBytes(Path.Combine(_site.Folder, "Global/Images/logo.png"));
            // The random name makes this upload the newest change under /Global/Images/. The
            // upload to /PageFiles/77/ must not show among recent folders.
            _site.Upload("/Global/Images/", "-1", "", Guid.NewGuid().ToString("N") + ".png", logo, editor);
            _site.Upload("/PageFiles/77/", "77", "", "logo.png", logo, editor);

            string picker = _site.Get("/CMS/FolderPicker?folderId=5", editor).Body;

            Assert.Contains(">Global Files</a> <small>/Global/</small>", picker);
            Assert.Contains(">Page Files</a> <small>/PageFiles/5/</small>", picker);
            // Searching from the Favourites heading keeps the roots list above from satisfying the
            // match. The same applies to Recently changed.
            Assert.Contains(">Images</a> <small>/Global/Images/</small>", picker.Substring(picker.IndexOf("<h2>Favourites</h2>")));
            string recent = picker.Substring(picker.IndexOf("<h2>Recently changed</h2>"));
            Assert.Contains("<small>/Global/Images/</small>", recent);
            Assert.DoesNotContain("/PageFiles/", recent);

            string list = _site.Get("/CMS/FolderPicker/List?virtualPath=/Global/").Body;
            Assert.Contains("virtualPath=%2FGlobal%2FImages%2F\">Images</a>", list);
            Assert.Contains("readme.txt", list);
            // The header marks the request as XMLHttpRequest. The whole body must then be just the
            // empty-folder paragraph.
            Assert.Equal("<p class=\"folder-empty\">This folder is empty.</p>",
                _site.Get("/CMS/FolderPicker/List?virtualPath=/Global/Nothing/", null, "X-Requested-With: XMLHttpRequest").Body.Trim());
        }

        [Fact]
        public void RssReaderStoresItsSettingsPerUserAndShowsTheFeedItems()
        {
            CookieContainer editor = _site.LogIn("editor");
            string gadget = Guid.NewGuid().ToString();
            // FeedItemsToShow=1 keeps only the first item, which is why "No image" must be absent.
            _site.Post("/CMS/RSSReader/StoreConfiguration", editor, "GadgetId=" + gadget + "&Title=Local&FeedItemsToShow=1&RSSUrl=" + _site.FeedUrl);

            string index = _site.Get("/CMS/RSSReader/Index/" + gadget, editor).Body;
            Assert.Contains("<h3>Local</h3>", index);
            Assert.Contains(">Sunset &amp; sea</a>", index);
            Assert.DoesNotContain("No image", index);
            Assert.Contains("value=\"" + _site.FeedUrl + "\"", _site.Get("/CMS/RSSReader/Configure/" + gadget, editor).Body);
            // Another user's view of the same gadget must not show the editor's address, since
            // settings are stored per user.
            Assert.DoesNotContain(_site.FeedUrl, _site.Get("/CMS/RSSReader/Configure/" + gadget, _site.LogIn("admin")).Body);
        }

        [Fact]
        public void RecentlyChangedPagesListsReadablePagesNewestFirstAndStoresTheSettings()
        {
            CookieContainer editor = _site.LogIn("editor");
            string gadget = Guid.NewGuid().ToString();

            // Anonymous gets every readable page, newest first. currentUserOnly with the editor's
            // cookies drops "Start".
            Assert.Equal(new[] { "Price list", "Summer opening hours", "News", "Start" }, PageNames(_site.Get("/CMS/RecentlyChangedPages/TableData/" + gadget + "?currentUserOnly=false").Body));
            Assert.Equal(new[] { "Price list", "Summer opening hours", "News" }, PageNames(_site.Get("/CMS/RecentlyChangedPages/TableData/" + gadget + "?currentUserOnly=true", editor).Body));

            _site.Post("/CMS/RecentlyChangedPages/SaveSettings/" + gadget, editor, "SmallNumberOfItems=2&LargeNumberOfItems=10&ShowCurrentUserDefault=false");
            // A small number of 2 limits the list to two items. "Staff party" shows here for the
            // editor but is absent from the anonymous list above.
            Assert.Equal(new[] { "Price list", "Staff party" }, PageNames(_site.Get("/CMS/RecentlyChangedPages/ShowGadget/" + gadget, editor).Body));
            Assert.Contains("value=\"2\"", _site.Get("/CMS/RecentlyChangedPages/Configure/" + gadget, editor).Body);

            WebSite.Response rss = _site.Get("/CMS/RecentlyChangedPages/Rss");
            // The charset parameter is cut off before comparing the media type.
            Assert.Equal("application/rss+xml", rss.ContentType.Split(';')[0]);
            Assert.Contains("<title>Sample Site - Recently Changed Pages</title>", rss.Body);
            Assert.Contains("<link>http://127.0.0.1:8090/LormeVexUI/edit/default.aspx?id=5</link>", rss.Body);
            Assert.Contains("<entry><id>5</id><title type=\"text\">Price list</title>", _site.Get("/CMS/RecentlyChangedPages/Atom").Body);
        }

        [Fact]
        public void UploadValidationGivesTheMessageOfEachCase()
        {
            string name = Guid.NewGuid().ToString("N");
            // Each case lists the folder, the file name and the expected JSON. The requests carry
            // no cookies, and the GUID names avoid files left by earlier runs.
            string[][] cases =
            {
                new[] { "/Documents/", name + ".png", "{\"MessageType\":\"Failure\",\"Message\":\"You do not have permission to upload files to this folder.\"}" },
                new[] { "/Nowhere/", name + ".png", "{\"MessageType\":\"Failure\",\"Message\":\"The folder to upload to does not exist.\"}" },
                new[] { "/Global/", "Images", "{\"MessageType\":\"Failure\",\"Message\":\"A folder with the same name as the file already exists.\"}" },
                new[] { "/Global/Images/", "logo.png", "{\"MessageType\":\"SuccessWithReplace\",\"Message\":\"A file with the same name already exists. Do you want to replace it?\"}" },
                new[] { "/Global/", name + ".txt", "{\"MessageType\":\"FileNotImageWarning\",\"Message\":\"The file is not an image.\"}" },
                new[] { "/Global/", name + ".png", "{\"MessageType\":\"Success\",\"Message\":null}" }
            };
            foreach (string[] c in cases)
            {
                Assert.Equal(c[2], _site.Get("/CMS/UploadFile/Upload?targetDirectoryPath=" + c[0] + "&fileName=" + c[1] + "&newPageFolderId=-1").Body);
            }
        }

        [Fact]
        public void UploadIntoANewPageFolderStoresTheResizedFileAndChecksItIn()
        {
            // Next's upper bound is exclusive, so the id is a six-digit number from 100000 to
            // 999998 and names a page folder that should not exist yet.
            string folder = new Random().Next(100000, 999999).ToString();
            byte[] logo = File.ReadAllBytes(Path.Combine(_site.Folder, "Global/Images/logo.png"));

            string done = _site.Upload("/PageFiles/" + folder + "/", folder, "100*100", "logo.png", logo).Body;

            Assert.Contains("<img src=\"/PageFiles/" + folder + "/logo.png\" alt=\"Logo\" />", done);
            byte[] stored = File.ReadAllBytes(Path.Combine(_site.Folder, "PageFiles", folder, "logo.png"));
            // In a PNG, bytes 16 to 19 hold the big-endian image width. A value of 100 shows the
            // "100*100" preset was applied.
            Assert.Equal(100, (stored[16] << 24) | (stored[17] << 16) | (stored[18] << 8) | stored[19]);
            // "" means the query found no row or an empty value, that is, the uploaded file is not
            // left checked out.
            Assert.Equal("", _site.Sql("SELECT checked_out_by FROM cms_file_checkout WHERE virtual_path = '/PageFiles/" + folder + "/logo.png'"));
            Assert.Contains("/PageFiles/" + folder + "/logo.png", _site.Sql("SELECT virtual_path FROM cms_change_log WHERE category = 2 ORDER BY sequence DESC LIMIT 1"));
        }

        [Fact]
        public void UploadRefusesAFileCheckedOutByAnotherUserAndAPostWithoutAFileShowsTheFormAgain()
        {
            string name = Guid.NewGuid().ToString("N") + ".png";
            File.WriteAllText(Path.Combine(_site.Folder, "Global", name), "x");
            // The file is marked as checked out by a different user than the anonymous request
            // below.
            _site.Sql("INSERT INTO cms_file_checkout (virtual_path, checked_out_by) VALUES ('/Global/" + name + "', 'someone')");

            Assert.Contains("The file is checked out by another user.", _site.Get("/CMS/UploadFile/Upload?targetDirectoryPath=/Global/&fileName=" + name + "&newPageFolderId=-1").Body);
            // The post has no file part, so the form is expected back with its presets.
            string form = _site.Post("/CMS/UploadFile/Upload", null, "targetDirectoryPath=/Global/&altText=&imagePresets=&newPageFolderId=-1&replaceFile=false").Body;
            Assert.Contains("<option value=\"100*100\">Thumbnail</option>", form);
            Assert.Contains("type=\"file\"", form);
        }

        [Fact]
        public void BrokenLinksReportShowsTheTranslatedStatusOfLinksOnReadablePages()
        {
            string report = _site.Get("/CMS/BrokenLinks").Body;

            // Carriage returns are stripped so the view's line endings do not matter. The 16
            // spaces between the cells must still match.
            Assert.Contains("<td>http://gone.example/old-news</td>\n                <td>Page not found (404)</td>", report.Replace("\r", ""));
            Assert.Contains("<td>Name could not be resolved</td>", report);
            Assert.DoesNotContain("Staff party", report);
            Assert.DoesNotContain("working.example", report);
            // The timed-out link is only reported to the editor.
            Assert.Contains("<td>Timed out</td>", _site.Get("/CMS/BrokenLinks", _site.LogIn("editor")).Body);
        }

        [Fact]
        public void GadgetHelpersRenderPagerFiltersButtonsAndTables()
        {
            // Page 3 showing comments 11 to 15 of 23 implies five per page: (3-1)*5+1 = 11, and 23
            // comments make ceil(23/5) = 5 pages. The links carry the default status and sort
            // direction even though the query omits them.
            string third = _site.Get("/?page=3").Body;
            Assert.Contains(">Comments 11 to 15 of 23</div>", third);
            Assert.Contains("href=\"/?status=Unchecked&amp;sortDirection=Descending&amp;page=2\" title=\"«\">&laquo;</a>", third);
            Assert.Contains("<span class=\"lormevex-gadget-pager-current\">3</span>", third);
            Assert.Contains("<dt class=\"lormevex-filter-selected\">Unchecked <span>(23)</span></dt><dt class=\"lormevex-filter\"><a href=\"/?sortDirection=Descending&amp;status=Approved\" title=\"Approved\">", third);
            Assert.Contains("<a href=\"/?status=Unchecked&amp;sortDirection=Ascending&amp;sortField=Date\" title=\"Date\">", third);
            Assert.Contains("<button class=\"lormevex-button-gadget-small\" name=\"actionButton\" title=\"Approve the selected comments\" type=\"submit\" value=\"Approve\">Approve</button>", third);
            Assert.Contains("Reported: <b>Buy now</b> at this shop", third);

            string first = _site.Get("/?page=1&status=Approved&sortDirection=Ascending").Body;
            string pages = string.Join(" ", Regex.Matches(first, "class=\"lormevex-gadget-pager-(?:page|current|split)\"[^>]*>([^<]*)<").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Equal("1 2 ... 5", pages);
            Assert.DoesNotContain("pager-prev", first);
            Assert.Contains("<SPAN>Approve</SPAN><br />", first);
            Assert.Contains("<a href=\"/?status=Approved&amp;sortDirection=Descending&amp;sortField=Date\"", first);
        }

        private static string[] PageNames(string html)
        {
            return Regex.Matches(html, "edit/default.aspx\\?id=\\d+\">([^<]+)</a>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }
    }

    /// <summary>
    /// A scratch copy of the sample site served by the web host's start script on a free loopback
    /// port, and a feed served on loopback for the feed gadgets.
    /// </summary>
    public sealed class WebSite : IDisposable
    {
        /// <summary>
        /// The {0} slots receive FeedBase through string.Format, so the text must hold no other
        /// braces. The first item's image sits HTML-encoded in its description. The second item has
        /// none.
        /// </summary>
        internal const string Feed = "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>Photos</title>" +
            "<item><title>Sunset &amp; sea</title><link>{0}photo1</link><description>&lt;p&gt;&lt;img src=\"{0}p1.jpg\" /&gt;&lt;/p&gt;</description></item>" +
            "<item><title>No image</title><link>{0}photo2</link><description>text only</description></item></channel></rss>";

        private readonly Process _host;
        private readonly HttpListener _feed;
        private readonly string _connection;

        public WebSite()
        {
            Folder = Path.Combine(Scratch.NewFolder(), "site");
            WebHost.CopyFolder(Path.Combine(DeploymentCenter.Folder, "site"), Folder);
            _connection = Regex.Match(File.ReadAllText(Path.Combine(Folder, "web.config")), "name=\"LormeVexServer\" connectionString=\"([^\"]*)\"").Groups[1].Value;

            // The feed gets its own free loopback port and starts before the host, so it is
            // reachable by the first request.
            FeedBase = "http://127.0.0.1:" + WebHost.FreePort() + "/";
            _feed = new HttpListener();
            _feed.Prefixes.Add(FeedBase);
            _feed.Start();
            // A background thread does not keep the test process alive after the run.
            new Thread(ServeFeed) { IsBackground = true }.Start();

            string url;
            _host = WebHost.Start(Folder, out url);
            Base = url;
        }

        internal string Folder { get; private set; }
        internal string Base { get; private set; }
        internal string FeedBase { get; private set; }

        internal string FeedUrl
        {
            get { return FeedBase + "feed.xml"; }
        }

        internal struct Response
        {
            public int Status;
            public string ContentType;
            public string Body;
        }

        internal CookieContainer LogIn(string user)
        {
            CookieContainer cookies = new CookieContainer();
            // The sample users have their name as password. A successful login answers 302.
            Assert.Equal(302, Post("/Login.aspx", cookies, "userName=" + user + "&password=" + user).Status);
            return cookies;
        }

        internal Response Get(string path, CookieContainer cookies = null, string header = null)
        {
            HttpWebRequest request = Request(path, cookies);
            if (header != null)
            {
                request.Headers.Add(header);
            }
            return Read(WebHost.Respond(request, null));
        }

        internal Response Post(string path, CookieContainer cookies, string form)
        {
            return Read(WebHost.SendForm(Request(path, cookies), form));
        }

        internal Response Upload(string folder, string pageFolderId, string preset, string fileName, byte[] file, CookieContainer cookies = null)
        {
            // A random boundary cannot occur inside the file bytes.
            string boundary = "----" + Guid.NewGuid().ToString("N");
            MemoryStream body = new MemoryStream();
            Action<string> write = text => { byte[] b = Encoding.UTF8.GetBytes(text); body.Write(b, 0, b.Length); };
            foreach (KeyValuePair<string, string> field in new Dictionary<string, string> { { "targetDirectoryPath", folder }, { "newPageFolderId", pageFolderId }, { "altText", "Logo" }, { "imagePresets", preset }, { "replaceFile", "false" } })
            {
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
            }
            write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\nContent-Type: image/png\r\n\r\n");
            body.Write(file, 0, file.Length);
            // The final boundary ends with "--" to close the multipart body.
            write("\r\n--" + boundary + "--\r\n");
            HttpWebRequest request = Request("/CMS/UploadFile/Upload", cookies);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            return Read(WebHost.Respond(request, body.ToArray()));
        }

        /// <summary>
        /// Runs a statement on the site's database and returns the first value it gives, "" for none.
        /// </summary>
        internal string Sql(string statement)
        {
            // The value of a key is read up to the next ';', e.g. "Username=u;Database=d" gives
            // "u" for Username.
            Func<string, string> part = name => Regex.Match(_connection, name + "=([^;]*)").Groups[1].Value;
            // psql prints "INSERT 0 1" for a one-row insert. It is removed so inserts return "".
            return WebHost.Psql(part("Username"), part("Password"), part("Database"), statement).Replace("INSERT 0 1", "");
        }

        public void Dispose()
        {
            WebHost.Stop(_host);
            _feed.Close();
        }

        private HttpWebRequest Request(string path, CookieContainer cookies)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Base + path);
            // Redirects are not followed, so tests can assert the 302 statuses.
            request.AllowAutoRedirect = false;
            request.CookieContainer = cookies;
            // 120000 ms is two minutes per request.
            request.Timeout = 120000;
            return request;
        }

        private static Response Read(HttpWebResponse response)
        {
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return new Response { Status = (int)response.StatusCode, ContentType = response.ContentType, Body = reader.ReadToEnd() };
            }
        }

        private void ServeFeed()
        {
            while (_feed.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _feed.GetContext();
                }
                catch (Exception)
                {
                    // Closing the listener in Dispose makes GetContext throw, and returning ends
                    // the thread.
                    return;
                }
                byte[] body = Encoding.UTF8.GetBytes(string.Format(Feed, FeedBase));
                // Any path but /feed.xml gets 404 with an empty body.
                context.Response.StatusCode = context.Request.Url.AbsolutePath == "/feed.xml" ? 200 : 404;
                context.Response.ContentType = "application/rss+xml";
                context.Response.OutputStream.Write(body, 0, context.Response.StatusCode == 200 ? body.Length : 0);
                context.Response.Close();
            }
        }
    }
}
