/*
 * A WinForms wizard page that collects a web site name, an application name, a physical path, an
 * application pool and a grid of protocol/host/port bindings, then checks them when the wizard
 * validates a step. The constructor subscribes to the wizard's ValidatingStep event, and the
 * handler runs ValidateInput only while this control is the current page. ValidateInput runs the
 * site/application and path checks, and the binding and port checks only for a site that `_iis`
 * does not know yet. Drop-down lists are filled from `_iis` on first opening. Choosing an existing
 * site swaps the grid to that site's bindings and disables it, keeping the user's own rows in a
 * backup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Principal;
using System.Windows.Forms;
using System.IO;
using LormeVexServer.Install.WebServer;
using System.Management.Automation.Runspaces;

namespace LormeVexServer.Install.UI.Controls
{
    /// <summary>
    /// Derived controls can add switch columns and react to name changes through the protected
    /// hooks and the control accessors below.
    /// </summary>
    public class CreateWebSiteControl : UserControl
    {
        /// <summary>
        /// Builds the child controls only. It does not subscribe to a wizard and creates no
        /// validator or write-protected containers.
        /// </summary>
        public CreateWebSiteControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Column 0 is the Protocol combo column, so its items "HTTP" and "HTTPS" are the exact
        /// strings ValidatePortNumbers compares against and the Bindings setter produces with
        /// ToUpper. Clearing the rows starts the grid empty. Only the site and application name
        /// containers get LockAfterFirstWrite; the path and pool containers do not.
        /// </summary>
        public CreateWebSiteControl(WizardBase wizard)
        {
            InitializeComponent();

            DataGridViewComboBoxColumn protocol = (DataGridViewComboBoxColumn)BindingsDataGridView.Columns[0];
            protocol.Items.AddRange("HTTP", "HTTPS");
            BindingsDataGridView.Rows.Clear();

            SiteNameComboBox.Focus();

            _siteNameContainer = new WriteProtectedComboBoxContainer(SiteNameComboBox);
            _siteNameContainer.LockAfterFirstWrite = true;
            _applicationNameContainer = new WriteProtectedComboBoxContainer(ApplicationNameComboBox);
            _applicationNameContainer.LockAfterFirstWrite = true;
            _sitePathContainer = new WriteProtectedTextBoxContainer(SitePathTextBox);
            _appPoolContainer = new WriteProtectedComboBoxContainer(ApplicationPoolComboBox);

            // Every page of the wizard may receive this event, which is why the handler first
            // checks that this control is the current page.
            wizard.ValidatingStep += Wizard_ValidatingStep;
            _validator = new InputValidator(ErrorProvider);

        }
        /// <summary>
        /// Appends a checkbox column whose Tag holds the switch name. The Bindings getter copies
        /// checked Tags into SiteBinding.Switches, and the setter matches Switches against Tags
        /// ignoring case. ValidateBindings and the click handler treat column indexes 3 and 4 as
        /// switches, so the first two columns added here fill those positions after Protocol,
        /// HostAddress and Port.
        /// </summary>
        protected virtual void AddBindingsSwitch(string name, string displayName)
        {
            DataGridViewCheckBoxColumn column = new DataGridViewCheckBoxColumn();
            column.HeaderText = displayName;
            column.Name = name;
            column.Tag = name;
            column.ValueType = typeof(bool);
            BindingsDataGridViewControl.Columns.Add(column);
        }
        /// <summary>
        /// Called from SiteNameUpdated before the public SiteNameChanged event is raised; empty
        /// here.
        /// </summary>
        protected virtual void OnSiteNameChanged()
        {
        }
        /// <summary>
        /// Called from ApplicationNameUpdated before ApplicationNameChanged is raised; empty here.
        /// </summary>
        protected virtual void OnApplicationNameChanged()
        {
        }
        /// <summary>
        /// Returns false on the first failing group and shows the reason next to the field. Only
        /// the site name must be non-empty; the application and pool names just need valid
        /// characters, so either may be blank. With validateUniqueSiteAndApp set, an existing site
        /// with no application name fails unless AllowSelectExistingSite is set. A named
        /// application that already exists under that site fails unless
        /// AllowSelectExistingApplication is set. For example, an existing site plus a new
        /// application name "shop" passes.
        /// </summary>
        protected virtual bool ValidateSiteAndApplication(bool validateUniqueSiteAndApp)
        {
            int errors = 0;
            WebApplication webApp = null;

            ErrorProvider.SetError(SiteNameComboBox, string.Empty);
            ErrorProvider.SetError(ApplicationNameComboBox, string.Empty);
            ErrorProvider.SetError(ApplicationPoolComboBox, string.Empty);

            // Strip away whitespaces
            SiteNameComboBox.Text = SiteNameComboBox.Text.Trim();
            // Writing the trimmed text back means the later lookups by Text, IsNewSite and the
            // public properties all see the same value.
            ApplicationNameComboBox.Text = ApplicationNameComboBox.Text.Trim();

            // Run all necessary checks on all fields
            errors += _validator.ValidateNotEmpty(SiteNameComboBox);
            errors += _validator.ValidateIisValidCharacters(SiteNameComboBox);
            errors += _validator.ValidateIisValidCharacters(ApplicationNameComboBox);
            errors += _validator.ValidateIisValidCharacters(ApplicationPoolComboBox);

            // All four checks run before this return, so every bad field gets its own error icon
            // in one pass.
            if (errors > 0)
                return false;

            // Check that site and application does not exist already
            if (validateUniqueSiteAndApp)
            {
                // A null result means no site by this name exists, so neither uniqueness rule
                // applies.
                webApp = _iis.GetWebApplication(SiteNameComboBox.Text, null);
                if (webApp != null)
                {
                    if (!AllowSelectExistingSite && ApplicationNameComboBox.Text.Length == 0)
                    {
                        ErrorProvider.SetError(SiteNameComboBox, string.Format(LormeVexServer.Install.Properties.Resources.SiteAlreadyExistsFormat, webApp.SiteName));
                        return false;
                    }

                    // Reached both when an existing site may be chosen and when an application
                    // name is given; only the application's own existence is checked here.
                    if (ApplicationNameComboBox.Text.Length > 0)
                    {
                        WebApplication webApplication = webApp.GetApplication(ApplicationNameComboBox.Text);
                        if (!AllowSelectExistingApplication && webApplication != null)
                        {
                            ErrorProvider.SetError(ApplicationNameComboBox, string.Format(LormeVexServer.Install.Properties.Resources.SiteApplicationAlreadyExistsFormat, ApplicationNameComboBox.Text, webApp.SiteName));
                            return false;
                        }
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Requires a non-empty, rooted path. "C:\web" passes, while "web\site" fails with
        /// InvalidPath. A missing directory passes. An existing directory with any file or
        /// subfolder triggers a Yes/No warning, shown once per path text. Any exception from the
        /// directory checks, such as an unreadable folder or bad characters, becomes the error text
        /// instead of escaping.
        /// </summary>
        protected virtual bool ValidateSitePath()
        {
            // Assigning the trimmed text raises TextChanged only if trimming changed it, which
            // then clears the earlier acknowledgement of a non-empty folder.
            SitePathTextBox.Text = SitePathTextBox.Text.Trim();

            // Check that a site path has been specified
            if (SitePathTextBox.Text.Length == 0)
            {
                ErrorProvider.SetError(SitePathTextBox, LormeVexServer.Install.Properties.Resources.ValueRequired);
                return false;
            }

            // Check that site path is a valid, rooted path.
            if (!Path.IsPathRooted(SitePathTextBox.Text))
            {
                ErrorProvider.SetError(SitePathTextBox, LormeVexServer.Install.Properties.Resources.InvalidPath);
                return false;
            }

            try
            {
                // Check that directory is empty
                DirectoryInfo directoryInfo = new DirectoryInfo(SitePathTextBox.Text);
                if (directoryInfo.Exists)
                {
                    if (directoryInfo.GetDirectories().Length > 0 || directoryInfo.GetFiles().Length > 0)
                    {
                        if (!_acknowledgedSitePathNotEmpty)
                        {
                            // Answering Yes records the acknowledgement, so later validations of
                            // the same path skip the dialog until the text changes again.
                            if (MessageBox.Show(
                                string.Format(
                                    LormeVexServer.Install.Properties.Resources.FolderNotEmptyWarningFormat,
                                    directoryInfo.FullName
                                ),
                                LormeVexServer.Install.Properties.Resources.WarningCaption,
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Exclamation,
                                MessageBoxDefaultButton.Button1
                                )
                                == DialogResult.Yes)
                            {
                                _acknowledgedSitePathNotEmpty = true;
                            }
                            else
                            {
                                ErrorProvider.SetError(SitePathTextBox, LormeVexServer.Install.Properties.Resources.FolderNotEmpty);
                                return false;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorProvider.SetError(SitePathTextBox, ex.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Checks each filled row cell by cell, marking bad cells with ErrorText rather than the
        /// ErrorProvider. Every cell except switch columns 3 and 4 needs a value, the port must be
        /// 1 to 65535, and the host must not contain characters the validator rejects. Rows without
        /// errors are counted, and at least one is required. The duplicate check runs last.
        /// </summary>
        protected virtual bool ValidateBindings()
        {
            bool error = false;
            int cntNewRow = 0;

            foreach (DataGridViewRow row in BindingsDataGridView.Rows)
            {
                // Bindings can't be validated from empty row 
                if (row.IsNewRow)
                    continue;


                bool rowContainErrors = false;

                foreach (DataGridViewCell cell in row.Cells)
                {
                    // The exemption is by column index, not by column type.
                    if (cell.ColumnIndex != 3 && cell.ColumnIndex != 4) //switches can be empty
                    {
                        if (cell.Value == null || string.IsNullOrEmpty(cell.Value.ToString().Trim()))
                        {
                            cell.ErrorText = LormeVexServer.Install.Properties.Resources.ValueRequired;
                            rowContainErrors = true;
                            // Skipping the rest keeps the ValueRequired text and avoids parsing an
                            // empty port.
                            continue;
                        }
                    }
                        
                    // Clears an error left on this cell by an earlier validation once it has a
                    // value.
                    cell.ErrorText = string.Empty;

                    // TCP port check
                    if (cell.ColumnIndex == 2)
                    {
                        UInt16 portNumber = 0;
                        // UInt16 parsing bounds the range: "8080" passes, while "0", "70000", "-1"
                        // and "abc" all get PortInvalid.
                        if (!UInt16.TryParse(cell.Value.ToString(), out portNumber) || portNumber == 0)
                        {
                            cell.ErrorText = LormeVexServer.Install.Properties.Resources.PortInvalid;
                            rowContainErrors = true;
                        }
                    }
                }

                // Host header can't contain wildcards.
                var hostAddress = row.Cells[1].Value as String; // Cell 1 may be DBNull.Value
                // A non-string host (null or DBNull) skips the character check, and an empty host
                // keeps the error set above.
                if (hostAddress != null && _validator.HostNameContainsInvalidCharacters(hostAddress))
                {
                    // Overrides any error set for this cell in the loop above.
                    row.Cells[1].ErrorText = LormeVexServer.Install.Properties.Resources.InvalidCharactersInHostAddress;
                    rowContainErrors = true;
                }
                else if (hostAddress != null && hostAddress.Trim().Length > 0)
                {
                    row.Cells[1].ErrorText = string.Empty;
                }

                // The counter holds rows with no errors, not newly added rows.
                if (rowContainErrors)
                    error = true;
                else
                    cntNewRow++;

            }

            // With no error-free row the grid gets one error and the duplicate check is skipped.
            if (cntNewRow == 0)
            {
                ErrorProvider.SetError(BindingsDataGridView, LormeVexServer.Install.Properties.Resources.BindingRequired);
                return false;
            }

            // Because of the short-circuit, duplicates are looked for only when every row passed
            // the checks above.
            error = error || ValidateDuplicatedBindings();
            return !error;
        }

        /// <summary>
        /// Compares each pair of rows by the cells named "HostAddress" and "Port", ignoring case,
        /// and returns true on the first match. Unlike the other validators, true here means a
        /// problem was found. Protocol is not compared, so HTTP and HTTPS rows with host "a" and
        /// port "80" count as duplicates. A non-string host reads as null, so two rows with blank
        /// hosts match each other.
        /// </summary>
        private bool ValidateDuplicatedBindings()
        {
            for (var i = 0; i < BindingsDataGridView.Rows.Count; i++)
            {
                string hostAddresses = BindingsDataGridView.Rows[i].Cells["HostAddress"].Value as string;
                string ports = (BindingsDataGridView.Rows[i].Cells["Port"].Value ?? (object)String.Empty).ToString();
                for (var j = i + 1; j < BindingsDataGridView.Rows.Count; j++)
                {
                    if(BindingsDataGridView.Rows[j].IsNewRow)
                        continue;
                        
                    string newHostAddresses = BindingsDataGridView.Rows[j].Cells["HostAddress"].Value as string;
                    string newPorts = (BindingsDataGridView.Rows[j].Cells["Port"].Value ?? (object)string.Empty).ToString();
                    if (string.Equals(hostAddresses, newHostAddresses, StringComparison.OrdinalIgnoreCase) && string.Equals(ports, newPorts, StringComparison.OrdinalIgnoreCase))
                    {
                         ErrorProvider.SetError(BindingsDataGridView, LormeVexServer.Install.Properties.Resources.PortDuplicated);
                         return true;
                    }
                    
                }
            }
            return false;
        }
        /// <summary>
        /// Stops at the first bad row and sets one error on the whole grid. A missing port fails.
        /// Port text "80" with protocol "HTTPS" fails, and port text "443" with any other protocol
        /// fails. The comparison is on text, so "0443" is not treated as 443. A row with no
        /// protocol skips both pairing checks.
        /// </summary>
        protected virtual bool ValidatePortNumbers()
        {
            bool retVal = true;

            foreach (DataGridViewRow row in BindingsDataGridView.Rows)
            {
                if (row.IsNewRow)
                    continue;

                if (row.Cells[2].Value == null)
                {
                    ErrorProvider.SetError(BindingsDataGridView, LormeVexServer.Install.Properties.Resources.PortInvalid);
                    retVal = false;
                    break;
                }

                if (row.Cells[0].Value!=null && row.Cells[2].Value.ToString() == "80" && row.Cells[0].Value.ToString() == "HTTPS")
                {
                    ErrorProvider.SetError(BindingsDataGridView, LormeVexServer.Install.Properties.Resources.Port80Mismatch);
                    retVal = false;
                    break;
                }

                if (row.Cells[0].Value != null && row.Cells[2].Value.ToString() == "443" && row.Cells[0].Value.ToString() != "HTTPS")
                {
                    ErrorProvider.SetError(BindingsDataGridView, LormeVexServer.Install.Properties.Resources.Port443Mismatch);
                    retVal = false;
                    break;
                }
            }

            return retVal;
        }
        /// <summary>
        /// Clearing the ErrorProvider first removes icons from earlier attempts. The |= operator
        /// does not short-circuit, so every check runs and every bad field is marked at once.
        /// Binding checks run only for a new site, because an existing site's bindings come from
        /// `_iis` and the grid is disabled.
        /// </summary>
        protected virtual bool ValidateInput()
        {
            ErrorProvider.Clear();

            bool error = false;
            error |= !ValidateSiteAndApplication(true);
            error |= !ValidateSitePath();
            if (IsNewSite())
            {
                error |= !ValidateBindings();
                error |= !ValidatePortNumbers();
            }
            return !error;
        }

        /// <summary>
        /// Queries `_iis` on every call with the current combo text; nothing is cached.
        /// </summary>
        protected bool IsNewSite()
        {
            return (_iis.GetWebApplication(SiteNameComboBox.Text, null) == null);
        }

        // Expose controls to derived classes.
        protected GroupBox SiteGroupBoxControl { get { return SiteGroupBox; } }
        protected Label SiteNameLabelControl { get { return SiteNameLabel; } }
        protected ComboBox SiteNameComboBoxControl { get { return SiteNameComboBox; } }
        protected Label ApplicationNameLabelControl { get { return ApplicationNameLabel; } }
        protected ComboBox ApplicationNameComboBoxControl { get { return ApplicationNameComboBox; } }
        protected Label SitePathLabelControl { get { return SitePathLabel; } }
        protected TextBox SitePathTextBoxControl { get { return SitePathTextBox; } }
        protected Button BrowseButtonControl { get { return BrowseButton; } }
        protected Label AppPoolNameLabelControl { get { return AppPoolNameLabel; } }
        protected ComboBox ApplicationPoolComboBoxControl { get { return ApplicationPoolComboBox; } }
        protected GroupBox BindingsGroupBoxControl { get { return BindingsGroupBox; } }
        protected DataGridView BindingsDataGridViewControl { get { return BindingsDataGridView; } }
        protected ErrorProvider ErrorProviderControl { get { return ErrorProvider; } }
        protected FolderBrowserDialog FolderBrowserDialogControl { get { return FolderBrowserDialog; } }

        /// <summary>
        /// Reads and writes go through the write-protected container rather than the combo box
        /// itself; the getter always trims.
        /// </summary>
        public string SiteName
        {
            get { return _siteNameContainer.Text.Trim(); }
            set { _siteNameContainer.Text = value; }
        }
        public string ApplicationName
        {
            get { return _applicationNameContainer.Text.Trim(); }
            set { _applicationNameContainer.Text = value; }
        }
        public string SitePath
        {
            get { return _sitePathContainer.Text.Trim(); }
            set { _sitePathContainer.Text = value; }
        }
        public string AppPoolName
        {
            get { return _appPoolContainer.Text.Trim(); }
            set { _appPoolContainer.Text = value; }
        }

        /// <summary>
        /// Disabling the pool combo box does not clear its text, so AppPoolName still returns
        /// whatever it holds.
        /// </summary>
        public bool UseAppPools
        {
            get { return ApplicationPoolComboBox.Enabled; }
            set { ApplicationPoolComboBox.Enabled = value; }
        }
        /// <summary>
        /// Both flags are read only by ValidateSiteAndApplication when it is asked to check
        /// uniqueness.
        /// </summary>
        public bool AllowSelectExistingSite { get; set; }
        public bool AllowSelectExistingApplication { get; set; }

        /// <summary>
        /// The getter builds a new list from the grid on each call, so changing the returned
        /// collection does not change the grid. A port cell that is empty or not numeric yields
        /// Port 0. From column 3 on, each checked cell adds its column's Tag to Switches. The
        /// setter replaces all rows.
        /// </summary>
        public ICollection<SiteBinding> Bindings
        {
            get
            {
                var bindings = new List<SiteBinding>();
                foreach (DataGridViewRow row in BindingsDataGridView.Rows)
                {
                    if (!row.IsNewRow)
                    {
                        int port = 0;
                        // Port could be empty when user enter a non numeric value that is not being accepted by DataGrid.
                        // The validation methods will tell them that they did sonething wrong
                        int.TryParse(row.Cells[2].Value != null ? row.Cells[2].Value.ToString() : string.Empty,out port);
                        var bind = new SiteBinding()
                        {
                            Protocol = row.Cells[0].Value != null ? row.Cells[0].Value.ToString() : string.Empty,
                            Host = row.Cells[1].Value != null ? row.Cells[1].Value.ToString() : string.Empty,
                            Port = port
                        };
                        if (row.Cells.Count > 3)
                        {
                            for (int i = 3; i < row.Cells.Count; i++)
                            {
                                // Unset checkbox cells hold null and are skipped; only a stored
                                // true adds the switch.
                                if (row.Cells[i].Value != null && (bool)row.Cells[i].Value)
                                    bind.Switches.Add(BindingsDataGridView.Columns[i].Tag.ToString());
                            }
                        }
                        bindings.Add(bind);
                    }
                }
                return bindings;
            }
            set
            {
                // Clearing first makes the setter replace the grid content instead of merging into
                // it.
                BindingsDataGridView.Rows.Clear();
                var cntr = 0;
                foreach (SiteBinding bind in value)
                {
                    DataGridViewRow row = new DataGridViewRow();
                    // Rows are appended in order after Clear, so cntr is the index of the row just
                    // added.
                    BindingsDataGridView.Rows.Add(row);
                    // Upper-casing turns "https" into "HTTPS" so the value matches a Protocol
                    // combo item.
                    BindingsDataGridView.Rows[cntr].SetValues(bind.Protocol.ToUpper(), bind.Host, bind.Port);
                    if (bind.Switches != null && bind.Switches.Count > 0)
                    {
                        foreach (string swtch in bind.Switches)
                        {
                            for (int i = 0; i < BindingsDataGridView.Columns.Count; i++)
                            {
                                if (BindingsDataGridView.Columns[i].Tag != null && string.Equals(swtch, BindingsDataGridView.Columns[i].Tag.ToString(), StringComparison.InvariantCultureIgnoreCase))
                                {
                                    BindingsDataGridView.Rows[cntr].Cells[i].Value = true;
                                }
                            }
                        }
                    }
                    cntr++;
                }
                BindingsDataGridView.Refresh();
            }
        }

        #region Event handling

        // triggered when site or application name is changed
        public event EventHandler SiteNameChanged;
        public event EventHandler ApplicationNameChanged;

        /// <summary>
        /// Sets e.Error to the inverse of ValidateInput for this page and leaves the event
        /// untouched for other pages.
        /// </summary>
        private void Wizard_ValidatingStep(object sender, StepValidationEventArgs e)
        {
            if (this != e.CurrentPage)
                return;

            e.Error = !ValidateInput();
        }

        /// <summary>
        /// The button has CausesValidation off. Filling the path raises TextChanged, which resets
        /// the non-empty-folder acknowledgement.
        /// </summary>
        private void BrowseButton_Click(object sender, EventArgs e)
        {
            if (FolderBrowserDialog.ShowDialog(this) == DialogResult.OK)
            {
                SitePathTextBox.Text = FolderBrowserDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Loads site names on first drop-down only. On failure the flag stays false, so the next
        /// drop-down tries again.
        /// </summary>
        private void SiteNameComboBox_DropDown(object sender, EventArgs e)
        {
            if (!_fetchedSiteList)
            {
                try
                {
                    foreach (WebApplication webApp in _iis.Sites)
                    {
                        SiteNameComboBox.Items.Add(webApp.SiteName);
                    }
                    _fetchedSiteList = true;
                }
                catch (Exception x)
                {
                    MessageBox.Show(LormeVexServer.Install.Properties.Resources.SiteFetchFail + "\r\n\r\n" + x.Message, LormeVexServer.Install.Properties.Resources.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// A pick from the list updates at once, while typed text waits for Leave.
        /// </summary>
        private void SiteNameComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SiteNameUpdated();
        }

        private void SiteNameComboBox_TextUpdate(object sender, EventArgs e)
        {
            _siteNameTextUpdated = true;
        }

        /// <summary>
        /// Clears every ErrorProvider icon, then runs the name checks without uniqueness. If they
        /// fail it returns before resetting the typed flag, so a later valid Leave still applies
        /// the update.
        /// </summary>
        private void SiteNameComboBox_Leave(object sender, EventArgs e)
        {
            ErrorProvider.Clear();

            // Only update if site name is valid
            if (!ValidateSiteAndApplication(false))
                return;

            if (_siteNameTextUpdated)
            {
                SiteNameUpdated();
            }

            _siteNameTextUpdated = false;
        }

        private void SiteNameUpdated()
        {
            _fetchedApplicationList = false;
            ApplicationNameComboBox.Items.Clear();

            // Existing web site -> don't allow bindings to be modified
            bool newSite = IsNewSite();
            if (newSite && _originalBindingsBackup!=null)
            {
                Bindings = _originalBindingsBackup;
            }
            else if (!newSite)
            {
                if(_originalBindingsBackup == null)
                    _originalBindingsBackup = Bindings;
                Bindings = _iis.GetWebApplication(SiteNameComboBox.Text, null).Bindings;
            }
            BindingsGroupBox.Enabled = newSite;

            OnSiteNameChanged();

            if (SiteNameChanged != null)
                SiteNameChanged(this, new EventArgs());
        }

        /// <summary>
        /// Needs a site name first; without one it shows ValueRequired and leaves the flag unset.
        /// Applications with an empty name are left out. An unknown site still sets the flag with
        /// an empty list until SiteNameUpdated resets it.
        /// </summary>
        private void ApplicationNameComboBox_DropDown(object sender, EventArgs e)
        {
            if (_fetchedApplicationList)
                return;

            if (String.IsNullOrEmpty(SiteNameComboBox.Text))
            {
                ErrorProvider.SetError(SiteNameComboBox, LormeVexServer.Install.Properties.Resources.ValueRequired);
                return;
            }
            
            try
            {
                var webApp = _iis.GetWebApplication(SiteNameComboBox.Text, null);
                if (webApp != null)
                {
                    foreach (WebApplication app in webApp.Applications)
                    {
                        if (!String.IsNullOrEmpty(app.ApplicationName))
                            ApplicationNameComboBox.Items.Add(app.ApplicationName);
                    }
                }
                _fetchedApplicationList = true;
            }
            catch (Exception x)
            {
                MessageBox.Show(LormeVexServer.Install.Properties.Resources.SiteApplicationFetchFail + "\r\n\r\n" + x.Message, LormeVexServer.Install.Properties.Resources.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        private void ApplicationNameComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ApplicationNameUpdated();
        }

        private void ApplicationNameComboBox_TextUpdate(object sender, EventArgs e)
        {
            _applicationNameTextUpdated = true;
        }

        /// <summary>
        /// Same flow as the site name's Leave handler: validate without uniqueness, then apply only
        /// if text was typed.
        /// </summary>
        private void ApplicationNameComboBox_Leave(object sender, EventArgs e)
        {
            ErrorProvider.Clear();

            // Only update if site application name is valid
            if (!ValidateSiteAndApplication(false))
                return;

            if (_applicationNameTextUpdated)
            {
                ApplicationNameUpdated();
            }

            _applicationNameTextUpdated = false;
        }

        /// <summary>
        /// The hook runs before the public event.
        /// </summary>
        private void ApplicationNameUpdated()
        {
            OnApplicationNameChanged();

            if (ApplicationNameChanged != null)
                ApplicationNameChanged(this, new EventArgs());
        }

        /// <summary>
        /// Loads pool names on first drop-down; a failure leaves the flag false so the next
        /// drop-down retries.
        /// </summary>
        private void ApplicationPoolComboBox_DropDown(object sender, EventArgs e)
        {
            if (!_fetchedAppPoolList)
            {
                try
                {
                    foreach (WebApplicationPool webApp in _iis.ApplicationPools)
                    {
                        ApplicationPoolComboBox.Items.Add(webApp.Name);
                    }
                    _fetchedAppPoolList= true;
                }
                catch (Exception x)
                {
                    MessageBox.Show(LormeVexServer.Install.Properties.Resources.AppPoolFetchFail + "\r\n\r\n" + x.Message, LormeVexServer.Install.Properties.Resources.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// Any path change requires the non-empty-folder warning to be answered again.
        /// </summary>
        private void SitePathTextBox_TextChanged(object sender, EventArgs e)
        {
            _acknowledgedSitePathNotEmpty = false;
        }
        /// <summary>
        /// Makes each switch column act like a radio group: checking a switch in one row unchecks
        /// it in every other row, so at most one row holds it. The cast assumes columns 3 and 4 are
        /// checkbox columns added by AddBindingsSwitch.
        /// </summary>
        private void BindingsDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 3 || e.ColumnIndex == 4)//Only switches can have checked checkboxes
            {
                foreach (DataGridViewRow row in BindingsDataGridView.Rows)
                {
                    if (row.Index != e.RowIndex)
                    {
                        ((DataGridViewCheckBoxCell)row.Cells[e.ColumnIndex]).Value = false;
                    }
                }
            }
        }


        #endregion

        #region Styling and setup

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the child controls, applies localized layout and text through
        /// ComponentResourceManager, and wires the event handlers. The grid's column order
        /// Protocol, HostAddress, Port gives the indexes 0, 1 and 2 used throughout. The names
        /// "HostAddress" and "Port" are the keys ValidateDuplicatedBindings uses.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateWebSiteControl));
            this.ErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.BindingsGroupBox = new System.Windows.Forms.GroupBox();
            this.BindingsDataGridView = new System.Windows.Forms.DataGridView();
            this.SiteGroupBox = new System.Windows.Forms.GroupBox();
            this.ApplicationNameComboBox = new System.Windows.Forms.ComboBox();
            this.ApplicationPoolComboBox = new System.Windows.Forms.ComboBox();
            this.SiteNameComboBox = new System.Windows.Forms.ComboBox();
            this.ApplicationNameLabel = new System.Windows.Forms.Label();
            this.BrowseButton = new System.Windows.Forms.Button();
            this.SitePathTextBox = new System.Windows.Forms.TextBox();
            this.AppPoolNameLabel = new System.Windows.Forms.Label();
            this.SitePathLabel = new System.Windows.Forms.Label();
            this.SiteNameLabel = new System.Windows.Forms.Label();
            this.FolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.Protocol = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.HostAddress = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Port = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).BeginInit();
            this.BindingsGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.BindingsDataGridView)).BeginInit();
            this.SiteGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // ErrorProvider
            // 
            this.ErrorProvider.ContainerControl = this;
            // 
            // BindingsGroupBox
            // 
            resources.ApplyResources(this.BindingsGroupBox, "BindingsGroupBox");
            this.BindingsGroupBox.Controls.Add(this.BindingsDataGridView);
            this.BindingsGroupBox.Name = "BindingsGroupBox";
            this.BindingsGroupBox.TabStop = false;
            // 
            // BindingsDataGridView
            // 
            resources.ApplyResources(this.BindingsDataGridView, "BindingsDataGridView");
            this.BindingsDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.BindingsDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Protocol,
            this.HostAddress,
            this.Port});
            this.BindingsDataGridView.Name = "BindingsDataGridView";
            this.BindingsDataGridView.RowTemplate.Height = 24;
            this.BindingsDataGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.BindingsDataGridView_CellContentClick);
            // 
            // SiteGroupBox
            // 
            resources.ApplyResources(this.SiteGroupBox, "SiteGroupBox");
            this.SiteGroupBox.Controls.Add(this.ApplicationNameComboBox);
            this.SiteGroupBox.Controls.Add(this.ApplicationPoolComboBox);
            this.SiteGroupBox.Controls.Add(this.SiteNameComboBox);
            this.SiteGroupBox.Controls.Add(this.ApplicationNameLabel);
            this.SiteGroupBox.Controls.Add(this.BrowseButton);
            this.SiteGroupBox.Controls.Add(this.SitePathTextBox);
            this.SiteGroupBox.Controls.Add(this.AppPoolNameLabel);
            this.SiteGroupBox.Controls.Add(this.SitePathLabel);
            this.SiteGroupBox.Controls.Add(this.SiteNameLabel);
            this.SiteGroupBox.Name = "SiteGroupBox";
            this.SiteGroupBox.TabStop = false;
            // 
            // ApplicationNameComboBox
            // 
            this.ApplicationNameComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.ApplicationNameComboBox, "ApplicationNameComboBox");
            this.ApplicationNameComboBox.Name = "ApplicationNameComboBox";
            this.ApplicationNameComboBox.SelectedIndexChanged += new System.EventHandler(this.ApplicationNameComboBox_SelectedIndexChanged);
            this.ApplicationNameComboBox.Leave += new System.EventHandler(this.ApplicationNameComboBox_Leave);
            this.ApplicationNameComboBox.TextUpdate += new System.EventHandler(this.ApplicationNameComboBox_TextUpdate);
            this.ApplicationNameComboBox.DropDown += new System.EventHandler(this.ApplicationNameComboBox_DropDown);
            // 
            // ApplicationPoolComboBox
            // 
            resources.ApplyResources(this.ApplicationPoolComboBox, "ApplicationPoolComboBox");
            this.ApplicationPoolComboBox.FormattingEnabled = true;
            this.ApplicationPoolComboBox.Name = "ApplicationPoolComboBox";
            this.ApplicationPoolComboBox.DropDown += new System.EventHandler(this.ApplicationPoolComboBox_DropDown);
            // 
            // SiteNameComboBox
            // 
            resources.ApplyResources(this.SiteNameComboBox, "SiteNameComboBox");
            this.SiteNameComboBox.FormattingEnabled = true;
            this.SiteNameComboBox.Name = "SiteNameComboBox";
            this.SiteNameComboBox.SelectedIndexChanged += new System.EventHandler(this.SiteNameComboBox_SelectedIndexChanged);
            this.SiteNameComboBox.Leave += new System.EventHandler(this.SiteNameComboBox_Leave);
            this.SiteNameComboBox.TextUpdate += new System.EventHandler(this.SiteNameComboBox_TextUpdate);
            this.SiteNameComboBox.DropDown += new System.EventHandler(this.SiteNameComboBox_DropDown);
            // 
            // ApplicationNameLabel
            // 
            resources.ApplyResources(this.ApplicationNameLabel, "ApplicationNameLabel");
            this.ApplicationNameLabel.Name = "ApplicationNameLabel";
            // 
            // BrowseButton
            // 
            resources.ApplyResources(this.BrowseButton, "BrowseButton");
            this.BrowseButton.CausesValidation = false;
            this.BrowseButton.Name = "BrowseButton";
            this.BrowseButton.UseVisualStyleBackColor = true;
            this.BrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
            // 
            // SitePathTextBox
            // 
            resources.ApplyResources(this.SitePathTextBox, "SitePathTextBox");
            this.SitePathTextBox.Name = "SitePathTextBox";
            this.SitePathTextBox.TextChanged += new System.EventHandler(this.SitePathTextBox_TextChanged);
            // 
            // AppPoolNameLabel
            // 
            resources.ApplyResources(this.AppPoolNameLabel, "AppPoolNameLabel");
            this.AppPoolNameLabel.Name = "AppPoolNameLabel";
            // 
            // SitePathLabel
            // 
            resources.ApplyResources(this.SitePathLabel, "SitePathLabel");
            this.SitePathLabel.Name = "SitePathLabel";
            // 
            // SiteNameLabel
            // 
            resources.ApplyResources(this.SiteNameLabel, "SiteNameLabel");
            this.SiteNameLabel.Name = "SiteNameLabel";
            // 
            // FolderBrowserDialog
            // 
            this.FolderBrowserDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
            // 
            // Protocol
            // 
            this.Protocol.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.Protocol.DropDownWidth = 150;
            this.Protocol.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            resources.ApplyResources(this.Protocol, "Protocol");
            this.Protocol.Name = "Protocol";
            this.Protocol.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.Protocol.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // HostAddress
            // 
            resources.ApplyResources(this.HostAddress, "HostAddress");
            this.HostAddress.Name = "HostAddress";
            // 
            // Port
            // 
            resources.ApplyResources(this.Port, "Port");
            this.Port.Name = "Port";
            // 
            // CreateWebSiteControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.SiteGroupBox);
            this.Controls.Add(this.BindingsGroupBox);
            this.Name = "CreateWebSiteControl";
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).EndInit();
            this.BindingsGroupBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.BindingsDataGridView)).EndInit();
            this.SiteGroupBox.ResumeLayout(false);
            this.SiteGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ErrorProvider ErrorProvider;
        private System.Windows.Forms.GroupBox BindingsGroupBox;
        private System.Windows.Forms.DataGridView BindingsDataGridView;
        private System.Windows.Forms.GroupBox SiteGroupBox;
        private System.Windows.Forms.Button BrowseButton;
        private System.Windows.Forms.TextBox SitePathTextBox;
        private System.Windows.Forms.Label AppPoolNameLabel;
        private System.Windows.Forms.Label SitePathLabel;
        private System.Windows.Forms.Label SiteNameLabel;
        private System.Windows.Forms.FolderBrowserDialog FolderBrowserDialog;
        private System.Windows.Forms.ComboBox SiteNameComboBox;
        private System.Windows.Forms.Label ApplicationNameLabel;
        private System.Windows.Forms.ComboBox ApplicationPoolComboBox;
        private System.Windows.Forms.ComboBox ApplicationNameComboBox;
        private System.Windows.Forms.DataGridViewComboBoxColumn Protocol;
        private System.Windows.Forms.DataGridViewTextBoxColumn HostAddress;
        private System.Windows.Forms.DataGridViewTextBoxColumn Port;

        #endregion

        #region Member variables

        /// <summary>
        /// Set by TextUpdate, which fires on user typing, and consumed on Leave; the application
        /// flag below works the same way.
        /// </summary>
        private bool _siteNameTextUpdated;
        private bool _applicationNameTextUpdated;
        /// <summary>
        /// Lazy-load flags for the drop-downs; only a successful fetch sets them, and only the
        /// application flag is reset, by SiteNameUpdated.
        /// </summary>
        private bool _fetchedSiteList;
        private bool _fetchedApplicationList;
        private bool _fetchedAppPoolList;
        /// <summary>
        /// Set when the user accepts a non-empty folder, and cleared on every path text change.
        /// </summary>
        private bool _acknowledgedSitePathNotEmpty;

        private InputValidator _validator;
        /// <summary>
        /// Fields are typed as the common container base, with combo-box or text-box containers
        /// assigned in the constructor.
        /// </summary>
        private WriteProtectedControlContainer _siteNameContainer;
        private WriteProtectedControlContainer _applicationNameContainer;
        private WriteProtectedControlContainer _sitePathContainer;
        private WriteProtectedControlContainer _appPoolContainer;
        
        /// <summary>
        /// Holds the user's own bindings while an existing site is shown; captured once and never
        /// cleared.
        /// </summary>
        private ICollection<SiteBinding> _originalBindingsBackup;
        /// <summary>
        /// Created by the field initializer, so it exists for both constructors before their bodies
        /// run.
        /// </summary>
        private IIS _iis = new IIS();
        #endregion
    }
}
