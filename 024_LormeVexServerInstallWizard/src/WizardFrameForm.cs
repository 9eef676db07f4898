/*
 * Shows a series of wizard pages in one form, one page at a time inside a panel, and drives three
 * shared buttons from settings kept for each page. The constructor builds a WizardStep for each
 * page and shows the first one. Each button click looks up the action stored for the current step.
 * DoButtonAction then goes back, validates and goes forward, validates and closes with OK, or
 * closes with Cancel. UpdateWizard is where a page is made visible, its button state and the group
 * title are copied onto the form, and the wizard object is told when the index changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using LormeVexServer.Install.Wizard.Properties;

namespace LormeVexServer.Install.Wizard
{
	internal class WizardFrameForm : Form
	{
		/// <summary>
		/// One step per page, in the order the pages were added; _currentStepIndex indexes into
		/// this list.
		/// </summary>
		private List<WizardStep> _steps = new List<WizardStep>();
		private int _currentStepIndex;
		private WizardBase _wizard;
		private Controls.WizardBannerControl WizardBannerControl;
		private IContainer components;
		private Button Button3;
		private Button Button2;
		private Button Button1;
		private GroupBox WizardStepGroupBox;
		private Panel InstallationPanel;

		internal WizardFrameForm(WizardBase wizard)
		{
			_wizard = wizard;
			InitializeComponent();
			FactorySettings.SetOnForm(this);

			Width = _wizard.Width;
			Height = _wizard.Height;
			TopMost = true;

			WizardBannerControl = new Controls.WizardBannerControl();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(WizardFrameForm));
			resources.ApplyResources(this.WizardBannerControl, "WizardBannerControl");
			this.WizardBannerControl.Name = "WizardBannerControl";
			this.WizardBannerControl.Top = 13;
			this.WizardBannerControl.Left = 13;
			this.WizardBannerControl.Anchor = AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Left;
			Controls.Add(WizardBannerControl);

			AddWizardPages(wizard.Pages);
			// wizard.Pages must yield at least one page, because UpdateWizard reads _steps[0].
			// Both indexes are 0, so OnStepChanged is not raised for the first display.
			UpdateWizard(0, 0);
			Text = String.Format(Resources.WizardFrameFormTitleFormat, GetType().Assembly.GetName().Version);
		}

		internal void AddWizardPages(IEnumerable<UserControl> pages)
		{
			if (pages != null)
			{
				foreach (UserControl page in pages)
				{
					WizardStep step = new WizardStep();
					step.ContentControl = page;
					// Only the first page gets a disabled Back button. Its Button1Action below is
					// None instead of Back, so it can never go to index -1.
					step.Button1Enabled = _steps.Count > 0;
					step.Button2Enabled = true;
					step.Button3Enabled = true;
					step.Button1Text = Resources.WizardPreviousButton;
					step.Button2Text = Resources.WizardNextButton;
					step.Button3Text = Resources.WizardCancelButton;
					step.Button1Action = _steps.Count > 0 ? ButtonAction.Back : ButtonAction.None;
					step.Button2Action = ButtonAction.Next;
					step.Button3Action = ButtonAction.Cancel;
					_steps.Add(step);
					AddWizardControl(page);
				}

				// The last page's forward button becomes Install. With a single page, that page
				// has Install and no Back.
				if (_steps.Count > 0)
				{
					_steps[_steps.Count - 1].Button2Action = ButtonAction.Install;
					_steps[_steps.Count - 1].Button2Text = Resources.WizardInstallButton;
				}
			}
		}

		private void AddWizardControl(UserControl control)
		{
			control.Top = 0;
			control.Left = 0;

			// Pages are only enlarged to fill the panel, never shrunk, so a larger page keeps its
			// size.
			if (control.Width < InstallationPanel.Width)
			{
				control.Width = InstallationPanel.Width;
			}

			if (control.Height < InstallationPanel.Height)
			{
				control.Height = InstallationPanel.Height;
			}

			// Every page starts hidden; UpdateWizard makes only the current one visible.
			control.Visible = false;
			InstallationPanel.Controls.Add(control);
		}

		private void DoButtonAction(ButtonAction action)
		{
			UseWaitCursor = true;

			switch (action)
			{
				case ButtonAction.Back:
					// The old page is hidden before UpdateWizard shows the new one, so only one
					// page is visible at a time.
					_steps[_currentStepIndex].ContentControl.Visible = false;
					UpdateWizard(_currentStepIndex, _currentStepIndex - 1);
					break;

				case ButtonAction.Next:
					// If OnStepValidating returns false, the index and the visible page stay
					// unchanged.
					if (_wizard.OnStepValidating(_steps[_currentStepIndex].ContentControl, _currentStepIndex))
					{
						_steps[_currentStepIndex].ContentControl.Visible = false;
						UpdateWizard(_currentStepIndex, _currentStepIndex + 1);
					}
					break;

				case ButtonAction.Install:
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

		private void UpdateWizard(int previousStepIndex, int newStepIndex)
		{
			_currentStepIndex = newStepIndex;
			WizardStep currentStep = _steps[_currentStepIndex];
			currentStep.ContentControl.Visible = true;

			Button1.Enabled = currentStep.Button1Enabled;
			Button2.Enabled = currentStep.Button2Enabled;
			Button3.Enabled = currentStep.Button3Enabled;
			Button1.Text = currentStep.Button1Text;
			Button2.Text = currentStep.Button2Text;
			Button3.Text = currentStep.Button3Text;

			// The format receives the wizard title, the one-based step number and the step count.
			// The second of three pages passes 2 and 3.
			WizardStepGroupBox.Text = String.Format(Resources.WizardTitleFormat, _wizard.Title, _currentStepIndex + 1, _steps.Count);

			// Moving Next from step 0 calls OnStepChanged(0, 1); the constructor's (0, 0) call is
			// skipped.
			if (previousStepIndex != newStepIndex)
			{
				_wizard.OnStepChanged(previousStepIndex, newStepIndex);
			}
		}

		private void Close(DialogResult result)
		{
			// DialogResult is set before closing, so whoever showed the form modally gets OK or
			// Cancel.
			DialogResult = result;
			Close();
		}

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

		private void WizardFrameForm_VisibleChanged(object sender, EventArgs e)
		{
			// The constructor sets TopMost. Clearing it on the first visibility change brings the
			// form to the front without keeping it above other windows afterwards.
			if (TopMost)
			{
				TopMost = false;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(WizardFrameForm));
			this.Button3 = new Button();
			this.Button2 = new Button();
			this.Button1 = new Button();
			this.WizardStepGroupBox = new GroupBox();
			this.InstallationPanel = new Panel();
			this.WizardStepGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// Button3
			// 
			resources.ApplyResources(this.Button3, "Button3");
			this.Button3.CausesValidation = false;
			this.Button3.DialogResult = DialogResult.Cancel;
			this.Button3.Name = "Button3";
			this.Button3.UseVisualStyleBackColor = true;
			this.Button3.Click += new EventHandler(this.Button3_Click);
			// 
			// Button2
			// 
			resources.ApplyResources(this.Button2, "Button2");
			this.Button2.Name = "Button2";
			this.Button2.UseVisualStyleBackColor = true;
			this.Button2.Click += new EventHandler(this.Button2_Click);
			// 
			// Button1
			// 
			resources.ApplyResources(this.Button1, "Button1");
			this.Button1.CausesValidation = false;
			this.Button1.Name = "Button1";
			this.Button1.UseVisualStyleBackColor = true;
			this.Button1.Click += new EventHandler(this.Button1_Click);
			// 
			// WizardStepGroupBox
			// 
			resources.ApplyResources(this.WizardStepGroupBox, "WizardStepGroupBox");
			this.WizardStepGroupBox.Controls.Add(this.InstallationPanel);
			this.WizardStepGroupBox.FlatStyle = FlatStyle.System;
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
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.Button3;
			this.Controls.Add(this.WizardStepGroupBox);
			this.Controls.Add(this.Button1);
			this.Controls.Add(this.Button2);
			this.Controls.Add(this.Button3);
			this.Name = "WizardFrameForm";
			this.VisibleChanged += new EventHandler(this.WizardFrameForm_VisibleChanged);
			this.WizardStepGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
