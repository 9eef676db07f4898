using System;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Xml;
using LormeVexServer.Install.SqlServer;
using LormeVexServer.Install.Database;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Xml;

namespace LormeVexServer.Community.Install
{
	public class Utilities
	{
        /// <summary>
        /// Returns the connection string named by the first matching lormeVexServerCommon node, or
        /// by the name LormeVexServerCommon when none names one; returns null when web.config is
        /// absent or the named add entry or its connectionString attribute is missing.
        /// </summary>
        internal static string GetCommonFrameworkConnectionStringFromApplication(string applicationPath, string hostName)
        {
            string configFilePath = Path.Combine(applicationPath, "web.config");
            
            if (File.Exists(configFilePath))
            {
                XmlDocument xmlDoc = new XmlDocument();

                xmlDoc.Load(configFilePath);

                // Runs on the same xmlDoc before any query, so the XPath lookups below see the
                // document as this call leaves it.
                ConfigSourceReplacer fileInfo = new ConfigSourceReplacer(new FileInfo(configFilePath), xmlDoc);                
                fileInfo.LoadConfigSourceFiles();
                                
                string connectionStringName = null;
                
                XmlNodeList commonNodes = xmlDoc.SelectNodes("/configuration/lormeVexServerCommon");                                
                foreach (XmlNode node in commonNodes)
                {
                    // With a hostName, a lormeVexServerCommon node whose siteId differs is skipped,
                    // while a node without siteId still matches. With a null hostName, the first
                    // node that names a connection string wins.
                    if (hostName != null)
                    {
                        XmlAttribute siteIdAttr = node.Attributes["siteId"];

                        if (siteIdAttr != null && siteIdAttr.Value != hostName)
                        {
                            continue;
                        }
                    }

                    XmlAttribute connectionStringNameAttr = node.Attributes["connectionStringName"];                    
                    // A matching node without connectionStringName does not end the search; the
                    // loop moves on to the next node.
                    if (connectionStringNameAttr != null)
                    {
                        connectionStringName = connectionStringNameAttr.Value;
                        break;
                    }
                }

                // An empty attribute value also falls back to the default name, just like finding
                // no node at all.
                if (string.IsNullOrEmpty(connectionStringName))
                {
                    connectionStringName = "LormeVexServerCommon";
                }
                
                // Only the first add element whose name equals the chosen name exactly is used.
                XmlNode connectionStringsNode = xmlDoc.SelectSingleNode(string.Format("/configuration/connectionStrings/add[@name = '{0}']", connectionStringName));
                if (connectionStringsNode != null)
                {
                    XmlAttribute connectionStringAttr = connectionStringsNode.Attributes["connectionString"];
                    if (connectionStringAttr != null)
                    {
                        return connectionStringAttr.Value;
                    }
                }
            }

            return null;
        }

		/// <summary>
		/// Returns true only if tblLormeVexServerCommonUser exists as a user table. A SqlException gives
		/// false; other exceptions propagate.
		/// </summary>
		public static bool LormeVexServerCommonFrameworkInstalled(SqlServerConnectionFactory sqlFactory, bool useTransaction)
		{
			try
			{
				IDbCommand cmd = null;
				// With useTransaction the factory builds the command itself; otherwise the command
				// is created on a connection from CreateConnection.
				if (useTransaction)
				{
					cmd = sqlFactory.CreateCommand(useTransaction);
				}
				else
				{
					cmd = sqlFactory.CreateConnection().CreateCommand();
				}

				cmd.CommandType = CommandType.Text;
                            
				// The batch returns a single bit: 1 when the table exists with object type U,
				// meaning a user table, otherwise 0.
				cmd.CommandText = @"IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tblLormeVexServerCommonUser]') AND type in (N'U'))
                                            SELECT CAST(1 AS bit)
                                        ELSE
                                            SELECT CAST(0 AS bit)";

				// The bit arrives as a boolean-compatible value, so Convert.ToBoolean maps 1 to
				// true and 0 to false.
				return Convert.ToBoolean(cmd.ExecuteScalar());
			}
			catch (SqlException) {}
			return false;
		}

		internal static Version GetAssemblyVersion(string assemblyPath)
		{
			Version foundVersion;
			
			if (File.Exists(assemblyPath))
			{
				try
				{
					AssemblyName assemblyName = AssemblyName.GetAssemblyName(assemblyPath);
					foundVersion = assemblyName.Version;
				}
				catch (Exception ex)
				{
					throw new ApplicationException(string.Format("Could not determine the version of the assembly '{0}'.", assemblyPath), ex);
				}
			}
			else
			{
				foundVersion = new Version(0, 0, 0, 0);
			}
			
			return foundVersion;
		}

        /// <summary>
        /// Reads the value under versionKey from tblLormeVexServerCommonSetting, or the value under
        /// oldVersionKey from tblStarSuiteSetting when only that older table exists. With neither
        /// table, the result is 0.0.0.0.
        /// </summary>
        internal static Version GetDbVersion(SqlServerConnectionFactory sqlFactory, string versionKey, string oldVersionKey)
        {
            // The using block disposes the command both on return and when the wrapped exception
            // is thrown.
            using (IDbCommand cmd = sqlFactory.CreateCommand(true))
            {
                try
                {
                    cmd.CommandType = CommandType.Text;
                    // IsNull covers a row whose strValue is NULL; when no row matches the key, the
                    // SELECT returns no row at all.
                    cmd.CommandText = @"IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tblLormeVexServerCommonSetting]') AND type in (N'U'))
                                        BEGIN
                                            SELECT IsNull(strValue, '0.0.0.0') AS strValue FROM [dbo].[tblLormeVexServerCommonSetting] WHERE strKey = @versionKey
                                        END
                                        ELSE
                                        BEGIN
                                            IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[tblStarSuiteSetting]') AND type in (N'U'))
                                            BEGIN
                                                SELECT IsNull(strValue, '0.0.0.0') AS strValue FROM [dbo].[tblStarSuiteSetting] WHERE strKey = @oldVersionKey
                                            END
                                            ELSE
                                            BEGIN
                                                SELECT '0.0.0.0' AS strValue
                                            END
                                        END";

                    IDbDataParameter versionKeyParameter = cmd.CreateParameter();
                    versionKeyParameter.ParameterName = "@versionKey";
                    // A null key is sent as an empty string so the parameter always carries a
                    // value.
                    versionKeyParameter.Value = (object)versionKey ?? string.Empty;
                    cmd.Parameters.Add(versionKeyParameter);

                    IDbDataParameter oldVersionKeyParameter = cmd.CreateParameter();
                    oldVersionKeyParameter.ParameterName = "@oldVersionKey";
                    oldVersionKeyParameter.Value = (object)oldVersionKey ?? string.Empty;
                    cmd.Parameters.Add(oldVersionKeyParameter);
                    
                    var rs = Convert.ToString(cmd.ExecuteScalar());

                    Version foundVersion;
                    if (!string.IsNullOrEmpty(rs))
                    {
                        foundVersion = new Version(rs);
                    }
                    else
                    {
                        foundVersion = new Version(0, 0, 0, 0);
                    }
                    

                    return foundVersion;
                }
                catch (Exception ex)
                {
                    // Any failure, from the SQL query or from parsing, is rethrown with the
                    // current key name and the original as inner exception.
                    throw new ApplicationException(string.Format("Could not determine the version stored in setting '{0}'.", versionKey), ex);                    
                }
            }            
        }
	}
}
