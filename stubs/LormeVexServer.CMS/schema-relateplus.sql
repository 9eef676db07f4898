-- Stand-in for the CMS engine: what the RelatePlus templates (019) read of pages beyond schema.sql
-- (RelatePlus.cs): each page's GUID, language, work version and creation, the values of its
-- properties (as text), the site's start page (cms_site) and the page plug-ins switched off or on.
ALTER TABLE cms_page ADD COLUMN IF NOT EXISTS guid uuid NOT NULL DEFAULT gen_random_uuid();
ALTER TABLE cms_page ADD COLUMN IF NOT EXISTS language text NOT NULL DEFAULT 'en';
ALTER TABLE cms_page ADD COLUMN IF NOT EXISTS work_id int NOT NULL DEFAULT 0;
ALTER TABLE cms_page ADD COLUMN IF NOT EXISTS created timestamp NOT NULL DEFAULT now();
ALTER TABLE cms_page ADD COLUMN IF NOT EXISTS created_by text NOT NULL DEFAULT '';
CREATE TABLE IF NOT EXISTS cms_page_property_value (
    page_id int NOT NULL,
    name text NOT NULL,
    value text,
    PRIMARY KEY (page_id, name)
);
CREATE TABLE IF NOT EXISTS cms_site (
    name text PRIMARY KEY,
    start_page_id int
);
CREATE TABLE IF NOT EXISTS cms_plugin (
    type_name text PRIMARY KEY,
    enabled boolean NOT NULL
);
