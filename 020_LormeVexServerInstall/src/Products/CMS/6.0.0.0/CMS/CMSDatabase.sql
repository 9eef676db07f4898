---<settings>
---  <validatingquery>SELECT CASE WHEN OBJECT_ID('tblPageType') IS NULL THEN 1 ELSE 0 END, NULL</validatingquery>
---  <prequery>SELECT CASE WHEN DB_NAME() = 'master' THEN -1 ELSE 1 END, 'The CMS tables are not made in master'</prequery>
---  <postquery>SELECT CASE WHEN EXISTS (SELECT * FROM cms_page WHERE id = 1) THEN 1 ELSE -1 END, 'The root page was not made'</postquery>
---</settings>
-- The database of a LormeVexServer CMS site: its page types (tblPageType, with the page each built-in
-- type is edited in), its pages in a tree, each in one language, its sites with their start pages,
-- and the framework's data store with the store of the site's forms. The header runs the script only
-- where there is no tblPageType yet.
CREATE TABLE tblPageType (
    pkID int NOT NULL PRIMARY KEY,
    Name nvarchar(255) NOT NULL UNIQUE,
    Filename nvarchar(255) NULL
)
GO
CREATE VIEW cms_page_type AS SELECT pkID AS id, Name AS name FROM tblPageType
GO
CREATE TABLE cms_page_type_property (
    page_type_id int NOT NULL REFERENCES tblPageType (pkID),
    name nvarchar(255) NOT NULL,
    required bit NOT NULL DEFAULT 0,
    sort_index int NOT NULL DEFAULT 0,
    PRIMARY KEY (page_type_id, name)
)
GO
CREATE TABLE cms_page (
    id int NOT NULL PRIMARY KEY,
    name nvarchar(255) NOT NULL,
    page_type_id int NOT NULL REFERENCES tblPageType (pkID),
    link_url nvarchar(255) NOT NULL,
    saved datetime NOT NULL DEFAULT GETDATE(),
    changed_by nvarchar(255) NOT NULL,
    status int NOT NULL,
    readers nvarchar(255) NOT NULL DEFAULT 'Everyone',
    parent_id int NULL REFERENCES cms_page (id),
    language nvarchar(16) NOT NULL DEFAULT 'en'
)
GO
CREATE TABLE cms_site (
    name nvarchar(255) NOT NULL PRIMARY KEY,
    start_page_id int NULL REFERENCES cms_page (id)
)
GO
CREATE TABLE dds_store (
    name nvarchar(255) NOT NULL PRIMARY KEY,
    type_name nvarchar(255) NOT NULL
)
GO
CREATE TABLE dds_store_property (
    store_name nvarchar(255) NOT NULL REFERENCES dds_store (name),
    name nvarchar(255) NOT NULL,
    PRIMARY KEY (store_name, name)
)
GO
CREATE TABLE dds_item_value (
    store_name nvarchar(255) NOT NULL REFERENCES dds_store (name),
    item_id int NOT NULL,
    property nvarchar(255) NOT NULL,
    value ntext NULL,
    PRIMARY KEY (store_name, item_id, property)
)
GO
INSERT INTO tblPageType (pkID, Name, Filename) VALUES (1, 'SysRoot', NULL)
INSERT INTO tblPageType (pkID, Name, Filename) VALUES (2, 'SysRecycleBin', NULL)
INSERT INTO tblPageType (pkID, Name, Filename) VALUES (3, 'Standard page', '/Templates/Page.aspx')
INSERT INTO cms_page_type_property (page_type_id, name, required, sort_index) VALUES (3, 'MainBody', 0, 1)
INSERT INTO cms_page (id, name, page_type_id, link_url, changed_by, status, parent_id) VALUES (1, 'Root', 1, '/', 'Installer', 3, NULL)
INSERT INTO cms_page (id, name, page_type_id, link_url, changed_by, status, parent_id) VALUES (2, 'Recycle Bin', 2, '/', 'Installer', 3, 1)
INSERT INTO cms_page (id, name, page_type_id, link_url, changed_by, status, parent_id) VALUES (3, 'Start', 3, '/Templates/Page.aspx?id=3', 'Installer', 3, 1)
INSERT INTO cms_site (name, start_page_id) VALUES ('Default', 3)
INSERT INTO dds_store (name, type_name) VALUES ('XForms', 'LormeVexServer.XForms.XForm')
INSERT INTO dds_store_property (store_name, name) VALUES ('XForms', 'FormName')
INSERT INTO dds_store_property (store_name, name) VALUES ('XForms', 'FormDefinition')
GO
