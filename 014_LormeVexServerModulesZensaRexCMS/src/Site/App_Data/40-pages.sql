-- Sample pages of the tracker site: Start (1) with News (2) and About (3) below it.
INSERT INTO cms_page_type (id, name) VALUES (1, 'Standard page') ON CONFLICT DO NOTHING;
INSERT INTO cms_page (id, name, page_type_id, link_url, saved, changed_by, status, parent_id) VALUES
    (1, 'Start', 1, '/Default.aspx?id=1', now(), 'admin', 3, NULL),
    (2, 'News', 1, '/Default.aspx?id=2', now(), 'admin', 3, 1),
    (3, 'About', 1, '/Default.aspx?id=3', now(), 'admin', 3, 1)
ON CONFLICT DO NOTHING;
