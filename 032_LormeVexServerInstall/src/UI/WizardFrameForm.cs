/*
 * Shows the pages of a WizardBase one at a time in a dialog with three buttons, whose text,
 * enabled state and action come from a WizardStep record built for each page. Initialize must run
 * after construction: it sizes the form, adds the banner, wraps every page in a WizardStep and
 * shows the first page. Each click looks up the current step's action for that button and passes
 * it to DoButtonAction. DoButtonAction asks the wizard to validate before Next or Finish.
 * UpdateWizard then moves through GetNextStepIndex, which lets the wizard skip pages through
 * OnStepChanging. Finish closes with DialogResult.OK and Cancel closes with DialogResult.Cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.UI
{
	internal class WizardFrameForm : Form
	{
		/// <summary>
		/// Index into _steps of the page shown now; only UpdateWizard sets it.
		/// </summary>
		private int _currentStepIndex;
		/// <summary>
		/// One entry per page, in the same order as the wizard's Pages, so a step index is also a
		/// page index.
		/// </summary>
		private List<WizardStep> _steps = new List<WizardStep>();
		private WizardBase _wizard;

        /// <summary>
        /// Built in Initialize rather than in InitializeComponent, so it is null until Initialize
        /// has run.
        /// </summary>
        private WizardBannerControl WizardBannerControl;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button Button3;
		private System.Windows.Forms.Button Button2;
		private System.Windows.Forms.Button Button1;
		private System.Windows.Forms.GroupBox WizardStepGroupBox;
		private System.Windows.Forms.Panel InstallationPanel;

		internal WizardFrameForm(WizardBase wizard)
		{
			_wizard = wizard; 
			
			InitializeComponent();
		}


        /// <summary>
        /// Form size comes from the wizard, not from the designer resources, so a wizard such as
        /// the delete wizard can fix its own height.
        /// </summary>
        public void Initialize(Image bannerImage, string title)
        {
            FactorySettings.SetOnForm(this);

			Width = _wizard.Width;
			Height = _wizard.Height;

            WizardBannerControl = new WizardBannerControl();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardFrameForm));
			resources.ApplyResources(WizardBannerControl, "WizardBannerControl");
			WizardBannerControl.Name = "WizardBannerControl";
            WizardBannerControl.Top = 13;
            WizardBannerControl.Left = 13;
            WizardBannerControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            Controls.Add(WizardBannerControl);
			
			// Assumes at least one page, because the UpdateWizard call below reads _steps[0].
			AddWizardPages(_wizard.Pages);
			
			// Passing 0 as both indexes shows the first page without raising OnStepChanged,
			// because that event fires only when the index changes.
			UpdateWizard(0, 0);

            if (bannerImage != null)
                WizardBannerControl.SetImage(bannerImage);

			if (!String.IsNullOrEmpty(title))
            {
				Text = title;
            }
		}

		internal void AddWizardPages(IEnumerable<UserControl> pages)
		{
			if (pages != null)
			{
				foreach (UserControl step in pages)
				{
					WizardStep s = new WizardStep();
					s.ContentControl = step;

					// The first page gets a disabled Back button with no action, and every later
					// page gets an enabled Back button.
					s.Button1Enabled = (_steps.Count > 0);
					s.Button2Enabled = true;
					s.Button3Enabled = true;
					s.Button1Text = Resources.WizardPreviousButton;
					s.Button2Text = Resources.WizardNextButton;
					s.Button3Text = Resources.WizardCancelButton;
					s.Button1Action = _steps.Count > 0 ? ButtonAction.Back : ButtonAction.None;
					s.Button2Action = ButtonAction.Next;
					s.Button3Action = ButtonAction.Cancel;

					_steps.Add(s);
					AddWizardControl(step);
				}

                // The last page's second button becomes Finish, labelled by wizard type; a type
                // not listed here keeps the Next text.
                if (_steps.Count > 0)
                {
                    _steps[_steps.Count - 1].Button2Action = ButtonAction.Finish;

                    switch (_wizard.TypeOfWizard)
                    {
                        case WizardBase.WizardType.Install:
                        case WizardBase.WizardType.NewInstallationSite:
                        case WizardBase.WizardType.AddModuleOnSite:
                        case WizardBase.WizardType.InstallNewProduct:
                            _steps[_steps.Count - 1].Button2Text = Resources.WizardInstallButton;
                            break;
                        case WizardBase.WizardType.Uninstall:
                            _steps[_steps.Count - 1].Button2Text = Resources.WizardUninstallButton;
                            break;
                        case WizardBase.WizardType.Upgrade:
                        case WizardBase.WizardType.UpgradeModuleOnSite:
                        case WizardBase.WizardType.UpgradeProduct:
                            _steps[_steps.Count - 1].Button2Text = Resources.WizardUpgradeButton;         
                            break;
                    }

             
                }
			}
		}

		/// <summary>
		/// Pages smaller than the panel are stretched to fill it, and larger ones keep their size.
		/// Each page stays hidden until UpdateWizard shows it.
		/// </summary>
		private void AddWizardControl(UserControl control)
		{
			control.Top = 0;
			control.Left = 0;

			if (control.Width < InstallationPanel.Width)
            {
				control.Width = InstallationPanel.Width;
            }
			if (control.Height < InstallationPanel.Height)
            {
				control.Height = InstallationPanel.Height;
            }

			control.Visible = false;
			InstallationPanel.Controls.Add(control);
		}

		#region Wizard flow

		private void DoButtonAction(ButtonAction action)
		{
            // The wait cursor stays on while the wizard's validation and step callbacks run.
            UseWaitCursor = true;
			switch (action)
			{
				case ButtonAction.Back:
					// The old page is hidden before moving, because UpdateWizard only makes the
					// new page visible.
					_steps[_currentStepIndex].ContentControl.Visible = false;
					UpdateWizard(_currentStepIndex, _currentStepIndex - 1);
					break;
				case ButtonAction.Next:
					// If validation returns false, the wizard stays on the current page and its
					// page stays visible.
					if (_wizard.OnStepValidating(_steps[_currentStepIndex].ContentControl, _currentStepIndex))
					{
						_steps[_currentStepIndex].ContentControl.Visible = false;
						UpdateWizard(_currentStepIndex, _currentStepIndex + 1);						
					}
					break;
				case ButtonAction.Finish:
					if (_wizard.OnStepValidating(_steps[_currentStepIndex].ContentControl, _currentStepIndex))
					{
						Close(DialogResult.OK);						
					}
					break;
				case ButtonAction.Cancel:
					Close(DialogResult.Cancel);
					break;
			}
            UseWaitCursor = false;           
		}

		/// <summary>
		/// Works out the target page, applies that step's button setup, and sets the group box
		/// caption. OnStepChanged is raised only when the index actually changed.
		/// </summary>
		private void UpdateWizard(int previousStepIndex, int newStepIndex)
		{
			_currentStepIndex = GetNextStepIndex(previousStepIndex, newStepIndex);
			var currentStep = _steps[_currentStepIndex];

			currentStep.ContentControl.Visible = true;
			Button1.Enabled = currentStep.Button1Enabled;
			Button2.Enabled = currentStep.Button2Enabled;
			Button3.Enabled = currentStep.Button3Enabled;

			Button1.Text = currentStep.Button1Text;
			Button2.Text = currentStep.Button2Text;
			Button3.Text = currentStep.Button3Text;

		    // The caption shows a 1-based position, so index 2 of five steps shows 3 and 5.
		    WizardStepGroupBox.Text = String.Format(Resources.WizardTitleFormat, _wizard.Title, (_currentStepIndex + 1), _steps.Count);

			if (previousStepIndex != _currentStepIndex)
			{
				_wizard.OnStepChanged(previousStepIndex, _currentStepIndex);
			}
		}

		/// <summary>
		/// Starts at the requested index and asks the wizard for each candidate whether to skip it.
		/// On a skip it moves one further in the same direction. For example, going from 1 to 2
		/// with step 2 skipped tries 3 next. Through every check the current step stays the page
		/// being left.
		/// </summary>
		private int GetNextStepIndex(int currentStepIndex, int newStepIndex)
		{
			int stepIndex = newStepIndex;
			bool skipStep = false;
			// The direction comes only from comparing the two indexes, so equal indexes count as
			// moving back.
			bool goToNext = newStepIndex > currentStepIndex;

			do
			{
				var currentStep = _steps[currentStepIndex];
				var newStep = _steps[stepIndex];

				if (goToNext && newStep.ContentControl.GetType() == typeof(SummaryControl))
				{
					// always show summary page
					return stepIndex;
				}
				
				if (!goToNext && stepIndex == 0)
				{
					// always go back to first step
					return stepIndex;
				}

				skipStep = false;
				_wizard.OnStepChanging(currentStep.ContentControl, currentStepIndex, newStep.ContentControl, stepIndex, ref skipStep);

				if (skipStep)
				{
					if (goToNext)
					{
						++stepIndex;
					}
					else
					{
						--stepIndex;
					}
				}
			} while (skipStep);

			return stepIndex;
		}

		/// <summary>
		/// DialogResult is set before closing so the caller can read OK or Cancel afterwards.
		/// </summary>
		private void Close(DialogResult result)
		{
			DialogResult = result;
			Close();
		}

		/// <summary>
		/// Each button handler reads the current step's action, so one physical button can mean
		/// Next on one page and Finish on the last.
		/// </summary>
		private void Button1_Click(object sender, EventArgs e)
		{
			WizardStep step = _steps[_currentStepIndex];
			DoButtonAction(step.Button1Action);
		}

		private void Button2_Click(object sender, EventArgs e)
		{
			WizardStep step = _steps[_currentStepIndex];
			DoButtonAction(step.Button2Action);
		}

		private void Button3_Click(object sender, EventArgs e)
		{
			WizardStep step = _steps[_currentStepIndex];
			DoButtonAction(step.Button3Action);
		}

		#endregion

		/// <summary>
		/// Each time the form becomes visible it is pulled to the foreground; hiding it does
		/// nothing.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);

			if (!Visible)
				return;

			FormExtensions.MakeForegroundWindow(this);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		
		/// <summary>
		/// Back and Cancel have CausesValidation off, so leaving a page that fails control
		/// validation is not blocked. Enter triggers the second button and Escape the third.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardFrameForm));
            this.Button3 = new System.Windows.Forms.Button();
            this.Button2 = new System.Windows.Forms.Button();
            this.Button1 = new System.Windows.Forms.Button();
            this.WizardStepGroupBox = new System.Windows.Forms.GroupBox();
            this.InstallationPanel = new System.Windows.Forms.Panel();
            this.WizardStepGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // Button3
            // 
            resources.ApplyResources(this.Button3, "Button3");
            this.Button3.CausesValidation = false;
            this.Button3.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Button3.Name = "Button3";
            this.Button3.UseVisualStyleBackColor = true;
            this.Button3.Click += new System.EventHandler(this.Button3_Click);
            // 
            // Button2
            // 
            resources.ApplyResources(this.Button2, "Button2");
            this.Button2.Name = "Button2";
            this.Button2.UseVisualStyleBackColor = true;
            this.Button2.Click += new System.EventHandler(this.Button2_Click);
            // 
            // Button1
            // 
            resources.ApplyResources(this.Button1, "Button1");
            this.Button1.CausesValidation = false;
            this.Button1.Name = "Button1";
            this.Button1.UseVisualStyleBackColor = true;
            this.Button1.Click += new System.EventHandler(this.Button1_Click);
            // 
            // WizardStepGroupBox
            // 
            resources.ApplyResources(this.WizardStepGroupBox, "WizardStepGroupBox");
            this.WizardStepGroupBox.Controls.Add(this.InstallationPanel);
            this.WizardStepGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.WizardStepGroupBox.Name = "WizardStepGroupBox";
            this.WizardStepGroupBox.TabStop = false;
            // 
            // InstallationPanel
            // 
            resources.ApplyResources(this.InstallationPanel, "InstallationPanel");
            this.InstallationPanel.Name = "InstallationPanel";
            // 
            // WizardFrameForm
            // 
            this.AcceptButton = this.Button2;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.Button3;
            this.Controls.Add(this.WizardStepGroupBox);
            this.Controls.Add(this.Button1);
            this.Controls.Add(this.Button2);
            this.Controls.Add(this.Button3);
            this.Name = "WizardFrameForm";
            this.WizardStepGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
	}

    /// <summary>
    /// Button setup for one page. AddWizardPages fills it, and UpdateWizard copies it onto the
    /// three buttons.
    /// </summary>
    internal class WizardStep
    {
        public WizardStep()
        {
        }

        internal UserControl ContentControl { get; set; }

        internal bool Button1Enabled { get; set; }
        internal bool Button2Enabled { get; set; }
        internal bool Button3Enabled { get; set; }

        internal string Button1Text { get; set; }
        internal string Button2Text { get; set; }
        internal string Button3Text { get; set; }

        internal ButtonAction Button1Action { get; set; }
        internal ButtonAction Button2Action { get; set; }
        internal ButtonAction Button3Action { get; set; }
    }
}
