/*
 * Reads a settings XML document from the leading lines of a SQL script file that start with "---",
 * and uses it to decide whether and how to run that script. InstallInternal parses the XML into
 * _xmlQuery, runs the validating query, and stops quietly unless it returns 1. Otherwise it runs
 * every prequery node, then the script through the base ExecuteSqlScript, then every postquery
 * node. Each query must return a row whose first column is an int and whose second column is an
 * optional message. A result of -1 from any query turns that message into an ApplicationException.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Xml;
using System.Collections;
using System.Configuration.Install;
using LormeVexServer.Install.Common;

namespace LormeVexServer.Install.SqlServer.Installers
{
    public class LormeVexServerSqlScriptInstaller : SqlScriptInstaller
    {
        /// <summary>
        /// Settings parsed from the script header. It stays null until ParseXmlFromFile runs, so
        /// the query helpers below can only work after InstallInternal has parsed the file.
        /// </summary>
        private XmlDocument _xmlQuery = null;

        #region Constructors

        public LormeVexServerSqlScriptInstaller(IProgressReporter progressReporter, Guid installationManagerId, string sqlServerName, int sqlServerPort
            , string databaseName, string loginName, string loginPassword, string scriptFilePath, bool avoidDbTransaction
            , IDictionary scriptParameters)
            : base(progressReporter, installationManagerId, sqlServerName, sqlServerPort, databaseName, loginName, loginPassword
            , scriptFilePath, avoidDbTransaction, scriptParameters)
        {
        }

        public LormeVexServerSqlScriptInstaller(InstallationManager installationManager, string sqlServerName, int sqlServerPort
            , string databaseName, string loginName, string loginPassword, string scriptFilePath, bool avoidDbTransaction
            , IDictionary scriptParameters)
            : base(installationManager, sqlServerName, sqlServerPort, databaseName, loginName, loginPassword, scriptFilePath, avoidDbTransaction, scriptParameters)
        {
        }

        #endregion

        #region Methods
        public override void Install(IDictionary stateSaver)
        {
            // Delegates unchanged to the base installer; the behaviour specific to this class is
            // in InstallInternal.
            base.Install(stateSaver);
        }

        protected override void InstallInternal(IDictionary stateSaver)
        {
            InstallationManager.WriteProgress(ProgressType.Verbose, string.Format(Properties.Resources.ExecutingDatabaseScriptFormat, ScriptFilePath));

            // Parsing must come first because CheckConditions and ExecuteNodeGroup read _xmlQuery.
            ParseXmlFromFile();

            //First check if we need to execute the query
            if (!CheckConditions())
            {
                // A validating result of 0 skips the whole script, including the pre and post
                // queries, without raising an error.
                InstallationManager.WriteProgress(ProgressType.Verbose, string.Format(Properties.Resources.DiscardedDatabaseScriptFormat, ScriptFilePath));
                return;
            }

            //Execute pre query
            ExecuteNodeGroup("/settings/prequery");

            //Execute the normal script
            ExecuteSqlScript(ScriptFilePath, ScriptParameters, stateSaver);

            //Execute post query
            ExecuteNodeGroup("/settings/postquery");
        }

        /// <summary>
        /// Builds the XML text line by line from the script: a line starting with "---" contributes
        /// its text after the prefix plus '\n'. Lines before the first such line are ignored, and
        /// the first unprefixed line after the block ends the scan, so only the first contiguous
        /// block counts. Example: "---&lt;settings&gt;", "---&lt;validatingquery&gt;SELECT 1,
        /// NULL&lt;/validatingquery&gt;", "---&lt;/settings&gt;", "CREATE TABLE ..." yields a
        /// three-line XML document, and the CREATE line stops reading. A script with no prefixed
        /// lines gives LoadXml an empty string, which throws an XmlException.
        /// </summary>
        private void ParseXmlFromFile()
        {
            StringBuilder sbXmlText = new StringBuilder(2000);
            using (Stream inps = File.Open(ScriptFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (StreamReader sr = new StreamReader(inps))
                {
                    bool fUsePrefix = false;
                    string sLine = string.Empty;

                    while ((sLine = sr.ReadLine()) != null)
                    {
                        if (String.Compare(sLine, 0, "---", 0, 3) == 0)
                        {
                            sbXmlText.Append(sLine.Substring(3));
                            sbXmlText.Append('\n');
                            fUsePrefix = true;
                        }
                        else if (fUsePrefix)
                        {
                            break;
                        }
                    }
                }
            }

            _xmlQuery = new XmlDocument();
            // Whitespace is preserved so the InnerText of each query node keeps the line breaks
            // and spacing of the SQL it holds.
            _xmlQuery.PreserveWhitespace = true;
            _xmlQuery.LoadXml(sbXmlText.ToString());
        }

        private int ExecuteQueryFromNode(string nodeName)
        {
            // The named node is required; SelectSingleNode returns null when it is absent, and
            // reading InnerText then fails.
            return ExecuteQuery(nodeName, _xmlQuery.SelectSingleNode(nodeName).InnerText);
        }

        private int ExecuteQueryFromNode(XmlNode node)
        {
            return ExecuteQuery(node.Name, node.InnerText);
        }

        /// <summary>
        /// Runs the query through a command from the shared ConnectionFactory, using the same
        /// UseTransaction choice as the script. Only the first row is read. Column 0 must be an int
        /// and column 1 must exist, although it may be NULL. No row gives an ApplicationException
        /// naming the node and the file. A value of -1 throws the message from column 1, which can
        /// be null. Any other value is returned to the caller.
        /// </summary>
        private int ExecuteQuery(string nodeName, string query)
        {
            int returnvalue = Int32.MinValue;
            string customMessage = null;

            if (query == null)
            {
                return returnvalue;
            }

            using (SqlCommand sqlCmd = (SqlCommand)ConnectionFactory.CreateCommand(UseTransaction))
            {
                sqlCmd.CommandText = query;

                using (SqlDataReader sqlReader = sqlCmd.ExecuteReader())
                {
                    if (!sqlReader.Read())
                    {
                        throw new ApplicationException("DatabaseInstaller query " + nodeName + " from " + ScriptFilePath + " did not return any result");
                    }
                    returnvalue = sqlReader.GetInt32(0);
                    if (!sqlReader.IsDBNull(1))
                    {
                        customMessage = sqlReader.GetString(1);
                    }
                }

                if (returnvalue == -1)
                {
                    throw new ApplicationException(customMessage);
                }
            }

            return returnvalue;
        }

        /// <summary>
        /// Maps the validating result to a decision: 1 runs the script, 0 skips it, and -1 has
        /// already thrown inside ExecuteQuery. Any other value, for example 2, raises an exception,
        /// so a validating query must produce exactly 0 or 1.
        /// </summary>
        private bool CheckConditions()
        {
            bool retValue = false;
            int queryResult = ExecuteQueryFromNode("/settings/validatingquery");
            switch (queryResult)
            {
                case 1:
                    retValue = true;
                    break;
                case 0:
                    retValue = false;
                    break;
                default:
                    throw new Exception("Unknown result from validating query");
            }
            return retValue;
        }

        /// <summary>
        /// Runs every node matching the XPath in document order; if none match, nothing runs.
        /// Return values are ignored except for -1, which throws in ExecuteQuery and stops the
        /// remaining nodes.
        /// </summary>
        private void ExecuteNodeGroup(string nodeName)
        {
            XmlNodeList nodeList = _xmlQuery.SelectNodes(nodeName);
            foreach (XmlNode node in nodeList)
            {
                ExecuteQueryFromNode(node);
            }
        }
        #endregion
    }
}
