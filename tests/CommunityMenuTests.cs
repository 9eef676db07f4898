/*
 * Checks through HTTP against a WebSite instance that the admin menu fills the Community tree only
 * for a user holding the system settings right, and that pages under the Community folder take
 * their UI culture from the signed-in user's cms_profile_language row. Each test signs in as admin
 * and passes the returned cookies to Get.
 */
using System.IO;
using System.Net;
using Xunit;

namespace LormeVexServer.Tests
{
    /// <summary>
    /// The Community integration of the CMS (036) in the sample site: the Community entry of the admin
    /// menu and the module that sets the user's language on the Community pages.
    /// </summary>
    public class CommunityMenuTests
    {
        [Fact]
        public void AdminMenuShowsTheCommunityTreeToAUserWithTheSystemSettingsRightAndNothingToOneWithout()
        {
            using (WebSite site = new WebSite())
            {
                // With every row of the access right table gone, admin holds no system settings
                // right, so the menu keeps the Community heading but renders an empty tree view.
                site.Sql("DELETE FROM tblLormeVexServerCommonAdministrativeAccessRightUser");
                string menu = site.Get("/LormeVexUI/Admin/Default.aspx", site.LogIn("admin")).Body;

                Assert.Contains("<h2>Community</h2>", menu);
                Assert.Contains("<div class=\"treeview\" id=\"ctl00_treeViewSettings\"></div>", menu);
            }

            // The web host's start adds the sample data again: admin has the right.
            using (WebSite site = new WebSite())
            {
                string menu = site.Get("/LormeVexUI/Admin/Default.aspx", site.LogIn("admin")).Body;

                Assert.Contains("<a href=\"/LormeVexServerCommunity/Security/EditUser.aspx?task=new\" target=\"EditPanel\">Add user</a>", menu);
                Assert.Contains("<a href=\"/LormeVexServerCommunity/Security/AdministrativeAccessRights.aspx?accessRightSectionId=1&amp;securityHandler=LormeVexServerCommon\" target=\"EditPanel\">System settings</a>", menu);
                Assert.Contains("<li>Module access rights</li>", menu);
                Assert.Contains("<a href=\"/LormeVexServerCommunity/Sites/EditSite.aspx?task=load&amp;siteId=1\" target=\"EditPanel\">Sample Site</a>", menu);
                Assert.Contains("<a href=\"/LormeVexServerCommunity/Licensing/ActiveLicense.aspx\" target=\"EditPanel\">Active license</a>", menu);
            }
        }

        [Fact]
        public void CommunityPagesAreShownInTheLanguageTheUserChoseAndOtherPagesAreNot()
        {
            using (WebSite site = new WebSite())
            {
                // The probe page prints the name of the request thread's UI culture, so the
                // response body is exactly the culture the page ran under.
                string probe = "<%@ Page Language=\"C#\" %><%= System.Threading.Thread.CurrentThread.CurrentUICulture.Name %>";
                File.WriteAllText(Path.Combine(site.Folder, "LormeVexServerCommunity/Culture.aspx"), probe);
                // The same page at the site root is the control: it lies outside the Community
                // folder.
                File.WriteAllText(Path.Combine(site.Folder, "Culture.aspx"), probe);
                CookieContainer admin = site.LogIn("admin");
                // With no language row for admin, the Community page runs under "en".
                site.Sql("DELETE FROM cms_profile_language WHERE user_name = 'admin'");

                Assert.Equal("en", site.Get("/LormeVexServerCommunity/Culture.aspx", admin).Body);
                site.Sql("INSERT INTO cms_profile_language (user_name, language) VALUES ('admin', 'sv')");
                Assert.Equal("sv", site.Get("/LormeVexServerCommunity/Culture.aspx", admin).Body);
                // The root page does not get the user's "sv", so the language is set only under
                // the Community folder.
                Assert.NotEqual("sv", site.Get("/Culture.aspx", admin).Body);
                // Removes the row again so admin has no stored language after the test.
                site.Sql("DELETE FROM cms_profile_language WHERE user_name = 'admin'");
            }
        }
    }
}
