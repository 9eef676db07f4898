/*
 * Adds commerce-specific checks to a SQL Server wizard page. When the wizard validates a step and
 * this control is the current page, it runs several checks in turn: the schema check for an
 * existing database or the overwrite confirmation, the characters of the database name, whether
 * full-text search is installed, and a Windows-authentication login test. Each check returns 0 or
 * 1 and marks the offending control through the error provider. The counts are added up and folded
 * into the event's Error flag. The schema check reads its SQL from a script file located relative
 * to the executing assembly, and the server connections use the installer credentials.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using LormeVexServer.Install.Database;
using LormeVexServer.Install.SqlServer;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;

namespace LormeVexServer.Commerce.Wizard
{
    public class CommerceSqlServerControl : SqlServerControl
    {
        private IContainer components;

        public CommerceSqlServerControl(WizardBase wizard) : base(wizard)
        {
            // The wizard raises this event for every step, so the handler must filter on the
            // current page itself.
            wizard.ValidatingStep += wizard_ValidatingStep;
        }

        private void wizard_ValidatingStep(object sender, StepValidationEventArgs e)
        {
            if (this != e.CurrentPage)
            {
                return;
            }

            // Every check runs even after an earlier one fails, so all failing fields get their
            // error markers in one pass.
            int errorsCount = 0;
            if (UseOnlyExistingDatabase)
            {
                // With UseOnlyExistingDatabase set, the named database must already exist and pass
                // the schema-version script; otherwise it is only checked for overwrite
                // confirmation.
                errorsCount += ValidateCompatibleDatabase(GetServerConnectionString(DatabaseNameComboBoxControl.Text));
            }
            else if (_acknowledgedExistingDatabase)
            {
                // Choosing Cancel on the overwrite warning counts as one error and leaves the page
                // open.
                if (MessageBox.Show(Resources.DatabaseOverwrite_Message, "Warning", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Cancel)
                {
                    ErrorProviderControl.SetError(DatabaseNameComboBoxControl, string.Format("{0}", Resources.DatabaseOverwrite_Message));
                    errorsCount++;
                }
            }

            errorsCount += ValidateSqlValidCharacters(DatabaseNameComboBoxControl);
            // Passing null leaves out the initial catalog, so this check connects to the login's
            // default database.
            errorsCount += ValidateInstalledSqlFulltextSearchService(GetServerConnectionString(null));

            // This test uses the product's Windows-authentication choice, while the other checks
            // connect with the installer credentials from GetServerConnectionString.
            if (ProductUseWindowsAuthentication)
            {
                var sqlServerConnection = new SqlServerConnectionFactory()
                {
                    ServerName = SQLServerName,
                    ServerPort = SQLServerPort,
                    ConnectionTimeout = 5, //to validate connection in few seconds rather then default 30s
                    DatabaseName = "master", //to avoid creating test databases, just logging in
                    UseWindowsAuthentication = true
                };

                try
                {
                    sqlServerConnection.TestConnection();
                }
                catch (Exception exception)
                {
                    ErrorProviderControl.SetError(ProductWindowsAuthRadioButtonControl, string.Format("{0} - {1}", Resources.WindowsAuthenticationFailed, exception.Message));
                    errorsCount++;
                }
            }

            // This can only set Error, never clear it, so an error raised by another handler
            // survives.
            if (!e.Error)
            {
                e.Error = errorsCount > 0;
            }
        }

        public bool UseOnlyExistingDatabase
        {
            get; set;
        }

        private string LoadDBSchemaVersionCheckCommandText()
        {
            // CodeBase is a file URI, and its path is escaped, so it is unescaped before use as a
            // file-system path.
            var uri = Assembly.GetExecutingAssembly().CodeBase;
            var uriBuilder = new UriBuilder(uri);
            var di = new DirectoryInfo(Uri.UnescapeDataString(uriBuilder.Path));
            var currentDir = di.Parent.FullName;
            // Goes two levels up from the assembly file. For example, C:\Setup\bin\Wizard.dll
            // gives currentDir C:\Setup\bin and the script path
            // C:\Setup\ECF\Data\SqlScripts\ecf_db_schemaversioncheck.sql.
            var filePath = Path.Combine(Path.GetDirectoryName(currentDir),
                @"ECF\Data\SqlScripts\ecf_db_schemaversioncheck.sql");
            var fileContents = string.Empty;
            using (StreamReader sr = new StreamReader(filePath))
            {
                fileContents = sr.ReadToEnd();
            }
            return fileContents;
        }

        /// <summary>
        /// Returns 1 on failure and 0 on success. Connection, file-read and query failures all
        /// share one catch and show the missing-or-corrupt-file message, even when the real cause
        /// is the connection.
        /// </summary>
        private int ValidateCompatibleDatabase(string connectionString)
        {
            bool isCompatible;
            using (var connection = new SqlConnection(connectionString))
            {
                try
                {
                    connection.Open();
                    var command = new SqlCommand()
                    {
                        Connection = connection,
                        CommandText = LoadDBSchemaVersionCheckCommandText()
                    };
                    // The script's scalar result is read as a boolean. A null result, meaning no
                    // rows, becomes false and is reported as incompatible.
                    isCompatible = Convert.ToBoolean(command.ExecuteScalar());
                }
                catch (Exception)
                {
                    MessageBox.Show(Resources.SqlFileMissingOrCorrupt, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return 1;
                }
            }

            if (!isCompatible)
            {
                MessageBox.Show(Resources.DatabaseNotCompatible_Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                ErrorProviderControl.SetError(DatabaseNameComboBoxControl, Resources.DatabaseNotCompatible_Message);
                return 1;
            }

            return 0;
        }

        private int ValidateInstalledSqlFulltextSearchService(string connectionString)
        {
            if (!IsFullTextInstalled(connectionString))
            {
                ErrorProviderControl.SetError(SQLServerComboBoxControl, Resources.NotInstalledFulltextService);
                return 1;
            }

            return 0;
        }

        private string GetServerConnectionString(string databaseName)
        {
            var connectionStringBuilder = new SqlConnectionStringBuilder();

            connectionStringBuilder.DataSource = SQLServerName;
            // The port is appended only when it differs from the default, giving a data source
            // such as "db01,1500".
            if (SQLServerPort != SqlServerConnectionFactory.DefaultSQLServerPort)
                connectionStringBuilder.DataSource += "," + SQLServerPort;
            connectionStringBuilder.ConnectTimeout = 10;

            // Uses the installer's own credentials, either integrated security or SQL login name
            // and password.
            if (InstallerUseWindowsAuthentication)
            {
                connectionStringBuilder.IntegratedSecurity = true;
            }
            else
            {
                connectionStringBuilder.IntegratedSecurity = false;
                connectionStringBuilder.UserID = InstallerLoginName;
                connectionStringBuilder.Password = InstallerLoginPassword;
            }

            if (!string.IsNullOrEmpty(databaseName))
            {
                connectionStringBuilder.InitialCatalog = databaseName;
            }

            return connectionStringBuilder.ConnectionString;
        }

        /// <summary>
        /// Any exception, including a failure to connect, returns false, so an unreachable server
        /// shows up as the full-text error.
        /// </summary>
        private static bool IsFullTextInstalled(string connectionString)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                try
                {
                    connection.Open();
                    using (var command = new SqlCommand("SELECT FullTextServiceProperty('IsFullTextInstalled')", connection))
                    {
                        return Convert.ToBoolean(command.ExecuteScalar());
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        private int ValidateSqlValidCharacters(ComboBox control)
        {
            // Allowed characters are ASCII letters, digits and !@#$%^_+. only, so spaces, hyphens
            // and non-ASCII letters are rejected.
            return ValidateOnlyValidCharacters(control, control.Text, "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz!@#$%^_+.");
        }

        private int ValidateOnlyValidCharacters(Control control, string text, string allowedCharacters)
        {
            string invalidCharacters = GetInvalidCharacters(text, allowedCharacters);

            // The message includes the leftover characters, so the user sees exactly which ones to
            // remove.
            if (invalidCharacters.Length > 0)
            {
                ErrorProviderControl.SetError(control, String.Format(Resources.InvalidSqlDatabaseName, invalidCharacters));
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Strips every allowed character and returns what remains, in order and with duplicates.
        /// For example, "my db-1" leaves " -". Empty text returns empty, which counts as valid.
        /// </summary>
        private string GetInvalidCharacters(string text, string allowed)
        {
            var allowedChars = allowed.ToCharArray();

            foreach (var c in allowedChars)
            {
                text = text.Replace(c.ToString(), "");
            }

            return text;
        }
        
        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is only disposed when Dispose is called explicitly and the container
            // exists.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
        #endregion

        #endregion
    }
}
