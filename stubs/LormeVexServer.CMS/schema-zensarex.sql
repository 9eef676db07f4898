-- Stand-in for the CMS engine: the page tree the ZensaRex module (014) reads (DataFactory.GetChildren,
-- PageData.ParentLink in ZensaRex.cs): the parent of each page, null for the root.
ALTER TABLE cms_page ADD COLUMN IF NOT EXISTS parent_id int;
