/*
 * Provides a SQL Server settings page for the community installer, adding three behaviours to its
 * base page: a step-validation check of the installer credentials, an automatic switch to SQL
 * authentication when a product password is typed, and a switch that disables the server, database
 * and product-login group boxes. LoadConnectionString fills the page from an existing connection
 * string, so a wizard can prefill it before the page is shown. The constructor hooks the wizard's
 * ValidatingStep event, so every step change of that wizard calls ValidateDatabaseCredentials,
 * which does nothing unless this page is the current one.
 */
using System;
using LormeVexServer.Install.UI.Controls;
using System.Windows.Forms;
using System.ComponentModel;
using LormeVexServer.Install.SqlServer;
using LormeVexServer.Install.Database;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.Common;
using LormeVexServer.Community.Install.Properties;

namespace LormeVexServer.Community.Install.Controls
{
         public class SqlServerCommunityControl : SqlServerControl
        {
                 /// <summary>
                 /// Backing field of LockProductLoginAndDatabase; assign through the property so
                 /// the group boxes are enabled or disabled to match.
                 /// </summary>
                 protected bool _lockProductLoginAndDatabase;
                 private IContainer components;

                  public SqlServerCommunityControl(WizardBase wizard)
            : base(wizard)
        {
                          InitializeComponent();
                          // Subscribed on the wizard, not the page, so the handler fires for every
                          // page and has to filter on e.CurrentPage itself.
                          wizard.ValidatingStep += ValidateDatabaseCredentials;
                          ProductSQLPasswordTextBoxControl.TextChanged += ProductSQLPasswordTextBoxControl_TextChanged;
        }

                  public void ValidateDatabaseCredentials(object sender, StepValidationEventArgs e)
        {
                          if (this == e.CurrentPage)
            {
                  try
                {
                         // The connection test runs only when the named database already exists;
                         // for a database that does not exist yet, no credential check happens
                         // here.
                         if (_discovery.DatabaseExists(DatabaseName))
                  {
                          // Opens a connection to that database with the installer's credentials
                          // and a 10-second timeout, so a wrong login fails this step rather than
                          // a later one.
                          SqlServerConnectionFactory targetConnectionCreator = new SqlServerConnectionFactory
                            {
                                ServerName = SQLServerName,
                                ServerPort = SQLServerPort,
                                ConnectionTimeout = 10,
                                DatabaseName = DatabaseName,
                                UseWindowsAuthentication = InstallerUseWindowsAuthentication,
                                SQLServerLoginName = InstallerSQLLoginTextBoxControl.Text,
                                SQLServerLoginPassword = InstallerSQLPasswordTextBoxControl.Text
                            };

                            try
                            {
                                targetConnectionCreator.CreateConnection();
                            }
                            catch (Exception)
                            {
                                // On any failure the error icon is shown next to the installer
                                // login box, and e.Error keeps the wizard on this page; the
                                // message format receives the login name and a newline.
                                ErrorProviderControl.SetError(InstallerSQLLoginTextBoxControl, String.Format(Resources.DbCredentialsError, InstallerSQLLoginTextBoxControl.Text, Environment.NewLine));
                                e.Error = true;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Ignore general SQL errors since should be handled by other validation checks. Let's not surprise the user.
                    }
                }

        }

                          void ProductSQLPasswordTextBoxControl_TextChanged(object sender, EventArgs e)
        {
                                   // Typing a non-empty password selects SQL authentication;
                                   // clearing the box leaves the radio buttons as they are.
                                   if (!String.IsNullOrEmpty(ProductSQLPasswordTextBoxControl.Text))
                {
                        ProductSQLAuthRadioButtonControl.Checked = true;
                }
        }

                  public bool LockProductLoginAndDatabase
        {
                  get { return _lockProductLoginAndDatabase; }
            set
            {
                                  _lockProductLoginAndDatabase = value;
                  // True disables all three group boxes, so server, database and product login
                  // cannot be changed; false enables them again.
                  DatabaseGroupBoxControl.Enabled = !_lockProductLoginAndDatabase;
                  ProductLoginGroupBoxControl.Enabled = !_lockProductLoginAndDatabase;
                  SQLServerGroupBoxControl.Enabled = !_lockProductLoginAndDatabase;
            }
        }

        public void LoadConnectionString(string connectionString)
        {
            if (String.IsNullOrEmpty(connectionString))
            {
                return;
            }

            // Splits on ';' and then on '='. A segment that does not give exactly two parts is
            // skipped, such as an empty trailing segment or a value that contains '='. Keys are
            // trimmed and compared case-insensitively; values are used as written.
            string[] connectionStringParts = connectionString.Split(new char[] { ';' });
            foreach (string connectionStringPart in connectionStringParts)
            {
                string[] parts = connectionStringPart.Split(new char[] { '=' });
                if (parts.Length != 2)
                {
                    continue;
                }

                parts[0] = parts[0].Trim();
                if (parts[0].Equals("Data Source", StringComparison.InvariantCultureIgnoreCase) ||
                    parts[0].Equals("Server", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Example: 'srv,1500' gives server 'srv' and port 1500. 'srv' or 'srv,abc'
                    // gives port 1433, as does any value with more than one comma.
                    string[] servers = parts[1].Split(new char[] { ',' });
                    SQLServerName = servers[0];
                    int port = 0;
                    if (servers.Length == 2 && int.TryParse(servers[1], out port))
                    {
                        SQLServerPort = port;
                    }
                    else
                    {
                        SQLServerPort = 1433;
                    }
                }
                else if (parts[0].Equals("Database", StringComparison.InvariantCultureIgnoreCase) ||
                    parts[0].Equals("Initial Catalog", StringComparison.InvariantCultureIgnoreCase))
                {
                    DatabaseName = parts[1];
                }
                else if (parts[0].Equals("User ID", StringComparison.InvariantCultureIgnoreCase) ||
                    parts[0].Equals("Uid", StringComparison.InvariantCultureIgnoreCase))
                {
                    ProductLoginName = parts[1];
                }
                else if (parts[0].Equals("Password", StringComparison.InvariantCultureIgnoreCase) ||
                    parts[0].Equals("Pwd", StringComparison.InvariantCultureIgnoreCase))
                {
                    ProductLoginPassword = parts[1];
                }
                else if (parts[0].Equals("Integrated Security", StringComparison.InvariantCultureIgnoreCase) ||
                    parts[0].Equals("Trusted_Connection", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Only 'SSPI' or 'true' (in any case) turn Windows authentication on; any
                    // other value, such as 'yes', turns it off.
                    ProductUseWindowsAuthentication = parts[1].Equals("SSPI", StringComparison.InvariantCultureIgnoreCase) || parts[1].Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }
            }

            // Both flags are set once parsing ends, whether or not any key was recognised.
            _acknowledgedExistingDatabase = true;
            _acknowledgedExistingLogin = true;
        }

                  protected override void Dispose(bool disposing)
        {
                  if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

                /// <summary>
                /// Creates the container released in Dispose and sets font-based scaling; no child
                /// controls are added here.
                /// </summary>
                private void InitializeComponent()
        {
                          components = new System.ComponentModel.Container();
                          AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
