/*
 * Connects PowerShell output and prompts to the installer's windows. Every written line is logged
 * through Logger and, while a ScriptProgressForm is open, also shown on it. Closing the form
 * detaches it, so later output only reaches the log. Prompts for a single credential use the
 * Windows credential dialog, or a prompt form when that library is missing, and other prompts and
 * choices use ScriptPromptForm on the progress form's thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Host;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows.Forms;
using LormeVexServer.Install.Scripting;

namespace LormeVexServer.Install.UI
{
    internal class PowerShellUI : PSHostUserInterface
    {
        private ScriptProgressForm _progressForm;

        /// <summary>
        /// The caller is responsible for showing this form; only its closing is watched here.
        /// </summary>
        internal PowerShellUI(ScriptProgressForm progressForm)
        {
            _progressForm = progressForm;
            _progressForm.FormClosed += ProgressForm_FormClosed;
        }

        /// <summary>
        /// With showProgress false there is no form at all, and output is only logged.
        /// </summary>
        internal PowerShellUI(bool showProgress, string taskName)
        {
            if (showProgress)
            {
                _progressForm = new ScriptProgressForm(taskName);
                _progressForm.FormClosed += ProgressForm_FormClosed;
                _progressForm.Show();
            }
        }

        private void ProgressForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Clearing the field lets writes go on after the user closes the window, because each
            // writer checks for null first.
            _progressForm = null;
        }

        private void Write(ProgressType type, string value)
        {
            // Display errors are swallowed so the log entry below is still written.
            if (_progressForm != null)
            {
                try
                {
                    _progressForm.WriteProgress(type, value);
                }
                catch
                {
                }
            }

            Logger.Log(ConvertToLogType(type), value);
        }

        private LogType ConvertToLogType(ProgressType type)
        {
            // Maps by member name, so each ProgressType name must also exist in LogType or
            // Enum.Parse throws ArgumentException. For example, ProgressType.Warning becomes
            // LogType.Warning, and Debug output is then dropped by Logger.
            return (LogType) Enum.Parse(typeof (LogType), Enum.GetName(typeof (ProgressType), type));
        }

        private void WriteLine(ProgressType type, string value)
        {
            if (_progressForm != null)
            {
                try
                {
                    _progressForm.WriteProgressLine(type, value);
                }
                catch
                {
                }
            }

            Logger.Log(ConvertToLogType(type), value);
        }

        public override Dictionary<string, PSObject> Prompt(string caption, string message,
                                                            Collection<FieldDescription> descriptions)
        {
            Logger.Log(LogType.Verbose, "Prompt called");
            // A prompt for exactly one field of type PSCredential (compared without case) goes to
            // the credential dialog. The result holds that one field under its name, or is empty
            // when no credential comes back.
            if (descriptions.Count == 1 &&
                String.Compare(descriptions[0].ParameterTypeFullName, typeof (PSCredential).FullName, true) == 0)
            {
                var results = new Dictionary<string, PSObject>();

                string name = descriptions[0].Name;
                // No user name is prefilled, and the machine name is used as the dialog's target.
                PSCredential psCred = PromptForCredential(caption, message, "", Environment.MachineName);
                if (psCred != null)
                {
                    results.Add(name, new PSObject(psCred));
                }

                return results;
            }
            else
            {
                return OnProgressFormThread(() => new ScriptPromptForm().Prompt(caption, message, descriptions));
            }
        }

        public override int PromptForChoice(string caption, string message, Collection<ChoiceDescription> choices,
                                            int defaultChoice)
        {
            return OnProgressFormThread(() => new ScriptPromptForm().PromptForChoice(caption, message, choices, defaultChoice));
        }

        /// <summary>
        /// Shows a prompt on the thread of the progress window while that is open. Mono loses
        /// window events when two threads of one AppDomain read them at once, and the prompt then
        /// hangs; Mono's Invoke also wraps what the prompt throws, which is unwrapped here.
        /// </summary>
        private T OnProgressFormThread<T>(Func<T> prompt)
        {
            // The field is read into a local once, because FormClosed can clear it on the form's
            // thread between the null check and Invoke.
            ScriptProgressForm progressForm = _progressForm;
            if (progressForm == null || !progressForm.InvokeRequired)
            {
                // With no open form, or when already on the form's thread, the prompt runs
                // directly on the calling thread.
                return prompt();
            }

            try
            {
                return (T)progressForm.Invoke(prompt);
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        public override PSCredential PromptForCredential(
            string caption, string message, string userName,
            string targetName)
        {
            CREDUI_INFO credUI;
            credUI = new CREDUI_INFO();

            // The dialog API requires cbSize to equal the marshalled size of the structure.
            credUI.cbSize = Marshal.SizeOf(credUI);
            credUI.pszCaptionText = caption;
            credUI.pszMessageText = message;

            // Prepopulate the username
            StringBuilder userBuilder = new StringBuilder(100);
            // Both buffers hold 100 characters, and the same 100 is passed to the dialog as the
            // maximum length of each entry.
            StringBuilder passWordBuilder = new StringBuilder(100);

            if (!String.IsNullOrEmpty(userName))
            {
                userBuilder.Append(userName);
            }

            bool bSave = false;

            // flags for the prompt
            CREDUI_FLAGS credFlags =
                CREDUI_FLAGS.SHOW_SAVE_CHECK_BOX |
                CREDUI_FLAGS.ALWAYS_SHOW_UI |
                CREDUI_FLAGS.EXPECT_CONFIRMATION |
                CREDUI_FLAGS.GENERIC_CREDENTIALS;

            // Prompt the user
            CredUIReturnCodes dw;
            try
            {
                dw = CredUIPromptForCredentials(
                    ref credUI, targetName,
                    IntPtr.Zero, 0, userBuilder, 100,
                    passWordBuilder, 100, ref bSave, credFlags);
            }
            catch (DllNotFoundException)
            {
                // Without credui (outside Windows) the prompt window asks for the same two values.
                var fields = new Collection<FieldDescription>();
                fields.Add(new FieldDescription("UserName") { Label = "User name", IsMandatory = true });
                fields.Add(new FieldDescription("Password") { Label = "Password", IsMandatory = true });
                Dictionary<string, PSObject> values = OnProgressFormThread(() => new ScriptPromptForm().Prompt(caption, message, fields));
                userBuilder = new StringBuilder(values["UserName"].BaseObject.ToString());
                passWordBuilder = new StringBuilder(values["Password"].BaseObject.ToString());
                // The fallback answer is treated like a successful dialog, so the same
                // credential-building code below handles both paths.
                dw = CredUIReturnCodes.NO_ERROR;
            }

            // Check the error code, if its not success, then return null.
            if (dw == CredUIReturnCodes.NO_ERROR)
            {
                // The password is copied one character at a time into a SecureString, the form
                // PSCredential takes.
                char[] cArray = passWordBuilder.ToString().ToCharArray();

                SecureString secPassword = new SecureString();
                foreach (char c in cArray)
                {
                    secPassword.AppendChar(c);
                }

                PSCredential credential = new PSCredential(
                    userBuilder.ToString(),
                    secPassword);

                return credential;
            }
            return null;
        }

        public override PSCredential PromptForCredential(
            string caption,
            string message,
            string userName,
            string targetName,
            PSCredentialTypes allowedCredentialTypes,
            PSCredentialUIOptions options)
        {
            // Credential types and UI options are ignored, so both overloads show the same prompt.
            return PromptForCredential(caption, message, userName, targetName);
        }


        [DllImport("credui")]
        private static extern CredUIReturnCodes CredUIPromptForCredentials
            (ref CREDUI_INFO creditUR,
             string targetName,
             IntPtr reserved1,
             int iError,
             StringBuilder userName,
             int maxUserName,
             StringBuilder password,
             int maxPassword,
             [MarshalAs(UnmanagedType.Bool)] ref bool pfSave,
             CREDUI_FLAGS flags);

        public override void Write(string value)
        {
            Write(ProgressType.Information, value);
        }

        public override void Write(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value)
        {
            Write(ProgressType.Information, value);
        }

        public override void WriteDebugLine(string message)
        {
            WriteLine(ProgressType.Debug, message);
        }

        public override void WriteErrorLine(string value)
        {
            WriteLine(ProgressType.Error, value);
        }

        public override void WriteLine()
        {
            // Passes a null value, which reaches the form and the log unchanged.
            WriteLine(ProgressType.Information, null);
        }

        public override void WriteLine(string value)
        {
            WriteLine(ProgressType.Information, value);
        }

        public override void WriteLine(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value)
        {
            WriteLine(ProgressType.Information, value);
        }

        /// <summary>
        /// Progress records are logged at Verbose level and, while the form is open, shown as
        /// activity, status and percentage; display errors are ignored.
        /// </summary>
        public override void WriteProgress(Int64 sourceId, ProgressRecord record)
        {
            Logger.Log(LogType.Verbose, string.Format("{0} - {1}", record.Activity, record.StatusDescription));
            if (_progressForm != null)
            {
                try
                {
                    _progressForm.WriteActivityStatus(record.Activity,
                                                      record.StatusDescription,
                                                      record.PercentComplete);
                }
                catch
                {
                }
            }
        }

        public override void WriteVerboseLine(string message)
        {
            WriteLine(ProgressType.Verbose, message);
        }

        public override void WriteWarningLine(string message)
        {
            WriteLine(ProgressType.Warning, message);
        }

        public override string ReadLine()
        {
            // Reading a plain line from the host is not supported and throws on every call.
            throw new Exception("The method or operation is not implemented.");
        }

        public override SecureString ReadLineAsSecureString()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override PSHostRawUserInterface RawUI
        {
            // Returns null, so scripts have no raw console to size, position or read keys from.
            get { return null; }
        }
    }
}
