/*
 * Drives the RelatePlus sample site over HTTP as members and visitors would, checking the HTML,
 * redirects and database rows each step produces. RelatePlusSite is an xUnit class fixture, so one
 * copy of the site, one host process and one database serve all tests in the class. Members, rows
 * and edits made by one test can therefore show up in another. Browser keeps its own cookies and
 * the last page it received, and builds every post-back from that page's form fields and action,
 * so the right page must be fetched before any Submit, PostBack or LogIn step. Helpers at the end
 * extract member names and sample results and build OpenID 2.0 query strings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace LormeVexServer.Tests
{
    /// <summary>
    /// The RelatePlus templates (019) as members meet them: requests to the RelatePlus sample site,
    /// served by the web host from a scratch copy on a fresh database, with the post-backs of the
    /// templates' controls.
    /// </summary>
    public class RelatePlusTemplatesTests : IClassFixture<RelatePlusSite>
    {
        /// <summary>
        /// Path prefix of the template pages requested below.
        /// </summary>
        private const string Pages = "/Templates/RelatePlus/Pages/";
        private readonly RelatePlusSite _site;

        public RelatePlusTemplatesTests(RelatePlusSite site)
        {
            _site = site;
        }

        [Fact]
        public void NewsShowsTheArticleWithItsTagsCommentsRelatedClubsTopicsAndTaggedArticles()
        {
            // An anonymous visitor sees the article with its tags, a comment, the related club
            // Photography but not Chess, a related article and the list of articles sharing the
            // "photo" tag, and no rating box.
            string news = _site.Browser().Get(Pages + "News.aspx?id=2");

            Assert.Contains("<h1>Photo contest</h1>", news);
            Assert.Contains("By Eve Editor", news);
            Assert.Contains(">photo</a>, <a", news);
            Assert.Contains("I will send my sunset!", news);
            Assert.Contains(">Photography</a>", news);
            Assert.DoesNotContain(">Chess</a>", news);
            Assert.Contains(">Contest rules</a>", news);
            Assert.Contains("articles tagged with photo", news);
            Assert.DoesNotContain("Your rating", news);
        }

        [Fact]
        public void ForumShowsTheIntroImageAndTheRoomsOfTheRootForumByName()
        {
            // Rooms are shown with their topic counts, General before Photography, and the text
            // Openings must not appear.
            string forum = _site.Browser().Get(Pages + "Forum.aspx?id=3");

            Assert.Contains("alt=\"The forum\"", forum);
            Assert.Contains("<strong>General</strong> (1 topics)", forum);
            Assert.True(forum.IndexOf("<strong>General</strong>") < forum.IndexOf("<strong>Photography</strong>"));
            Assert.DoesNotContain("Openings", forum);
        }

        [Fact]
        public void MembersListsTheNewestFirstThenByNameOrByVisitsOfTheirPages()
        {
            Browser visitor = _site.Browser();
            // The default order is newest first. SampleNames drops members that other tests
            // register on the shared site.
            Assert.Equal("Erin E,Carol C,Bob B,Alice A", SampleNames(visitor.Get(Pages + "Members.aspx?id=4")));
            Assert.DoesNotContain("Gone G", visitor.Page);

            Assert.Equal("Alice A,Bob B,Carol C,Erin E", SampleNames(visitor.PostBack("Alphabetical")));

            // A logged-in visit to the page of user 3 is expected to make Carol C the only member
            // with page visits, so "Most viewed" lists just her. That post-back runs from the
            // visitor's page left by the Alphabetical step.
            _site.LogIn("alice").Get(Pages + "MyPage.aspx?id=11&userId=3");
            Assert.Equal("Carol C", Names(visitor.PostBack("Most viewed")));
        }

        [Fact]
        public void MyFriendsListsTheFriendsAndTheOwnerRemovesOne()
        {
            Browser carol = _site.LogIn("carol");
            // A member who is not the owner sees the friend list but no remove link.
            Assert.Equal("Alice A", Names(carol.Get(Pages + "MyFriends.aspx?id=5&userId=2")));
            Assert.DoesNotContain("Remove friend", carol.Page);

            Browser bob = _site.LogIn("bob");
            bob.Get(Pages + "MyFriends.aspx?id=5&userId=2");
            // The remove link opens a confirmation, and the removal happens only when the Yes
            // button of that confirmation is posted.
            Assert.Contains("Remove this friend?", bob.PostBack("Remove friend"));
            bob.Submit("ucConfirmFriendship$btnYes");

            Assert.Equal("", Names(bob.Get(Pages + "MyFriends.aspx?id=5&userId=2")));
            // An unknown user id sends the visitor to the error page rather than showing an empty
            // list.
            Assert.Equal("/Error.aspx?reason=error", _site.Browser().Location(Pages + "MyFriends.aspx?id=5&userId=999"));
        }

        [Fact]
        public void MyImageGalleryCreatesAGalleryAndItsOwnerDeletesOne()
        {
            string gallery = Pages + "MyImageGallery.aspx?id=6&userId=1&imageGalleryId=1";
            Browser alice = _site.LogIn("alice");
            alice.Get(gallery);
            alice.Submit("btnNewImageGallery");
            // Saving redirects to the galleries page for the new gallery. The address is compared
            // only up to the gallery id, because the database assigns that id.
            string created = alice.SubmitForLocation("ucNewImageGallery$btnSaveGallery", "ucNewImageGallery$txtGalleryName", "Birds");
            Assert.StartsWith(_site.Base + Pages + "ImageGalleries.aspx?id=13&imageGalleryId=", created);

            Assert.Contains("gallerytitle\">Birds</span>", alice.Get(gallery));
            // The Delete link taken is the first one after the text "Birds", so the new gallery is
            // the one removed.
            alice.PostBack("Delete", "Birds");
            alice.Submit("ucImageGalleries$ucConfirm$btnYes");
            Assert.DoesNotContain(">Birds<", alice.Get(gallery));

            Browser bob = _site.LogIn("bob");
            // Another member sees neither the text Drafts nor the create button. Gallery 3 is
            // refused with accessdenied, and an unknown id goes to the error page.
            Assert.DoesNotContain("Drafts", bob.Get(gallery));
            Assert.DoesNotContain("New image gallery", bob.Page);
            Assert.Equal("/Error.aspx?reason=accessdenied", bob.Location(Pages + "MyImageGallery.aspx?id=6&userId=1&imageGalleryId=3"));
            Assert.Equal("/Error.aspx?reason=error", bob.Location(Pages + "MyImageGallery.aspx?id=6&userId=1&imageGalleryId=999"));
        }

        [Fact]
        public void OpenIDConfirmAssertsTheMembersIdentityWithTheProfileFieldsAndRecordsTheSite()
        {
            Browser member = _site.Browser();
            // A checkid_setup request with no login is sent on to the confirm page, which sends an
            // anonymous browser to the start page with a returnUrl. After logging in, the same
            // browser gets the confirm page, so the pending request is held with its cookies.
            Assert.Equal(Pages + "OpenIDConfirm.aspx?id=7", member.Location("/OpenIDProvider.aspx?" + CheckIdRequest(1)));
            string login = member.Location(Pages + "OpenIDConfirm.aspx?id=7");
            Assert.StartsWith(Pages + "Start.aspx?id=1&returnUrl=", login);
            member.LogIn("alice", login);

            string confirm = member.Get(Pages + "OpenIDConfirm.aspx?id=7");
            Assert.Contains("realmLabel\">http://rp.example/</span>", confirm);
            Assert.Contains("identityUrlLabel\">" + _site.Base + "/openid/1</span>", confirm);
            // Yes redirects to the return_to address. The decoded query must carry id_res, the
            // claimed identity URL and the sreg email, and the realm must then be stored for user
            // 1.
            string answer = WebUtility.UrlDecode(member.SubmitForLocation("btnYes"));
            Assert.StartsWith("http://rp.example/return?", answer);
            Assert.Contains("openid.mode=id_res", answer);
            Assert.Contains("openid.claimed_id=" + _site.Base + "/openid/1", answer);
            Assert.Contains("openid.sreg.email=alice@example.com", answer);
            Assert.Equal("1", _site.Sql("SELECT intUserID FROM tblLormeVexServerCommonOpenIDRealm WHERE strRealm = 'http://rp.example/'"));

            // bob sends a request for user 1's identity. The confirm page answers with a redirect
            // to itself by absolute address, and afterwards bob's session no longer shows "Log
            // out".
            Browser bob = _site.LogIn("bob");
            bob.Location("/OpenIDProvider.aspx?" + CheckIdRequest(1));
            Assert.Equal(_site.Base + Pages + "OpenIDConfirm.aspx?id=7", bob.Location(Pages + "OpenIDConfirm.aspx?id=7"));
            Assert.DoesNotContain("Log out", bob.Get(Pages + "Forum.aspx?id=3"));

            Browser again = _site.LogIn("alice");
            again.Location("/OpenIDProvider.aspx?" + CheckIdRequest(1));
            again.Get(Pages + "OpenIDConfirm.aspx?id=7");
            // No answers with a cancel response. The identity page of user 2 advertises this
            // site's provider endpoint in an openid2.provider link.
            Assert.Contains("openid.mode=cancel", again.SubmitForLocation("btnNo"));
            Assert.Contains("rel=\"openid2.provider\" href=\"" + _site.Base + "/OpenIDProvider.aspx\"", _site.Browser().Get("/openid/2"));
        }

        [Fact]
        public void SearchShowsTheBlogHitsAndItsBoxesKeepTheFilter()
        {
            Browser visitor = _site.Browser();
            string hits = visitor.Get(Pages + "Search.aspx?id=8&q=holiday");
            Assert.Contains("<strong>Second/post</strong> <span class=\"desc\">More pictures from the holiday.</span>", hits);
            Assert.Contains("lblResultHitCount\">1</span>", hits);
            // Filter links keep the query and carry the page and filter, with the ampersands
            // written as &amp; in the HTML.
            Assert.Contains("href=\"" + Pages + "Search.aspx?id=8&amp;q=holiday&amp;p=1&amp;f=video\"", hits);
            Assert.DoesNotContain("lblResultHitCount", visitor.Get(Pages + "Search.aspx?id=8&q=holiday&f=image"));

            visitor.Get(Pages + "Search.aspx?id=8&q=holiday&f=blog");
            // The image button posts btnSearch.x, which Post sets to "1", and btnSearch.y. The
            // redirect keeps the hidden filter value and takes the new query.
            Assert.Equal(Pages + "Search.aspx?id=8&q=summer&f=blog",
                visitor.SubmitForLocation("btnSearch.x", "hfFilter", "blog", "tbSearch", "summer", "btnSearch.y", "1"));
            // Without a query, the lower search box is not rendered.
            Assert.DoesNotContain("bottomsearchbox", visitor.Get(Pages + "Search.aspx?id=8"));
        }

        [Fact]
        public void VideoPlayerPlaysTheVideoCountsVisitsOfOthersAndKeepsOthersFromBlockedOnes()
        {
            // alice and bob both play video 1, yet only one visit row is expected, in line with
            // the test name: only visits by others are counted.
            string video = _site.LogIn("alice").Get(Pages + "VideoPlayer.aspx?id=9&videoId=1");
            Assert.Contains("<video controls=\"controls\" src=\"/Templates/RelatePlus/Styles/kite.mp4\">", video);
            Assert.Contains("href=\"" + _site.Base + Pages + "VideoGallery.aspx?id=14\"", video);
            _site.LogIn("bob").Get(Pages + "VideoPlayer.aspx?id=9&videoId=1");
            Assert.Equal("1", _site.Sql("SELECT count(*) FROM tblLormeVexServerCommonVisit WHERE strEntityType LIKE '%.Video' AND intEntityID = 1"));

            // Video 2 is still encoding, video 3 sends a visitor to log in, video 4 is refused to
            // carol, and video 99 leads to the error page.
            string encoding = _site.Browser().Get(Pages + "VideoPlayer.aspx?id=9&videoId=2");
            Assert.Contains("The video is being encoded", encoding);
            Assert.DoesNotContain("<video", encoding);
            Assert.StartsWith(Pages + "Start.aspx?id=1&returnUrl=", _site.Browser().Location(Pages + "VideoPlayer.aspx?id=9&videoId=3"));
            Assert.Equal("/Error.aspx?reason=accessdenied", _site.LogIn("carol").Location(Pages + "VideoPlayer.aspx?id=9&videoId=4"));
            Assert.Equal("/Error.aspx?reason=error", _site.Browser().Location(Pages + "VideoPlayer.aspx?id=9&videoId=99"));
        }

        [Fact]
        public void ViewImageShowsTheImageWithTheFeedsOfItsGalleryAndItsOwnerEditsIt()
        {
            Browser alice = _site.LogIn("alice");
            string image = alice.Get(Pages + "ViewImage.aspx?id=10&imageId=1");
            Assert.Contains("<h2 class=\"imagetitle\">Sunset</h2>", image);
            Assert.Contains("href=\"" + _site.Base + "/LormeVexServerCommunity/Public/FeedService.svc/", image);
            // The gallery's RSS link must have the form FeedService.svc/number/2/number/rss.
            Assert.Matches("<a id=\"[^\"]*aRssLink\" href=\"[^\"]*/FeedService.svc/\\d+/2/\\d+/rss\">", image);

            alice.Submit("ucViewImage$btnEditImage");
            // The description is posted with spaces around it and must come back trimmed. The new
            // tag is expected after the existing tags sunset and sea.
            alice.Submit("ucEditImage$btnSave", "ucEditImage$txtImageTitle", "Sunset at sea", "ucEditImage$txtImageDescription", " Orange sky. ", "ucEditImage$txtImageTags", "orange");
            string edited = alice.Get(Pages + "ViewImage.aspx?id=10&imageId=1");
            Assert.Contains("<h2 class=\"imagetitle\">Sunset at sea</h2>", edited);
            Assert.Contains("<p class=\"imagedescription\">Orange sky.</p>", edited);
            Assert.Contains("Tags: sunset, sea, orange", edited);

            Assert.DoesNotContain("btnEditImage", _site.LogIn("bob").Get(Pages + "ViewImage.aspx?id=10&imageId=1"));
            // Image 2 has no file, so the no-thumbnail picture is shown with alt text "Lost file".
            // Image 4 sends a visitor to log in, and image 999 leads to the error page.
            Assert.Contains("src=\"" + _site.Base + "/Templates/RelatePlus/Styles/Images/noThumbnail.png\" alt=\"Lost file\"", alice.Get(Pages + "ViewImage.aspx?id=10&imageId=2"));
            Assert.StartsWith(Pages + "Start.aspx?id=1&returnUrl=", _site.Browser().Location(Pages + "ViewImage.aspx?id=10&imageId=4"));
            Assert.Equal("/Error.aspx?reason=error", _site.Browser().Location(Pages + "ViewImage.aspx?id=10&imageId=999"));
        }

        [Fact]
        public void RatingsOfMembersMakeTheAverageOfTheirArticleOnly()
        {
            Browser bob = _site.LogIn("bob");
            bob.Get(Pages + "News.aspx?id=2");
            // The rating control is posted by name with the rating as argument. bob's 4 and
            // carol's 1 average to (4 + 1) / 2 = 2.5, shown with one decimal.
            bob.PostBackEvent("cmsEntityPageRatings$pageRating", "4");
            Browser carol = _site.LogIn("carol");
            carol.Get(Pages + "News.aspx?id=2");
            Assert.Contains("title=\"2.5\"", carol.PostBackEvent("cmsEntityPageRatings$pageRating", "1"));

            Assert.Contains("averagerate\" title=\"2.5\"", _site.Browser().Get(Pages + "News.aspx?id=2"));
            // Article 15 got no ratings, so its average stays 0.0: ratings do not spread across
            // articles.
            Assert.Contains("averagerate\" title=\"0.0\"", _site.Browser().Get(Pages + "News.aspx?id=15"));
        }

        [Fact]
        public void CommentsArePostedModeratedWhereTheArticleSaysAndDeletedByTheirAuthor()
        {
            // erin's browser is used only at the end, to check that a comment by another member
            // survives bob's deletion.
            Browser erin = _site.LogIn("erin");
            Browser bob = _site.LogIn("bob");
            bob.Get(Pages + "News.aspx?id=2");
            bob.Submit("cmsPagedataComments$btnPostComment");
            bob.Submit("cmsPagedataComments$btnSendComment", "cmsPagedataComments$txtCommentTitle", "Me too", "cmsPagedataComments$txtCommentContent", "Count me in.");
            Assert.Contains("Count me in.", _site.Browser().Get(Pages + "News.aspx?id=2"));

            // Article 15 moderates comments. Sending one returns an approval notice, and the
            // comment stays hidden from visitors.
            bob.Get(Pages + "News.aspx?id=15");
            bob.Submit("cmsPagedataComments$btnPostComment");
            Assert.Contains("shown once a moderator has approved it",
                bob.Submit("cmsPagedataComments$btnSendComment", "cmsPagedataComments$txtCommentTitle", "Hidden", "cmsPagedataComments$txtCommentContent", "Waiting."));
            Assert.DoesNotContain("Waiting.", _site.Browser().Get(Pages + "News.aspx?id=15"));

            bob.Get(Pages + "News.aspx?id=2");
            // The Delete link taken follows the comment text, so only bob's comment is removed.
            bob.PostBack("Delete", "Count me in.");
            bob.Submit("cmsPagedataComments$ucConfirm$btnYes");
            Assert.DoesNotContain("Count me in.", _site.Browser().Get(Pages + "News.aspx?id=2"));
            Assert.Contains("I will send my sunset!", erin.Get(Pages + "News.aspx?id=2"));
        }

        [Fact]
        public void ClubsAreJoinedAskedForWhenClosedAndLeftWithTheirOwnership()
        {
            Browser alice = _site.LogIn("alice");
            alice.Get(Pages + "News.aspx?id=2");
            alice.PostBack("Join", "Photography");
            Assert.Contains(">Leave</a>", alice.Get(Pages + "News.aspx?id=2"));
            // Joining an open club must add a ClubMembership news feed story for user 1. Sql
            // returns the first value of the first row.
            Assert.Equal("ClubMembership", _site.Sql("SELECT s.strAction FROM tblLormeVexServerCommunityNewsFeedStory s JOIN tblLormeVexServerCommunityNewsFeedEntry e ON e.intStoryID = s.intID WHERE e.intUserID = 1"));

            alice.Get(Pages + "News.aspx?id=15");
            // Joining Chess only records a request, shown as "Membership requested".
            alice.PostBack("Join", "Chess");
            Assert.Contains("Membership requested", alice.Get(Pages + "News.aspx?id=15"));

            Browser bob = _site.LogIn("bob");
            bob.Get(Pages + "News.aspx?id=2");
            // bob leaves Photography through a confirmation. The club then shows "No owner", and
            // bob gets a Join link again.
            bob.PostBack("Leave", "Photography");
            bob.Submit("ucRelatedClubs$ucConfirmLeaveClub$btnYes");
            Assert.Contains("No owner", bob.Get(Pages + "News.aspx?id=2"));
            Assert.Contains(">Join</a>", bob.Page);
        }

        [Fact]
        public void TopicsHideClubSubjectsFromOthersAndAreDeletedByTheirAuthor()
        {
            // A visitor sees only the "Club topic" link, while carol is expected to see the
            // topic's subject.
            Assert.Contains(">Club topic</a>", _site.Browser().Get(Pages + "News.aspx?id=15"));
            Assert.Contains(">Sicilian defence</a>", _site.LogIn("carol").Get(Pages + "News.aspx?id=15"));

            Browser bob = _site.LogIn("bob");
            bob.Get(Pages + "News.aspx?id=2");
            bob.PostBack("Delete", "Best lens for portraits?");
            bob.Submit("ucRelatedTopics$ucTopics$ucConfirm$btnYes");
            Assert.DoesNotContain("Best lens for portraits?", _site.Browser().Get(Pages + "News.aspx?id=2"));
            // After the deletion, bob's page has no delete link on the first topic row.
            Assert.DoesNotContain("ucTopics$lvTopics$ctl01$lbDelete", bob.Page);
        }

        [Fact]
        public void TheSiteFolderIsServedItsDefaultPageWhichSendsToTheStartPage()
        {
            // The site root must answer with a redirect to the start page.
            Assert.Equal(Pages + "Start.aspx?id=1", _site.Browser().Location("/"));
        }

        [Fact]
        public void LoginGoesToTheRelativeReturnAddressOrTheMembersPageAndLogsOut()
        {
            Browser visitor = _site.Browser();
            // A wrong password shows the login page again with an error instead of redirecting.
            Assert.Contains("Wrong user name or password.", visitor.LogInPage("alice", "wrong", Pages + "Start.aspx?id=1"));

            // A relative returnUrl is followed. An absolute address on another host is not
            // followed, and the member's own page is used instead.
            Assert.Equal(Pages + "Forum.aspx?id=3", _site.Browser().LogIn("alice", Pages + "Start.aspx?id=1&returnUrl=" + WebUtility.UrlEncode(Pages + "Forum.aspx?id=3")));
            Browser alice = _site.Browser();
            Assert.Equal(Pages + "MyPage.aspx?id=11", alice.LogIn("alice", Pages + "Start.aspx?id=1&returnUrl=" + WebUtility.UrlEncode("http://evil.example/")));
            Assert.Contains("username\">Alice A</span>", alice.Get(Pages + "Forum.aspx?id=3"));

            Assert.Equal(Pages + "Start.aspx?id=1", alice.SubmitForLocation("btnLogOut"));
            Assert.DoesNotContain("Log out", alice.Get(Pages + "Forum.aspx?id=3"));
            // The user "gone" cannot log in. LogIn returns null because no redirect comes back.
            Assert.Null(_site.Browser().LogIn("gone", Pages + "Start.aspx?id=1"));
        }

        [Fact]
        public void AnOpenIDOfNoMemberRegistersAnAccountWithItsProfileOrAsksForTheMissingFields()
        {
            Browser newcomer = _site.Browser();
            // A positive assertion for an unknown identifier offers registration and shows the
            // identifier without its scheme. Registering with a full profile logs the newcomer in
            // and stores the date of birth. A later assertion of the same identifier goes straight
            // to the start page.
            string offer = newcomer.Get(Pages + "Start.aspx?id=1&" + PositiveAssertion("http://openid.example/nina", "nina@example.com", "1990-02-03"));
            Assert.Contains("No member has the OpenID openid.example/nina yet", offer);
            Assert.Equal(Pages + "Start.aspx?id=1", newcomer.SubmitForLocation("btnRegisterOpenID"));
            Assert.Contains("username\">nina</span>", newcomer.Get(Pages + "Forum.aspx?id=3"));
            Assert.Equal("1990-02-03 00:00:00", _site.Sql("SELECT datBirthDate FROM tblLormeVexServerCommonUser WHERE strUserName = 'http://openid.example/nina'"));
            Assert.Equal(Pages + "Start.aspx?id=1", _site.Browser().Location(Pages + "Start.aspx?id=1&" + PositiveAssertion("http://openid.example/nina", "nina@example.com", "1990-02-03")));

            Browser taken = _site.Browser();
            // Without a dob, the register button shows the register form (tbRegister). After the
            // form is filled in, the stored birth date is expected to be 1970-01-01.
            taken.Get(Pages + "Start.aspx?id=1&" + PositiveAssertion("http://openid.example/bobby", "bob@example.com", null));
            Assert.Contains("tbRegister", taken.Submit("btnRegisterOpenID"));
            Assert.Equal(Pages + "MyPage.aspx?id=11", taken.SubmitForLocation("btnRegister", "txtFirstName", "Bobby", "txtLastName", "Tables", "txtEmail", "bobby@example.com"));
            Assert.Equal("Bobby Tables|1970-01-01 00:00:00", _site.Sql("SELECT strAlias || '|' || datBirthDate FROM tblLormeVexServerCommonUser WHERE strUserName = 'http://openid.example/bobby'"));
        }

        [Fact]
        public void BlogsAreRoutedBelowTheBlogsPageAndTheirAuthorDeletesAnEntry()
        {
            // In the entry address, the "/" of "Second/post" appears as "-2f", giving
            // Second-2fpost. A blog of an unknown user gives 404.
            string blog = _site.Browser().Get("/blogs/alice/");
            Assert.Contains("<h1>Alice A's blog</h1>", blog);
            Assert.Contains("href=\"" + _site.Base + "/blogs/alice/Second-2fpost/\">Second/post</a>", blog);
            string entry = _site.Browser().Get("/blogs/alice/Second-2fpost/");
            Assert.Contains(">Second/post</a>", entry);
            Assert.DoesNotContain(">Hello World</a>", entry);
            Assert.Equal(404, _site.Browser().Status("/blogs/nobody/"));

            // Only the blog's author gets delete links.
            Assert.DoesNotContain("lbDelete", _site.LogIn("bob").Get("/blogs/alice/"));
            Browser alice = _site.LogIn("alice");
            alice.Get("/blogs/alice/");
            alice.PostBack("Delete", "Hello World");
            alice.Submit("ucEntries$ucConfirm$btnYes");
            Assert.DoesNotContain(">Hello World</a>", _site.Browser().Get("/blogs/alice/"));
        }

        [Fact]
        public void TheContextMenuOffersModerationToModeratorsAndAdministrationToAdministrators()
        {
            // alice gets both the moderation and the administration items, erin only moderation,
            // and bob and visitors no context menu at all.
            string admin = _site.LogIn("alice").Get(Pages + "Forum.aspx?id=3");
            Assert.Contains("<li id=\"CommunityMenuItemModerate\"><a href=\"/LormeVexServerCommunity/Moderate.aspx\"><img src=\"/Templates/RelatePlus/Styles/Images/icons/CommunityModeration.png\" alt=\"\" />Moderation mode</a></li>", admin);
            Assert.Contains("<li id=\"CommunityMenuItemAdmin\"><a href=\"/LormeVexServerCommunity/Admin.aspx\">", admin);

            string moderator = _site.LogIn("erin").Get(Pages + "Forum.aspx?id=3");
            Assert.Contains("CommunityMenuItemModerate", moderator);
            Assert.DoesNotContain("CommunityMenuItemAdmin", moderator);
            Assert.DoesNotContain("contextmenu", _site.LogIn("bob").Get(Pages + "Forum.aspx?id=3"));
            Assert.DoesNotContain("contextmenu", _site.Browser().Get(Pages + "Forum.aspx?id=3"));
        }

        [Fact]
        public void TheSearchIndexLeavesOutPortraitsLogosAndBlogImagesAndTagsClubWallPosts()
        {
            Browser browser = _site.Browser();
            // The sample page reports whether an item is indexed and with which categories. Images
            // 3, 6 and 7 must be left out, and entry 3 must carry the BlogOwnerContext:Wall tag.
            Assert.Contains(">indexed: Image<", browser.Get("/Samples/SearchIndex.aspx?image=1"));
            Assert.Contains(">not indexed<", browser.Get("/Samples/SearchIndex.aspx?image=3"));
            Assert.Contains(">not indexed<", browser.Get("/Samples/SearchIndex.aspx?image=6"));
            Assert.Contains(">not indexed<", browser.Get("/Samples/SearchIndex.aspx?image=7"));
            Assert.Contains(">indexed: Entry, BlogOwnerContext:Wall<", browser.Get("/Samples/SearchIndex.aspx?entry=3"));
            Assert.Contains(">indexed: Entry<", browser.Get("/Samples/SearchIndex.aspx?entry=2"));
        }

        [Fact]
        public void MediaFilesGetTheContentTypeOfTheirExtension()
        {
            Browser browser = _site.Browser();
            // The media type follows the file extension whatever its case, as photo.JPG shows.
            // Each result names the type, an identifier and its extra properties.
            Assert.Contains(">ImageFile 0A89E464-56D4-449F-AEA8-2BF774AB8730 Copyright<", browser.Get("/Samples/MediaTypes.aspx?file=photo.JPG"));
            Assert.Contains(">VideoFile 85468104-E06F-47E5-A317-FC9B83D3CBA6 Copyright PreviewImage<", browser.Get("/Samples/MediaTypes.aspx?file=clip.webm"));
            Assert.Contains(">GenericFile EE3BD195-7CB0-4756-AB5F-E5E223CD9820 Description<", browser.Get("/Samples/MediaTypes.aspx?file=report.pdf"));
        }

        [Fact]
        public void TheDataStoreSampleAddsReadsChangesOnAWritableCloneAndRemovesPageEntities()
        {
            Browser browser = _site.Browser();
            // The new entity's id is read from the result, because the database assigns it, and
            // reused in the requests that follow.
            string added = Result(browser.Get("/Samples/DataStore.aspx?action=add&page=33333333-3333-3333-3333-333333333333&language=en&work=0"));
            string id = Regex.Match(added, "id=(\\d+)").Groups[1].Value;
            Assert.Equal("id=" + id + " page=33333333-3333-3333-3333-333333333333 language=en work=0 status=Active readonly=True", added);

            // The fetched entity is read-only, so the update reports that it changed a clone, and
            // the clone shows the new status.
            Assert.Equal("read-only; changed a clone: id=" + id + " page=33333333-3333-3333-3333-333333333333 language=en work=0 status=Removed readonly=True",
                Result(browser.Get("/Samples/DataStore.aspx?action=update&status=Removed&id=" + id)));
            Assert.StartsWith("id=1 page=11111111-1111-1111-1111-111111111111 language=en", Result(browser.Get("/Samples/DataStore.aspx?action=find&id=2")));
            // remove deletes the new entity, after which the sample finds none.
            Assert.Equal("removed; none", Result(browser.Get("/Samples/DataStore.aspx?action=remove&id=" + id)));
        }

        private static string Names(string page)
        {
            // Joins every text between membername"> and the next "<", HTML-decoded and in page
            // order, with commas. A page without members gives "".
            return string.Join(",", Regex.Matches(page, "membername\">([^<]*)").Cast<Match>().Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)));
        }

        /// <summary>
        /// The names of the sample members listed (other tests add members).
        /// </summary>
        private static string SampleNames(string page)
        {
            string[] sample = { "Alice A", "Bob B", "Carol C", "Erin E" };
            // Keeps page order. For example, "Nina,Alice A,Bob B" becomes "Alice A,Bob B".
            return string.Join(",", Names(page).Split(',').Where(n => sample.Contains(n)));
        }

        private static string Result(string page)
        {
            // Takes the text of the pre element with id result up to the first "<", HTML-decoded;
            // "" when the page has none.
            return WebUtility.HtmlDecode(Regex.Match(page, "<pre id=\"result\">([^<]*)").Groups[1].Value);
        }

        private string CheckIdRequest(int userId)
        {
            // Builds an OpenID 2.0 checkid_setup query for user userId's identity URL on this
            // site, with claimed_id equal to identity. return_to and realm are fixed at
            // rp.example, and through sreg the email is required and fullname and nickname are
            // optional.
            string identity = _site.Base + "/openid/" + userId;
            return "openid.ns=" + WebUtility.UrlEncode("http://specs.openid.net/auth/2.0") + "&openid.mode=checkid_setup&openid.identity=" + WebUtility.UrlEncode(identity) +
                "&openid.claimed_id=" + WebUtility.UrlEncode(identity) + "&openid.return_to=" + WebUtility.UrlEncode("http://rp.example/return") +
                "&openid.realm=" + WebUtility.UrlEncode("http://rp.example/") + "&openid.ns.sreg=" + WebUtility.UrlEncode("http://openid.net/extensions/sreg/1.1") +
                "&openid.sreg.required=email&openid.sreg.optional=fullname%2Cnickname";
        }

        private static string PositiveAssertion(string claimedIdentifier, string email, string birthDate)
        {
            // Builds an id_res response query for the identifier, with the given email and a fixed
            // fullname and nickname. dob is added only when birthDate is not null, and it is not
            // URL-encoded, so it must already be URL-safe, like 1990-02-03.
            return "openid.ns=" + WebUtility.UrlEncode("http://specs.openid.net/auth/2.0") + "&openid.mode=id_res&openid.claimed_id=" + WebUtility.UrlEncode(claimedIdentifier) +
                "&openid.identity=" + WebUtility.UrlEncode(claimedIdentifier) + "&openid.ns.sreg=" + WebUtility.UrlEncode("http://openid.net/extensions/sreg/1.1") +
                "&openid.sreg.email=" + WebUtility.UrlEncode(email) + "&openid.sreg.fullname=Nina+Newbie&openid.sreg.nickname=nina" +
                (birthDate == null ? "" : "&openid.sreg.dob=" + birthDate);
        }
    }

    /// <summary>
    /// A browser of the RelatePlus site: its cookies, the page it shows, and the post-backs of that
    /// page's form (the form's fields with those given; names given by the end of their control's
    /// name).
    /// </summary>
    public class Browser
    {
        private readonly RelatePlusSite _site;
        /// <summary>
        /// Cookies of this browser only, so each Browser is its own session.
        /// </summary>
        private readonly CookieContainer _cookies = new CookieContainer();
        /// <summary>
        /// Path of the last Get, used by Action to resolve a relative form action; Submit and
        /// PostBackEvent leave it unchanged.
        /// </summary>
        private string _path;

        internal Browser(RelatePlusSite site)
        {
            _site = site;
        }

        /// <summary>
        /// HTML of the last page received by Get, Submit or PostBackEvent. Location, Status and
        /// SubmitForLocation leave it unchanged.
        /// </summary>
        internal string Page { get; private set; }

        internal string Get(string path)
        {
            // _path and Page are set before the status check, so a non-200 answer fails the test
            // with the body in the message.
            HttpWebResponse response = _site.Send(path, _cookies, null);
            HttpStatusCode status = response.StatusCode;
            _path = path;
            Page = WebHost.Read(response);
            Assert.True(status == HttpStatusCode.OK, status + " " + Page);
            return Page;
        }

        internal string Location(string path)
        {
            // Expects 302 Found and returns its Location header as sent, which may be relative or
            // absolute. Send turns auto-redirect off, so the redirect is not followed.
            using (HttpWebResponse response = _site.Send(path, _cookies, null))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                return response.Headers["Location"];
            }
        }

        internal int Status(string path)
        {
            using (HttpWebResponse response = _site.Send(path, _cookies, null))
            {
                // Returns the status code without asserting on it.
                return (int)response.StatusCode;
            }
        }

        /// <summary>
        /// Logs in with the login box of the page; the address it sends the member to, null when the
        /// login failed.
        /// </summary>
        internal string LogIn(string user, string page)
        {
            Get(page);
            // Fields are matched by the end of their names. The password posted is the user name
            // itself, so accounts logged in this way must use their user name as password. A 302
            // means success; any other status gives null.
            using (HttpWebResponse response = Post("$LoginButton", "Log in", new[] { "$username", user, "$password", user }))
            {
                return response.StatusCode == HttpStatusCode.Found ? response.Headers["Location"] : null;
            }
        }

        internal string LogInPage(string user, string password, string page)
        {
            Get(page);
            // Returns the answer's body whatever its status, so a failed login's message can be
            // checked; Page is not updated.
            return WebHost.Read(Post("$LoginButton", "Log in", new[] { "$username", user, "$password", password }));
        }

        internal string Submit(string button, params string[] nameValues)
        {
            // Posts the button and the given field values, then keeps the answer as Page; a
            // non-200 answer fails the test.
            HttpWebResponse response = Post(button, "x", nameValues);
            HttpStatusCode status = response.StatusCode;
            Page = WebHost.Read(response);
            Assert.True(status == HttpStatusCode.OK, status + " " + Page);
            return Page;
        }

        internal string SubmitForLocation(string button, params string[] nameValues)
        {
            using (HttpWebResponse response = Post(button, "x", nameValues))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                return response.Headers["Location"];
            }
        }

        /// <summary>
        /// Clicks the post-back link with the text (the one after the text given, when one is).
        /// </summary>
        internal string PostBack(string linkText, string after = null)
        {
            // The search starts at the first occurrence of after, or at the top. The regex reads
            // the HTML-encoded __doPostBack('target','argument') of the first link whose text is
            // exactly linkText. The test fails if after is not in the page or no such link
            // follows.
            int start = after == null ? 0 : Page.IndexOf(after, StringComparison.Ordinal);
            Assert.True(start >= 0, after);
            Match link = new Regex("__doPostBack\\(&#39;([^&]*)&#39;,&#39;([^&]*)&#39;\\)\"[^>]*>" + Regex.Escape(linkText) + "<").Match(Page, start);
            Assert.True(link.Success, linkText);
            return PostBackEvent(WebUtility.HtmlDecode(link.Groups[1].Value), link.Groups[2].Value);
        }

        /// <summary>
        /// Posts the page back for the control whose name ends with the target.
        /// </summary>
        internal string PostBackEvent(string target, string argument)
        {
            // Finds, in the decoded page, a __doPostBack call whose first argument ends with
            // target, and takes that argument as the full control name. For example, target "a$b"
            // matches a call for "x$a$b".
            Match name = Regex.Match(WebUtility.HtmlDecode(Page), "__doPostBack\\('([^']*" + Regex.Escape(target) + ")'");
            Assert.True(name.Success, target);
            // All current form fields are posted with __EVENTTARGET and __EVENTARGUMENT, which
            // ASP.NET Web Forms reads to raise the event of that control.
            Dictionary<string, string> fields = Fields();
            fields["__EVENTTARGET"] = name.Groups[1].Value;
            fields["__EVENTARGUMENT"] = argument;
            HttpWebResponse response = _site.Send(Action(), _cookies, fields);
            HttpStatusCode status = response.StatusCode;
            Page = WebHost.Read(response);
            Assert.True(status == HttpStatusCode.OK, status + " " + Page);
            return Page;
        }

        private HttpWebResponse Post(string button, string buttonValue, string[] nameValues)
        {
            // Starts from the page's fields and sets the given pairs over them, with names
            // resolved by FullName. nameValues must hold name and value pairs; an odd count throws
            // on the missing value.
            Dictionary<string, string> fields = Fields();
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                fields[FullName(nameValues[i])] = nameValues[i + 1];
            }
            // For an image button given as "name.x", the posted value is "1", and FullName keeps
            // the ".x" on the resolved name.
            fields[FullName(button)] = button.EndsWith(".x", StringComparison.Ordinal) ? "1" : buttonValue;
            return _site.Send(Action(), _cookies, fields);
        }

        private string FullName(string end)
        {
            // Removes anything from the first "." on. Takes the first name attribute in the page
            // that ends with the rest, where the match must be the whole name, follow a "$", or be
            // given with a leading "$". Then puts the suffix back. For example, "btnSearch.x" and
            // a field "f$btnSearch" give "f$btnSearch.x", while "txtName" does not match
            // "f$mytxtName".
            string bare = end.Split('.')[0];
            string name = Regex.Matches(Page, "name=\"([^\"]*)\"").Cast<Match>().Select(m => WebUtility.HtmlDecode(m.Groups[1].Value))
                .FirstOrDefault(n => n.EndsWith(bare, StringComparison.Ordinal) && (n.Length == bare.Length || "$".Contains(n[n.Length - bare.Length - 1]) || bare.StartsWith("$")));
            Assert.True(name != null, "no field " + end);
            return name + end.Substring(bare.Length);
        }

        private Dictionary<string, string> Fields()
        {
            // Skips submit, image, button and checkbox inputs. No button counts as clicked unless
            // Post adds one, and checkboxes are posted unchecked. A later input with the same name
            // overwrites an earlier one.
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(Page, "<input[^>]*>"))
            {
                string type = Regex.Match(input.Value, "type=\"([^\"]*)\"").Groups[1].Value;
                Match name = Regex.Match(input.Value, "name=\"([^\"]*)\"");
                if (!name.Success || type == "submit" || type == "image" || type == "button" || type == "checkbox")
                {
                    continue;
                }
                // An input without a double-quoted value attribute gets "".
                fields[WebUtility.HtmlDecode(name.Groups[1].Value)] = WebUtility.HtmlDecode(Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value);
            }
            foreach (Match area in Regex.Matches(Page, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>([^<]*)</textarea>"))
            {
                // One leading newline is trimmed, since HTML drops a newline right after the
                // opening textarea tag.
                fields[WebUtility.HtmlDecode(area.Groups[1].Value)] = WebUtility.HtmlDecode(area.Groups[2].Value).TrimStart('\n');
            }
            return fields;
        }

        private string Action()
        {
            // An action starting with "/" is used as is. Otherwise it is resolved against the
            // folder of the last Get path, with the query dropped. For example, _path
            // "/a/News.aspx?id=2" and action "News.aspx?id=2" give "/a/News.aspx?id=2".
            string action = WebUtility.HtmlDecode(Regex.Match(Page, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
            if (action.StartsWith("/", StringComparison.Ordinal))
            {
                return action;
            }
            string path = _path.Split('?')[0];
            return path.Substring(0, path.LastIndexOf('/') + 1) + action;
        }
    }

    /// <summary>
    /// The RelatePlus sample site (bin/Debug/relateplus-site) served by the web host from a scratch copy,
    /// on a database made afresh for the run.
    /// </summary>
    public sealed class RelatePlusSite : IDisposable
    {
        /// <summary>
        /// Database name written into the copied web.config in place of the sample's own.
        /// </summary>
        private const string Database = "relateplus_tests";
        private readonly Process _host;

        public RelatePlusSite()
        {
            // The site is copied into a scratch folder, so editing its connection string leaves
            // the built copy untouched.
            string folder = Path.Combine(Scratch.NewFolder(), "relateplus-site");
            WebHost.CopyFolder(Path.Combine(DeploymentCenter.Folder, "relateplus-site"), folder);
            string config = Path.Combine(folder, "web.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("Database=relateplus;", "Database=" + Database + ";"));
            // Drops a database of that name left from an earlier run. WITH (FORCE) also ends its
            // open connections. Run waits for psql but does not check its exit code.
            Run("runuser", "-u postgres -- psql -q -c \"DROP DATABASE IF EXISTS " + Database + " WITH (FORCE)\"");
            string url;
            _host = WebHost.Start(folder, out url);
            Base = url;
        }

        /// <summary>
        /// Root URL of the started host; paths beginning with "/" are appended to it directly.
        /// </summary>
        internal string Base { get; private set; }

        internal Browser Browser()
        {
            return new Browser(this);
        }

        internal Browser LogIn(string user)
        {
            // Each call has its own cookies, so several members can be logged in at once. The test
            // fails if the login does not redirect.
            Browser browser = new Browser(this);
            Assert.NotNull(browser.LogIn(user, "/Templates/RelatePlus/Pages/Start.aspx?id=1"));
            return browser;
        }

        internal HttpWebResponse Send(string path, CookieContainer cookies, Dictionary<string, string> form)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Base + path);
            // Redirects are not followed, so tests can assert on 302 answers and their Location
            // headers.
            request.AllowAutoRedirect = false;
            request.CookieContainer = cookies;
            request.Timeout = 180000;
            // A null form sends no body. Otherwise the fields are URL-encoded as key=value pairs
            // joined with "&".
            return WebHost.SendForm(request, form == null ? null : string.Join("&", form.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value))));
        }

        /// <summary>
        /// The first value a statement gives on the site's database, "" for none.
        /// </summary>
        internal string Sql(string statement)
        {
            return WebHost.Psql("relateplus", "relateplus", Database, statement);
        }

        public void Dispose()
        {
            // xUnit disposes the class fixture after the last test of the class, which stops the
            // host process.
            WebHost.Stop(_host);
        }

        private static void Run(string file, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(file, arguments);
            // With UseShellExecute off, the program is started directly; the method then blocks
            // until it exits.
            start.UseShellExecute = false;
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
            }
        }
    }
}
