/*
 * Drives the SQL Server install jobs end to end: each test makes a fresh, uniquely named database,
 * either through a shipped action under Actions or through a PowerShell script that RunScript
 * builds from Header plus a short body. Both routes go through DeploymentCenter.Run, and the tests
 * check its exit code, zero or not. They then read the outcome back with SqlStandIn.Query. The
 * wizard tests build a SqlServerWizardHelper over the small SqlWizard and trigger validation
 * through reflection, the same way a click on Next would.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using LormeVexServer.Install.SqlServer;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.UI.Wizards;
using Xunit;

namespace LormeVexServer.Tests
{
    /// <summary>
    /// The SQL Server jobs of the install core against the SQL Server stand-in: the shipped Database
    /// actions run by the Deployment Center, small scripts written here for what no action shows,
    /// and the SQL page of the wizards. Effects are read back through SqlClient as sa.
    /// </summary>
    public class SqlServerTests
    {
        private static readonly string Actions = Path.Combine(DeploymentCenter.Folder, "Products/CMS/6.0.0.0/Database");
        /// <summary>
        /// The param list must name every switch that RunScript passes (sqlServer, password,
        /// database, other, script, uiLevel), even when a body uses only some of them. The snap-in
        /// line loads the cmdlets that the bodies call.
        /// </summary>
        private const string Header = "param([string]$sqlServer, [string]$password, [string]$database, [string]$other, [string]$script, [string]$uiLevel)\n" +
            "Add-PSSnapin LormeVexServer.Install.SnapIn.6.0.0.0\n";

        [Fact]
        public void NewDatabaseRunsTheProductScriptAddsTheSchemasAndTheSitesLoginAsOwner()
        {
            // The site gets its own copy of the shipped web.config, so -sitePath has a file to
            // update and the test can read the connection string back from it.
            string site = Scratch.NewFolder();
            File.Copy(Path.Combine(DeploymentCenter.Folder, "Products/CMS/6.0.0.0/Site/web.config"), Path.Combine(site, "web.config"));
            string db = Name();

            // The extra switches are appended after the fixed arguments that NewDatabase always
            // passes.
            Assert.Equal(0, NewDatabase(db, "-sitePath", site, "-aspNetSchema", "-wfSchema"));

            XmlDocument config = new XmlDocument();
            config.Load(Path.Combine(site, "web.config"));
            // The queries below use the connection string found in the copied web.config, not sa.
            // The CREATE TABLE has no assertion; the test relies on that statement not failing.
            string connectionString = config.SelectSingleNode("//connectionStrings/add[@name='LormeVexServerDB']/@connectionString").Value;
            Assert.Equal(new[] { "6.0.0.0" }, SqlStandIn.Query(connectionString, "SELECT Version FROM tblVersion"));
            SqlStandIn.Query(connectionString, "CREATE TABLE tblOwnerMayCreate (n int)");
            // The four feature names appear in ORDER BY order, not in the order they were
            // installed.
            Assert.Equal(new[] { "common", "membership", "profile", "role manager" }, SqlStandIn.Query(db, "SELECT Feature FROM aspnet_SchemaVersions ORDER BY Feature"));
            // A count of 0 can only be returned if the InstanceState table exists, so this checks
            // the workflow schema.
            Assert.Equal(new[] { "0" }, SqlStandIn.Query(db, "SELECT COUNT(*) FROM InstanceState"));
        }

        [Fact]
        public void DeleteDatabaseDropsTheLoginAndTheDatabaseWithItsRecycledName()
        {
            string db = Name();
            Assert.Equal(0, NewDatabase(db));

            // -userName repeats the db + "user" convention from NewDatabase, so the action drops
            // the login that was made there.
            Assert.Equal(0, DeploymentCenter.Run(Path.Combine(Actions, "DeleteDatabase.ps1"), "-sqlServer", SqlStandIn.Name, "-database", db,
                "-loginName", "sa", "-loginPassword", SqlStandIn.Password, "-userName", db + "user", "-uiLevel", "2"));

            // The extra arguments bind to @p0 and @p1 in order. Both the database and its
            // _Recycled name must be gone.
            Assert.Empty(SqlStandIn.Query("master", "SELECT name FROM sysdatabases WHERE name IN (@p0, @p1)", db, db + "_Recycled"));
            Assert.Empty(SqlStandIn.Query("master", "SELECT name FROM syslogins WHERE name = @p0", db + "user"));
        }

        [Fact]
        public void UpgradeDatabaseRunsTheUpgradeScriptsWithTheirParametersAndRecordsTheVersion()
        {
            string db = Name();
            Assert.Equal(0, OlderDatabase(db));

            Assert.Equal(0, Upgrade(db, "-siteUrl", "http://example.test/"));

            Assert.Equal(new[] { "6.0.0.0" }, SqlStandIn.Query(db, "SELECT Version FROM tblVersion"));
            // The SiteUrl column did not exist before the upgrade, so reading it shows the upgrade
            // scripts ran with -siteUrl.
            Assert.Equal(new[] { "http://example.test/" }, SqlStandIn.Query(db, "SELECT SiteUrl FROM tblSite"));
        }

        [Fact]
        public void AddSchemasAddsTheAspNetAndWorkflowSchemasToADatabase()
        {
            string db = Name();
            Assert.Equal(0, NewDatabase(db));

            Assert.Equal(0, DeploymentCenter.Run(Path.Combine(Actions, "AddSchemas.ps1"), "-sqlServer", SqlStandIn.Name, "-database", db,
                "-loginName", "sa", "-loginPassword", SqlStandIn.Password, "-uiLevel", "2"));

            Assert.Equal(new[] { "4" }, SqlStandIn.Query(db, "SELECT COUNT(*) FROM aspnet_SchemaVersions"));
            Assert.Equal(new[] { "0" }, SqlStandIn.Query(db, "SELECT COUNT(*) FROM CompletedScope"));
        }

        [Fact]
        public void TheScriptHeaderSkipsAScriptAndAnAbortUndoesWhatItRan()
        {
            string db = Name();
            Assert.Equal(0, OlderDatabase(db));

            // The postquery aborts when the sites got no address: the added column goes too.
            Assert.NotEqual(0, Upgrade(db));
            // After the aborted run, the version row and the table columns are as OlderDatabase
            // left them.
            Assert.Equal(new[] { "5.2.375.7" }, SqlStandIn.Query(db, "SELECT Version FROM tblVersion"));
            Assert.Empty(SqlStandIn.Query(db, "SELECT name FROM syscolumns WHERE id = OBJECT_ID('tblSite') AND name = 'SiteUrl'"));

            // On a 6.0.0.0 database the validating query skips the script; on another version it aborts.
            Assert.Equal(0, Upgrade(db, "-siteUrl", "http://first.test/"));
            Assert.Equal(0, Upgrade(db, "-siteUrl", "http://second.test/"));
            // tblSite has only the 'Start' row, so one value is expected, and it is still the one
            // from the first successful upgrade.
            Assert.Equal(new[] { "http://first.test/" }, SqlStandIn.Query(db, "SELECT SiteUrl FROM tblSite"));
            SqlStandIn.Query(db, "UPDATE tblVersion SET Version = '5.1.0.0'");
            Assert.NotEqual(0, Upgrade(db, "-siteUrl", "http://third.test/"));
        }

        [Fact]
        public void ScriptBatchesEndAtGoLinesAndSkipIgnoredLines()
        {
            string db = Name();
            Assert.Equal(0, NewDatabase(db));
            // Traced through the batching: the CREATE ends at "  go  " (case and surrounding
            // spaces do not matter); insert 1 then runs as its own batch; the "-- IGNORE" line
            // with insert 2 is dropped; the repeated GO and the blank line add nothing; insert 3
            // is the final batch even without a trailing GO. That gives rows 1 and 3.
            string sql = Write("Batches.sql", "CREATE TABLE tblBatch (n int)\n  go  \nINSERT INTO tblBatch VALUES (1)\n" +
                "INSERT INTO tblBatch VALUES (2) -- IGNORE\nGO\nGO\n\nINSERT INTO tblBatch VALUES (3)\n");

            Assert.Equal(0, RunScript(db, "", sql,
                "Execute-LormeVexSqlSvrScript -SqlServerName $sqlServer -DatabaseName $database -LoginName sa -LoginPassword $password -ScriptPath $script\n"));

            Assert.Equal(new[] { "1", "3" }, SqlStandIn.Query(db, "SELECT n FROM tblBatch ORDER BY n"));
        }

        [Fact]
        public void AFailureLaterInABulkInstallUndoesTheCommandsWorkAndTheDatabaseRemoval()
        {
            string db = Name();
            string other = Name();
            Assert.Equal(0, NewDatabase(db));
            Assert.Equal(0, NewDatabase(other));
            // The first line, starting with "---", carries a settings block whose validating query
            // returns -1 with a message. The test expects this to make the script fail.
            string refused = Write("Refused.sql", "---<settings><validatingquery>SELECT -1, 'Refused'</validatingquery></settings>\nSELECT 1\n");

            // The order matters: the bulk install begins, then the INSERT and the removal of the
            // other database, and only then the refused script. The expected failure means Commit
            // is not reached. SqlServerConnectionFactory splits "Data Source=$sqlServer" into the
            // ServerName and ServerPort that two of the cmdlets take.
            Assert.NotEqual(0, RunScript(db, other, refused,
                "$server = New-Object LormeVexServer.Install.SqlServer.SqlServerConnectionFactory \"Data Source=$sqlServer\"\n" +
                "Begin-LormeVexBulkInstall\n" +
                "$command = Get-LormeVexSqlSvrCommand -SqlServerName $server.ServerName -SqlServerPort $server.ServerPort -DatabaseName $database -LoginName sa -LoginPassword $password\n" +
                "$command.CommandText = \"INSERT INTO tblSite (Name) VALUES ('Undone')\"\n" +
                "$null = $command.ExecuteNonQuery()\n" +
                "Remove-LormeVexSqlSvrDB -SqlServerName $sqlServer -DatabaseName $other -LoginName sa -LoginPassword $password\n" +
                "Execute-LormeVexSqlSvrScript -SqlServerName $server.ServerName -SqlServerPort $server.ServerPort -DatabaseName $database -LoginName sa -LoginPassword $password -ScriptPath $script -LormeVexServerScript\n" +
                "Commit-LormeVexBulkInstall\n"));

            // The INSERT made inside the bulk install is undone.
            Assert.Empty(SqlStandIn.Query(db, "SELECT Name FROM tblSite"));
            // The removed database is back with its data, so the removal was undone as well.
            Assert.Equal(new[] { "6.0.0.0" }, SqlStandIn.Query(other, "SELECT Version FROM tblVersion"));
        }

        [Fact]
        public void NewDatabaseDropsTheDatabaseAgainWhenItsScriptFails()
        {
            string db = Name();
            string refused = Write("Refused.sql", "---<settings><validatingquery>SELECT -1, 'Refused'</validatingquery></settings>\nSELECT 1\n");

            Assert.NotEqual(0, RunScript(db, "", refused,
                "New-LormeVexSqlSvrDB -SqlServerName $sqlServer -DatabaseName $database -LoginName sa -LoginPassword $password -LormeVexScriptPath $script -LormeVexServerScript\n"));

            // New-LormeVexSqlSvrDB made the database and then had to drop it again after the
            // refused script.
            Assert.Empty(SqlStandIn.Query("master", "SELECT name FROM sysdatabases WHERE name = @p0", db));
        }

        [Fact]
        public void NewDatabaseOrUserOnOneThatExistsFailsAndLeavesIt()
        {
            string db = Name();
            Assert.Equal(0, NewDatabase(db));

            Assert.NotEqual(0, RunScript(db, "", "",
                "New-LormeVexSqlSvrDB -SqlServerName $sqlServer -DatabaseName $database -LoginName sa -LoginPassword $password\n"));
            // Here -other carries db + "user", the product user that NewDatabase already added to
            // this database.
            Assert.NotEqual(0, RunScript(db, db + "user", "",
                "Add-LormeVexSqlSvrUser -SqlServerName $sqlServer -DatabaseName $database -LoginName sa -LoginPassword $password -UserName $other -UserPassword 'Pass!word123'\n"));

            // Both failed calls left the existing database and its user in place.
            Assert.Equal(new[] { "6.0.0.0" }, SqlStandIn.Query(db, "SELECT Version FROM tblVersion"));
            Assert.True(new SqlServerDiscovery { ServerName = "127.0.0.1", ServerPort = SqlStandIn.Port, UseWindowsAuthentication = false, SQLServerLoginName = "sa", SQLServerLoginPassword = SqlStandIn.Password }
                .UserExists(db, db + "user"));
        }

        [Fact]
        public void DiscoveryListsDatabasesLoginsAndUsersAndTheServerListSaysItFoundNone()
        {
            string db = Name();
            Assert.Equal(0, NewDatabase(db));
            SqlServerDiscovery discovery = new SqlServerDiscovery { ServerName = "127.0.0.1", ServerPort = SqlStandIn.Port, UseWindowsAuthentication = false, SQLServerLoginName = "sa", SQLServerLoginPassword = SqlStandIn.Password };

            // Case is changed on purpose: Name gives lowercase hex, so these lookups show that
            // matching ignores case.
            Assert.True(discovery.DatabaseExists(db.ToUpperInvariant()));
            Assert.Contains(db, discovery.GetDatabases());
            Assert.True(discovery.LoginExists(db + "USER"));
            Assert.Contains(db + "user", discovery.GetLogins());
            Assert.True(discovery.UserExists(db, db + "user"));
            // sa is not reported as a user of this database.
            Assert.False(discovery.UserExists(db, "sa"));

            SqlPage page = new SqlPage(new SqlWizard());
            ComboBox servers = (ComboBox)page.Controls.Find("SQLServerComboBox", true).Single();
            // OnDropDown is protected, so it is raised through reflection to start the server
            // listing. MessageBoxes.Answer returns the box it caught, and index 1 holds the
            // message text checked below.
            string[] box = MessageBoxes.Answer(() => typeof(ComboBox).GetMethod("OnDropDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(servers, new object[] { EventArgs.Empty }));
            Assert.StartsWith("Could not get the list of database servers.", box[1]);
            Assert.Empty(servers.Items);
        }

        [Fact]
        public void SqlPageRefusesAWrongPasswordAndWarnsOfAnExistingDatabase()
        {
            string db = Name();
            Assert.Equal(0, NewDatabase(db));
            SqlWizard wizard = new SqlWizard();
            // "new" + db names a database that does not exist, so the wrong password is the only
            // problem validation can find.
            SqlServerWizardHelper<SqlPage> helper = Helper(wizard, "new" + db, "wrong");
            helper.PreShow();
            SqlPage page = helper.SqlServerControl;

            Assert.False(wizard.Validate(page));
            // The login error is attached to SQLServerGroupBox through the page's error provider.
            Assert.StartsWith("Could not connect to the database server, or the connection settings are not valid. - Login failed for user 'sa'.", page.Errors.GetError(page.Controls.Find("SQLServerGroupBox", true).Single()));

            page.InstallerLoginPassword = SqlStandIn.Password;
            Assert.True(wizard.Validate(page));

            // The database named now exists and may be selected, so validation must ask before
            // accepting it.
            page.DatabaseName = db;
            page.AllowSelectExistingDatabase = true;
            // valid starts as true, so a false value afterwards shows that Validate itself
            // returned false.
            bool valid = true;
            string[] box = MessageBoxes.Answer(() => valid = wizard.Validate(page));
            Assert.Equal("Database '" + db + "' already exists. Do you want to use the existing database?", box[1]);
            Assert.False(valid);
        }

        [Fact]
        public void ExistingDatabaseAndLoginNamesAreMadeUniqueTogether()
        {
            string db = Name();
            Assert.Equal(0, NewDatabase(db));
            SqlWizard wizard = new SqlWizard();
            // "#seedname#" makes the database name, and through Helper the login "#seedname#user",
            // follow the seed name.
            SqlServerWizardHelper<SqlPage> helper = Helper(wizard, "#seedname#", SqlStandIn.Password);
            helper.PreShow();

            wizard.UseSeedNameUpdating = true;
            wizard.GenerateUniqueValues();
            // Both db and db + "user" already exist, so one shared suffix, 2, is given to both
            // names.
            wizard.SeedName = db;

            Assert.Equal(new[] { db + "2", db + "user2" }, new[] { helper.DatabaseName, helper.ProductDatabaseLoginName });
            // The helper's new names must also reach the page's own fields.
            Assert.Equal(new[] { db + "2", db + "user2" }, new[] { helper.SqlServerControl.DatabaseName, helper.SqlServerControl.ProductLoginName });
        }

        private static SqlServerWizardHelper<SqlPage> Helper(SqlWizard wizard, string database, string password)
        {
            // The product login is named database + "user", which matches NewDatabase, so the
            // checks for existing logins line up with what the actions made.
            return new SqlServerWizardHelper<SqlPage>(wizard, 0)
            {
                DatabaseServerName = "127.0.0.1", DatabaseServerPort = SqlStandIn.Port, DatabaseName = database,
                InstallerUseWindowsAuthentication = false, InstallerDatabaseLoginName = "sa", InstallerDatabaseLoginPassword = password,
                ProductDatabaseLoginName = database + "user", ProductDatabaseLoginPassword = "Pass!word123"
            };
        }

        private static string Name()
        {
            // Produces "sqlt" plus the first 10 of the 32 lowercase hex digits of a new GUID, 14
            // characters in all, so tests that share one server do not collide.
            return "sqlt" + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        private static int NewDatabase(string db, params string[] more)
        {
            // The fixed switches come first and the caller's extra switches are appended at the
            // end.
            return DeploymentCenter.Run(new[] { Path.Combine(Actions, "NewDatabase.ps1"), "-sqlServer", SqlStandIn.Name, "-database", db,
                "-loginName", "sa", "-loginPassword", SqlStandIn.Password, "-userName", db + "user", "-userPassword", "Pass!word123", "-uiLevel", "2" }.Concat(more).ToArray());
        }

        /// <summary>A database as CMS 5.2.375.7 left it, made by New-LormeVexSqlSvrDB with a plain script.</summary>
        private static int OlderDatabase(string db)
        {
            // The script has three batches: the two CREATE TABLE statements each end at a GO, and
            // the two INSERTs form the last batch.
            string sql = Write("Cms52.sql", "CREATE TABLE tblVersion (Version nvarchar(32) NOT NULL)\nGO\n" +
                "CREATE TABLE tblSite (pkID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Name nvarchar(255) NOT NULL)\nGO\n" +
                "INSERT INTO tblSite (Name) VALUES ('Start')\nINSERT INTO tblVersion (Version) VALUES ('5.2.375.7')\n");
            // Unlike the refused-script tests, no -LormeVexServerScript switch is passed, so the
            // script runs without being treated as a product script.
            return RunScript(db, "", sql, "New-LormeVexSqlSvrDB -SqlServerName $sqlServer -DatabaseName $database -LoginName sa -LoginPassword $password -LormeVexScriptPath $script\n");
        }

        private static int Upgrade(string db, params string[] more)
        {
            return DeploymentCenter.Run(new[] { Path.Combine(Actions, "UpgradeDatabase.ps1"), "-sqlServer", SqlStandIn.Name, "-database", db,
                "-loginName", "sa", "-loginPassword", SqlStandIn.Password, "-uiLevel", "2" }.Concat(more).ToArray());
        }

        private static int RunScript(string db, string other, string sql, string body)
        {
            // Each call gets a new folder from Write, so repeated script names such as
            // "Script.ps1" never overwrite each other.
            string script = Write("Script.ps1", Header + body);
            // All six switches are always passed; an unused "other" or "script" is passed as an
            // empty string.
            return DeploymentCenter.Run(script, "-sqlServer", SqlStandIn.Name, "-password", SqlStandIn.Password, "-database", db, "-other", other, "-script", sql, "-uiLevel", "2");
        }

        private static string Write(string name, string text)
        {
            // A new scratch folder per file keeps the files of different tests and calls apart.
            string path = Path.Combine(Scratch.NewFolder(), name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>A wizard that only hosts the SQL page of its helper.</summary>
        private class SqlWizard : WizardBase
        {
            protected override void PreShow()
            {
            }

            protected override void PostShow()
            {
            }

            /// <summary>Validates the page as the wizard does when the user clicks Next.</summary>
            internal bool Validate(UserControl page)
            {
                // OnStepValidating is not public, so it is called through reflection with the page
                // and step 0, and its result is cast to bool.
                return (bool)typeof(WizardBase).GetMethod("OnStepValidating", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, new object[] { page, 0 });
            }
        }

        public class SqlPage : SqlServerControl
        {
            public SqlPage(WizardBase wizard)
                : base(wizard)
            {
            }

            /// <summary>
            /// Gives the tests access to the base control's ErrorProviderControl, so they can read
            /// the error set on a control.
            /// </summary>
            public ErrorProvider Errors
            {
                get { return ErrorProviderControl; }
            }
        }
    }
}
