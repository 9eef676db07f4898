-- The sample site's data: pages of the templates' page types, members (password = user name; alice
-- is a community administrator, erin a moderator, gone a removed member), their pages, friends,
-- galleries, images, a blog, clubs, a forum, videos, the comments and tags of the sample articles.
-- Applied at every start: adds only what is missing.
INSERT INTO cms_page_type (id, name) VALUES
    (1, 'Start'), (2, 'News'), (3, 'Forum'), (4, 'Members'), (5, 'MyFriends'), (6, 'MyImageGallery'), (7, 'OpenIDConfirm'),
    (8, 'Search'), (9, 'VideoPlayer'), (10, 'ViewImage'), (11, 'MyPage'), (12, 'MyBlog'), (13, 'ImageGalleries'),
    (14, 'VideoGallery'), (15, 'Club')
    ON CONFLICT DO NOTHING;
INSERT INTO cms_page_type_property (page_type_id, name, required, sort_index) VALUES
    (2, 'MainIntro', false, 1), (2, 'MainBody', false, 2), (2, 'AuthorName', false, 3), (2, 'CommunityTags', false, 4),
    (2, 'ForumRoomAssociation', false, 5), (2, 'EnableCommentsAndRating', false, 6), (2, 'CommentsNeedModeration', false, 7),
    (3, 'MainBody', false, 1), (3, 'IntroImageUrl', false, 2), (3, 'IntroImageAlt', false, 3),
    (4, 'MainBody', false, 1), (4, 'IntroImageUrl', false, 2), (4, 'IntroImageAlt', false, 3)
    ON CONFLICT DO NOTHING;
INSERT INTO cms_page (id, name, page_type_id, link_url, saved, changed_by, status, readers, parent_id, guid, created, created_by) VALUES
    (1, 'Start', 1, '/Templates/RelatePlus/Pages/Start.aspx?id=1', now(), 'admin', 3, 'Everyone', NULL, '00000000-0000-0000-0000-000000000001', now() - interval '30 days', 'admin'),
    (2, 'Photo contest', 2, '/Templates/RelatePlus/Pages/News.aspx?id=2', now(), 'editor', 3, 'Everyone', 1, '11111111-1111-1111-1111-111111111111', now() - interval '2 days', 'editor'),
    (3, 'Forum', 3, '/Templates/RelatePlus/Pages/Forum.aspx?id=3', now(), 'admin', 3, 'Everyone', 1, '00000000-0000-0000-0000-000000000003', now() - interval '30 days', 'admin'),
    (4, 'Members', 4, '/Templates/RelatePlus/Pages/Members.aspx?id=4', now(), 'admin', 3, 'Everyone', 1, '00000000-0000-0000-0000-000000000004', now() - interval '30 days', 'admin'),
    (5, 'Friends', 5, '/Templates/RelatePlus/Pages/MyFriends.aspx?id=5', now(), 'admin', 3, 'Everyone', 1, '00000000-0000-0000-0000-000000000005', now() - interval '30 days', 'admin'),
    (6, 'My image gallery', 6, '/Templates/RelatePlus/Pages/MyImageGallery.aspx?id=6', now(), 'admin', 3, 'Everyone', 1, '00000000-0000-0000-0000-000000000006', now() - interval '30 days', 'admin'),
    (7, 'OpenID', 7, '/Templates/RelatePlus/Pages/OpenIDConfirm.aspx?id=7', now(), 'admin', 3, 'Everyone', 1, '00000000-0000-0000-0000-000000000007', now() - interval '30 days', 'admin'),
    (8, 'Search', 8, '/Templates/RelatePlus/Pages/Search.aspx?id=8', now(), 'admin', 3, 'Everyone', 1, '00000000-0000-0000-0000-000000000008', now() - interval '30 days', 'admin'),
    (9, 'Video', 9, '/Templates/RelatePlus/Pages/VideoPlayer.aspx?id=9', now(), 'admin', 3, 'Everyone', 1, '00000000-0000-0000-0000-000000000009', now() - interval '30 days', 'admin'),
    (10, 'Image', 10, '/Templates/RelatePlus/Pages/ViewImage.aspx?id=10', now(), 'admin', 3, 'Everyone', 1, '00000000-0000-0000-0000-000000000010', now() - interval '30 days', 'admin'),
    (11, 'My page', 11, '/Templates/RelatePlus/Pages/MyPage.aspx?id=11', now(), 'admin', 3, 'Everyone', 1, '00000000-0000-0000-0000-000000000011', now() - interval '30 days', 'admin'),
    (12, 'Blogs', 12, '/Templates/RelatePlus/Pages/MyBlog.aspx?id=12', now(), 'admin', 3, 'Everyone', 1, '00000000-0000-0000-0000-000000000012', now() - interval '30 days', 'admin'),
    (13, 'Image galleries', 13, '/Templates/RelatePlus/Pages/ImageGalleries.aspx?id=13', now(), 'admin', 3, 'Everyone', 1, '00000000-0000-0000-0000-000000000013', now() - interval '30 days', 'admin'),
    (14, 'Videos', 14, '/Templates/RelatePlus/Pages/VideoGallery.aspx?id=14', now(), 'admin', 3, 'Everyone', 1, '00000000-0000-0000-0000-000000000014', now() - interval '30 days', 'admin'),
    (15, 'Chess night', 2, '/Templates/RelatePlus/Pages/News.aspx?id=15', now(), 'editor', 3, 'Everyone', 1, '22222222-2222-2222-2222-222222222222', now() - interval '1 day', 'editor'),
    (16, 'Club', 15, '/Templates/RelatePlus/Pages/Club.aspx?id=16', now(), 'admin', 3, 'Everyone', 1, '00000000-0000-0000-0000-000000000016', now() - interval '30 days', 'admin')
    ON CONFLICT DO NOTHING;
INSERT INTO cms_page_property_value (page_id, name, value) VALUES
    (1, 'MainBody', '<p>Welcome to the RelatePlus community: news, a forum, members, their galleries, blogs and clubs.</p>'),
    (2, 'MainIntro', 'The summer photo contest is open.'),
    (2, 'MainBody', '<p>Send us your best summer photo before the end of the month. The members vote with the stars below.</p>'),
    (2, 'AuthorName', 'Eve Editor'), (2, 'CommunityTags', 'photo, contest'), (2, 'ForumRoomAssociation', '2'),
    (2, 'EnableCommentsAndRating', 'true'), (2, 'CommentsNeedModeration', 'false'),
    (15, 'MainIntro', 'Chess night at the club.'),
    (15, 'MainBody', '<p>The chess club meets on Thursday evening.</p>'),
    (15, 'AuthorName', 'Eve Editor'), (15, 'CommunityTags', 'games'), (15, 'ForumRoomAssociation', '3'),
    (15, 'EnableCommentsAndRating', 'true'), (15, 'CommentsNeedModeration', 'true'),
    (3, 'MainBody', '<p>Talk about photography, the contest and everything else.</p>'),
    (3, 'IntroImageUrl', '/Templates/RelatePlus/Styles/Images/forum.png'), (3, 'IntroImageAlt', 'The forum'),
    (4, 'MainBody', '<p>The members of the community.</p>'),
    (4, 'IntroImageUrl', '/Templates/RelatePlus/Styles/Images/members.png'), (4, 'IntroImageAlt', 'Our members'),
    (5, 'MainBody', '<p>Friends of the member.</p>'),
    (6, 'MainBody', '<p>The member''s image galleries.</p>')
    ON CONFLICT DO NOTHING;
INSERT INTO cms_site (name, start_page_id) VALUES ('RelatePlus', 1) ON CONFLICT DO NOTHING;

-- Members. The password is kept as 16 bytes of salt and the SHA-256 of salt and password.
INSERT INTO tblLormeVexServerCommonUser (intID, strUserName, binPassword, strPasswordProvider, strGivenName, strSurName, strEMail, datBirthDate, strCulture, blnRemoved, strAlias, datCreateDate)
    SELECT id, name, salt || sha256(salt || convert_to(name, 'UTF8')), 'LormeVexServer.Common.Security.PasswordProvider, LormeVexServer.Common',
        given, sur, name || '@example.com', '1980-05-05', 'en-US', removed, alias, now() - ((10 - id) || ' days')::interval
    FROM (VALUES (1, 'alice', 'Alice', 'Andersson', 'Alice A', false), (2, 'bob', 'Bob', 'Berg', 'Bob B', false),
                 (3, 'carol', 'Carol', 'Carlsson', 'Carol C', false), (4, 'erin', 'Erin', 'Ek', 'Erin E', false),
                 (5, 'gone', 'Gone', 'Away', 'Gone G', true)) AS u (id, name, given, sur, alias, removed),
         (SELECT '\x000102030405060708090a0b0c0d0e0f'::bytea AS salt) AS s
    ON CONFLICT DO NOTHING;
SELECT setval(pg_get_serial_sequence('tbllormevexservercommonuser', 'intid'), GREATEST(100, (SELECT max(intID) FROM tblLormeVexServerCommonUser)));
INSERT INTO tblLormeVexServerCommonGroup (intID, strName) VALUES (1, 'CommunityAdmins'), (2, 'CommunityModerators') ON CONFLICT DO NOTHING;
SELECT setval(pg_get_serial_sequence('tbllormevexservercommongroup', 'intid'), GREATEST(100, (SELECT max(intID) FROM tblLormeVexServerCommonGroup)));
INSERT INTO tblLormeVexServerCommonGroupUser (intGroupID, intUserID) VALUES (1, 1), (2, 4) ON CONFLICT DO NOTHING;

-- Their pages, galleries (the MyPage galleries 1 and 3; below them the members' own galleries) and images.
INSERT INTO tblLormeVexServerCommunityImageGallery (intID, strName, intAuthorUserID, intStatus, intParentID) VALUES
    (1, 'alice', 1, 7, 0), (2, 'Holiday', 1, 7, 1), (3, 'bob', 2, 7, 0), (4, 'Work in progress', 2, 2, 3), (5, 'Drafts', 1, 2, 1)
    ON CONFLICT DO NOTHING;
INSERT INTO tblLormeVexServerCommunityImageGallery (intID, strName, intAuthorUserID, intStatus, intParentID, strOwnerType, intOwnerID, strOwnerContext) VALUES
    (6, 'Blog images', 1, 7, 0, 'LormeVexServer.Community.Blog.Blog', 1, NULL)
    ON CONFLICT DO NOTHING;
SELECT setval(pg_get_serial_sequence('tbllormevexservercommunityimagegallery', 'intid'), GREATEST(100, (SELECT max(intID) FROM tblLormeVexServerCommunityImageGallery)));
INSERT INTO tblLormeVexServerCommunityDocumentArchive (intID, strName) VALUES (1, 'alice'), (2, 'bob') ON CONFLICT DO NOTHING;
SELECT setval(pg_get_serial_sequence('tbllormevexservercommunitydocumentarchive', 'intid'), GREATEST(100, (SELECT max(intID) FROM tblLormeVexServerCommunityDocumentArchive)));
INSERT INTO tblLormeVexServerCommunityMyPage (intID, intUserID, intImageGalleryID, intDocumentArchiveID) VALUES (1, 1, 1, 1), (2, 2, 3, 2) ON CONFLICT DO NOTHING;
SELECT setval(pg_get_serial_sequence('tbllormevexservercommunitymypage', 'intid'), GREATEST(100, (SELECT max(intID) FROM tblLormeVexServerCommunityMyPage)));
INSERT INTO tblLormeVexServerCommunityImage (intID, intImageGalleryID, strName, strDescription, binData, intAuthorUserID, intStatus, strOwnerType, intOwnerID, strOwnerContext) VALUES
    (1, 2, 'Sunset', 'The sun going down over the sea.', decode('89504e470d0a1a0a0000000d49484452000000a00000006408020000008ed4acd80000010149444154789cedd10109002010c0c08f6344631bc114228c830b30d89cbd089bef053c65709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc171171180adb051eb91920000000049454e44ae426082', 'hex'), 1, 6, NULL, NULL, NULL),
    (2, 2, 'Lost file', 'An image whose file is gone.', ''::bytea, 1, 6, NULL, NULL, NULL),
    (3, 1, 'Alice', 'Portrait', decode('89504e470d0a1a0a0000000d4948445200000050000000500802000000017365fa0000007549444154789cedcf0109002010c0408399c99cc63286b03f5880dddae78e6a7d3f000606060606061e13703de07ac0f580eb01d703ae075c0fb81e703de07ac0f580eb01d703ae075c0fb81e703de07ac0f580eb01d703ae075c0fb81e703de07ac0f580eb01d703ae075c0fb81e703de07ac0f51eac8e241d5792e4720000000049454e44ae426082', 'hex'), 1, 6, 'LormeVexServer.Community.MyPage.MyPage', 1, 'portrait'),
    (4, 2, 'Blocked', 'Removed by a moderator.', decode('89504e470d0a1a0a0000000d49484452000000a00000006408020000008ed4acd80000010149444154789cedd10109002010c0c08f6344631bc114228c830b30d89cbd089bef053c65709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc17106c7191c67709cc171171180adb051eb91920000000049454e44ae426082', 'hex'), 1, 8, NULL, NULL, NULL),
    (5, 3, 'Bob at work', 'Not checked yet.', decode('89504e470d0a1a0a0000000d49484452000000500000003c08020000007e45aadb0000006049444154789cedcf0109002010c040e318d138463586b03f5880dddaf78c6a7d3f000606060606061e13703de07ac0f580eb01d703ae075c0fb81e703de07ac0f580eb01d703ae075c0fb81e703de07ac0f580eb01d703ae075c0fb81e70bd07474e715ab79562ca0000000049454e44ae426082', 'hex'), 2, 2, NULL, NULL, NULL),
    (6, 6, 'Blog picture', 'In a blog post.', ''::bytea, 1, 6, NULL, NULL, NULL),
    (7, 1, 'Photography logo', 'The club logo.', ''::bytea, 2, 6, 'LormeVexServer.Community.Club.Club', 1, 'logotype')
    ON CONFLICT DO NOTHING;
SELECT setval(pg_get_serial_sequence('tbllormevexservercommunityimage', 'intid'), GREATEST(100, (SELECT max(intID) FROM tblLormeVexServerCommunityImage)));

-- Friends: alice has bob and carol, bob has alice.
INSERT INTO tblLormeVexServerCommunityContactRelation (intID, intContainerUserID, intContactUserID, intContactType, datCreated) VALUES
    (1, 1, 2, 1, now() - interval '10 days'), (2, 1, 3, 1, now() - interval '1 day'), (3, 2, 1, 1, now() - interval '10 days')
    ON CONFLICT DO NOTHING;
SELECT setval(pg_get_serial_sequence('tbllormevexservercommunitycontactrelation', 'intid'), GREATEST(100, (SELECT max(intID) FROM tblLormeVexServerCommunityContactRelation)));

-- Clubs: Photography (open, owned by bob), Chess (closed, owned by carol).
INSERT INTO tblLormeVexServerCommunityClub (intID, strName, strBody, intOwnerUserID, intSecurityStatus, intStatus) VALUES
    (1, 'Photography', 'For everyone who likes taking pictures.', 2, 0, 6), (2, 'Chess', 'Members only: the chess club.', 3, 1, 6)
    ON CONFLICT DO NOTHING;
SELECT setval(pg_get_serial_sequence('tbllormevexservercommunityclub', 'intid'), GREATEST(100, (SELECT max(intID) FROM tblLormeVexServerCommunityClub)));
INSERT INTO tblLormeVexServerCommunityClubMembership (intClubID, intUserID, intMembershipType) VALUES (1, 2, 0), (2, 3, 0) ON CONFLICT DO NOTHING;

-- The forum (the root forum 1) and the chess club's forum, their rooms and topics.
INSERT INTO tblLormeVexServerCommunityForum (intID, strHeader, strOwnerType, intOwnerID) VALUES
    (1, 'Community forum', NULL, NULL), (2, 'Chess club forum', 'LormeVexServer.Community.Club.Club', 2)
    ON CONFLICT DO NOTHING;
INSERT INTO tblLormeVexServerCommunityForumRoom (intID, intForumID, strHeader, strDescription) VALUES
    (1, 1, 'General', 'Anything goes.'), (2, 1, 'Photography', 'Cameras, lenses and pictures.'), (3, 2, 'Openings', 'First moves.')
    ON CONFLICT DO NOTHING;
INSERT INTO tblLormeVexServerCommunityForumTopic (intID, intRoomID, strHeader, strBody, intAuthorUserID, intStatus, datCreated) VALUES
    (1, 2, 'Best lens for portraits?', 'Which lens do you use?', 2, 6, now() - interval '3 hours'),
    (2, 2, 'Contest rules', 'One photo per member.', 1, 6, now() - interval '1 day'),
    (3, 3, 'Sicilian defence', 'Let us study it on Thursday.', 3, 6, now() - interval '2 hours'),
    (4, 1, 'Welcome', 'Say hello!', 1, 6, now() - interval '20 days')
    ON CONFLICT DO NOTHING;
SELECT setval(pg_get_serial_sequence('tbllormevexservercommunityforumtopic', 'intid'), GREATEST(100, (SELECT max(intID) FROM tblLormeVexServerCommunityForumTopic)));
INSERT INTO tblLormeVexServerCommunityForumReply (intID, intTopicID, strBody, intAuthorUserID, datCreated, datModified) VALUES
    (1, 1, 'An 85 mm.', 1, now() - interval '2 hours', now() - interval '2 hours')
    ON CONFLICT DO NOTHING;

-- Videos: one to play, one being encoded, one removed, one not checked yet.
INSERT INTO tblLormeVexServerCommunityVideo (intID, strHeader, strBody, strUrl, intAuthorUserID, intStatus, intProcessingStage) VALUES
    (1, 'Kite surfing', 'On the beach.', '~/Templates/RelatePlus/Styles/kite.mp4', 2, 6, 1),
    (2, 'Raw footage', 'Still encoding.', '~/Templates/RelatePlus/Styles/raw.mp4', 2, 6, 0),
    (3, 'Blocked video', 'Removed by a moderator.', '~/Templates/RelatePlus/Styles/blocked.mp4', 2, 8, 1),
    (4, 'Unchecked video', 'Not checked yet.', '~/Templates/RelatePlus/Styles/unchecked.mp4', 2, 2, 1)
    ON CONFLICT DO NOTHING;

-- alice's blog (her MyPage's) with two entries, in the search index; the Photography club's wall.
INSERT INTO tblLormeVexServerCommunityBlog (intID, strHeader, intBlogType, intAuthorUserID, strOwnerType, intOwnerID, strOwnerContext, intStatus) VALUES
    (1, 'Alice A', 1, 1, 'LormeVexServer.Community.MyPage.MyPage', 1, 'MyBlog', 6),
    (2, 'Photography wall', 2, 2, 'LormeVexServer.Community.Club.Club', 1, 'Wall', 6)
    ON CONFLICT DO NOTHING;
SELECT setval(pg_get_serial_sequence('tbllormevexservercommunityblog', 'intid'), GREATEST(100, (SELECT max(intID) FROM tblLormeVexServerCommunityBlog)));
INSERT INTO tblLormeVexServerCommunityBlogEntry (intID, intBlogID, strHeader, strBody, intAuthorUserID, intStatus, datCreated) VALUES
    (1, 1, 'Hello World', 'My first post about the summer contest.', 1, 6, now() - interval '5 days'),
    (2, 1, 'Second/post', 'More pictures from the holiday.', 1, 6, now() - interval '1 day'),
    (3, 2, 'Meeting on Friday', 'Bring your camera.', 2, 6, now() - interval '2 hours')
    ON CONFLICT DO NOTHING;
SELECT setval(pg_get_serial_sequence('tbllormevexservercommunityblogentry', 'intid'), GREATEST(100, (SELECT max(intID) FROM tblLormeVexServerCommunityBlogEntry)));
INSERT INTO tblLormeVexServerCommunitySearchIndex (strIndexID, strItemType, strEntityType, intEntityID, strTitle, strText, strCategories)
    SELECT substr(h, 7, 2) || substr(h, 5, 2) || substr(h, 3, 2) || substr(h, 1, 2) || '-' || substr(h, 11, 2) || substr(h, 9, 2) || '-' ||
           substr(h, 15, 2) || substr(h, 13, 2) || '-' || substr(h, 17, 4) || '-' || substr(h, 21, 12),
           'LormeVexServer.Community.Blog.Entry', 'LormeVexServer.Community.Blog.Entry', id, header, body, 'Entry'
    FROM (SELECT intID AS id, strHeader AS header, strBody AS body, md5('LormeVexServer.Community.Blog.Entry:' || intID) AS h FROM tblLormeVexServerCommunityBlogEntry WHERE intBlogID = 1) AS e
    ON CONFLICT DO NOTHING;

-- The sample articles as entities of the dynamic data store, their tags, and a comment.
INSERT INTO dds_entity_value (store_name, item_id, property, value) VALUES
    ('LormeVexServer.Sample.DynamicDataStoreEntity.CMSPageEntity', 1, 'PageGuid', '11111111-1111-1111-1111-111111111111'),
    ('LormeVexServer.Sample.DynamicDataStoreEntity.CMSPageEntity', 1, 'PageLanguage', 'en'),
    ('LormeVexServer.Sample.DynamicDataStoreEntity.CMSPageEntity', 1, 'PageWorkID', '0'),
    ('LormeVexServer.Sample.DynamicDataStoreEntity.CMSPageEntity', 1, 'Status', '6'),
    ('LormeVexServer.Sample.DynamicDataStoreEntity.CMSPageEntity', 1, 'PreviousStatus', '0'),
    ('LormeVexServer.Sample.DynamicDataStoreEntity.CMSPageEntity', 2, 'PageGuid', '22222222-2222-2222-2222-222222222222'),
    ('LormeVexServer.Sample.DynamicDataStoreEntity.CMSPageEntity', 2, 'PageLanguage', 'en'),
    ('LormeVexServer.Sample.DynamicDataStoreEntity.CMSPageEntity', 2, 'PageWorkID', '0'),
    ('LormeVexServer.Sample.DynamicDataStoreEntity.CMSPageEntity', 2, 'Status', '6'),
    ('LormeVexServer.Sample.DynamicDataStoreEntity.CMSPageEntity', 2, 'PreviousStatus', '0')
    ON CONFLICT DO NOTHING;
INSERT INTO tblLormeVexServerCommonEntityTag (strEntityType, intEntityID, strTag, intUserID) VALUES
    ('LormeVexServer.Sample.DynamicDataStoreEntity.CMSPageEntity', 1, 'photo', 0),
    ('LormeVexServer.Sample.DynamicDataStoreEntity.CMSPageEntity', 1, 'contest', 0),
    ('LormeVexServer.Sample.DynamicDataStoreEntity.CMSPageEntity', 2, 'games', 0),
    ('LormeVexServer.Community.Club.Club', 1, 'photo', 2),
    ('LormeVexServer.Community.Club.Club', 2, 'games', 3),
    ('LormeVexServer.Community.ImageGallery.Image', 1, 'sunset', 1),
    ('LormeVexServer.Community.ImageGallery.Image', 1, 'sea', 1),
    ('LormeVexServer.Community.ImageGallery.ImageGallery', 2, 'holiday', 1),
    ('LormeVexServer.Community.Forum.Topic', 1, 'lens', 2),
    ('LormeVexServer.Community.VideoGallery.Video', 1, 'kite', 2)
    ON CONFLICT DO NOTHING;
INSERT INTO tblLormeVexServerCommonComment (intID, strEntityType, intEntityID, strHeader, strBody, intAuthorUserID, intStatus, datCreated) VALUES
    (1, 'LormeVexServer.Sample.DynamicDataStoreEntity.CMSPageEntity', 1, 'Great contest', 'I will send my sunset!', 3, 6, now() - interval '1 day')
    ON CONFLICT DO NOTHING;
SELECT setval(pg_get_serial_sequence('tbllormevexservercommoncomment', 'intid'), GREATEST(100, (SELECT max(intID) FROM tblLormeVexServerCommonComment)));
