/*
 * Collects what the wizard needs to place an application in IIS: site name, application name,
 * physical folder, application pool, a relative UI path and a grid of bindings. The page runs its
 * checks when the wizard raises ValidatingStep for it, and each failure sets a marker through
 * ErrorProvider. The site, application and pool combo boxes fill their lists from IIS.Instance on
 * the first drop-down and remember a successful fetch in a flag. Picking an existing site replaces
 * the grid with that site's bindings and disables it. The user's own rows are kept so they can be
 * restored when the name again points to a new site.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using LormeVexServer.Install.WebServer;
using LormeVexServer.Install.Wizard.Properties;

namespace LormeVexServer.Install.Wizard.Controls
{
    public partial class CreateWebSiteControl : UserControl
    {
        /// <summary>
        /// Set by TextUpdate when the user types and read on Leave, so a typed name triggers the
        /// same update as a list selection, once per edit.
        /// </summary>
        bool _siteNameTextUpdated;
        bool _applicationNameTextUpdated;
        /// <summary>
        /// A flag stays false after a failed fetch, so the next drop-down tries again;
        /// SiteNameUpdated resets _fetchedApplicationList because the application list belongs to
        /// one site.
        /// </summary>
        bool _fetchedSiteList;
        bool _fetchedApplicationList;
        bool _fetchedAppPoolList;
        /// <summary>
        /// True once the user has answered Yes to the non-empty folder warning; any edit of the
        /// path clears it, so a new folder asks again.
        /// </summary>
        bool _acknowledgedSitePathNotEmpty;

        /// <summary>
        /// The public name, path and pool properties read and write through these wrappers instead
        /// of the controls themselves.
        /// </summary>
        WriteProtectedControlContainer _siteNameContainer;
        WriteProtectedControlContainer _applicationNameContainer;
        WriteProtectedControlContainer _sitePathContainer;
        WriteProtectedControlContainer _appPoolContainer;

        public event EventHandler SiteNameChanged;
        public event EventHandler ApplicationNameChanged;

        InputValidator _validator;
        /// <summary>
        /// Grid rows captured the first time an existing site is chosen; null until then. It is not
        /// cleared afterwards, so later switches keep the first capture.
        /// </summary>
        private ICollection<SiteBinding> originalBindingsBackup;

        /// <summary>
        /// Subscribes to the wizard's ValidatingStep; the handler ignores steps whose current page
        /// is not this control.
        /// </summary>
        public CreateWebSiteControl(WizardBase wizard)
        {
            InitializeComponent();

            // Column 0 is Protocol; the two items must exist before rows are filled, since a combo
            // cell value outside Items is rejected by the grid.
            DataGridViewComboBoxColumn comboboxColumn = (DataGridViewComboBoxColumn)this.BindingsDataGridView.Columns[0];
            comboboxColumn.Items.AddRange(new object[] { "HTTP", "HTTPS" });
            BindingsDataGridView.Rows.Clear();
            SiteNameComboBox.Focus();

            _siteNameContainer = new WriteProtectedComboBoxContainer(SiteNameComboBox);
            _applicationNameContainer = new WriteProtectedComboBoxContainer(ApplicationNameComboBox);
            _sitePathContainer = new WriteProtectedTextBoxContainer(SitePathTextBox);
            _appPoolContainer = new WriteProtectedComboBoxContainer(ApplicationPoolComboBox);
            wizard.ValidatingStep += Wizard_ValidatingStep;
            _validator = new InputValidator(ErrorProvider);
        }

        /// <summary>
        /// With validateUniqueSiteAndApp false, only emptiness and IIS character rules are checked;
        /// with true, IIS is queried as well. A missing site passes as a new site. An existing site
        /// fails if it is a LormeVexServer site, if no application name is given, or if the
        /// application already exists. Example: existing site "A" with application "x" fails on "x"
        /// and passes on "y".
        /// </summary>
        bool ValidateSiteAndApplication(bool validateUniqueSiteAndApp)
        {
            int errorCount = 0;
            ErrorProvider.SetError(this.SiteNameComboBox, "");
            ErrorProvider.SetError(this.ApplicationNameComboBox, "");
            ErrorProvider.SetError(this.ApplicationPoolComboBox, "");
            errorCount += _validator.ValidateNotEmpty(SiteNameComboBox);
            errorCount += _validator.ValidateIisValidCharacters(SiteNameComboBox);
            errorCount += _validator.ValidateIisValidCharacters(ApplicationNameComboBox);
            errorCount += _validator.ValidateIisValidCharacters(ApplicationPoolComboBox);

            // Stops before any IIS lookup when the typed values are already malformed.
            if (errorCount > 0)
            {
                return false;
            }

            if (validateUniqueSiteAndApp)
            {
                WebApplication site = IIS.Instance.GetSite(SiteNameComboBox.Text);

                if (site == null)
                {
                    return true;
                }
                if (site.IsLormeVexServer())
                {
                    ErrorProvider.SetError(this.SiteNameComboBox, Resources.CannotCreateLormeVexServerAppUnderSite);
                    return false;
                }

                if (this.ApplicationNameComboBox.Text.Trim().Length == 0)
                {
                    ErrorProvider.SetError(this.SiteNameComboBox, string.Format(Resources.SiteAlreadyExistsFormat, site.SiteName));
                    return false;
                }

                WebApplication app = site.GetApplication(ApplicationNameComboBox.Text);
                if (app != null)
                {
                    ErrorProvider.SetError(this.ApplicationNameComboBox, string.Format(Resources.SiteApplicationAlreadyExistsFormat, ApplicationNameComboBox.Text, site.SiteName));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// An existing folder that holds any file or subfolder prompts once; Yes is remembered, No
        /// marks the box. A folder that does not exist passes. Exceptions from an invalid path or a
        /// failed listing become the error text.
        /// </summary>
        bool ValidateSitePath()
        {
            if (SitePathTextBox.Text.Trim().Length == 0)
            {
                ErrorProvider.SetError(this.SitePathTextBox, Resources.ValueRequired);
                return false;
            }

            try
            {
                DirectoryInfo directory = new DirectoryInfo(SitePathTextBox.Text);

                if (directory.Exists
                    && (directory.GetDirectories().Length > 0 || directory.GetFiles().Length > 0)
                    && _acknowledgedSitePathNotEmpty == false)
                {
                    if (MessageBox.Show(
                        string.Format(Resources.FolderNotEmptyWarningFormat, directory.FullName),
                        Resources.WarningCaption,
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        _acknowledgedSitePathNotEmpty = true;
                    }
                    else
                    {
                        ErrorProvider.SetError(this.SitePathTextBox, Resources.FolderNotEmpty);
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                ErrorProvider.SetError(this.SitePathTextBox, e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks every non-placeholder row. Columns 0 to 2 must be non-blank, and the two checkbox
        /// columns may be empty. Column 2 must parse as a ushort above zero, so "8080" passes while
        /// "0", "70000" and "abc" fail. Errors go to each cell's ErrorText. A row counts as a
        /// binding only if none of its cells failed. The result is false when no row is error-free
        /// or when any row has an error.
        /// </summary>
        bool ValidateBindings()
        {
            bool error = false;
            int bindingsCount = 0;
            int defaultBindIndex = -1;
            foreach (DataGridViewRow row in BindingsDataGridView.Rows)
            {
                if (row.IsNewRow) continue;

                bool foundError = false;
                foreach (DataGridViewCell cell in row.Cells)
                {
                    if (cell.ColumnIndex != 3 && cell.ColumnIndex != 4 && (cell.Value == null || string.IsNullOrEmpty(cell.Value.ToString().Trim())))
                    {
                        cell.ErrorText = Resources.ValueRequired;
                        foundError = true;
                        continue;

                    }
                    cell.ErrorText = "";

                    if (cell.ColumnIndex != 2) continue;
                    ushort port = 0;
                    // A blank port cell already hit the continue above, so Value is not null here.
                    if (!ushort.TryParse(cell.Value.ToString(), out port) || port == 0)
                    {
                        cell.ErrorText = Resources.PortInvalid;
                        foundError = true;
                    }
                }

                // Records the index of the last row with Default ticked.
                if (row.Cells[3].Value != null && (bool)((DataGridViewCheckBoxCell)row.Cells[3]).Value)
                    defaultBindIndex = row.Index;

                if (foundError)
                {
                    error = true;
                }
                else
                {
                    bindingsCount++;
                }
            }

            if (bindingsCount == 0)
            {
                ErrorProvider.SetError(this.BindingsDataGridView, Resources.BindingRequired);
                return false;
            }

            // This only sets the grid marker; the return value comes from the count and the cell
            // checks.
            if (defaultBindIndex == -1 && IsNewSite())
            {
                ErrorProvider.SetError(this.BindingsDataGridView, Resources.DefaultBindingRequired);
            }

            return !error;
        }

        /// <summary>
        /// Queries IIS on every call; a name that IIS does not find counts as a new site.
        /// </summary>
        private bool IsNewSite()
        {
            return IIS.Instance.GetSite(SiteNameComboBox.Text) == null;
        }

        /// <summary>
        /// The pattern wants one or more slash-led segments of ASCII letters and digits plus a
        /// trailing slash. "/admin/ui/" matches, while "/admin/ui", "/" and "/my-ui/" do not. Two
        /// fixed values are then refused case-insensitively, so "/ui/" fails.
        /// </summary>
        bool ValidateUIPath()
        {
            if (this.LormeVexUIRelativePath.Trim().Length == 0)
            {
                ErrorProvider.SetError(this.UIPathTextBox, Resources.ValueRequired);
                return false;
            }
            Regex regEx = new Regex(@"^(?:/[A-Za-z0-9]+)+/$");
            if (!regEx.IsMatch(this.LormeVexUIRelativePath))
            {
                ErrorProvider.SetError(this.UIPathTextBox, Resources.RelativePathInvalid);
                return false;
            }
            if (this.LormeVexUIRelativePath.Equals("/your/relative/path/to/UI/", StringComparison.InvariantCultureIgnoreCase) ||
                this.LormeVexUIRelativePath.Equals("/UI/", StringComparison.InvariantCultureIgnoreCase))
            {
                ErrorProvider.SetError(this.UIPathTextBox, Resources.RelativePathInsecure);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns at the first offending row. A row fails when its port is empty, when it pairs
        /// HTTPS with "80", or when it pairs "443" with anything but HTTPS. The comparison is exact
        /// text, so "080" is not caught. Rows with no protocol skip the pairing checks.
        /// </summary>
        bool validatePortNumbers()
        {
            foreach (DataGridViewRow row in BindingsDataGridView.Rows)
            {
                if (row.IsNewRow)
                    continue;

                if (row.Cells[2].Value == null)
                {
                    ErrorProvider.SetError(this.BindingsDataGridView, Resources.PortInvalid);
                    return false;
                }

                if (row.Cells[0].Value != null && row.Cells[2].Value.ToString() == "80" && row.Cells[0].Value.ToString() == "HTTPS")
                {
                    ErrorProvider.SetError(this.BindingsDataGridView, Resources.Port80Mismatch);
                    return false;
                }
                if (row.Cells[0].Value != null && row.Cells[2].Value.ToString() == "443" && row.Cells[0].Value.ToString() != "HTTPS")
                {
                    ErrorProvider.SetError(this.BindingsDataGridView, Resources.Port443Mismatch);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// This getter and the ones below it return trimmed text, and each setter writes the value
        /// as given.
        /// </summary>
        public string SiteName
        {
            get
            {
                return _siteNameContainer.Text.Trim();
            }
            set
            {
                _siteNameContainer.Text = value;
            }
        }

        public string ApplicationName
        {
            get
            {
                return _applicationNameContainer.Text.Trim();
            }
            set
            {
                _applicationNameContainer.Text = value;
            }
        }

        public string SitePath
        {
            get
            {
                return _sitePathContainer.Text.Trim();
            }
            set
            {
                _sitePathContainer.Text = value;
            }
        }

        public string AppPoolName
        {
            get
            {
                return _appPoolContainer.Text.Trim();
            }
            set
            {
                _appPoolContainer.Text = value;
            }
        }

        /// <summary>
        /// Whether a pool may be chosen is held only in the combo box's Enabled state.
        /// </summary>
        public bool UseAppPools
        {
            get
            {
                return ApplicationPoolComboBox.Enabled;
            }
            set
            {
                ApplicationPoolComboBox.Enabled = value;
            }
        }


        /// <summary>
        /// Builds a SiteBinding for each non-placeholder row. An empty protocol or host cell
        /// becomes an empty string, an empty checkbox becomes false, and a missing or unparsable
        /// port becomes 0 because TryParse leaves zero on failure.
        /// </summary>
        public ICollection<SiteBinding> Bindings
        {
            get
            {
                List<SiteBinding> bindings = new List<SiteBinding>();
                foreach (DataGridViewRow row in BindingsDataGridView.Rows)
                {
                    if (!row.IsNewRow)
                    {
                        bool defaultBind = false;
                        bool uiBind = false;
                        int port;
                        int.TryParse(row.Cells[2].Value != null ? row.Cells[2].Value.ToString() : string.Empty, out port);
                        if (row.Cells[3].Value != null)
                        {
                            defaultBind = (bool)row.Cells[3].Value;
                        }
                        if (row.Cells[4].Value != null)
                        {
                            uiBind = (bool)row.Cells[4].Value;

                        }
                        bindings.Add(new SiteBinding
                        {
                            Protocol = row.Cells[0].Value != null ? row.Cells[0].Value.ToString() : string.Empty,
                            Host = row.Cells[1].Value != null ? row.Cells[1].Value.ToString() : string.Empty,
                            Port = port,
                            Default = defaultBind,
                            LormeVexUi = uiBind
                        });

                    }
                }
                return bindings;
            }
            // Clears the grid, then adds an empty row per binding and fills it by index; i matches
            // the new row because the grid starts empty. The protocol is upper-cased so "https"
            // matches the "HTTPS" combo item.
            set
            {
                BindingsDataGridView.Rows.Clear();
                int i = 0;
                foreach (SiteBinding binding in value)
                {
                    DataGridViewRow row = new DataGridViewRow { };
                    BindingsDataGridView.Rows.Add(row);
                    BindingsDataGridView.Rows[i].SetValues(
                        binding.Protocol.ToUpper(),
                        binding.Host,
                        binding.Port,
                        binding.Default,
                        binding.LormeVexUi);
                    i++;
                }
                BindingsDataGridView.Refresh();
            }
        }


        public string LormeVexUIRelativePath
        {
            get
            {
                return UIPathTextBox.Text.Trim();
            }
            set
            {
                UIPathTextBox.Text = value;
            }
        }

        public UserControl UserInterface
        {
            get { return this; }
        }

        /// <summary>
        /// Markers are cleared first because the validators only ever set them. Using |= runs every
        /// check, so all problems appear together. Binding checks run only for a new site, since an
        /// existing site's grid is disabled and filled from IIS.
        /// </summary>
        void Wizard_ValidatingStep(object sender, StepValidationEventArgs e)
        {
            if (this != e.CurrentPage)
                return;

            ErrorProvider.Clear();
            e.Error |= !ValidateSiteAndApplication(true);
            e.Error |= !ValidateSitePath();
            e.Error |= !ValidateUIPath();
            if (IsNewSite())
            {
                e.Error |= !ValidateBindings();
                e.Error |= !validatePortNumbers();
            }
        }

        /// <summary>
        /// Setting the text raises TextChanged, which clears the folder-warning acknowledgement.
        /// </summary>
        void BrowseButton_Click(object sender, EventArgs e)
        {
            if (FolderBrowserDialog.ShowDialog(this) == DialogResult.OK)
            {
                SitePathTextBox.Text = FolderBrowserDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Adds every IIS site name once; a failure shows a message and leaves the flag false.
        /// </summary>
        void SiteNameComboBox_DropDown(object sender, EventArgs e)
        {
            if (!_fetchedSiteList)
            {
                try
                {
                    foreach (WebApplication site in IIS.Instance.Sites)
                    {
                        SiteNameComboBox.Items.Add(site.SiteName);
                    }
                    _fetchedSiteList = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Resources.SiteFetchFail + "\r\n\r\n" + ex.Message, Resources.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        void SiteNameComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SiteNameUpdated();
        }

        void SiteNameComboBox_TextUpdate(object sender, EventArgs e)
        {
            _siteNameTextUpdated = true;
        }

        /// <summary>
        /// Checks format only, without IIS lookups. If that fails, the method returns before the
        /// typed flag is reset, so the update waits for a later valid Leave.
        /// </summary>
        void SiteNameComboBox_Leave(object sender, EventArgs e)
        {
            ErrorProvider.Clear();
            if (!ValidateSiteAndApplication(false))
            {
                return;
            }

            if (_siteNameTextUpdated)
            {
                SiteNameUpdated();
            }
            _siteNameTextUpdated = false;
        }

        /// <summary>
        /// Clears the application list, because applications belong to the previous site, then
        /// raises SiteNameChanged. Example: the user enters rows and then picks existing site "A".
        /// The rows are saved, the grid shows A's bindings and is disabled. Typing a new name "B"
        /// restores the saved rows and enables the grid.
        /// </summary>
        void SiteNameUpdated()
        {
            _fetchedApplicationList = false;
            ApplicationNameComboBox.Items.Clear();
            if (SiteNameChanged != null)
                SiteNameChanged(this, new EventArgs());
            bool newSite = IsNewSite();
            if (newSite && originalBindingsBackup != null)
            {
                Bindings = originalBindingsBackup;
            }
            else if (!newSite)
            {
                if (originalBindingsBackup == null)
                {
                    originalBindingsBackup = Bindings;
                }
                Bindings = IIS.Instance.GetSite(this.SiteNameComboBox.Text).Bindings;
            }

            BindingsGroupBox.Enabled = newSite;
        }


        /// <summary>
        /// Needs a site name first. A site IIS does not know leaves the list empty but still marks
        /// it fetched. Applications with empty names are skipped.
        /// </summary>
        void ApplicationNameComboBox_DropDown(object sender, EventArgs e)
        {
            if (!_fetchedApplicationList)
            {
                if (string.IsNullOrEmpty(SiteNameComboBox.Text))
                {
                    ErrorProvider.SetError(this.SiteNameComboBox, Resources.ValueRequired);
                    return;
                }

                try
                {
                    WebApplication site = IIS.Instance.GetSite(SiteNameComboBox.Text);
                    if (site != null)
                    {
                        foreach (WebApplication application in site.Applications)
                        {
                            if (!string.IsNullOrEmpty(application.ApplicationName))
                            {
                                ApplicationNameComboBox.Items.Add(application.ApplicationName);
                            }
                        }
                    }
                    _fetchedApplicationList = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Resources.SiteApplicationFetchFail + "\r\n\r\n" + ex.Message, Resources.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        void ApplicationNameComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ApplicationNameUpdated();
        }

        void ApplicationNameComboBox_TextUpdate(object sender, EventArgs e)
        {
            _applicationNameTextUpdated = true;
        }

        /// <summary>
        /// Same order as the site Leave handler: format check first, then the update only if text
        /// was typed.
        /// </summary>
        void ApplicationNameComboBox_Leave(object sender, EventArgs e)
        {
            ErrorProvider.Clear();
            if (!ValidateSiteAndApplication(false))
            {
                return;
            }
            if (_applicationNameTextUpdated)
            {
                ApplicationNameUpdated();
            }
            _applicationNameTextUpdated = false;
        }

        void ApplicationNameUpdated()
        {
            if (ApplicationNameChanged != null)
                ApplicationNameChanged(this, new EventArgs());
        }

        /// <summary>
        /// Pools are global, so this list is fetched once, unlike the per-site application list.
        /// </summary>
        void ApplicationPoolComboBox_DropDown(object sender, EventArgs e)
        {
            if (!_fetchedAppPoolList)
            {
                try
                {
                    foreach (WebApplicationPool appPool in IIS.Instance.ApplicationPools)
                    {
                        ApplicationPoolComboBox.Items.Add(appPool.Name);
                    }
                    _fetchedAppPoolList = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Resources.AppPoolFetchFail + "\r\n\r\n" + ex.Message, Resources.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        void SitePathTextBox_TextChanged(object sender, EventArgs e)
        {
            _acknowledgedSitePathNotEmpty = false;
        }

        /// <summary>
        /// Applies to the Default and UI columns (3 and 4): ticking one row clears that column on
        /// every other row, so at most one row holds each flag.
        /// </summary>
        private void BindingsDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            //On default or ui only 1 binding answer yes!
            if (e.ColumnIndex == 3 || e.ColumnIndex == 4)
            {
                foreach (DataGridViewRow row in BindingsDataGridView.Rows)
                {
                    if (row.Index != e.RowIndex)
                        ((DataGridViewCheckBoxCell)row.Cells[e.ColumnIndex]).Value = false;
                }
            }
        }
    }
}
