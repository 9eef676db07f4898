-- The dynamic data store of the templates' sample (DynamicDataStoreEntityProvider): one row per data
-- member of a stored entity, in the store of its type.
CREATE TABLE IF NOT EXISTS dds_entity_value (
    store_name text NOT NULL,
    item_id int NOT NULL,
    property text NOT NULL,
    value text,
    PRIMARY KEY (store_name, item_id, property)
);
