/*
 * Builds a read-only summary page for a wizard by reflecting over the wizard object each time the
 * page becomes visible. The wizard's class must carry a WizardSummaryAttribute, which supplies the
 * resource class and the title resource id. Instance fields and then properties marked with
 * WizardSummaryItemAttribute are read and grouped by category into the rich text box. If any value
 * cannot be read, a flag is set, and the wizard's ValidatingStep handler later asks the user
 * whether to go on. Hiding the page clears the text, so the next showing rebuilds it from current
 * values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using LormeVexServer.Install.Wizard.Properties;

namespace LormeVexServer.Install.Wizard.Controls
{
    /// <summary>
    /// Summarizes the options user has selected.
    /// </summary>
    internal partial class SummaryControl : UserControl
    {
        /// <summary>
        /// Wizard whose members are summarised; its ValidatingStep event is hooked in the
        /// constructor and its ValuesLocked and PostShow are used while the page is built.
        /// </summary>
        private WizardBase _wizard;

        internal SummaryControl(WizardBase wizard)
        {
            InitializeComponent();

            _wizard = wizard;

            _wizard.ValidatingStep += new EventHandler<StepValidationEventArgs>(Wizard_ValidatingStep);
        }

        /// <summary>
        /// Runs for every wizard step, so it first filters to this page. It only intervenes when
        /// the last rebuild of the summary hit a read error.
        /// </summary>
        private void Wizard_ValidatingStep(object sender, StepValidationEventArgs e)
        {
            // Only validate if it's this page, and there were errors getting properties
            if (e.CurrentPage == this && _errorsGettingProperties)
            {
                // Button2 makes No the default answer. Choosing No marks the step as failed;
                // choosing Yes leaves e.Error untouched so validation passes.
                if (MessageBox.Show(Resources.SummaryErrorGettingValues, Resources.WarningCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No)
                {
                    e.Error = true;
                }
            }
        }

        /// <summary>
        /// Set during a visible rebuild when any field or property getter threw. It is reset at the
        /// start of each rebuild, so it reflects only the latest showing of the page.
        /// </summary>
        private bool _errorsGettingProperties;

        /// <summary>
        /// Visibility is the trigger for the whole rebuild. Becoming visible reads and renders all
        /// values; becoming hidden wipes the text box.
        /// </summary>
        private void SummaryControl_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                // ValuesLocked is raised for the duration of the reflection pass and lowered after
                // output. It is not lowered if the missing-attribute exception below is thrown.
                _wizard.ValuesLocked = true;

                _errorsGettingProperties = false;

                // Called before any values are read, so whatever it prepares on the wizard is in
                // place when the getters run.
                _wizard.PostShow();

                // Find the resource type from the wizard class, and lookup the resource for the title
                object[] customAttributes = _wizard.GetType().GetCustomAttributes(true);
                // Only the first WizardSummaryAttribute found is used, because the loop breaks on
                // it. Inherited attributes count too, since GetCustomAttributes is called with
                // true.
                Type resourceType = null;
                string titleResourceId = null;
                foreach (object customAttribute in customAttributes)
                {
                    if (customAttribute is WizardSummaryAttribute)
                    {
                        resourceType = ((WizardSummaryAttribute)customAttribute).ResourcesClass;
                        titleResourceId = ((WizardSummaryAttribute)customAttribute).TitleResourceId;
                        break;
                    }
                }

                // Without the attribute there is no resource class to look up text in, so the page
                // refuses to render at all.
                if (resourceType == null)
                {
                    throw new ApplicationException(String.Format("The {0} class must have a {1} attribute to be used with {2}", _wizard.GetType().FullName, typeof(WizardSummaryAttribute).FullName, GetType().FullName));
                }

                // A single ResourceManager over the wizard's resource class serves the title,
                // category names and descriptions.
                ResourceManager resourceManager = new ResourceManager(resourceType);
                SummaryLabel.Text = resourceManager.GetString(titleResourceId);

                // Maps each category heading to its items in discovery order. Fields are added
                // before properties, so within a category the field items come first.
                Dictionary<string, List<SummaryItem>> collection = new Dictionary<string, List<SummaryItem>>();

                // Fields

                FieldInfo[] fields = _wizard.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (FieldInfo field in fields)
                {
                    object[] fieldCustomAttributes = field.GetCustomAttributes(true);
                    foreach (object fieldCustomAttribute in fieldCustomAttributes)
                    {
                        if (fieldCustomAttribute is WizardSummaryItemAttribute)
                        {
                            // Fields without a category resource go under the literal "(default)"
                            // heading. Properties use Resources.SummaryDefaultCategory instead, so
                            // the two share a heading only if that resource text is the same. The
                            // description falls back to the field's name.
                            string category = "(default)";
                            string description = field.Name;

                            string categoryResourceId = ((WizardSummaryItemAttribute)fieldCustomAttribute).CategoryResourceId;
                            string descriptionResourceId = ((WizardSummaryItemAttribute)fieldCustomAttribute).DescriptionResourceId;
                            if (!String.IsNullOrEmpty(categoryResourceId))
                            {
                                category = resourceManager.GetString(categoryResourceId);
                            }

                            if (!String.IsNullOrEmpty(descriptionResourceId))
                            {
                                description = resourceManager.GetString(descriptionResourceId);
                            }

                            if (!collection.ContainsKey(category))
                            {
                                collection.Add(category, new List<SummaryItem>());
                            }

                            SummaryItem item = new SummaryItem();
                            item.Description = description;
                            item.MaskInput = ((WizardSummaryItemAttribute)fieldCustomAttribute).MaskInput;
                            try
                            {
                                // If reading throws, the item still gets listed. Its value becomes
                                // the error caption plus the message in braces, for example
                                // ErrorCaption + " {Access denied}". The inner exception's message
                                // is preferred when present and non-empty.
                                item.Value = field.GetValue(_wizard);
                            }
                            catch (Exception ex)
                            {
                                item.ErrorGettingValue = true;
                                _errorsGettingProperties = true;
                                item.Value = Resources.ErrorCaption;
                                if (ex.InnerException != null && !String.IsNullOrEmpty(ex.InnerException.Message))
                                {
                                    item.Value += " {" + ex.InnerException.Message + "}";
                                }
                                else
                                {
                                    item.Value += " {" + ex.Message + "}";
                                }
                            }

                            collection[category].Add(item);
                        }
                    }
                }

                // Properties

                PropertyInfo[] properties = _wizard.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (PropertyInfo property in properties)
                {
                    object[] propertyCustomAttributes = property.GetCustomAttributes(true);
                    foreach (object propertyCustomAttribute in propertyCustomAttributes)
                    {
                        if (propertyCustomAttribute is WizardSummaryItemAttribute)
                        {
                            // Same steps as the field loop, but property getters run the wizard's
                            // own code. Exceptions from a getter arrive wrapped, which is why the
                            // inner message is preferred below.
                            string category = Resources.SummaryDefaultCategory;
                            string description = property.Name;

                            string categoryResourceId = ((WizardSummaryItemAttribute)propertyCustomAttribute).CategoryResourceId;
                            string descriptionResourceId = ((WizardSummaryItemAttribute)propertyCustomAttribute).DescriptionResourceId;
                            if (!String.IsNullOrEmpty(categoryResourceId))
                            {
                                category = resourceManager.GetString(categoryResourceId);
                            }

                            if (!String.IsNullOrEmpty(descriptionResourceId))
                            {
                                description = resourceManager.GetString(descriptionResourceId);
                            }

                            if (!collection.ContainsKey(category))
                            {
                                collection.Add(category, new List<SummaryItem>());
                            }

                            SummaryItem item = new SummaryItem();
                            item.Description = description;
                            item.MaskInput = ((WizardSummaryItemAttribute)propertyCustomAttribute).MaskInput;
                            try
                            {
                                // The null second argument means only non-indexed properties can
                                // be read successfully. An indexer marked with the attribute would
                                // fall into the catch and show as an error.
                                item.Value = property.GetValue(_wizard, null);
                            }
                            catch (Exception ex)
                            {
                                item.ErrorGettingValue = true;
                                _errorsGettingProperties = true;
                                item.Value = Resources.ErrorCaption;
                                if (ex.InnerException != null && !String.IsNullOrEmpty(ex.InnerException.Message))
                                {
                                    item.Value += " {" + ex.InnerException.Message + "}";
                                }
                                else
                                {
                                    item.Value += " {" + ex.Message + "}";
                                }
                            }

                            collection[category].Add(item);
                        }
                    }
                }

                // Output

                Font boldUnderline = new Font(SummaryRichTextBox.Font, FontStyle.Underline | FontStyle.Bold);
                // Each category is written as a bold, underlined black heading followed by a blank
                // line, then its items, then another blank line.
                foreach (string key in collection.Keys)
                {
                    // SelectionFont and SelectionColor apply to the text inserted next through
                    // SelectedText. That is why the heading is written with SelectedText and not
                    // AppendText.
                    SummaryRichTextBox.SelectionFont = boldUnderline;
                    SummaryRichTextBox.SelectionColor = Color.Black;
                    SummaryRichTextBox.SelectedText = key + "\r\n\r\n";

                    List<SummaryItem> list = collection[key];
                    foreach (SummaryItem item in list)
                    {
                        StringBuilder sb = new StringBuilder();

                        sb.Append(item.Description);
                        sb.Append(Resources.SummaryPropertyDelimeter);

                        // A null value leaves nothing after the delimiter, so the line ends right
                        // after the description and delimiter.
                        if (item.Value != null)
                        {
                            // Masked values show one asterisk per character of the value's string
                            // form, so "secret" becomes "******". The length of the value is still
                            // visible.
                            if (item.MaskInput)
                            {
                                sb.Append('*', (item.Value.ToString()).Length);
                            }
                            else
                            {
                                sb.Append(item.Value.ToString());
                            }
                        }
                        sb.Append("\r\n");
                        // Items whose value could not be read are inserted in red through the
                        // selection. Other items are appended plainly.
                        if (item.ErrorGettingValue)
                        {
                            SummaryRichTextBox.SelectionColor = Color.Red;
                            SummaryRichTextBox.SelectedText = sb.ToString();
                        }
                        else
                        {
                            SummaryRichTextBox.AppendText(sb.ToString());
                        }
                    }

                    SummaryRichTextBox.AppendText("\r\n");
                }

                _wizard.ValuesLocked = false;
            }
            else
            {
                // The rebuild only appends text, so clearing on hide keeps a second showing from
                // duplicating the summary.
                SummaryRichTextBox.Clear();
            }
        }
    }
}
