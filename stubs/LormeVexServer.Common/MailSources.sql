-- Stand-in for the Common framework (LormeVexServer.Common): the attribute definitions that
-- MailSources.cs reads and adds (entity type by full name, value type by assembly-qualified name).

CREATE TABLE tblLormeVexServerCommonAttribute (
    strEntityType text NOT NULL,
    strName text NOT NULL,
    strValueType text NOT NULL,
    blnHidden boolean NOT NULL,
    PRIMARY KEY (strEntityType, strName)
);

CREATE FUNCTION spLormeVexServerCommonGetAttributes(p_entityType text)
RETURNS TABLE (strName text, strValueType text, blnHidden boolean) AS $$
    SELECT strName, strValueType, blnHidden FROM tblLormeVexServerCommonAttribute
    WHERE strEntityType = p_entityType ORDER BY strName;
$$ LANGUAGE sql;

CREATE FUNCTION spLormeVexServerCommonAddAttribute(p_entityType text, p_name text, p_valueType text, p_hidden boolean)
RETURNS void AS $$
    INSERT INTO tblLormeVexServerCommonAttribute (strEntityType, strName, strValueType, blnHidden)
        VALUES (p_entityType, p_name, p_valueType, p_hidden) ON CONFLICT DO NOTHING;
$$ LANGUAGE sql;
