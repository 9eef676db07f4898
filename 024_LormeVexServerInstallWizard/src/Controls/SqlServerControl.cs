/*
 * Collects the SQL Server connection settings for one wizard step: server name, port,
 * authentication mode, database name, and the login and password used to reach the database. The
 * entered values are copied into a shared SqlServerDiscovery object. That object fills the server,
 * database and login drop-downs the first time each is opened, and it checks whether the chosen
 * database or login already exists. When the wizard raises ValidatingStep for this page, the
 * fields are trimmed and checked. Errors are counted through InputValidator and shown with
 * ErrorProvider, the server connection is tested, and the user is asked to confirm an existing
 * database or login. Flags keep each fetched list until the server, port or authentication
 * changes, and keep each confirmation until the matching name is edited.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LormeVexServer.Install.SqlServer;

namespace LormeVexServer.Install.Wizard.Controls
{
    /// <summary>
    /// Wizard step for selecting the SQL Server instance, the database and the database login.
    /// </summary>
    public class SqlServerControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Port number that the SqlServerDefaultPortText resource stands for: the SQLServerPort
        /// getter returns it when the box shows that text, and the setter turns it back into that
        /// text.
        /// </summary>
        private const int _defaultSqlServerPort = 1433;
        /// <summary>
        /// Last port text that passed the range check in SQLServerPortTextBox_TextChanged; it is
        /// restored when an edit would exceed 65535.
        /// </summary>
        private string _lastValidServerPortText;
        /// <summary>
        /// Set only after a drop-down list has been filled without an exception. While one stays
        /// false, the matching DropDown handler fetches the list again.
        /// </summary>
        private bool _fetchedServerList = false;
        private bool _fetchedDatabaseList = false;
        private bool _fetchedLoginList = false;
        /// <summary>
        /// Set when the user answers Yes to the existing-database or existing-login warning, so
        /// ValidateSqlServer does not ask again. DatabaseSelectionChanged and LoginSelectionChanged
        /// clear them when the names change.
        /// </summary>
        private bool _acknowledgedExistingDatabase = false;
        private bool _acknowledgedExistingLogin = false;
        /// <summary>
        /// Shared connection state (server, port, authentication, login) that the drop-down
        /// handlers and ValidateSqlServer query; the property setters and Leave/Changed handlers
        /// keep it in step with the fields.
        /// </summary>
        private SqlServerDiscovery _discovery = new SqlServerDiscovery();
        private WriteProtectedControlContainer _dbNameContainer;
        private WriteProtectedControlContainer _userNameContainer;
        /// <summary>
        /// Wraps ErrorProvider so that each Validate call marks a control and returns the number of
        /// errors it found, which the validation methods add up.
        /// </summary>
        private InputValidator _validator;

        private System.Windows.Forms.ComboBox DatabaseNameComboBox;
        private System.Windows.Forms.GroupBox LoginGroupBox;
        private System.Windows.Forms.GroupBox SQLServerGroupBox;
        private System.Windows.Forms.ComboBox SQLServerComboBox;
        private System.Windows.Forms.GroupBox DatabaseGroupBox;
        private System.Windows.Forms.TextBox SQLPasswordTextBox;
        private System.Windows.Forms.Label SQLPasswordLabel;
        private System.Windows.Forms.Label SQLLoginLabel;
        private System.Windows.Forms.GroupBox UserGroupBox;
        private System.Windows.Forms.TextBox UserPasswordTextBox;
        private System.Windows.Forms.Label UserPasswordLabel;
        private System.Windows.Forms.ComboBox UserNameComboBox;
        private System.Windows.Forms.Label UserNameLabel;
        private System.Windows.Forms.RadioButton WindowsAuthRadioButton;
        private System.Windows.Forms.RadioButton SQLAuthRadioButton;
        private System.Windows.Forms.TextBox SQLLoginTextBox;
        private System.Windows.Forms.ErrorProvider ErrorProvider;
        private System.Windows.Forms.Label SQLServerPortLabel;
        private System.Windows.Forms.TextBox SQLServerPortTextBox;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The wizard is only used to subscribe to ValidatingStep; the handler runs for every step
        /// and filters on e.CurrentPage.
        /// </summary>
        public SqlServerControl(WizardBase wizard)
        {
            // This call is required by the Windows.Forms Form Designer.
            InitializeComponent();

            // Existing databases may be chosen by default; when this is false, ValidateSqlServer
            // rejects an existing database without asking.
            this.AllowSelectExistingDatabase = true;
            _dbNameContainer = new WriteProtectedComboBoxContainer(DatabaseNameComboBox);
            _userNameContainer = new WriteProtectedComboBoxContainer(UserNameComboBox);
            // Starts the port box on the default-port text, so SQLServerPort reads 1433 until the
            // user types a number.
            SQLServerPortTextBox.Text = Properties.Resources.SqlServerDefaultPortText;

            wizard.ValidatingStep += new EventHandler<StepValidationEventArgs>(Wizard_ValidatingStep);
            _validator = new InputValidator(ErrorProvider);
        }

        /// <summary>
        /// Get or set the server name.
        /// </summary>
        public string SQLServerName
        {
            get { return (this.SQLServerComboBox.Text.Trim()); }
            set { this.SQLServerComboBox.Text = value; _discovery.ServerName = value; }
        }

        /// <summary>
        /// The TCP/IP port of the SQL Server instance to connect to.
        /// </summary>
        public int SQLServerPort
        {
            // The default-port text maps to 1433; any other text is parsed as digits, e.g. "8080"
            // returns 8080.
            get 
            {
                if (SQLServerPortTextBox.Text.Equals(Properties.Resources.SqlServerDefaultPortText))
                    return _defaultSqlServerPort;
                else
                    return UInt16.Parse(SQLServerPortTextBox.Text);  //this SQLServerPortTextBox.Text is always correct because of KeyDown/KeyPress event checking
            }
            set 
            {
                // Accepts 1 through 65535; e.g. 1433 shows the default-port text, 5000 shows
                // "5000", and 0 or 70000 throws ApplicationException.
                if (value > 0 && value <= 65535)
                {
                    if (value == _defaultSqlServerPort)
                    {
                        SQLServerPortTextBox.Text = Properties.Resources.SqlServerDefaultPortText;
                    }
                    else
                    {
                        SQLServerPortTextBox.Text = value.ToString();
                    }
                }
                else
                    throw new ApplicationException("The value must be between 1 and " + UInt16.MaxValue);
            }
        }

        /// <summary>
        /// Get or set the database name.
        /// </summary>
        public string DatabaseName
        {
            get { return (this._dbNameContainer.Text.Trim()); }
            set { this._dbNameContainer.Text = value; }
        }

        /// <summary>
        /// Get or set whether Windows credentials should be used for authentication.
        /// </summary>
        public bool UseWindowsAuthentication
        {
            get { return (WindowsAuthRadioButton.Checked); }
            // Sets both radio buttons explicitly and copies the choice into the discovery object;
            // AuthRadioButton_CheckedChanged also runs on the change and resets the database list.
            set 
            { 
                WindowsAuthRadioButton.Checked = value;
                SQLAuthRadioButton.Checked = !value;
                this._discovery.UseWindowsAuthentication = value;
            }
        }

        /// <summary>
        /// Get or set the database login user name to use if not authenticating with Windows
        /// credentials.
        /// </summary>
        public string LoginName
        {
            get
            {
                // Under Windows authentication the SQL login and password are ignored and read as
                // empty strings, even if the text boxes still hold values; the setters still pass
                // them to the discovery object.
                if (WindowsAuthRadioButton.Checked == true) return (string.Empty);
                else
                    return (this.SQLLoginTextBox.Text.Trim());
            }
            set
            {
                SQLLoginTextBox.Text = value;
                this._discovery.SQLServerLoginName = value;
            }
        }

        /// <summary>
        /// Get or set the database login user password to use if not authenticating with Windows
        /// credentials.
        /// </summary>
        public string LoginPassword
        {
            get
            {
                if (WindowsAuthRadioButton.Checked == true) return (string.Empty);
                else
                    return (this.SQLPasswordTextBox.Text.Trim());
            }
            set
            {
                this.SQLPasswordTextBox.Text = value;
                this._discovery.SQLServerLoginPassword = value;
            }
        }

        /// <summary>
        /// Get or set the Sql Server user name to use to access the database.
        /// </summary>
        public string UserName
        {
            get { return (this._userNameContainer.Text.Trim()); }
            set { this._userNameContainer.Text = value; }
        }

        /// <summary>
        /// Get or set the Sql Server user password to use to access the database.
        /// </summary>
        public string UserPassword
        {
            get { return (this.UserPasswordTextBox.Text.Trim()); }
            set { this.UserPasswordTextBox.Text = value; }
        }

        /// <summary>
        /// Get or set whether existing databases can be selected.
        /// </summary>
        public bool AllowSelectExistingDatabase
        {
            get;
            set;
        }

        /// <summary>
        /// Validate step contents when the wizard attempts to proceed.
        /// </summary>
        private void Wizard_ValidatingStep(object sender, StepValidationEventArgs e)
        {
            // Every wizard step raises this event, so only the page being left is checked here.
            if (this == e.CurrentPage)
            {
                // Removes error icons from an earlier attempt before counting again; errors counts
                // every failed check.
                this.ErrorProvider.Clear();
                int errors = 0;
                // Writes the trimmed values back so the checks and connection tests below see the
                // same text the getters return; if trimming changes a name, its TextChanged
                // handler clears the acknowledgement flag.
                this.SQLServerComboBox.Text = this.SQLServerComboBox.Text.Trim();
                this.SQLServerPortTextBox.Text = this.SQLServerPortTextBox.Text.Trim();
                this.SQLLoginTextBox.Text = this.SQLLoginTextBox.Text.Trim();
                this.DatabaseNameComboBox.Text = this.DatabaseNameComboBox.Text.Trim();
                this.UserNameComboBox.Text = this.UserNameComboBox.Text.Trim();
                this.UserPasswordTextBox.Text = this.UserPasswordTextBox.Text.Trim();
                errors += _validator.ValidateNotEmpty(this.SQLServerComboBox);
                errors += _validator.ValidateNotEmpty(this.SQLServerPortTextBox);
                // A SQL login name is required only when SQL Server authentication is chosen;
                // Windows authentication uses no login text.
                if (this.SQLAuthRadioButton.Checked == true)
                    errors += _validator.ValidateNotEmpty(this.SQLLoginTextBox);
                errors += _validator.ValidateNotEmpty(this.DatabaseNameComboBox);
                errors += _validator.ValidateSqlValidCharacters(this.DatabaseNameComboBox);
                errors += _validator.ValidateNotEmpty(this.UserNameComboBox);
                errors += _validator.ValidateSqlValidCharacters(this.UserNameComboBox);
                errors += _validator.ValidateNotEmpty(this.UserPasswordTextBox);
                // With a server name, password rules run inside ValidateSqlServer, and only after
                // the connection test succeeds. Without one, the password characters and
                // complexity are still checked here.
                if (this.SQLServerComboBox.Text.Length > 0)
                {
                    errors += ValidateSqlServer();
                }
                else
                {
                    if (this.UserPasswordTextBox.Text.Length > 0)
                    {
                        errors += _validator.ValidateSqlValidCharacters(this.UserPasswordTextBox);
                        errors += _validator.ValidateRequiredComplexity(this.UserPasswordTextBox);
                    }
                }
                // Any counted error sets e.Error, which the wizard reads as a failed step.
                e.Error = errors > 0;
            }
        }

        /// <summary>
        /// Validates the input values that relate to the SQL Server, by checking server accessibility and  
        /// the status of the database to setup.
        /// </summary>
        /// <returns>errors counter</returns>
        private int ValidateSqlServer()
        {
            int errors = 0;
            // Connects to the master database with the server, port and administrator credentials
            // from the Login group, passing 10 as the last argument.
            string connectionString = SqlServerDiscovery.GetConnectionString(SQLServerComboBox.Text, "master", SQLServerPort, this.UseWindowsAuthentication,
                this.SQLLoginTextBox.Text, this.SQLPasswordTextBox.Text, 10);
            // If the server cannot be reached, one error is placed on the server group and the
            // user and existing-object checks are skipped.
            if (!SqlServerDiscovery.TestConnection(connectionString))
            {
                this.ErrorProvider.SetError(this.SQLServerGroupBox, Properties.Resources.SqlServerConnectionError);
                errors++;
            }
            else
            {
                if (this.UserPasswordTextBox.Text.Length > 0)
                {
                    errors += ValidateUserPassword();
                }

                // Database and login lookups are skipped only when both have already been
                // confirmed.
                if (_acknowledgedExistingDatabase == false || _acknowledgedExistingLogin == false)
                {
                    // Copies the current fields into the discovery object before querying, because
                    // the Leave handlers update it only when focus leaves those boxes.
                    _discovery.ServerName = this.SQLServerComboBox.Text;
                    _discovery.UseWindowsAuthentication = this.UseWindowsAuthentication;
                    if (!_discovery.UseWindowsAuthentication)
                    {
                        _discovery.SQLServerLoginName = this.SQLLoginTextBox.Text;
                        _discovery.SQLServerLoginPassword = this.SQLPasswordTextBox.Text;
                    }

                    // Asks about an existing database only if it has not been confirmed, a name is
                    // entered, and the server reports that it exists.
                    if ((_acknowledgedExistingDatabase == false)
                        && (this.DatabaseNameComboBox.Text.Length > 0)
                        && _discovery.DatabaseExists(this.DatabaseNameComboBox.Text))
                    {
                        // When AllowSelectExistingDatabase is false, short-circuit evaluation
                        // skips the dialog and goes straight to the error; Yes confirms, and No
                        // adds one error on the database box.
                        if (this.AllowSelectExistingDatabase && MessageBox.Show(string.Format(Properties.Resources.ExistingDatabaseSelectedWarningFormat, this.DatabaseNameComboBox.Text),
                            Properties.Resources.WarningCaption,
                            MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                        {
                            _acknowledgedExistingDatabase = true;
                        }
                        else
                        {
                            this.ErrorProvider.SetError(this.DatabaseNameComboBox, Properties.Resources.ExistingDatabaseSelectedError);
                            errors++;
                        }
                    }

                    // Same flow for the login, except that an existing login can always be
                    // confirmed through the dialog.
                    if ((_acknowledgedExistingLogin == false)
                        && (this.UserNameComboBox.Text.Length > 0)
                        && _discovery.LoginExists(this.UserNameComboBox.Text))
                    {
                        if (MessageBox.Show(string.Format(Properties.Resources.ExistingLoginSelectedWarningFormat, this.UserNameComboBox.Text),
                            Properties.Resources.WarningCaption,
                            MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                        {
                            _acknowledgedExistingLogin = true;
                        }
                        else
                        {
                            this.ErrorProvider.SetError(this.UserNameComboBox, Properties.Resources.ExistingLoginSelectedError);
                            errors++;
                        }
                    }
                }
            }
            return errors;
        }

        /// <summary>
        /// Validates the user password by checking its correct value against Sql Server.
        /// </summary>
        /// <returns>errors counter</returns>
        private int ValidateUserPassword()
        {
            // For an existing login the password must open a connection; for a new login it must
            // meet the local character and complexity rules instead.
            int errors = 0;

            // If the user account already exists, validate the password to ensure that it matches
            // the content in this text box.
            if (_discovery.LoginExists(this.UserNameComboBox.Text))
            {
                // Uses SQL authentication (false) with the database user's own name and password
                // against master, passing 5 as the last argument, so a failure means this pair
                // cannot log in.
                string connectionString = SqlServerDiscovery.GetConnectionString(this.SQLServerComboBox.Text, "master", SQLServerPort, false,
                    this.UserNameComboBox.Text, this.UserPasswordTextBox.Text, 5);
                if (!SqlServerDiscovery.TestConnection(connectionString))
                {
                    string errorString = string.Format(Properties.Resources.ConnectionFailureFormat, this.SQLServerComboBox.Text, this.UserNameComboBox.Text);
                    errors++;
                    this.ErrorProvider.SetError(this.UserPasswordTextBox, errorString);
                }
            }
            else
            {
                errors += _validator.ValidateSqlValidCharacters(this.UserPasswordTextBox);
                errors += _validator.ValidateRequiredComplexity(this.UserPasswordTextBox);
            }
            return errors;
        }

        /// <summary>
        /// Populate the list of SQL Server instance names available when the drop-down is opened.
        /// </summary>
        private void SQLServerComboBox_DropDown(object sender, EventArgs e)
        {
            // Server discovery runs only once; after a failure the flag stays false, so the next
            // drop-down retries.
            if (_fetchedServerList == false)
            {
                try
                {
                    string[] servers = null;
                    // The wait cursor covers only the GetServers call, and the finally block
                    // restores the previous cursor even if the call throws.
                    Cursor oldCursor = Cursor.Current;
                    try
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        servers = SqlServerDiscovery.GetServers();
                    }
                    finally
                    {
                        Cursor.Current = oldCursor;
                    }

                    // A null result adds nothing but still counts as a completed fetch.
                    if (servers != null)
                    {
                        foreach (string server in servers)
                        {
                            this.SQLServerComboBox.Items.Add(server);
                        }
                    }
                    _fetchedServerList = true;
                }
                catch (Exception ex)
                {
                    // Fetch errors are shown to the user instead of being thrown out of the
                    // drop-down event.
                    MessageBox.Show(Properties.Resources.SqlServerFetchError + "\r\n\r\n" + ex.Message, Properties.Resources.ErrorCaption,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Invalidate the drop-down list for SQL Server instance names when the value changes.
        /// </summary>
        private void SQLServerComboBox_Changed(object sender, EventArgs e)
        {
            // Runs on SelectedIndexChanged and Leave. When the name differs from the one the
            // discovery object holds, the database and login lists are dropped, so the next
            // drop-down fetches them from the new server.
            if (this.SQLServerComboBox.Text != _discovery.ServerName)
            {
                _discovery.ServerName = this.SQLServerComboBox.Text;
                _fetchedDatabaseList = false;
                _fetchedLoginList = false;
                DatabaseNameComboBox.Items.Clear();
                UserNameComboBox.Items.Clear();
            }
        }

        /// <summary>
        /// Update encapsulated control related to server authentication when the
        /// checked values for authentication choices change. Invalidate the drop-down available
        /// for available database names.
        /// </summary>
        private void AuthRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Changing authentication updates the discovery object and marks only the database
            // list for refetch; items already in the list stay until a new fetch adds to it.
            this._discovery.UseWindowsAuthentication = this.WindowsAuthRadioButton.Checked;
            _fetchedDatabaseList = false;
        }

        /// <summary>
        /// Update encapsulated server control with the new database login user name value when exiting
        /// the control.
        /// </summary>
        private void SQLLoginTextBox_Leave(object sender, EventArgs e)
        {
            // Keeps the discovery login in step once editing ends, so later drop-down queries use
            // the typed name.
            this._discovery.SQLServerLoginName = this.SQLLoginTextBox.Text;
        }

        /// <summary>
        /// Update encapsulated server control with the new database login user password value when
        /// exiting the control.
        /// </summary>
        private void SQLPasswordTextBox_Leave(object sender, EventArgs e)
        {
            this._discovery.SQLServerLoginPassword = this.SQLPasswordTextBox.Text;
        }

        /// <summary>
        /// Apply some editing rules to the port field to deal with default values and valid portions of text.
        /// </summary>
        private void SQLServerPortTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Digits are accepted unless the box already holds five characters (the length of
            // "65535") other than the default text. For example, with "12345" shown, another digit
            // is swallowed.
            if (e.KeyChar >= '0' && e.KeyChar <= '9')
            {
                if (!SQLServerPortTextBox.Text.Equals(Properties.Resources.SqlServerDefaultPortText)
                    && SQLServerPortTextBox.Text.Length >= UInt16.MaxValue.ToString().Length)
                {
                    e.Handled = true;
                }
            }
            else if (e.KeyChar == (char)Keys.Back)
            {
                //allow deletion of characters
            }
            else
            {
                // Marks every other character handled so it is not inserted.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Apply some editing rules to the port field to deal with default values and valid portions of text.
        /// </summary>
        private void SQLServerPortTextBox_TextChanged(object sender, EventArgs e)
        {
            // An empty box goes back to the default-port text, selected, so the next digit
            // replaces it.
            if (SQLServerPortTextBox.Text.Length == 0)
            {
                SQLServerPortTextBox.Text = Properties.Resources.SqlServerDefaultPortText;
                SQLServerPortTextBox.SelectAll();
            }
            else if (!SQLServerPortTextBox.Text.Equals(Properties.Resources.SqlServerDefaultPortText)
                    && Convert.ToInt32(SQLServerPortTextBox.Text) > UInt16.MaxValue)
            {
                int selectionIndex = SQLServerPortTextBox.SelectionStart;
                SQLServerPortTextBox.Text = _lastValidServerPortText;
                SQLServerPortTextBox.SelectionStart = selectionIndex;
                // Returning here keeps the rejected text out of _lastValidServerPortText.
                return; //store no value as valid (avoids setting of _lastValidServerPortText in the last 2 lines)
            }

            _lastValidServerPortText = SQLServerPortTextBox.Text;
        }

        /// <summary>
        /// If the text equals the default port value, select all the text.
        /// </summary>
        private void SQLServerPortTextBox_Enter(object sender, EventArgs e)
        {
            // Selecting the default text when the box gets focus lets the first typed digit
            // replace it instead of being appended.
            if (SQLServerPortTextBox.Text.Equals(Properties.Resources.SqlServerDefaultPortText))
            {
                SQLServerPortTextBox.SelectAll();
            }
        }

        /// <summary>
        /// Invalidate the drop-down list for SQL Server instance names when the port value changes.
        /// </summary>
        private void SQLServerPortTextBox_Leave(object sender, EventArgs e)
        {
            // Reads the port through SQLServerPort, so the default text compares as 1433. A
            // different port clears both lists and their fetched flags.
            int port = this.SQLServerPort;
            if (port != _discovery.ServerPort)
            {
                _discovery.ServerPort = port;
                _fetchedDatabaseList = false;
                _fetchedLoginList = false;
                DatabaseNameComboBox.Items.Clear();
                UserNameComboBox.Items.Clear();
            }
        }

        /// <summary>
        /// Select the default text if it is present and the use presses keys other than to navigate or delete characters.
        /// </summary>
        private void SQLServerPortTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Digits, keypad digits, Delete and Backspace pass through to KeyPress and
            // TextChanged, which check them.
            if ((e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9)
                || (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9)
                || (e.KeyCode == Keys.Delete)
                || (e.KeyCode == Keys.Back))
            {
                //allow setting of values that are not in default form
            }
            else if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
            {
                // While the default text is shown, Left and Right are marked handled so the full
                // selection stays in place; real numbers can be navigated.
                if (!SQLServerPortTextBox.Text.Equals(Properties.Resources.SqlServerDefaultPortText))
                {
                    //allow navigation through existing content if it is not in default form
                }
                else
                {
                    e.Handled = true;
                }
            }
            else
            {
                // All other keys are marked handled.
                e.Handled = true;
            }
        }

        /// <summary>
        /// If the text equals the default port value, select all the text.
        /// </summary>
        private void SQLServerPortTextBox_MouseDown(object sender, MouseEventArgs e)
        {
            // A click on the default text selects it all, for the same reason as on Enter.
            if (SQLServerPortTextBox.Text.Equals(Properties.Resources.SqlServerDefaultPortText))
            {
                SQLServerPortTextBox.SelectAll();
            }
        }

        /// <summary>
        /// Populate the list of database names if they are not currently populated.
        /// </summary>
        private void DatabaseNameComboBox_DropDown(object sender, EventArgs e)
        {
            // Clears every error icon on the page, including ones set by the last validation.
            ErrorProvider.Clear();
            if (_fetchedDatabaseList == false)
            {
                // Requires the server name held by the discovery object, which the server box
                // copies only on Leave or selection, not the text still being typed.
                if (string.IsNullOrEmpty(_discovery.ServerName))
                {
                    this.ErrorProvider.SetError(this.SQLServerComboBox, Properties.Resources.ValueRequired);
                    return;
                }

                try
                {
                    string[] databases = null;
                    Cursor oldCursor = Cursor.Current;
                    try
                    {
                        Cursor.Current = Cursors.WaitCursor;

                        // If SQL authentication is used, a login name is required.
                        if (this.SQLAuthRadioButton.Checked == true)
                        {
                            // Returning here leaves _fetchedDatabaseList false, and the finally
                            // block still restores the cursor.
                            if (this.SQLLoginTextBox.Text.Length == 0)
                            {
                                this.ErrorProvider.SetError(this.SQLLoginTextBox, Properties.Resources.ValueRequired);
                                return;
                            }
                        }
                        // Queries with the server, port and credentials currently held by the
                        // discovery object.
                        databases = _discovery.GetDatabases();
                    }
                    finally
                    {
                        Cursor.Current = oldCursor;
                    }
                    if (databases != null)
                    {
                        foreach (string database in databases)
                        {
                            this.DatabaseNameComboBox.Items.Add(database);
                        }
                    }
                    // Marked fetched only after a successful query; the catch leaves it false so
                    // the next drop-down retries.
                    _fetchedDatabaseList = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Properties.Resources.SqlDatabaseFetchError + "\r\n\r\n" + ex.Message,
                        Properties.Resources.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Populate the list of database user names if they are not currently populated.
        /// </summary>
        private void UserNameComboBox_DropDown(object sender, EventArgs e)
        {
            ErrorProvider.Clear();
            if (_fetchedLoginList == false)
            {
                // The login list needs a server but, unlike the database list, no check on the SQL
                // login name.
                if (string.IsNullOrEmpty(_discovery.ServerName))
                {
                    this.ErrorProvider.SetError(this.SQLServerComboBox, Properties.Resources.ValueRequired);
                    return;
                }

                try
                {
                    string[] logins = null;
                    Cursor oldCursor = Cursor.Current;
                    try
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        logins = _discovery.GetLogins();
                    }
                    finally
                    {
                        Cursor.Current = oldCursor;
                    }
                    if (logins != null)
                    {
                        foreach (string login in logins)
                        {
                            this.UserNameComboBox.Items.Add(login);
                        }
                    }
                    // Set only on success, so a failed fetch is retried on the next drop-down.
                    _fetchedLoginList = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Properties.Resources.SqlLoginFetchError + "\r\n\r\n" + ex.Message, Properties.Resources.ErrorCaption,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Invalidate knowledge that existing database has been identified and cleared for use.
        /// </summary>
        private void DatabaseSelectionChanged(object sender, System.EventArgs e)
        {
            // Wired to both SelectedIndexChanged and TextChanged, so any edit of the database
            // name, typed or picked, brings back the existing-database prompt at the next
            // validation.
            _acknowledgedExistingDatabase = false;
        }

        /// <summary>
        /// Invalidate knowledge that existing database user has been identified and cleared for use.
        /// </summary>
        private void LoginSelectionChanged(object sender, System.EventArgs e)
        {
            // Wired the same way on the user name box, so a changed login must be confirmed again.
            _acknowledgedExistingLogin = false;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only managed cleanup runs when disposing is true; the designer container owns
            // ErrorProvider and disposes it.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, applies localized layout from the resources, and wires every event
        /// handler used above: the name boxes to the acknowledgement resets and drop-down fetches,
        /// and the port box to its key, mouse, focus and text rules.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SqlServerControl));
            this.DatabaseNameComboBox = new System.Windows.Forms.ComboBox();
            this.LoginGroupBox = new System.Windows.Forms.GroupBox();
            this.SQLLoginTextBox = new System.Windows.Forms.TextBox();
            this.SQLAuthRadioButton = new System.Windows.Forms.RadioButton();
            this.WindowsAuthRadioButton = new System.Windows.Forms.RadioButton();
            this.SQLPasswordTextBox = new System.Windows.Forms.TextBox();
            this.SQLPasswordLabel = new System.Windows.Forms.Label();
            this.SQLLoginLabel = new System.Windows.Forms.Label();
            this.SQLServerGroupBox = new System.Windows.Forms.GroupBox();
            this.SQLServerPortLabel = new System.Windows.Forms.Label();
            this.SQLServerPortTextBox = new System.Windows.Forms.TextBox();
            this.SQLServerComboBox = new System.Windows.Forms.ComboBox();
            this.DatabaseGroupBox = new System.Windows.Forms.GroupBox();
            this.UserGroupBox = new System.Windows.Forms.GroupBox();
            this.UserPasswordTextBox = new System.Windows.Forms.TextBox();
            this.UserPasswordLabel = new System.Windows.Forms.Label();
            this.UserNameComboBox = new System.Windows.Forms.ComboBox();
            this.UserNameLabel = new System.Windows.Forms.Label();
            this.ErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.LoginGroupBox.SuspendLayout();
            this.SQLServerGroupBox.SuspendLayout();
            this.DatabaseGroupBox.SuspendLayout();
            this.UserGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // DatabaseNameComboBox
            // 
            resources.ApplyResources(this.DatabaseNameComboBox, "DatabaseNameComboBox");
            this.DatabaseNameComboBox.FormattingEnabled = true;
            this.DatabaseNameComboBox.Name = "DatabaseNameComboBox";
            this.DatabaseNameComboBox.SelectedIndexChanged += new System.EventHandler(this.DatabaseSelectionChanged);
            this.DatabaseNameComboBox.DropDown += new System.EventHandler(this.DatabaseNameComboBox_DropDown);
            this.DatabaseNameComboBox.TextChanged += new System.EventHandler(this.DatabaseSelectionChanged);
            // 
            // LoginGroupBox
            // 
            resources.ApplyResources(this.LoginGroupBox, "LoginGroupBox");
            this.LoginGroupBox.Controls.Add(this.SQLLoginTextBox);
            this.LoginGroupBox.Controls.Add(this.SQLAuthRadioButton);
            this.LoginGroupBox.Controls.Add(this.WindowsAuthRadioButton);
            this.LoginGroupBox.Controls.Add(this.SQLPasswordTextBox);
            this.LoginGroupBox.Controls.Add(this.SQLPasswordLabel);
            this.LoginGroupBox.Controls.Add(this.SQLLoginLabel);
            this.LoginGroupBox.Name = "LoginGroupBox";
            this.LoginGroupBox.TabStop = false;
            // 
            // SQLLoginTextBox
            // 
            resources.ApplyResources(this.SQLLoginTextBox, "SQLLoginTextBox");
            this.SQLLoginTextBox.Name = "SQLLoginTextBox";
            this.SQLLoginTextBox.Leave += new System.EventHandler(this.SQLLoginTextBox_Leave);
            // 
            // SQLAuthRadioButton
            // 
            resources.ApplyResources(this.SQLAuthRadioButton, "SQLAuthRadioButton");
            this.SQLAuthRadioButton.Name = "SQLAuthRadioButton";
            this.SQLAuthRadioButton.TabStop = true;
            this.SQLAuthRadioButton.UseVisualStyleBackColor = true;
            this.SQLAuthRadioButton.CheckedChanged += new System.EventHandler(this.AuthRadioButton_CheckedChanged);
            // 
            // WindowsAuthRadioButton
            // 
            resources.ApplyResources(this.WindowsAuthRadioButton, "WindowsAuthRadioButton");
            this.WindowsAuthRadioButton.Checked = true;
            this.WindowsAuthRadioButton.Name = "WindowsAuthRadioButton";
            this.WindowsAuthRadioButton.TabStop = true;
            this.WindowsAuthRadioButton.UseVisualStyleBackColor = true;
            this.WindowsAuthRadioButton.CheckedChanged += new System.EventHandler(this.AuthRadioButton_CheckedChanged);
            // 
            // SQLPasswordTextBox
            // 
            resources.ApplyResources(this.SQLPasswordTextBox, "SQLPasswordTextBox");
            this.SQLPasswordTextBox.Name = "SQLPasswordTextBox";
            this.SQLPasswordTextBox.UseSystemPasswordChar = true;
            this.SQLPasswordTextBox.Leave += new System.EventHandler(this.SQLPasswordTextBox_Leave);
            // 
            // SQLPasswordLabel
            // 
            resources.ApplyResources(this.SQLPasswordLabel, "SQLPasswordLabel");
            this.SQLPasswordLabel.Name = "SQLPasswordLabel";
            // 
            // SQLLoginLabel
            // 
            resources.ApplyResources(this.SQLLoginLabel, "SQLLoginLabel");
            this.SQLLoginLabel.Name = "SQLLoginLabel";
            // 
            // SQLServerGroupBox
            // 
            resources.ApplyResources(this.SQLServerGroupBox, "SQLServerGroupBox");
            this.SQLServerGroupBox.Controls.Add(this.SQLServerPortLabel);
            this.SQLServerGroupBox.Controls.Add(this.SQLServerPortTextBox);
            this.SQLServerGroupBox.Controls.Add(this.SQLServerComboBox);
            this.SQLServerGroupBox.Name = "SQLServerGroupBox";
            this.SQLServerGroupBox.TabStop = false;
            // 
            // SQLServerPortLabel
            // 
            resources.ApplyResources(this.SQLServerPortLabel, "SQLServerPortLabel");
            this.SQLServerPortLabel.Name = "SQLServerPortLabel";
            // 
            // SQLServerPortTextBox
            // 
            resources.ApplyResources(this.SQLServerPortTextBox, "SQLServerPortTextBox");
            this.SQLServerPortTextBox.Name = "SQLServerPortTextBox";
            this.SQLServerPortTextBox.TextChanged += new System.EventHandler(this.SQLServerPortTextBox_TextChanged);
            this.SQLServerPortTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SQLServerPortTextBox_KeyDown);
            this.SQLServerPortTextBox.Leave += new System.EventHandler(this.SQLServerPortTextBox_Leave);
            this.SQLServerPortTextBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SQLServerPortTextBox_MouseDown);
            this.SQLServerPortTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.SQLServerPortTextBox_KeyPress);
            this.SQLServerPortTextBox.Enter += new System.EventHandler(this.SQLServerPortTextBox_Enter);
            // 
            // SQLServerComboBox
            // 
            resources.ApplyResources(this.SQLServerComboBox, "SQLServerComboBox");
            this.SQLServerComboBox.FormattingEnabled = true;
            this.SQLServerComboBox.Name = "SQLServerComboBox";
            this.SQLServerComboBox.Tag = "0";
            this.SQLServerComboBox.SelectedIndexChanged += new System.EventHandler(this.SQLServerComboBox_Changed);
            this.SQLServerComboBox.Leave += new System.EventHandler(this.SQLServerComboBox_Changed);
            this.SQLServerComboBox.DropDown += new System.EventHandler(this.SQLServerComboBox_DropDown);
            // 
            // DatabaseGroupBox
            // 
            resources.ApplyResources(this.DatabaseGroupBox, "DatabaseGroupBox");
            this.DatabaseGroupBox.Controls.Add(this.DatabaseNameComboBox);
            this.DatabaseGroupBox.Name = "DatabaseGroupBox";
            this.DatabaseGroupBox.TabStop = false;
            // 
            // UserGroupBox
            // 
            resources.ApplyResources(this.UserGroupBox, "UserGroupBox");
            this.UserGroupBox.Controls.Add(this.UserPasswordTextBox);
            this.UserGroupBox.Controls.Add(this.UserPasswordLabel);
            this.UserGroupBox.Controls.Add(this.UserNameComboBox);
            this.UserGroupBox.Controls.Add(this.UserNameLabel);
            this.UserGroupBox.Name = "UserGroupBox";
            this.UserGroupBox.TabStop = false;
            // 
            // UserPasswordTextBox
            // 
            resources.ApplyResources(this.UserPasswordTextBox, "UserPasswordTextBox");
            this.UserPasswordTextBox.Name = "UserPasswordTextBox";
            this.UserPasswordTextBox.Tag = "7";
            this.UserPasswordTextBox.UseSystemPasswordChar = true;
            // 
            // UserPasswordLabel
            // 
            resources.ApplyResources(this.UserPasswordLabel, "UserPasswordLabel");
            this.UserPasswordLabel.Name = "UserPasswordLabel";
            // 
            // UserNameComboBox
            // 
            resources.ApplyResources(this.UserNameComboBox, "UserNameComboBox");
            this.UserNameComboBox.FormattingEnabled = true;
            this.UserNameComboBox.Name = "UserNameComboBox";
            this.UserNameComboBox.SelectedIndexChanged += new System.EventHandler(this.LoginSelectionChanged);
            this.UserNameComboBox.DropDown += new System.EventHandler(this.UserNameComboBox_DropDown);
            this.UserNameComboBox.TextChanged += new System.EventHandler(this.LoginSelectionChanged);
            // 
            // UserNameLabel
            // 
            resources.ApplyResources(this.UserNameLabel, "UserNameLabel");
            this.UserNameLabel.Name = "UserNameLabel";
            // 
            // ErrorProvider
            // 
            this.ErrorProvider.ContainerControl = this;
            // 
            // SqlServerControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.UserGroupBox);
            this.Controls.Add(this.DatabaseGroupBox);
            this.Controls.Add(this.SQLServerGroupBox);
            this.Controls.Add(this.LoginGroupBox);
            this.Name = "SqlServerControl";
            this.LoginGroupBox.ResumeLayout(false);
            this.LoginGroupBox.PerformLayout();
            this.SQLServerGroupBox.ResumeLayout(false);
            this.SQLServerGroupBox.PerformLayout();
            this.DatabaseGroupBox.ResumeLayout(false);
            this.UserGroupBox.ResumeLayout(false);
            this.UserGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
