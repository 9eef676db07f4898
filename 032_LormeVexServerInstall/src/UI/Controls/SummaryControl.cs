/*
 * Builds the final review page of the install wizard. When the control becomes visible it calls
 * the wizard's PostShow, reads the wizard type's WizardSummaryAttribute to find a resource class
 * and title, then uses reflection to collect every field and property marked with
 * WizardSummaryItemAttribute. It follows members marked WizardSummaryExtensionAttribute into their
 * own objects, groups the items by category, and lets the wizard adjust them in BeforeShowSummary.
 * It then writes them into the rich text box, highest importance first. Hiding the control clears
 * the text. When the page is validated, any value that could not be read makes the user confirm
 * before the wizard goes on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Forms;

using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.UI.Controls
{
	internal partial class SummaryControl : UserControl
	{
		#region Fields
		WizardBase _wizard;
		/// <summary>
		/// Set by ExtractSummaryItems only when reading an item's field or property throws, and
		/// reset each time the page is shown. Wizard_ValidatingStep reads it to decide whether to
		/// ask the user before continuing.
		/// </summary>
		bool _errorsGettingProperties = false;
		#endregion

		#region Constructor
		internal SummaryControl(WizardBase wizard)
		{
			InitializeComponent();

			_wizard = wizard;
			// The wizard raises this event for every step, so the handler checks that this control
			// is the page being validated.
			_wizard.ValidatingStep += new EventHandler<StepValidationEventArgs>(Wizard_ValidatingStep);
		}
		#endregion

		#region Control event handling

		void Wizard_ValidatingStep(object sender, StepValidationEventArgs e)
		{
			if (e.CurrentPage == this)
			{
				// The second button (No) is the default, so pressing Enter blocks the step.
				// Answering No sets e.Error to stop the wizard, and Yes lets it advance despite
				// the unreadable values.
				if (_errorsGettingProperties && MessageBox.Show(Resources.SummaryErrorGettingValues, Resources.WarningCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No)
				{
					e.Error = true;
				}
				// The summary text is traced whether or not the step is blocked.
				Trace.TraceInformation(SummaryRichTextBox.Text);
			}
		}

		private void SummaryControl_VisibleChanged(object sender, EventArgs e)
		{
			if (Visible)
			{
				// Cleared before extraction so errors from an earlier showing of the page do not
				// trigger the prompt again.
				_errorsGettingProperties = false;

				#region Execution status
				try
				{
					// If PostShow throws, the exception text is shown in red and no summary is
					// built. The error flag stays false, so validation will not prompt.
					_wizard.PostShow();
				}
				catch (Exception ex)
				{
					SummaryRichTextBox.SelectionColor = Color.Red;
					SummaryRichTextBox.SelectedText = "The wizard's PostShow method threw an exception:\r\n" + ex.ToString();
					return;
				}
				#endregion
				// Get the wizard summary titles and resource managers
				object[] wizardSummaryAttributes = _wizard.GetType().GetCustomAttributes(typeof(WizardSummaryAttribute), true);
				// The exception is thrown from inside the VisibleChanged handler, so a wizard
				// without the attribute cannot show this page.
				if (wizardSummaryAttributes == null || wizardSummaryAttributes.Length == 0)
				{
					throw new ApplicationException(string.Format("The {0} class must have a {1} attribute to be used with {2}",
						_wizard.GetType().FullName, typeof(WizardSummaryAttribute).FullName, GetType().FullName));
				}

				// Only the first WizardSummaryAttribute is used, and its resource class becomes
				// the default lookup for titles, categories and descriptions.
				Type resourcesClass = ((WizardSummaryAttribute)wizardSummaryAttributes[0]).ResourcesClass;
				string titleResourceId = ((WizardSummaryAttribute)wizardSummaryAttributes[0]).TitleResourceId;
				ResourceManager rm = new ResourceManager(resourcesClass);
				// If the title resource is missing or the lookup fails, the generic "ready to
				// install" title is used.
				SummaryLabel.Text = GetStringSafe(rm, titleResourceId, Resources.SummaryTitleReadyToInstall);

				Dictionary<string, List<SummaryItem>> categorizedSummaryItems = new Dictionary<string, List<SummaryItem>>();
				ExtractSummaryItems(_wizard, categorizedSummaryItems, rm);
				// Runs after all items are collected, so the wizard can add, remove or edit
				// entries before any of them are drawn.
				_wizard.BeforeShowSummary(categorizedSummaryItems);

				Font boldUnderlined = new Font(SummaryRichTextBox.Font, FontStyle.Bold | FontStyle.Underline);

				StringBuilder propertyOutput;
				List<SummaryItem> allItems;
				// Categories appear in the dictionary's enumeration order, not sorted by name.
				foreach (string category in categorizedSummaryItems.Keys)
				{
					// Selection font and color are set before SelectedText so the inserted header
					// takes that formatting.
					SummaryRichTextBox.SelectionFont = boldUnderlined;
					SummaryRichTextBox.SelectionColor = Color.Black;
					SummaryRichTextBox.SelectedText = category + "\r\n\r\n";
					allItems = categorizedSummaryItems[category];
					// Sorts the category's list in place, in descending numeric Importance. For
					// example, s1 = 2 and s2 = 0 gives Sign(0 - 2) = -1, so s1 comes first.
					// List.Sort is not stable, so items of equal importance may change order.
					allItems.Sort(delegate(SummaryItem s1, SummaryItem s2) { return Math.Sign((int)s2.Importance - (int)s1.Importance); });
					foreach (SummaryItem item in allItems)
					{
						// An item is skipped only when HideIfEmpty is set and its value is null or
						// renders as an empty string.
						if (!item.HideIfEmpty || (item.Value != null && !String.IsNullOrEmpty(item.Value.ToString())) )
						{
							propertyOutput = new StringBuilder();
							propertyOutput.Append(item.Description);
							propertyOutput.Append(Resources.SummaryPropertyDelimeter);
							if (item.Value != null)
							{
								if (item.MaskInput)
								{
									// A masked value shows one asterisk per character, so "secret"
									// is written as "******". A null value leaves only the
									// description and the delimiter.
									propertyOutput.Append('*', item.Value.ToString().Length);
								}
								else
								{
									propertyOutput.Append(item.Value.ToString());
								}
							}
							propertyOutput.Append("\r\n");

							// Unreadable values and High importance items are inserted in red, and
							// all other items are appended as plain text.
							if (item.ErrorGettingValue || item.Importance == Importance.High)
							{
								SummaryRichTextBox.SelectionColor = Color.Red;
								SummaryRichTextBox.SelectedText = propertyOutput.ToString();
							}
							else
							{
								SummaryRichTextBox.AppendText(propertyOutput.ToString());
							}
						}
					}
					SummaryRichTextBox.AppendText("\r\n");
				}
			}
			else
			{
				// The text is cleared on hide so the next showing rebuilds the summary from
				// scratch instead of appending a second copy.
				SummaryRichTextBox.Clear();
			}
		}
		#endregion

		/// <summary>
		/// Scans public and non-public instance fields, then properties, of summaryProvider. Each
		/// attribute on a member is handled separately, so a member with two item attributes
		/// produces two items. Items are added to the shared dictionary, and rm supplies the
		/// category and description strings.
		/// </summary>
		void ExtractSummaryItems(object summaryProvider, Dictionary<string, List<SummaryItem>> categorizedSummaryItems, ResourceManager rm)
		{
			#region Fields
			// Get all fields that have a WizardSummaryItemAttribute, and add them to the summary
			FieldInfo[] fieldInfo = summaryProvider.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			foreach (FieldInfo field in fieldInfo)
			{
				object[] attributes = field.GetCustomAttributes(true);
				foreach (object attribute in attributes)
				{
					// Reset for each attribute: the default category, and the member's own name as
					// the description.
					string categoryName = Resources.SummaryDefaultCategory;
                    string description = field.Name;

					if (attribute is WizardSummaryItemAttribute)
					{
						WizardSummaryItemAttribute summaryAttribute = (WizardSummaryItemAttribute)attribute;
						string categoryResId = summaryAttribute.CategoryResourceId;
						string descriptionResId = summaryAttribute.DescriptionResourceId;

						// An empty resource id keeps the default, and a lookup that fails also
						// falls back to it.
						if (!String.IsNullOrEmpty(categoryResId))
						{
							categoryName = GetStringSafe(rm,
								categoryResId, categoryName);
						}

						if (!String.IsNullOrEmpty(descriptionResId))
						{
							description = GetStringSafe(rm,
								descriptionResId, description);
						}

						SummaryItem summaryItem = new SummaryItem { ItemName = field.Name, Description = description, MaskInput = summaryAttribute.MaskInput, HideIfEmpty = summaryAttribute.HideIfEmpty, Importance = summaryAttribute.Importance};
						try
						{
							summaryItem.Value = field.GetValue(summaryProvider);
						}
						catch (Exception e)
						{
							// A failed read becomes an item whose value is the error caption
							// followed by the message in braces, for example "Error {Access
							// denied}".
							summaryItem.ErrorGettingValue = true;
							_errorsGettingProperties = true;
							summaryItem.Value = Resources.ErrorCaption;
							if (e.InnerException != null && !String.IsNullOrEmpty(e.InnerException.Message))
							{
								summaryItem.Value += " {" + e.InnerException.Message + "}";
							}
							else
							{
								summaryItem.Value += " {" + e.Message + "}";
							}
						}

						// A category's list is created the first time an item for that category
						// appears.
						if (!categorizedSummaryItems.ContainsKey(categoryName))
						{
							categorizedSummaryItems.Add(categoryName, new List<SummaryItem>());
						}
						categorizedSummaryItems[categoryName].Add(summaryItem);
					}
					else if (attribute is WizardSummaryExtensionAttribute)
					{
						try
						{
							// A null member value makes summary.GetType() throw, and the catch
							// below turns that into an error item.
							object summary = field.GetValue(summaryProvider);

							object[] summaryAttributes = summary.GetType().GetCustomAttributes(typeof(WizardSummaryAttribute), true);
							ResourceManager extensionRM = rm;
							// The extension object's own resource class is used if its type
							// carries WizardSummaryAttribute. Otherwise the parent's resource
							// manager is passed down.
							if (summaryAttributes != null && summaryAttributes.Length > 0)
							{
								Type resourcesClass = ((WizardSummaryAttribute)summaryAttributes[0]).ResourcesClass;
								extensionRM = new ResourceManager(resourcesClass);
							}
							// The recursion writes into the same dictionary, so extension items
							// merge into any category with the same name.
							ExtractSummaryItems(summary, categorizedSummaryItems, extensionRM);
						}
						catch (Exception e)
						{
							// The error item gets the default category and the member name,
							// because this attribute gives no resource ids. It does not set
							// _errorsGettingProperties, so this failure alone causes no prompt at
							// validation.
							SummaryItem summaryItem = new SummaryItem { ItemName = field.Name, Description = description, ErrorGettingValue = true };
							summaryItem.Value = Resources.ErrorCaption;
							if (e.InnerException != null && !String.IsNullOrEmpty(e.InnerException.Message))
							{
								summaryItem.Value += " {" + e.InnerException.Message + "}";
							}
							else
							{
								summaryItem.Value += " {" + e.Message + "}";
							}

							if (!categorizedSummaryItems.ContainsKey(categoryName))
							{
								categorizedSummaryItems.Add(categoryName, new List<SummaryItem>());
							}
							categorizedSummaryItems[categoryName].Add(summaryItem);
						}
					}
				}
			}
			#endregion

			#region Properties
			// Get all properties that have a WizardSummaryItemAttribute, and add them to the summary
			PropertyInfo[] propertyInfo = summaryProvider.GetType().GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			foreach (PropertyInfo property in propertyInfo)
			{
				object[] attributes = property.GetCustomAttributes(true);
				foreach (object attribute in attributes)
				{
					string categoryName = Resources.SummaryDefaultCategory;
					string description = property.Name;



					if (attribute is WizardSummaryItemAttribute)
					{
						WizardSummaryItemAttribute summaryAttribute = (WizardSummaryItemAttribute)attribute;
						string categoryResId = summaryAttribute.CategoryResourceId;
						string descriptionResId = summaryAttribute.DescriptionResourceId;

						if (!String.IsNullOrEmpty(categoryResId))
						{
							categoryName = GetStringSafe(rm,
								categoryResId, categoryName);
						}

						if (!String.IsNullOrEmpty(descriptionResId))
						{
							description = GetStringSafe(rm,
								descriptionResId, description);
						}

						SummaryItem summaryItem = new SummaryItem { ItemName = property.Name, Description = description, MaskInput = summaryAttribute.MaskInput, Importance = summaryAttribute.Importance, HideIfEmpty = summaryAttribute.HideIfEmpty};
						try
						{
							// Exceptions thrown by a property getter arrive wrapped in
							// TargetInvocationException, which is why the catch prefers the inner
							// exception's message.
							summaryItem.Value = property.GetValue(summaryProvider, null);
						}
						catch (Exception e)
						{
							summaryItem.ErrorGettingValue = true;
							_errorsGettingProperties = true;
							summaryItem.Value = Resources.ErrorCaption;
							if (e.InnerException != null && !String.IsNullOrEmpty(e.InnerException.Message))
							{
								summaryItem.Value += " {" + e.InnerException.Message + "}";
							}
							else
							{
								summaryItem.Value += " {" + e.Message + "}";
							}
						}

						if (!categorizedSummaryItems.ContainsKey(categoryName))
						{
							categorizedSummaryItems.Add(categoryName, new List<SummaryItem>());
						}
						categorizedSummaryItems[categoryName].Add(summaryItem);
					}
					else if (attribute is WizardSummaryExtensionAttribute)
					{
						try
						{
							object summary = property.GetValue(summaryProvider, null);

							object[] summaryAttributes = summary.GetType().GetCustomAttributes(typeof(WizardSummaryAttribute), true);
							ResourceManager extensionRM = rm;
							if (summaryAttributes != null && summaryAttributes.Length > 0)
							{
								Type resourcesClass = ((WizardSummaryAttribute)summaryAttributes[0]).ResourcesClass;
								extensionRM = new ResourceManager(resourcesClass);
							}
							ExtractSummaryItems(summary, categorizedSummaryItems, extensionRM);
						}
						catch (Exception e)
						{
							SummaryItem summaryItem = new SummaryItem { ItemName = property.Name, Description = description, ErrorGettingValue = true };
							summaryItem.Value = Resources.ErrorCaption;
							if (e.InnerException != null && !String.IsNullOrEmpty(e.InnerException.Message))
							{
								summaryItem.Value += " {" + e.InnerException.Message + "}";
							}
							else
							{
								summaryItem.Value += " {" + e.Message + "}";
							}

							if (!categorizedSummaryItems.ContainsKey(categoryName))
							{
								categorizedSummaryItems.Add(categoryName, new List<SummaryItem>());
							}
							categorizedSummaryItems[categoryName].Add(summaryItem);
						}
					}
				}
			}
			#endregion
		}

		/// <summary>
		/// Returns defaultValue when the resource is absent (GetString returns null) or when the
		/// lookup throws, for example for a null id or a missing resource set.
		/// </summary>
		string GetStringSafe(ResourceManager rm, string resId, string defaultValue)
		{
			string retValue = null;
			try
			{
				retValue = rm.GetString(resId);
			}
			catch (Exception) {}
			return retValue ?? defaultValue;
		}
	}

	/// <summary>
	/// An item displayed in the installation summary.
	/// </summary>
	public class SummaryItem
	{
		/// <summary>
		/// Gets or sets the name of this item.
		/// </summary>
		public string ItemName { get; set; }
		/// <summary>
		/// Gets or sets the displayable description of the item.
		/// </summary>
		public string Description { get; set; }
		/// <summary>
		/// Gets or sets the value of this item.
		/// </summary>
		public object Value { get; set; }
		/// <summary>
		/// Gets or sets the value indicating whether this value should be masked when displayed to the user.
		/// </summary>
		public bool MaskInput { get; set; }
		/// <summary>
		/// Gets or sets the value indicating whether an error occured when getting this item's value.
		/// </summary>
		public bool ErrorGettingValue { get; set; }
		/// <summary>
		/// Gets or sets the importance of this item.  Important items are displayed in red.
		/// </summary>
		public Importance Importance { get; set; }
		/// <summary>
		/// Gets or sets the value indicating whether to hide this item if its value is null or empty.
		/// </summary>
		public bool HideIfEmpty { get; set; }
	}
}
