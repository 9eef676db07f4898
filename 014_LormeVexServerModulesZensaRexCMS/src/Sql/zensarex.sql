-- The visits the ZensaRex tracker registers (TransferRepository), for PostgreSQL. Each hit keeps the
-- page the visitor was on before (PreviousNodeId, null for a first hit), which the transfer queries
-- count. zensarexRegisterVisit is called as a stored procedure with the hit's values.
CREATE TABLE IF NOT EXISTS zensarexHits (
    VisitorId text NOT NULL,
    ApplicationId text NOT NULL,
    VisitorHostAddress text NOT NULL,
    NodeId int NOT NULL,
    PreviousNodeId int NULL,
    VisitDate timestamp NOT NULL
);

CREATE INDEX IF NOT EXISTS zensarexHits_VisitDate ON zensarexHits (ApplicationId, VisitDate);

DROP FUNCTION IF EXISTS zensarexRegisterVisit(text, text, text, int, timestamp);
-- The parameters are named as the caller names them (quoted, as the data provider sends them).
CREATE FUNCTION zensarexRegisterVisit("VisitorId" text, "ApplicationId" text, "VisitorHostAddress" text, "NodeId" int, "VisitDate" timestamp)
RETURNS void AS $$
    INSERT INTO zensarexHits (VisitorId, ApplicationId, VisitorHostAddress, NodeId, PreviousNodeId, VisitDate)
    SELECT $1, $2, $3, $4,
           (SELECT h.NodeId FROM zensarexHits h WHERE h.VisitorId = $1 AND h.ApplicationId = $2
            ORDER BY h.VisitDate DESC LIMIT 1),
           $5;
$$ LANGUAGE sql;
