using System.Collections;
using System.Configuration.Install;
using System.Data.SqlClient;
using System;
using System.IO;
using System.Xml;
using System.Text;

namespace LormeVexServer.Install.SqlServer.Installers
{
    /// <summary>
    /// Installer for executing DatabaseInstaller sql-scripts
    /// </summary>
    internal class LormeVexServerSqlScriptInstaller : SqlScriptInstaller
	{
        private XmlDocument _xmlQuery;

        internal LormeVexServerSqlScriptInstaller(InstallationManager installationManager, string sqlServerName, string databaseName, string loginName, string loginPassword, string scriptFilePath, bool avoidDbTransaction)
            :base(installationManager, sqlServerName, databaseName, loginName, loginPassword, scriptFilePath, avoidDbTransaction)
        {

        }
        
        #region Handling xml script fr DBInstaller
        
        /// <summary>
		/// Read all lines starting with ---. Remove the lines from the sql file.
		/// </summary>
		private void ParseXmlFromFile()
		{
			// Only the first unbroken run of lines that start with "---" is read. Scanning stops
			// at the first ordinary line after that run, so later "---" lines are ignored.
			StringBuilder sb = new StringBuilder(2000);

			using (Stream stream = File.Open(ScriptFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				using (StreamReader reader = new StreamReader(stream))
				{
					bool parsingXml = false;
					string line = string.Empty;
					while ((line = reader.ReadLine()) != null)
					{
						if (string.Compare(line, 0, "---", 0, 3) == 0)
						{
							sb.Append(line.Substring(3));
							sb.Append('\n');
							parsingXml = true;
						}
						else if (parsingXml)
							break;
					}
				}
			}

			_xmlQuery = new XmlDocument();
			_xmlQuery.PreserveWhitespace = true;
			// If the file has no "---" header, the text is empty and LoadXml throws, so the script
			// cannot run.
			_xmlQuery.LoadXml(sb.ToString());
		}

		/// <summary>
		/// Executes the query held by the node and returns the integer result of the query
		/// </summary>
        private int ExecuteQueryFromNode(string nodeName)
        {
            // SelectSingleNode returns null when the node is missing, which makes this line throw.
            return ExecuteQuery(nodeName, _xmlQuery.SelectSingleNode(nodeName).InnerText);
        }

		private int ExecuteQueryFromNode(XmlNode node)
		{
			return ExecuteQuery(node.Name, node.InnerText);
		}

        private int ExecuteQuery(string nodeName, string query)
        {
            // int.MinValue is returned only when the query text is null.
            int returnValue = int.MinValue;
            string exceptionMessage = null;
            if (query == null)
            {
                return returnValue;
            }

            using (SqlCommand command = CreateCommand(false, UseTransaction))
            {
                command.CommandText = query;

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        throw new ApplicationException("DatabaseInstaller query " + nodeName + " from " + ScriptFilePath + " did not return any result");
                    }

                    // The query must return an integer in column 0 and a nullable message string
                    // in column 1.
                    returnValue = reader.GetInt32(0);
                    if (!reader.IsDBNull(1))
                    {
                        exceptionMessage = reader.GetString(1);
                    }
                }

                //When using commit we need to throw the exception after closing the reader

                if (returnValue == -1)
                {
                    throw new ApplicationException(exceptionMessage);
                }
            }

            return returnValue;
        }
		/// <summary>
		/// Executed the "validating query" and returns false if we should not continue with the script
		/// </summary>
		/// <returns></returns>
		private bool CheckConditions()
		{
			bool returnValue = false;
			
			// Only 1 (run) and 0 (skip) are accepted. Any other value, including -1, stops the
			// install.
			int result = ExecuteQueryFromNode("/settings/validatingquery");
			switch (result)
			{
				case 1: returnValue = true; break;
				case 0: returnValue = false; break;
				default: throw new Exception("Unknown result from validating query");
			}

			return returnValue;
		}

		private void ExecuteNodeGroup(string nodeName)
		{
			XmlNodeList nodes = _xmlQuery.SelectNodes(nodeName);
			foreach (XmlNode node in nodes)
			{
				ExecuteQueryFromNode(node);
			}
		}

		#endregion
		
		#region Overriden methodes
		
        public override void Install(IDictionary stateSaver)
		{
			base.Install(stateSaver);
		}
		
		/// <summary>
		/// Handle prequery/postquery xml node
		/// </summary>
		/// <param name="stateSaver"></param>
		protected override void InstallInternal(IDictionary stateSaver)
		{
			// The order is: header check, prequery nodes, main script, then postquery nodes.
			InstallationManager.WriteProgress(ProgressType.Verbose, string.Format(Properties.Resources.ExecutingDatabaseScriptFormat, ScriptFilePath));
			
			//Get installation information from the database script
			ParseXmlFromFile();

			//Check if the script should be executed
			if (!CheckConditions())
			{
                InstallationManager.WriteProgress(ProgressType.Verbose, string.Format(Properties.Resources.DiscardedDatabaseScriptFormat, ScriptFilePath));				
                return;
			}
				
			//Execute the prescript
			ExecuteNodeGroup("/settings/prequery");

			//Install the database script
			ExecuteSqlScript(ScriptFilePath, stateSaver);

			//Execute the postscript
			ExecuteNodeGroup("/settings/postquery");
		}
		#endregion
	}
}
