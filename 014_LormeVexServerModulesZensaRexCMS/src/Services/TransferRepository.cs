/*
 * Stores each tracked page hit as a row in a hits table through a stored procedure. It reads the
 * rows back as time-windowed visit lists, per-page-pair transfer counts, the ten busiest page
 * pairs, and visitor and hit counts for the last hour. The constructor builds every SQL text once,
 * with placeholders in the provider's format. Every read goes through CreateBetweenCommand, which
 * binds the application ID and a date range to those placeholders. Node IDs from transfer rows are
 * turned into page objects through the page repository passed in.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using LormeVexServer.Data;
using LormeVexServer.DataAccess;
using LormeVexServer.Modules.ZensaRex.Models;

namespace LormeVexServer.Modules.ZensaRex.CMS.Services
{
    /// <summary>
    /// TransferRepository provides access to the SQL database where we store visitor tracking information
    /// </summary>
    public class TransferRepository : ITransferRepository
    {
        private readonly DatabaseFactory _dbFactory;
        private readonly IPageRepository _pages;
        private readonly string _insertCommand;

        private readonly string _selectAllQuery;
        private readonly string _aggregateTransfersQuery;
        private readonly string _aggregateHighwaysQuery;
        private readonly string _aggregateVisitorsQuery;
        private readonly string _aggregateHitsQuery;
        private readonly string _recentVisitors;
        private readonly string _recentTransfers;
        private readonly string _applicationId;
        private bool _isOracle;

        /// <summary>
        /// Create a repository for the transfers of an application
        /// </summary>
        /// <param name="applicationId">The application whose transfers are stored</param>
        /// <param name="pages">A Pages instance for data retrieval</param>
        public TransferRepository(string applicationId, IPageRepository pages)
        {
            _applicationId = applicationId;
            _pages = pages;
            // Both fields must be set before the query building below, because GetParameterName
            // reads them. A null factory is rejected here instead of failing on the first query.
            _dbFactory = DataAccessBase.DatabaseFactory;
            _isOracle = DataAccessBase.IsOracle;
            if (_dbFactory == null)
                throw new ApplicationException("DataAccessBase.DatabaseFactory was null which is not expected at this point. The class has probably been created before LormeVexServer had a chance to initialize");

            _insertCommand = "zensarexRegisterVisit";
            // Every query text uses the same three placeholder names: ApplicationId, MinDate and
            // MaxDate. CreateBetweenCommand binds exactly those, so a query needing other
            // parameters could not be run through it.
            _selectAllQuery = string.Format("SELECT VisitorId, ApplicationId, VisitorHostAddress, NodeId, VisitDate FROM zensarexHits " +
                "WHERE ApplicationId = {0} AND VisitDate BETWEEN {1} AND {2}", GetParameterName("ApplicationId"), GetParameterName("MinDate"), GetParameterName("MaxDate"));
            // Counts moves between two different pages. Rows without a previous node, and rows
            // whose previous node equals the current one, are excluded before grouping by page
            // pair. For example, hits A→B, A→B, B→A and B→B give (A,B,2) and (B,A,1).
            _aggregateTransfersQuery = string.Format("SELECT PreviousNodeId, NodeId, Count(VisitDate) As Transfers " +
                                                     "FROM zensarexHits WHERE ApplicationId = {0} " +
                                                     "AND PreviousNodeId IS NOT NULL " +
                                                     "AND PreviousNodeId <> NodeId " +
                                                     "AND VisitDate BETWEEN {1} AND {2} " +
                                                     "GROUP BY PreviousNodeId, NodeId", GetParameterName("ApplicationId"), GetParameterName("MinDate"), GetParameterName("MaxDate"));

            // Oracle takes no TOP clause, so the grouping is sorted inside a subquery and then cut
            // to ten rows with rownum. The sort must happen before the rownum filter. The extra
            // rownum column is ignored, because GetTransfersForQuery reads only the first three
            // columns.
            if (_isOracle)
            {
                _aggregateHighwaysQuery = string.Format(
                    @"SELECT PreviousNodeId,NodeId,transfers, rownum 
                      FROM (
                        SELECT PreviousNodeId, NodeId, Count(VisitDate) As Transfers
                          FROM zensarexHits WHERE ApplicationId = {0}
                        AND PreviousNodeId IS NOT NULL
                        AND PreviousNodeId <> NodeId
                        AND VisitDate >= {1}
                        AND VisitDate <= {2}
                        GROUP BY PreviousNodeId, NodeId ORDER BY Transfers DESC)
                      WHERE rownum <= 10", GetParameterName("ApplicationId"), GetParameterName("MinDate"), GetParameterName("MaxDate"));
            }
            else
            {
                _aggregateHighwaysQuery = string.Format("SELECT Top 10 PreviousNodeId, NodeId, Count(VisitDate) As Transfers " +
                                                        "FROM zensarexHits WHERE ApplicationId = {0} " +
                                                         "AND PreviousNodeId IS NOT NULL " +
                                                         "AND PreviousNodeId <> NodeId " +
                                                         "AND VisitDate BETWEEN {1} AND {2} " +
                                                         "GROUP BY PreviousNodeId, NodeId ORDER BY Transfers DESC", GetParameterName("ApplicationId"), GetParameterName("MinDate"), GetParameterName("MaxDate"));
            }

            // Returns, for each visitor with a hit in the window, the row whose VisitDate equals
            // that visitor's latest VisitDate. The subquery looks at all rows without the
            // application or date filter. So a visitor whose latest row falls outside the window
            // is left out, and two rows sharing the latest timestamp both come back.
            _recentVisitors = string.Format("SELECT h1.VisitorId, h1.VisitorHostAddress, h1.NodeId, h1.VisitDate FROM zensarexHits h1 WHERE ApplicationId = {0} AND h1.VisitDate BETWEEN {1} AND {2} " +
                                              "AND h1.VisitDate = (SELECT Max(h2.VisitDate) FROM zensarexHits h2 WHERE h2.VisitorId=h1.VisitorId)", GetParameterName("ApplicationId"), GetParameterName("MinDate"), GetParameterName("MaxDate"));

            // Counts each visitor ID once, however many hits it has in the range. GetStatistics
            // reads this single column at index 0.
            _aggregateVisitorsQuery = string.Format(
                @"SELECT Count(distinct VisitorId) cVisitorId 
                                                        FROM zensarexHits
                                                        WHERE ApplicationId = {0} AND VisitDate >= {1}
                                                        AND VisitDate <= {2}", GetParameterName("ApplicationId"), GetParameterName("MinDate"), GetParameterName("MaxDate"));

            _aggregateHitsQuery = string.Format(
                @"SELECT COUNT(*) AS HitsPerHour  
                                                    FROM zensarexHits
                                                    WHERE ApplicationId = {0} AND VisitDate >= {1}
                                                    AND VisitDate <= {2}", GetParameterName("ApplicationId"), GetParameterName("MinDate"), GetParameterName("MaxDate"));

            // Unlike _recentVisitors, this keeps every hit in the window, oldest first, so the
            // caller sees them in the order they happened.
            _recentTransfers =
                string.Format(
                    @"SELECT h1.VisitorId, h1.VisitorHostAddress, h1.NodeId, h1.VisitDate
                        FROM zensarexHits h1 WHERE ApplicationId = {0} AND h1.VisitDate BETWEEN {1} AND {2}
                        ORDER BY h1.VisitDate ASC",
                    GetParameterName("ApplicationId"), GetParameterName("MinDate"), GetParameterName("MaxDate"));
        }

        /// <summary>
        /// On Oracle, a colon is prepended to whatever name the factory produces.
        /// CreateBetweenCommand passes the same logical names to CreateParameter.
        /// </summary>
        private string GetParameterName(string name)
        {
            if (_isOracle)
            {
                return ":" + _dbFactory.ProviderSpecificParameterName(name);
            }
            return _dbFactory.ProviderSpecificParameterName(name);
        }

        /// <summary>
        /// Writes transfer data to the database.
        /// </summary>
        /// <param name="visitorId">The unique ID of the visitor.</param>
        /// <param name="visitorHostAddress">The IP address of the visitor.</param>
        /// <param name="nodeId">The ID of the node of this transfer.</param>
        protected virtual void Write(string visitorId, string visitorHostAddress, int nodeId)
        {
            // Each hit gets its own connection and transaction. The row counts only once Commit is
            // reached; if ExecuteNonQuery throws, the using blocks dispose the transaction without
            // committing.
            using (DbConnection conn = _dbFactory.CreateConnection())
            {
                var cmd = _dbFactory.CreateCommand();
                cmd.Connection = conn;

                using (DbTransaction transaction = conn.BeginTransaction())
                {
                    cmd.Transaction = transaction;
                    cmd.CommandText = _insertCommand;
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    // The connection-aware overload is tried first, and the plain overload is used
                    // when it returns null.
                    var visitorParam = (_dbFactory.CreateTextParameter("VisitorId", visitorId, conn, transaction) ?? _dbFactory.CreateTextParameter("VisitorId", visitorId));
                    cmd.Parameters.Add(visitorParam);
                    cmd.Parameters.Add(_dbFactory.CreateParameter("ApplicationId", _applicationId));
                    cmd.Parameters.Add(_dbFactory.CreateParameter("VisitorHostAddress", visitorHostAddress));
                    cmd.Parameters.Add(_dbFactory.CreateParameter("NodeId", nodeId));
                    // The visit time comes from the web server's local clock at write time, the
                    // same clock the read methods use for their ranges.
                    cmd.Parameters.Add(_dbFactory.CreateParameter("VisitDate", DateTime.Now));
                    cmd.ExecuteNonQuery();

                    transaction.Commit();
                }
            }
        }

        #region ITransferStore Members

        public void AddTransfer(VisitorMessageData hit)
        {
            Write(hit.VisitorId, hit.VisitorHostAddress, hit.CurrentNodeId);
        }

        #endregion

        #region ITransferStore Members

        public IList<Transfer> GetAllTransfers()
        {
            return GetTransfersForQuery(_aggregateTransfersQuery);
        }

        #endregion

        #region ITransferStore Members

        public IList<Transfer> GetHighways()
        {
            return GetTransfersForQuery(_aggregateHighwaysQuery);
        }

        #endregion

        #region ITransferStore Members

        public IList<VisitorMessageData> GetRecentUsers()
        {
            // The window is the last two minutes, so a visitor counts as current only with a hit
            // in that span. Each result carries an empty referrer, since referrers are not read
            // back.
            List<VisitorMessageData> messages = new List<VisitorMessageData>();

            using (var conn = _dbFactory.CreateConnection())
            using (var reader = CreateBetweenCommand(DateTime.Now.AddMinutes(-2), DateTime.Now, conn, _recentVisitors)
                                    .ExecuteReader())
            {
                while (reader.Read())
                {
                    // Column indexes follow the SELECT order: VisitorId, VisitorHostAddress,
                    // NodeId, VisitDate. The constructor takes ID, node, address, so it reads
                    // indexes 0, 2, 1.
                    var message = new VisitorMessageData(reader.GetString(0), reader.GetInt32(2), reader.GetString(1),"");
                    message.LastActivity = reader.GetDateTime(3);
                    messages.Add(message);
                }
            }

            return messages;
        }

        #endregion

        #region ITransferStore Members

        /// <summary>
        /// Both range ends are inclusive because the query uses BETWEEN. A hit stamped exactly on a
        /// shared boundary can be returned by two consecutive calls.
        /// </summary>
        public IList<VisitorMessageData> GetVisits(DateTime fromTime, DateTime toTime)
        {
            var messages = new List<VisitorMessageData>();

            using (DbConnection conn = _dbFactory.CreateConnection())
            using (DbDataReader reader = CreateBetweenCommand(fromTime, toTime, conn, _recentTransfers)
                                    .ExecuteReader())
            {
                while (reader.Read())
                {
                    var message = new VisitorMessageData(reader.GetString(0),
                                                         reader.GetInt32(2),
                                                         reader.GetString(1),
                                                         string.Empty);
                    message.LastActivity = reader.GetDateTime(3);
                    messages.Add(message);
                }
            }

            return messages;
        }

        #endregion

        /// <summary>
        /// The range runs from midnight today to now, so the results start over each day. Both node
        /// IDs of a row go through the page repository, which can return null for pages the current
        /// user may not read.
        /// </summary>
        private IList<Transfer> GetTransfersForQuery(string query)
        {
            using (var conn = _dbFactory.CreateConnection())
            using (var reader = CreateBetweenCommand(DateTime.Today, DateTime.Now, conn, query)
                                   .ExecuteReader())
            {
                var transfers = new List<Transfer>();
                while (reader.Read())
                {
                    Node from = _pages.GetPage(reader.GetInt32(0));
                    Node to = _pages.GetPage(reader.GetInt32(1));
                    int visits = reader.GetInt32(2);

                    transfers.Add(new Transfer(from, to, visits));
                }
                return transfers;
            }
        }

        /// <summary>
        /// Builds an unexecuted command on the caller's connection with the three shared
        /// parameters. The caller owns the connection and disposes it.
        /// </summary>
        private DbCommand CreateBetweenCommand(DateTime from, DateTime to, DbConnection conn, string query)
        {
            var cmd = _dbFactory.CreateCommand();
            cmd.Connection = conn;
            cmd.CommandText = query;
            cmd.Parameters.Add(_dbFactory.CreateParameter("ApplicationId", _applicationId));
            cmd.Parameters.Add(_dbFactory.CreateParameter("MinDate", from));
            cmd.Parameters.Add(_dbFactory.CreateParameter("MaxDate", to));
            return cmd;
        }

        #region ITransferStore Members

        /// <summary>
        /// Both counts cover the hour before the call and run one after the other on the same
        /// connection. The first reader is disposed before the second command executes. A query
        /// returning no row leaves its count at zero.
        /// </summary>
        public SiteStatistics GetStatistics()
        {
            var hits = 0;
            var visitors = 0;

            using (DbConnection conn = _dbFactory.CreateConnection())
            {
                var vsCmd = CreateBetweenCommand(DateTime.Now.AddHours(-1), DateTime.Now, conn, _aggregateVisitorsQuery);
                using (var reader = vsCmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        visitors = reader.GetInt32(0);
                    }

                }
                var hsCmd = CreateBetweenCommand(DateTime.Now.AddHours(-1), DateTime.Now, conn, _aggregateHitsQuery);
                using (var reader = hsCmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        hits = reader.GetInt32(0);
                    }
                }
            }
            return new SiteStatistics(visitors, hits);
        }

        #endregion
    }
}
