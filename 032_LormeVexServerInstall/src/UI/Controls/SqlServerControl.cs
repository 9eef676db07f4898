#region

using System;
using System.Windows.Forms;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.SqlServer;

#endregion

namespace LormeVexServer.Install.UI.Controls
{
    /// <summary>
    /// A control for collecting SQL Server information, used by the installer wizard.
    /// </summary>
    public partial class SqlServerControl : UserControl
    {
        #region Field
        protected bool _fetchedServerList;
        protected bool _fetchedDatabaseList;
        protected bool _fetchedLoginList;
        protected SqlServerDiscovery _discovery = new SqlServerDiscovery();
        protected string _lastValidServerPortText;
        protected bool _acknowledgedExistingDatabase;
        protected bool _acknowledgedExistingLogin;
        protected WriteProtectedControlContainer _dbNameContainer;
        protected WriteProtectedControlContainer _productLoginNameContainer;
        protected InputValidator _validator;
        protected string _productName;
        protected bool _collectInstallerAuthenticationOnlyMode;
        protected string _existingDatabaseSelectedWarningFormat;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SqlServerControl"/> class.
        /// </summary>
        /// <param name="wizard">The parent wizard.</param>
        public SqlServerControl(WizardBase wizard)
        {
            InitializeComponent();
            // DatabaseName and ProductLoginName read and write through these containers rather
            // than directly through the combo boxes.
            this._dbNameContainer = new WriteProtectedComboBoxContainer(this.DatabaseNameComboBox);
            this._productLoginNameContainer = new WriteProtectedComboBoxContainer(this.ProductSQLLoginComboBox);
            // This runs after InitializeComponent has wired TextChanged, so setting the text also
            // fills _lastValidServerPortText before the user types anything.
            this.SQLServerPortTextBox.Text = LormeVexServer.Install.Properties.Resources.SqlServerDefaultPortText;
            // The handler filters on the current page, so this control can subscribe for its whole
            // lifetime.
            wizard.ValidatingStep += this.Wizard_ValidatingStep;
            // Discovery queries use a 15 second timeout. The connection tests below use 10 seconds
            // for the installer and 5 seconds for the product login.
            this._discovery.ConnectionTimeout = 15;
            this._validator = new InputValidator(this.ErrorProvider);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the Sql server group box.
        /// </summary>
        /// <value>The Sql server group box.</value>
        protected GroupBox SQLServerGroupBoxControl
        {
            get { return this.SQLServerGroupBox; }
        }
        /// <summary>
        /// Gets the Sql server combo box.
        /// </summary>
        /// <value>The Sql server combo box.</value>
        protected ComboBox SQLServerComboBoxControl
        {
            get { return this.SQLServerComboBox; }
        }
        /// <summary>
        /// Gets the Sql server port label.
        /// </summary>
        /// <value>The Sql server port label.</value>
        protected Label SQLServerPortLabelControl
        {
            get { return this.SQLServerPortLabel; }
        }
        /// <summary>
        /// Gets the Sql server port text box.
        /// </summary>
        /// <value>The Sql server port text box.</value>
        protected TextBox SQLServerPortTextBoxControl
        {
            get { return this.SQLServerPortTextBox; }
        }
        /// <summary>
        /// Gets the installer login group box.
        /// </summary>
        /// <value>The installer login group box.</value>
        protected GroupBox InstallerLoginGroupBoxControl
        {
            get { return this.InstallerLoginGroupBox; }
        }
        /// <summary>
        /// Gets the installer windows auth radio button.
        /// </summary>
        /// <value>The installer windows auth radio button.</value>
        protected RadioButton InstallerWindowsAuthRadioButtonControl
        {
            get { return this.InstallerWindowsAuthRadioButton; }
        }
        /// <summary>
        /// Gets the installer SQL auth radio button.
        /// </summary>
        /// <value>The installer SQL auth radio button.</value>
        protected RadioButton InstallerSQLAuthRadioButtonControl
        {
            get { return this.InstallerSQLAuthRadioButton; }
        }
        /// <summary>
        /// Gets the installer SQL login label.
        /// </summary>
        /// <value>The installer SQL login label.</value>
        protected Label InstallerSQLLoginLabelControl
        {
            get { return this.InstallerSQLLoginLabel; }
        }
        /// <summary>
        /// Gets the installer SQL login text box.
        /// </summary>
        /// <value>The installer SQL user text box.</value>
        protected TextBox InstallerSQLLoginTextBoxControl
        {
            get { return this.InstallerSQLLoginTextBox; }
        }
        /// <summary>
        /// Gets the installer SQL password label.
        /// </summary>
        /// <value>The installer SQL password label.</value>
        protected Label InstallerSQLPasswordLabelControl
        {
            get { return this.InstallerSQLPasswordLabel; }
        }
        /// <summary>
        /// Gets the installer SQL password text box.
        /// </summary>
        /// <value>The installer SQL password text box.</value>
        protected TextBox InstallerSQLPasswordTextBoxControl
        {
            get { return this.InstallerSQLPasswordTextBox; }
        }
        /// <summary>
        /// Gets the database group box.
        /// </summary>
        /// <value>The database group box.</value>
        protected GroupBox DatabaseGroupBoxControl
        {
            get { return this.DatabaseGroupBox; }
        }
        /// <summary>
        /// Gets the database name combo box.
        /// </summary>
        /// <value>The database name combo box.</value>
        protected ComboBox DatabaseNameComboBoxControl
        {
            get { return this.DatabaseNameComboBox; }
        }
        /// <summary>
        /// Gets the product login group box.
        /// </summary>
        /// <value>The product login group box.</value>
        protected GroupBox ProductLoginGroupBoxControl
        {
            get { return this.ProductLoginGroupBox; }
        }
        /// <summary>
        /// Gets the product windows auth radio button.
        /// </summary>
        /// <value>The product windows auth radio button.</value>
        protected RadioButton ProductWindowsAuthRadioButtonControl
        {
            get { return this.ProductWindowsAuthRadioButton; }
        }
        /// <summary>
        /// Gets the product SQL auth radio button.
        /// </summary>
        /// <value>The product SQL auth radio button.</value>
        protected RadioButton ProductSQLAuthRadioButtonControl
        {
            get { return this.ProductSQLAuthRadioButton; }
        }
        /// <summary>
        /// Gets the product SQL login label.
        /// </summary>
        /// <value>The product SQL login label.</value>
        protected Label ProductSQLLoginLabelControl
        {
            get { return this.ProductSQLLoginLabel; }
        }
        /// <summary>
        /// Gets the product SQL login combo box.
        /// </summary>
        /// <value>The product SQL login combo box.</value>
        protected ComboBox ProductSQLLoginComboBoxControl
        {
            get { return this.ProductSQLLoginComboBox; }
        }
        /// <summary>
        /// Gets the product SQL password label.
        /// </summary>
        /// <value>The product SQL password label.</value>
        protected Label ProductSQLPasswordLabelControl
        {
            get { return this.ProductSQLPasswordLabel; }
        }
        /// <summary>
        /// Gets the product SQL password text box.
        /// </summary>
        /// <value>The product SQL password text box.</value>
        protected TextBox ProductSQLPasswordTextBoxControl
        {
            get { return this.ProductSQLPasswordTextBox; }
        }
        /// <summary>
        /// Gets the error provider.
        /// </summary>
        /// <value>The error provider.</value>
        protected ErrorProvider ErrorProviderControl
        {
            get { return this.ErrorProvider; }
        }

        /// <summary>
        /// Sets the local dialog in a state where it can only collect authentication
        /// data from the user.
        /// </summary>
        /// <remarks>No other data will be collect, and they are not allowed to be set in this mode.</remarks>
        /// <param name="existingconnectionString">The existing connectionString</param>
        public virtual void SetCollectInstallerAuthenticationOnlyMode(string existingconnectionString)
        {
            SqlServerConnectionFactory f = new SqlServerConnectionFactory(existingconnectionString);

            // The port setter throws unless the port taken from the connection string is between 1
            // and 65535.
            this.SQLServerName = f.ServerName;
            this.SQLServerPort = f.ServerPort;
            this.DatabaseName = f.DatabaseName;

            //force installer login to windows authentication
            this.InstallerUseWindowsAuthentication = true;

            //now we force the usage of existing credentials, depending on what will be used
            this.ProductUseWindowsAuthentication = f.UseWindowsAuthentication;
            if (!f.UseWindowsAuthentication)
            {
                this.ProductLoginName = f.SQLServerLoginName;
                this.ProductLoginPassword = f.SQLServerLoginPassword;
            }

            // Both existing-item flags are set so that the database and login already named in the
            // connection string pass the existence checks. In this mode ValidateSqlServer accepts
            // them without asking.
            this.AllowSelectExistingDatabase = true;
            this.AllowSelectExistingLoginForProduct = true;
            // Server, database and product login stay fixed to the connection string. Only the
            // installer login group stays editable.
            this.SQLServerGroupBoxControl.Enabled = false;
            this.DatabaseGroupBoxControl.Enabled = false;
            this.ProductLoginGroupBoxControl.Enabled = false;

            // Wizard_ValidatingStep and ValidateSqlServer read this flag to skip the fields that
            // are locked.
            this._collectInstallerAuthenticationOnlyMode = true;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets/sets the product name
        /// </summary>
        public string ProductName
        {
            // Falls back to the base ProductName when no name has been set, or when the set name
            // is empty.
            get
            {
                if (!string.IsNullOrEmpty(this._productName))
                    return this._productName;
                else
                    return base.ProductName;
            }
            set { this._productName = value; }
        }
        /// <summary>
        /// Gets/sets the SQL server name this module will use in its connections.
        /// </summary>
        public string SQLServerName
        {
            // Trimmed so that spaces around an auto-filled server name never reach connection
            // strings.
            get { return this.SQLServerComboBox.Text.Trim(); }
            set
            {
                this.SQLServerComboBox.Text = value;
                this._discovery.ServerName = value;
            }
        }
        /// <summary>
        /// Gets/sets the SQL server port name this module will use in its connections.
        /// </summary>
        public int SQLServerPort
        {
            get
            {
                // The default-port text stands for 1433. Any other text is parsed as a UInt16, and
                // text that does not parse gives 0.
                if (this.SQLServerPortTextBox.Text.Equals(LormeVexServer.Install.Properties.Resources.SqlServerDefaultPortText))
                    return 1433;

                UInt16 lPort;
                UInt16.TryParse(this.SQLServerPortTextBox.Text, out lPort);
                return lPort;
            }
            set
            {
                // Only 1 to 65535 is accepted. Setting 1433 shows the default-port text instead of
                // the number.
                if (value > 0 && value <= UInt16.MaxValue)
                {
                    if (value == 1433)
                        this.SQLServerPortTextBox.Text = LormeVexServer.Install.Properties.Resources.SqlServerDefaultPortText;
                    else
                        this.SQLServerPortTextBox.Text = value.ToString();
                    // Discovery is updated here because the Leave handler only runs for user
                    // edits.
                    this._discovery.ServerPort = value;
                }
                else
                    throw new ApplicationException("The value must be between 1 and 65535");
            }
        }
        /// <summary>
        /// Gets/sets the name of the sql database this module will use in its connections.
        /// </summary>
        public string DatabaseName
        {
            get { return this._dbNameContainer.Text.Trim(); }
            set { this._dbNameContainer.Text = value; }
        }
        /// <summary>
        /// Gets/sets whether the installer is to use Windows authentication to connect
        /// to the sql server. If set to false, installer login and password must also be set.
        /// </summary>
        public bool InstallerUseWindowsAuthentication
        {
            get { return this.InstallerWindowsAuthRadioButton.Checked; }
            set
            {
                this.InstallerWindowsAuthRadioButton.Checked = value;
                this.InstallerSQLAuthRadioButton.Checked = !value;
                // Discovery is updated directly because setting the radio buttons in code does not
                // run the Leave handlers that normally sync credentials.
                this._discovery.UseWindowsAuthentication = value;
            }
        }
        /// <summary>
        /// Gets/sets the login name of the installing user in case Windows authentication
        /// is not used.
        /// </summary>
        public string InstallerLoginName
        {
            // Returns an empty string under Windows authentication even when the text box still
            // holds a login.
            get { return this.InstallerWindowsAuthRadioButton.Checked ? string.Empty : this.InstallerSQLLoginTextBox.Text.Trim(); }
            set
            {
                this.InstallerSQLLoginTextBox.Text = value;
                // Kept in step with discovery for the same reason as the authentication setter.
                this._discovery.SQLServerLoginName = value;
            }
        }
        /// <summary>
        /// Gets/sets the password of the installing user in case Windows authentication
        /// is not used.
        /// </summary>
        public string InstallerLoginPassword
        {
            get { return this.InstallerWindowsAuthRadioButton.Checked ? string.Empty : this.InstallerSQLPasswordTextBox.Text.Trim(); }
            set
            {
                this.InstallerSQLPasswordTextBox.Text = value;
                this._discovery.SQLServerLoginPassword = value;
            }
        }
        /// <summary>
        /// Gets/sets whether the product should use Windows authentication when connecting
        /// to the sql server. If set the false, product login and password must also be set.
        /// </summary>
        public bool ProductUseWindowsAuthentication
        {
            get { return this.ProductWindowsAuthRadioButton.Checked; }
            set
            {
                this.ProductWindowsAuthRadioButton.Checked = value;
                this.ProductSQLAuthRadioButton.Checked = !value;
            }
        }
        /// <summary>
        /// Gets/sets the login name of the module in case Windows authentication
        /// is not used.
        /// </summary>
        public string ProductLoginName
        {
            get { return this._productLoginNameContainer.Text.Trim(); }
            set { this._productLoginNameContainer.Text = value; }
        }
        /// <summary>
        /// Gets/sets the password of the module in case Windows authentication
        /// is not used.
        /// </summary>
        public string ProductLoginPassword
        {
            get { return this.ProductSQLPasswordTextBox.Text.Trim(); }
            set { this.ProductSQLPasswordTextBox.Text = value; }
        }
        /// <summary>
        /// Gets/sets whether the wizard is allowed to select an existing database.
        /// If not set then users can only select a name of a database that does not exist.
        /// </summary>
        public bool AllowSelectExistingDatabase { get; set; }
        /// <summary>
        /// Gets/sets whether the wizard is allowed to select an existing login for the product.
        /// If not set then users can only select a name of a non-existing login.
        /// </summary>
        public bool AllowSelectExistingLoginForProduct { get; set; }
        /// <summary>
        /// Gets/sets whether the wizard is allowed to use windows authentication for the
        /// product to connect.
        /// </summary>
        public bool AllowUseWindowsAuthenticationForProduct { get; set; }
        /// <summary>
        /// Gets/sets a format string for a warning that is shown when user selects an existing database.
        /// Can be used to override the default text to make it more specific for whatever is being installed.
        /// The string must be able to be passed as format string to string.Format with one param - the database name.
        /// </summary>
        public string ExistingDatabaseSelectedWarningFormat
        {
            // Only null falls back to the resource text. An empty string is used as the format as
            // it is.
            get { return this._existingDatabaseSelectedWarningFormat ?? LormeVexServer.Install.Properties.Resources.ExistingDatabaseSelectedWarningFormat; }
            set { this._existingDatabaseSelectedWarningFormat = value; }
        }
        #endregion

        #region Events handling
        /// <summary>
        /// Event handler for when wizard is validating step.
        /// adds necessary errors.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="StepValidationEventArgs"/> instance containing the event data.</param>
        private void Wizard_ValidatingStep(object sender, StepValidationEventArgs e)
        {
            // The wizard raises ValidatingStep for every page, so this page only checks itself
            // while it is the current page.
            if (ReferenceEquals(this, e.CurrentPage))
            {
                this.ErrorProvider.Clear();
                // Each validator call returns the number of errors it added. Any total above zero
                // stops the step.
                int lErrors = 0;

                //trim all textboxes, since they can be auto-filled contaning whitespaces, and modifying them
                //would be hard for some since they are disabled dropdowns etc.
                this.SQLServerComboBox.Text = this.SQLServerComboBox.Text.Trim();
                this.SQLServerPortTextBox.Text = this.SQLServerPortTextBox.Text.Trim();
                this.InstallerSQLLoginTextBox.Text = this.InstallerSQLLoginTextBox.Text.Trim();
                this.DatabaseNameComboBox.Text = this.DatabaseNameComboBox.Text.Trim();
                this.ProductSQLLoginComboBox.Text = this.ProductSQLLoginComboBox.Text.Trim();
                this.ProductSQLPasswordTextBox.Text = this.ProductSQLPasswordTextBox.Text.Trim();

                // In authentication-only mode the server, database and product fields come from an
                // existing connection string and are not rechecked.
                if (!this._collectInstallerAuthenticationOnlyMode)
                {
                    //server always needed
                    lErrors += this._validator.ValidateNotEmpty(this.SQLServerComboBox);
                    lErrors += this._validator.ValidateNotEmpty(this.SQLServerPortTextBox);

                    //database always needed
                    lErrors += this._validator.ValidateNotEmpty(this.DatabaseNameComboBox);
                    //validate the supported characters dependant on database compilation level (1, 80, 90 etc)
                    lErrors += this._validator.ValidateSqlValidCharacters(this.DatabaseNameComboBox);

                    //only need to validate if we need the fields
                    if (this.ProductSQLAuthRadioButton.Checked)
                    {
                        lErrors += this._validator.ValidateNotEmpty(this.ProductSQLLoginComboBox);
                        lErrors += this._validator.ValidateSqlValidCharacters(this.ProductSQLLoginComboBox);
                        lErrors += this._validator.ValidateNotEmpty(this.ProductSQLPasswordTextBox);
                    }
                }

                //since installer always needs ALL fields entered (even though he may not need to enter them), we only
                //validate them...
                if (this.InstallerSQLAuthRadioButton.Checked)
                {
                    lErrors += this._validator.ValidateNotEmpty(this.InstallerSQLLoginTextBox);
                    lErrors += this._validator.ValidateNotEmpty(this.InstallerSQLPasswordTextBox);
                }

                // The server connection is tested only when a server name is present and the
                // installer has credentials, meaning Windows authentication or a login name.
                if (this.SQLServerComboBox.Text.Length > 0 &&
                    (this.InstallerWindowsAuthRadioButton.Checked || this.InstallerSQLLoginTextBox.Text.Length > 0))
                {
                    lErrors += this.ValidateSqlServer();
                }
                else if (!this._collectInstallerAuthenticationOnlyMode && this.ProductSQLAuthRadioButton.Checked &&
                         this.ProductSQLPasswordTextBox.Text.Length > 0)
                {
                    lErrors += this._validator.ValidateSqlValidCharacters(this.ProductSQLPasswordTextBox);
                    lErrors += this._validator.ValidatePasswordRequiredComplexity(this.ProductSQLLoginComboBox.Text, this.ProductSQLPasswordTextBox);
                }

                e.Error = lErrors > 0;
            }
        }
        /// <summary>
        /// Validates the SQL Server and defined information.
        /// </summary>
        /// <returns>Number of errors.</returns>
        private int ValidateSqlServer()
        {
            int lErrors = 0;
            // The connection goes to "master" with the installer's credentials because the target
            // database may not exist yet.
            SqlServerConnectionFactory lFactory =
            new SqlServerConnectionFactory()
            {
                ServerName = this.SQLServerComboBox.Text,
                ServerPort = this.SQLServerPort,
                ConnectionTimeout = 10,
                DatabaseName = "master",
                UseWindowsAuthentication = this.InstallerUseWindowsAuthentication,
                SQLServerLoginName = this.InstallerSQLLoginTextBox.Text,
                SQLServerLoginPassword = this.InstallerSQLPasswordTextBox.Text
            };

            try
            {
                lFactory.TestConnection();
            }
            catch (Exception ex)
            {
                this.ErrorProvider.SetError(this.SQLServerGroupBox, String.Format("{0} - {1}", LormeVexServer.Install.Properties.Resources.SqlServerConnectionError, ex.Message));
                lErrors += 1;
                // If the server cannot be reached, it returns at once so that no existence checks
                // run against it.
                return lErrors;
            }

            //check that we could connect with the new login.
            if (this.ProductSQLAuthRadioButton.Checked && this.ProductSQLLoginComboBox.Text.Length > 0)
            {
                lErrors += this.ValidateUserPassword();
            }

            // Once the user has confirmed reuse, the existence queries are skipped. Changing the
            // database text resets its confirmation through DatabaseSelectionChanged.
            if (!this._acknowledgedExistingDatabase || !this._acknowledgedExistingLogin)
            {
                //setup the discovery service with info.
                this._discovery.ServerName = this.SQLServerComboBox.Text;
                this._discovery.UseWindowsAuthentication = this.InstallerUseWindowsAuthentication;
                if (!this._discovery.UseWindowsAuthentication)
                {
                    this._discovery.SQLServerLoginName = this.InstallerSQLLoginTextBox.Text;
                    this._discovery.SQLServerLoginPassword = this.InstallerSQLPasswordTextBox.Text;
                }

                if (!this._acknowledgedExistingDatabase && this.DatabaseNameComboBox.Text.Length > 0 &&
                    this._discovery.DatabaseExists(this.DatabaseNameComboBox.Text))
                {
                    //if the user is allowed to select existing, then fire a message box for confirmation.
                    if (this.AllowSelectExistingDatabase)
                    {
                        // In authentication-only mode the existing database is accepted without a
                        // prompt. Otherwise the user's Yes or No answer decides.
                        this._acknowledgedExistingDatabase = true;
                        if (!this._collectInstallerAuthenticationOnlyMode)
                        {
                            this._acknowledgedExistingDatabase =
                                MessageBox.Show(String.Format(this.ExistingDatabaseSelectedWarningFormat, this.DatabaseNameComboBox.Text),
                                 LormeVexServer.Install.Properties.Resources.WarningCaption,
                                 MessageBoxButtons.YesNo,
                                 MessageBoxIcon.Warning,
                                 MessageBoxDefaultButton.Button1) == DialogResult.Yes;
                        }
                    }

                    // Reuse that is not allowed, or a No answer, counts as an error. The flag
                    // stays false, so the next validation asks again.
                    if (!this.AllowSelectExistingDatabase || !this._acknowledgedExistingDatabase)
                    {
                        this.ErrorProvider.SetError(this.DatabaseNameComboBox, LormeVexServer.Install.Properties.Resources.ExistingDatabaseSelectedError);
                        lErrors += 1;
                    }
                }

                // Login existence only matters when the product signs in with SQL Server
                // authentication.
                if (this.ProductSQLAuthRadioButton.Checked &&
                    !this._acknowledgedExistingLogin && this.ProductSQLLoginComboBox.Text.Length > 0 &&
                    this._discovery.LoginExists(this.ProductSQLLoginComboBox.Text))
                {
                    //if the user is allowed to select existing, then fire a message box for confirmation.
                    if (this.AllowSelectExistingLoginForProduct)
                    {
                        this._acknowledgedExistingLogin = true;
                        if (!this._collectInstallerAuthenticationOnlyMode)
                        {
                            this._acknowledgedExistingLogin =
                                MessageBox.Show(String.Format(LormeVexServer.Install.Properties.Resources.ExistingLoginSelectedWarningFormat, this.ProductSQLLoginComboBox.Text),
                                 LormeVexServer.Install.Properties.Resources.WarningCaption,
                                 MessageBoxButtons.YesNo,
                                 MessageBoxIcon.Warning,
                                 MessageBoxDefaultButton.Button1) == DialogResult.Yes;
                        }
                    }

                    if (!this.AllowSelectExistingLoginForProduct || !this._acknowledgedExistingLogin)
                    {
                        this.ErrorProvider.SetError(this.ProductSQLLoginComboBox, LormeVexServer.Install.Properties.Resources.ExistingLoginSelectedError);
                        lErrors += 1;
                    }
                }
            }

            return lErrors;
        }
        /// <summary>
        /// Validates that the defined username yields an SQL server compatible user
        /// and that the password fills the required complexity, defined on the server.
        /// </summary>
        /// <returns>Number of errors.</returns>
        private int ValidateUserPassword()
        {
            int lErrors = 0;
            // For an existing login, the password is checked by actually connecting as that login
            // with a 5 second timeout. A new login is only checked locally for allowed characters
            // and password complexity.
            if (this._discovery.LoginExists(this.ProductSQLLoginComboBox.Text))
            {
                SqlServerConnectionFactory lFactory =
                new SqlServerConnectionFactory()
                {
                    ServerName = this.SQLServerComboBox.Text,
                    ServerPort = this.SQLServerPort,
                    ConnectionTimeout = 5,
                    DatabaseName = "master",
                    UseWindowsAuthentication = false,
                    SQLServerLoginName = this.ProductSQLLoginComboBox.Text,
                    SQLServerLoginPassword = this.ProductSQLPasswordTextBox.Text
                };

                // A failed connection here is reported on the password box, since the login name
                // already exists on the server.
                if (!lFactory.IsValidConnection())
                {
                    String lMessage = null;
                    lMessage = String.Format(
                        LormeVexServer.Install.Properties.Resources.ConnectionFailureFormat,
                        this.SQLServerComboBox.Text, this.ProductSQLLoginComboBox.Text);

                    lErrors += 1;
                    this.ErrorProvider.SetError(this.ProductSQLPasswordTextBox, lMessage);
                }
            }
            else //else, also validate the login to comply with standards
            {
                lErrors += this._validator.ValidateSqlValidCharacters(this.ProductSQLPasswordTextBox);
                lErrors += this._validator.ValidatePasswordRequiredComplexity(this.ProductSQLLoginComboBox.Text, this.ProductSQLPasswordTextBox);
            }

            return lErrors;
        }

        /// <summary>
        /// When open the drop down, if the list has not been fetched,
        /// grab the list of Sql servers on the network.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void SQLServerComboBox_DropDown(Object sender, EventArgs e)
        {
            // The server list is fetched once. The flag is set only after a successful fetch, so a
            // failure is retried on the next drop-down.
            if (!this._fetchedServerList)
            {
                try
                {
                    String[] lServerNames = null;
                    // The previous cursor is restored in finally so that a failed lookup does not
                    // leave the wait cursor showing.
                    Cursor lBackupCursor = Cursor.Current;
                    try
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        lServerNames = SqlServerDiscovery.GetServers();
                    }
                    finally
                    {
                        Cursor.Current = lBackupCursor;
                    }

                    // A null result leaves the list empty but still counts as fetched.
                    if (lServerNames != null)
                    {
                        foreach (string lServer in lServerNames)
                        {
                            this.SQLServerComboBox.Items.Add(lServer);
                        }
                    }

                    this._fetchedServerList = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(
                        LormeVexServer.Install.Properties.Resources.SqlServerFetchError + "\r\n\r\n" + ex.Message,
                        LormeVexServer.Install.Properties.Resources.ErrorCaption,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// When the server selection is changed, restart the database.
        /// list fetching.
        /// </summary>
        /// <remarks>DropDown and SelectedIndexChanged seem to be the same - no problem.</remarks>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void SQLServerComboBox_Changed(Object sender, EventArgs e)
        {
            // Leave and SelectedIndexChanged share this handler. Lists are cleared only when the
            // name really differs from the one discovery already holds, and the SQLServerName
            // setter updates discovery too, so setting it in code does not clear anything.
            if (this.SQLServerComboBox.Text != this._discovery.ServerName)
            {
                this._discovery.ServerName = this.SQLServerComboBox.Text;
                this._fetchedDatabaseList = false;
                this._fetchedLoginList = false;
                this.DatabaseNameComboBox.Items.Clear();
                this.ProductSQLLoginComboBox.Items.Clear();
            }
        }
        /// <summary>
        /// When authentication type is changed, restart the lists.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void AuthRadioButton_CheckedChanged(Object sender, EventArgs e)
        {
            // The handler runs for both installer radio buttons. New credentials mean the database
            // list must be fetched again on the next drop-down.
            this._discovery.UseWindowsAuthentication = this.InstallerWindowsAuthRadioButton.Checked;
            this._fetchedDatabaseList = false;
        }
        /// <summary>
        /// When the user changes installer sql login, change discovery
        /// credentials.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void InstallerSQLLoginTextBox_Leave(Object sender, EventArgs e)
        {
            // Discovery only takes the login when focus leaves the box, not on every keystroke.
            this._discovery.SQLServerLoginName = this.InstallerSQLLoginTextBox.Text;
        }
        /// <summary>
        /// When the user changes installer sql password, change discovery
        /// credentials.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void SQLPasswordTextBox_Leave(Object sender, EventArgs e)
        {
            this._discovery.SQLServerLoginPassword = this.InstallerSQLPasswordTextBox.Text;
        }
        /// <summary>
        /// Event handler for when user presses and key in the port textbox.
        /// This is to validate whether what the user tries to type is a
        /// digit or a special key such as backspace.
        /// If it's not conditions are met, then this method sets the event
        /// to Handled meaning no key press will be done at all and the user will not
        ///  be able to type any value.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.KeyPressEventArgs"/> instance containing the event data.</param>
        private void SQLServerPortTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // A digit is accepted while the field still shows the default-port text, because that
            // text is fully selected and gets replaced. Otherwise a digit is accepted only while
            // the field is shorter than "65535", which is five characters.
            if (e.KeyChar >= '0' && e.KeyChar <= '9')
            {
                //if we're not at max length, allow it
                if (this.SQLServerPortTextBox.Text.Equals(LormeVexServer.Install.Properties.Resources.SqlServerDefaultPortText) ||
                    this.SQLServerPortTextBox.Text.Length < ((UInt16)(UInt16.MaxValue)).ToString().Length)
                    return;
            }
            else if (e.KeyChar == (char)Keys.Back)
            {
                //support for back-key
                return;
            }

            // Every other character, including the minus sign and letters, is rejected, so the
            // field only ever holds digits or the default-port text.
            e.Handled = true;
        }
        /// <summary>
        /// Event handler for when user has changed the port text box content,
        /// this method will evaluate wheter the user managed to enter something
        /// that breaks our logic.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void SQLServerPortTextBox_TextChanged(object sender, EventArgs e)
        {
            // Clearing the field brings back the default-port text, all selected, so the port is
            // never left blank and reads as 1433.
            if (this.SQLServerPortTextBox.Text.Length == 0)
            {
                this.SQLServerPortTextBox.Text = LormeVexServer.Install.Properties.Resources.SqlServerDefaultPortText;
                //force sql server to select all if user clears the textbox
                this.SQLServerPortTextBox.SelectAll();
            }
            else if (!this.SQLServerPortTextBox.Text.Equals(LormeVexServer.Install.Properties.Resources.SqlServerDefaultPortText))
            {
                // Only the default-port text and digit strings reach this point. A value above
                // 65535 is rolled back instead of being allowed to reach the UInt16 parse.
                int lPort = 0;
                //a number higher than max value?
                if (int.TryParse(this.SQLServerPortTextBox.Text, out lPort) && lPort > UInt16.MaxValue)
                {
                    // Setting Text moves the caret to the start, so the caret position is saved
                    // here and restored below.
                    int lOldSelectionStart = this.SQLServerPortTextBox.SelectionStart;

                    // Putting back the last accepted text raises TextChanged again. That text is
                    // at most 65535, so the handler stores it again and nothing loops. Example:
                    // "6553" plus a typed "6" gives "65536", which is over the limit, so "6553"
                    // comes back.
                    this.SQLServerPortTextBox.Text = this._lastValidServerPortText;

                    //set the cursor appropriatly to where the user was typing
                    this.SQLServerPortTextBox.SelectionStart = lOldSelectionStart;
                    return;
                }
            }

            // Only text that passed the checks above is remembered, so the restore branch always
            // goes back to a value of 65535 or less, or to the default-port text.
            this._lastValidServerPortText = this.SQLServerPortTextBox.Text;
        }
        /// <summary>
        /// Event handler, but used for the event when the user gets to the textbox,
        /// using the tab-key.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void SQLServerPortTextBox_Enter(object sender, EventArgs e)
        {
            if (this.SQLServerPortTextBox.Text.Equals(LormeVexServer.Install.Properties.Resources.SqlServerDefaultPortText))
                this.SQLServerPortTextBox.SelectAll();
        }
        /// <summary>
        /// Event handler, used for when user leaves the port textbox.
        /// When the user changes SQL Server port name, change discovery object's servername.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void SQLServerPortTextBox_Leave(object sender, EventArgs e)
        {
            // A parse failure gives port 0. Any change of port drops both cached lists, because
            // they belong to the previous endpoint.
            int lPort = this.SQLServerPort;
            if (lPort != this._discovery.ServerPort)
            {
                this._discovery.ServerPort = lPort;
                this._fetchedDatabaseList = false;
                this._fetchedLoginList = false;
                this.DatabaseNameComboBox.Items.Clear();
                this.ProductSQLLoginComboBox.Items.Clear();
            }
        }
        /// <summary>
        /// Event handler for when a key has been pressed and we need some custom handling,
        /// Currently adds support for backspace key.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.KeyEventArgs"/> instance containing the event data.</param>
        private void SQLServerPortTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            //allow digits, delete and backspace
            if (((int)e.KeyCode >= 48 && (int)e.KeyCode <= 57) || //working for 48,49,50... (alphanumeric)
                ((int)e.KeyCode >= 96 && (int)e.KeyCode <= 105) ||  //standard keypad
                e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
            {
                // Key codes 48 to 57 are the top-row digit keys and 96 to 105 are the numeric
                // keypad digits in the Keys enumeration.
                return;
            }
            else if ((e.KeyCode == Keys.Left || e.KeyCode == Keys.Right) &&
                !this.SQLServerPortTextBox.Text.Equals(LormeVexServer.Install.Properties.Resources.SqlServerDefaultPortText))
            {
                // Arrow keys are blocked while the default-port text is shown, so the caret cannot
                // move into it and break the select-all that lets the first digit replace it.
                return;
            }

            // Any other key is marked handled. Characters are still filtered separately in
            // KeyPress.
            e.Handled = true;
        }
        /// <summary>
        /// Event handler for when the user clicks the port textbox - since the default content port=1433
        /// is not selected we need to check it when clicking it (where we simulate that the user has
        /// clicked into it).
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
        private void SQLServerPortTextBox_MouseDown(object sender, MouseEventArgs e)
        {
            //force selection ofthe value
            if (this.SQLServerPortTextBox.Text.Equals(LormeVexServer.Install.Properties.Resources.SqlServerDefaultPortText))
                this.SQLServerPortTextBox.SelectAll();
        }
        /// <summary>
        /// When open the drop down, if the list has not been fetched, grab the list
        /// of databases on the selected server.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void DatabaseNameComboBox_DropDown(Object sender, EventArgs e)
        {
            // Opening the list clears every error shown on the page, not just the database error.
            this.ErrorProvider.Clear();

            if (!this._fetchedDatabaseList)
            {
                // This checks discovery's server name, which is updated on server selection or
                // Leave, not while the user is typing.
                if (String.IsNullOrEmpty(this._discovery.ServerName))
                {
                    this.ErrorProvider.SetError(this.SQLServerComboBox, LormeVexServer.Install.Properties.Resources.ValueRequired);
                    return;
                }

                try
                {
                    String[] lDatabaseNames = null;
                    Cursor lBackupCursor = Cursor.Current;

                    try
                    {
                        Cursor.Current = Cursors.WaitCursor;

                        //installer must have entered a login so that we can get a real list of everything
                        if (this.InstallerSQLAuthRadioButton.Checked)
                        {
                            // Under SQL Server authentication a login is needed to list databases.
                            // Returning here still restores the cursor in finally and leaves the
                            // list marked as not fetched.
                            if (this.InstallerSQLLoginTextBox.Text.Length == 0)
                            {
                                this.ErrorProvider.SetError(this.InstallerSQLLoginTextBox, LormeVexServer.Install.Properties.Resources.ValueRequired);
                                return;
                            }
                        }

                        lDatabaseNames = this._discovery.GetDatabases();
                    }
                    finally
                    {
                        Cursor.Current = lBackupCursor;
                    }

                    if (lDatabaseNames != null)
                    {
                        foreach (string lDatabase in lDatabaseNames)
                        {
                            this.DatabaseNameComboBox.Items.Add(lDatabase);
                        }
                    }

                    // Marked as fetched only on success, so after an error the next drop-down
                    // queries again.
                    this._fetchedDatabaseList = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(
                        LormeVexServer.Install.Properties.Resources.SqlDatabaseFetchError + "\r\n\r\n" + ex.Message,
                        LormeVexServer.Install.Properties.Resources.ErrorCaption,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// When open the drop down, if the list has not been fetched, grab the list
        /// of users on the selected server.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void SQLLoginComboBox_DropDown(Object sender, EventArgs e)
        {
            this.ErrorProvider.Clear();

            if (!this._fetchedLoginList)
            {
                if (String.IsNullOrEmpty(this._discovery.ServerName))
                {
                    this.ErrorProvider.SetError(this.SQLServerComboBox, LormeVexServer.Install.Properties.Resources.ValueRequired);
                    return;
                }

                // The same precondition as for databases, checked before the wait cursor is shown.
                if (this.InstallerSQLAuthRadioButton.Checked && this.InstallerSQLLoginTextBox.Text.Length == 0)
                {
                    this.ErrorProvider.SetError(this.InstallerSQLLoginTextBox, LormeVexServer.Install.Properties.Resources.ValueRequired);
                    return;
                }

                try
                {
                    String[] lUserNames = null;
                    Cursor lBackupCursor = Cursor.Current;

                    try
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        lUserNames = this._discovery.GetLogins();
                    }
                    finally
                    {
                        Cursor.Current = lBackupCursor;
                    }

                    if (lUserNames != null)
                    {
                        foreach (string lUser in lUserNames)
                        {
                            this.ProductSQLLoginComboBox.Items.Add(lUser);
                        }
                    }

                    // Once fetched, the login list is kept until the server or port changes.
                    this._fetchedLoginList = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(
                        LormeVexServer.Install.Properties.Resources.SqlLoginFetchError + "\r\n\r\n" + ex.Message,
                        LormeVexServer.Install.Properties.Resources.ErrorCaption,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// When database selection is changed (or textchanged), make sure to trigger the database warning
        /// about overwritting an existing database.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void DatabaseSelectionChanged(object sender, EventArgs e)
        {
            // Any edit to the database name removes an earlier reuse confirmation, so a newly
            // typed existing name is warned about again.
            this._acknowledgedExistingDatabase = false;
        }
        /// <summary>
        /// When database selection is changed,  make sure to trigger the login warning
        /// about overwritting an existing login.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void LoginSelectionChanged(object sender, EventArgs e)
        {
            this._acknowledgedExistingLogin = false;
        }
        /// <summary>
        /// When the control is loaded, perform final updates not suitable during init.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void SqlServerControl_Load(object sender, EventArgs e)
        {
            //update dropdown styles
            if (this.AllowSelectExistingDatabase)
            {
                // The Allow properties have no side effects when set, so they take effect on the
                // combo style and group titles only here, at load.
                this.DatabaseNameComboBox.DropDownStyle = ComboBoxStyle.DropDown;
                this.DatabaseGroupBoxControl.Text = LormeVexServer.Install.Properties.Resources.EnterDbNameOrSelectExisting;
            }

            if (this.AllowSelectExistingLoginForProduct)
            {
                this.ProductSQLLoginComboBox.DropDownStyle = ComboBoxStyle.DropDown;
                this.ProductLoginGroupBox.Text = String.Format(LormeVexServer.Install.Properties.Resources.EnterUserNameOrSelectExisting, this.ProductName);
            }
            else
            {
                // The group title from resources is used as a format string, with the product name
                // as its only argument.
                this.ProductLoginGroupBox.Text = String.Format(this.ProductLoginGroupBox.Text, this.ProductName);
            }

            //force sql server auth if product cannot ues windows authentication
            if (!this.AllowUseWindowsAuthenticationForProduct)
            {
                // SQL Server authentication is forced before the Windows option is hidden, so the
                // product fields are required during validation.
                this.ProductSQLAuthRadioButton.Checked = true;
                this.ProductWindowsAuthRadioButton.Checked = false;
                this.ProductWindowsAuthRadioButton.Visible = false;
            }
        }
        #endregion
    }
}
