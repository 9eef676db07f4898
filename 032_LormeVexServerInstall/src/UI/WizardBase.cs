using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Extensions;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.UI
{
	/// <summary>
	/// A base Wizard class that defines all of the required and optional wizard methods.
	/// </summary>
	public abstract class WizardBase
	{
        public enum WizardType
        {
            Install,
            Uninstall,
            Upgrade,
            /// <summary>An action type that names none of the wizard types.</summary>
            Unknown,
            NewInstallationSite,
            AddModuleOnSite,
            UpgradeModuleOnSite,
            LormeVexServer,
            InstallNewProduct,
            UpgradeProduct,
            NewDatabaseOptions,
            NiceToHave
        };

        protected string _title;
		protected bool _wizardResultOK;
        protected Exception _wizardException;
		protected string _seedName;
		private bool _makeValuesUnique;
		protected Image _bannerImage;
		protected string _windowTitle;
		/// <summary>
		/// The summary page, when enabled, is appended to this list when the form loads.
		/// </summary>
		protected List<UserControl> _pages = new List<UserControl>();
		private const string SeedNameMarker = "#seedname#";

		/// <summary>
		/// Base constructor for the WizardBase class
		/// </summary>
		protected WizardBase()
		{
			// Initialize defaults
			//
			this.Width = FactorySettings.FormSize.Width;
			// Defaults come from FactorySettings and can be changed before Show.
			this.Height = FactorySettings.FormSize.Height;
		}

		#region Wizard Flow Abstract Methods

		protected abstract void PreShow();

        protected internal abstract void PostShow();

		#endregion

		#region Private Methods

		/// <summary>
		/// Must run on an STA thread. Show guarantees this.
		/// </summary>
		private void RunWizard()
		{
            WizardFrameForm form = new WizardFrameForm(this);

			// Define the form's load fuction
			form.Load += (sender, e) =>
			{
                WizardFrameForm wizardFrameForm = (WizardFrameForm)sender;
                try
				{
					// Execute the abstract PreShow method before initializing the form
					PreShow();
				}
				catch (Exception ex)
				{
                    // A PreShow failure aborts the dialog. The exception is rethrown only on the
                    // non-STA path of Show; on the STA path it surfaces as UserCancelException.
                    wizardFrameForm.DialogResult = DialogResult.Abort;
                    wizardFrameForm.Close();
                    _wizardResultOK = false;
                    _wizardException = ex;
                    return;
				}

				// Added last so the summary is always the final page, after every page PreShow
				// registered.
				if (this.ShowSummaryPage == true)
				{
					// Include a "summary" page if ShowSummaryPage is true
					//
					SummaryControl summaryControl = new SummaryControl(this);
					_pages.Add(summaryControl);
				}

                // Called after PreShow and the summary page, so the form sees the complete page
                // list.
                wizardFrameForm.Initialize(_bannerImage, _windowTitle);
			};

			// Define the form's closed function
			form.FormClosed += (sender, e) =>
			{
                // PostShow runs only when the dialog closed with OK. Its exception is stored in
                // _wizardException.
                if (((Form)sender).DialogResult == DialogResult.OK)
                {
                    _wizardResultOK = true;
                    try
                    {
                        // Execute the abstract PostShow method after the form displays
                        PostShow();
                    }
                    catch (Exception ex)
                    {
                        _wizardResultOK = false;
                        _wizardException = ex;
                    }
                }
			};

            try
            {
                // Display the form as a dialog
                //
                DialogResult result = form.ShowDialog();

                // Set the result of the dialog
                //
                _wizardResultOK = _wizardResultOK && (result == DialogResult.OK);
            }
            catch (Exception ex)
            {
                _wizardResultOK = false;
                _wizardException = ex;
            }
		}

        /// <summary>
        /// Adds an entry only when OriginalValue is non-empty. SetUniqueName writes the chosen name
        /// into Value and leaves OriginalValue untouched.
        /// </summary>
        /// <param name="addToSeedNameList">True for a name that must hold no white space (database,
        /// login and user names): the seeded name is entered with its white space removed.</param>
        protected internal void AppendUniqueNameEntry(List<UniqueNameEntry> entries, VersionedReferenceTypeValue<string> versionedValue, int maxStringLength, IsUniqueNameDelegate uniqueNameHandler, bool addToSeedNameList)
            {
                if (!String.IsNullOrEmpty(versionedValue.OriginalValue))
                {
                    string replacedName = ReplaceSeedName(versionedValue.OriginalValue, maxStringLength);
                    entries.Add(new UniqueNameEntry
                    {
                        InputName = addToSeedNameList ? replacedName.TrimAll() : replacedName,
                        IsUnique = uniqueNameHandler,
                        SetUniqueName = delegate(string name) { versionedValue.Value = name; }
                    });
                }
            }

            protected internal void AppendUniqueNameEntry(List<UniqueNameEntry> entries, VersionedReferenceTypeValue<string> versionedValue, int maxStringLength, IsUniqueNameDelegate uniqueNameHandler)
            {
                AppendUniqueNameEntry(entries, versionedValue, maxStringLength, uniqueNameHandler, false);
            }

            #endregion

		#region Step Validation

		/// <summary>
		/// Raises the ValidatingStep event for the current step.
		/// </summary>
		/// <param name="currentStepControl">The control for the current step in the wizard</param>
		/// <param name="currentStepIndex">The index of the current step in the wizard</param>
		/// <returns>True if the step is valid, otherwise false</returns>
		internal bool OnStepValidating(UserControl currentStepControl, int currentStepIndex)
		{
			if (ValidatingStep == null)
			{
				// With no handlers attached, every step is treated as valid.
				return true;
			}

			StepValidationEventArgs args = new StepValidationEventArgs(_pages, currentStepControl, currentStepIndex);
			ValidatingStep(this, args);
			// All handlers share one args object, so a later handler can reset Error that an
			// earlier one set.
			return !args.Error;
		}

		#endregion

		#region Public Events

		/// <summary>
		/// Raised when a wizard step is validated.
		/// </summary>
		public event EventHandler<StepValidationEventArgs> ValidatingStep;

		/// <summary>
		/// Raised after the SeedName value has been updated.
		/// </summary>
		public event EventHandler SeedNameChanged;

		/// <summary>
		/// Raised after the "make unique" values have been overwritten.
		/// </summary>
		public event EventHandler ValuesMadeUnique;

		#endregion

		#region Public Properties

        public WizardType TypeOfWizard { get; set; }

		/// <summary>
		/// Gets or sets the width of the wizard window.
		/// </summary>
		public int Width
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the height of the wizard window.
		/// </summary>
		public int Height
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the title of the wizard window.
		/// </summary>
		public string Title
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the SeedName value on the Wizard.  This value can then be set on
		/// validating StepControls are looked for in the ValidatingStep event.  These 
		/// StepControls can use the WizardBase.ReplaceSeedName method on their values
		/// to use the SeedName value when needed.
		/// 
		/// After the setting of the SeedName value, the MakeValuesUnique method will be called
		/// to overwrite any unique values with default values (if applicable).  The wizard can
		/// optionally override the MakeValuesUnique() method to set values once the SeedName
		/// has been set.
		/// </summary>
		public string SeedName
		{
			get
			{
				return _seedName;
			}
			set
			{
				// The value is stored even when updating is off; in that case no hooks or events
				// run.
				_seedName = value;

				if (this.UseSeedNameUpdating)
				{
					// Runs only after GenerateUniqueValues has set the flag. Values are made
					// unique before SeedNameUpdated and SeedNameChanged, so both see the
					// overwritten values.
					if (_makeValuesUnique)
					{
						this.MakeValuesUnique();
                        if (ValuesMadeUnique != null)
                        {
                            ValuesMadeUnique(this, new EventArgs());
                        }
					}

					this.SeedNameUpdated(_seedName);

					if (SeedNameChanged != null)
					{
						SeedNameChanged(this, new EventArgs());
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets whether or not SeedName behaviors will be invoked.
		/// </summary>
		public bool UseSeedNameUpdating
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets whether or not a "summary" page will be shown as the
		/// final wizard page.  The summary page is the summation of all of the
		/// wizard step controls.  This is displayed as the final page
		/// before the wizard finish button is available.
		/// </summary>
		public bool ShowSummaryPage
		{
			get;
			set;
		}
		
		/// <summary>
		/// Gets the pages that are shown in the wizard.
		/// </summary>
		public List<UserControl> Pages
		{
			get
			{
				return _pages;
			}
		}

        #endregion


		/// <summary>
		/// Replaces any #seedname# values in a string with the actual SeedName value
		/// </summary>
		/// <param name="value">The string to replace #seedname# value inside</param>
		/// <param name="maxLength">The maximum length of the string to anticipate after replacement logic</param>
		/// <returns></returns>
		public string ReplaceSeedName(string value, int maxLength)
		{
			if (!string.IsNullOrEmpty(value))
			{
				// Replace any seed name part in the value with the real seed name
				//
				value = value.Replace(SeedNameMarker, SeedName);

				// Don't allow the string value to be longer than the passed maxLength
				//
				if (value.Length > maxLength)
				{
					value = value.Substring(0, maxLength);
				}
			}
			return value;
		}

		/// <summary>
		/// SeedName will automatically call this method.  This method can also be called at
		/// anytime to guarantee that any field with "make unique" flagged values will 
		/// overwrite these values with their defaults to ensure their uniqueness.
		/// </summary>
		public void GenerateUniqueValues()
		{
			// The flag stays set, so every later SeedName assignment repeats this while
			// UseSeedNameUpdating is on.
			_makeValuesUnique = true;
			MakeValuesUnique();
		}

		/// <summary>
		/// Displays the wizard modally inside of a <see cref="DialogResult"/> window.
		/// </summary>
		/// <remarks>
		/// When the calling thread is not a single-threaded apartment, the wizard window
		/// is instanced and run on a separate STA thread.
		/// </remarks>
		/// <returns></returns>
		public virtual bool Show()
		{
            // Windows Forms dialogs need an STA thread. From any other apartment, the wizard runs
            // on a new STA thread and the caller blocks on Join.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                RunWizard();
            }
            else
            {
                // Mono: one X connection serves all the windows of an AppDomain, and a second
                // thread reading window events beside an open window's loop (the progress window)
                // hangs the wizard, so on Mono the wizard runs on the thread of that window instead.
                Form openForm = Type.GetType("Mono.Runtime") == null ? null : FindOpenForm();
                if (openForm != null)
                {
                    openForm.Invoke(new MethodInvoker(RunWizard));
                }
                else
                {
                    var installManagerThread = new Thread(new ThreadStart(RunWizard));
                    installManagerThread.SetApartmentState(ApartmentState.STA);
                    installManagerThread.Start();
                    installManagerThread.Join();
                }

                if (this._wizardException != null)
                {
                    // Exceptions from the wizard's thread are rethrown on the calling thread.
                    throw this._wizardException;
                }
            }

            if (!_wizardResultOK)
            {
                // Cancel and failures both surface as UserCancelException, so a normal return is
                // always true.
                throw new UserCancelException(Resources.UserCancelled);
            }
            return _wizardResultOK;
		}

        /// <summary>
        /// The first open window of this AppDomain whose loop runs on another thread.
        /// </summary>
        private static Form FindOpenForm()
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form.IsHandleCreated && !form.IsDisposed && form.InvokeRequired)
                {
                    return form;
                }
            }
            return null;
        }

		#region Wizard Pre-Show Helper Methods

		/// <summary>
		/// Sets the image to display at the top of the wizard form
		/// </summary>
		/// <param name="image">The image to display at the top of the wizard</param>
		public void SetBannerImage(Image image)
		{
			_bannerImage = image;
		}

		/// <summary>
		/// Sets the title of the wizard window.
		/// </summary>
		/// <param name="title"></param>
		public void SetWindowTitle(string title)
		{
			_windowTitle = title;
		}

		#endregion

		#region Wizard Behavior Methods

		/// <summary>
		/// An event handler for when the wizard SeedName value is set.
		/// </summary>
		/// <param name="newSeedName">The new SeedName value</param>
		protected virtual void SeedNameUpdated(string newSeedName)
		{
			// Overridden in derived class
		}

		/// <summary>
		/// An event handler for when the wizard SeedName value is set and should always overwrite
		/// any "make unique" field values with their defaults (for safety's sake).
		/// </summary>
		protected virtual void MakeValuesUnique()
		{
			// Overridden in derived class
		}
	
		/// <summary>
		/// An event raised before a wizard step is changed.  This method should not be queried for
		/// whether or not it is overridden.  Leaving this method un-overridden completely doesn't 
		/// hurt your wizard dialog behavior in any way.
		/// </summary>
		/// <param name="currentStep">The control for the current step in the wizard</param>
		/// <param name="currentStepIndex">The index of the current step in the wizard</param>
		/// <param name="nextStep">The control for the next step in the wizard</param>
		/// <param name="nextStepIndex">The index of the next step in the wizard</param>
		/// <param name="skipNextStep">A value that should be set if the next step should be skipped</param>
		public virtual void OnStepChanging(UserControl currentStep, int currentStepIndex, UserControl nextStep, int nextStepIndex, ref bool skipNextStep)
		{
			// Overridden in derived class
		}

		/// <summary>
		/// An event raised after a wizard step has changed.  This method should not be queried for
		/// whether or not it is overridden.  Leaving this method un-overridden completely doesn't 
		/// hurt your wizard dialog behavior in any way.
		/// </summary>
		/// <param name="previousStepIndex">The previous step index</param>
		/// <param name="currentStepIndex">The index of the current step in the wizard</param>
		public virtual void OnStepChanged(int previousStepIndex, int currentStepIndex)
		{
			// Overridden in derived class
		}
		
		/// <summary>
		/// An event method called just before the summary page is shown.
		/// </summary>
		/// <param name="categorizedSummaryItems">Dictionary with summary items</param>
		public virtual void BeforeShowSummary(Dictionary<string, List<LormeVexServer.Install.UI.Controls.SummaryItem>> categorizedSummaryItems)
		{
		}
		#endregion
	}
}
