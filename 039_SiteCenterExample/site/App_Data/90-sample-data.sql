-- The sample site's data for the CMS stand-in: page types, pages, their changes and broken links,
-- the access rights of the file folders and a favourite folder. Applied at every start: adds only
-- what is missing.
INSERT INTO cms_page_type (id, name) VALUES (1, 'Standard page'), (2, 'News item') ON CONFLICT DO NOTHING;
INSERT INTO cms_page_type_property (page_type_id, name, required, sort_index) VALUES
    (1, 'MainBody', false, 1), (1, 'MetaDescription', false, 2),
    (2, 'MainIntro', false, 1), (2, 'MainBody', true, 2), (2, 'MetaDescription', false, 3)
    ON CONFLICT DO NOTHING;
INSERT INTO cms_page (id, name, page_type_id, link_url, saved, changed_by, status, readers) VALUES
    (1, 'Start', 1, '/Templates/Page.aspx?id=1', now() - interval '3 days', 'admin', 3, 'Everyone'),
    (2, 'News', 1, '/Templates/Page.aspx?id=2', now() - interval '2 days', 'editor', 3, 'Everyone'),
    (3, 'Summer opening hours', 2, '/Templates/Page.aspx?id=3', now() - interval '1 day', 'editor', 3, 'Everyone'),
    (4, 'Staff party', 2, '/Templates/Page.aspx?id=4', now() - interval '2 hours', 'admin', 2, 'editor,admin'),
    (5, 'Price list', 1, '/Templates/Page.aspx?id=5', now() - interval '1 hour', 'editor', 3, 'Everyone')
    ON CONFLICT DO NOTHING;
-- Page changes (category 1; action 4 saved, 6 published, 2 other) in the order they were made.
INSERT INTO cms_change_log (category, action, changed, changed_by, page_id)
    SELECT category, action, changed, changed_by, page_id FROM (VALUES
        (1, 6, now() - interval '3 days', 'admin', 1),
        (1, 6, now() - interval '2 days', 'editor', 2),
        (1, 2, now() - interval '2 days', 'editor', 2),
        (1, 6, now() - interval '1 day', 'editor', 3),
        (1, 4, now() - interval '2 hours', 'admin', 4),
        (1, 4, now() - interval '1 hour', 'editor', 5),
        (1, 6, now() - interval '1 hour', 'editor', 5)
    ) AS v (category, action, changed, changed_by, page_id)
    WHERE NOT EXISTS (SELECT 1 FROM cms_change_log WHERE category = 1);
INSERT INTO cms_soft_link (owner_page_id, url, last_checked, first_date_broken, link_status, http_status) VALUES
    (2, 'http://gone.example/old-news', now() - interval '1 day', now() - interval '10 days', 7, 404),
    (3, 'http://nohost.example/', now() - interval '1 day', now() - interval '5 days', 1, NULL),
    (4, 'http://slow.example/', now() - interval '1 day', now() - interval '2 days', 14, NULL),
    (5, 'http://working.example/', now() - interval '1 day', NULL, NULL, NULL)
    ON CONFLICT DO NOTHING;
-- Global files and page files: everyone may read, add and replace; Documents: everyone may only read.
INSERT INTO cms_directory_access (virtual_path, principal, access) VALUES
    ('/Global/', 'Everyone', 7),
    ('/PageFiles/', 'Everyone', 7),
    ('/Documents/', 'Everyone', 1)
    ON CONFLICT DO NOTHING;
INSERT INTO cms_profile_favourite (user_name, virtual_path) VALUES ('editor', '/Global/Images/') ON CONFLICT DO NOTHING;
