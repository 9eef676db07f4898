-- Stand-in for the CMS engine: its tables in PostgreSQL.
CREATE TABLE IF NOT EXISTS cms_page_type (
    id int PRIMARY KEY,
    name text NOT NULL UNIQUE
);
CREATE TABLE IF NOT EXISTS cms_page_type_property (
    page_type_id int NOT NULL REFERENCES cms_page_type (id),
    name text NOT NULL,
    required boolean NOT NULL DEFAULT false,
    sort_index int NOT NULL DEFAULT 0,
    PRIMARY KEY (page_type_id, name)
);
-- readers: the users and roles that may read the page, comma-separated ("Everyone" for all).
CREATE TABLE IF NOT EXISTS cms_page (
    id int PRIMARY KEY,
    name text NOT NULL,
    page_type_id int NOT NULL REFERENCES cms_page_type (id),
    link_url text NOT NULL,
    saved timestamp NOT NULL,
    changed_by text NOT NULL,
    status int NOT NULL,
    readers text NOT NULL DEFAULT 'Everyone'
);
-- category: 1 page (page_id), 2 file, 3 directory (virtual_path; new_virtual_path when moved).
CREATE TABLE IF NOT EXISTS cms_change_log (
    sequence bigserial PRIMARY KEY,
    category int NOT NULL,
    action int NOT NULL,
    changed timestamp NOT NULL DEFAULT now(),
    changed_by text NOT NULL,
    page_id int,
    virtual_path text,
    new_virtual_path text
);
-- link_status: a WebExceptionStatus value when the link is broken, null when it works.
CREATE TABLE IF NOT EXISTS cms_soft_link (
    owner_page_id int NOT NULL,
    url text NOT NULL,
    last_checked timestamp,
    first_date_broken timestamp,
    link_status int,
    http_status int,
    PRIMARY KEY (owner_page_id, url)
);
-- access: AccessLevel flags (Read 1, Create 2, Edit 4, Delete 8, Publish 16, Administer 32).
CREATE TABLE IF NOT EXISTS cms_directory_access (
    virtual_path text NOT NULL,
    principal text NOT NULL,
    access int NOT NULL,
    PRIMARY KEY (virtual_path, principal)
);
CREATE TABLE IF NOT EXISTS cms_file_checkout (
    virtual_path text PRIMARY KEY,
    checked_out_by text NOT NULL
);
CREATE TABLE IF NOT EXISTS cms_profile_favourite (
    user_name text NOT NULL,
    virtual_path text NOT NULL,
    PRIMARY KEY (user_name, virtual_path)
);
-- language: the language of the user interface the user chose (LormeVexServerProfile.Language).
CREATE TABLE IF NOT EXISTS cms_profile_language (
    user_name text PRIMARY KEY,
    language text NOT NULL
);
