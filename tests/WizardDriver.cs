using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace LormeVexServer.Tests
{
    /// <summary>
    /// Drives the install wizards as a user clicks through them: runs a shipped script (or any
    /// action) while another thread performs each step on the open wizard window, and finds, fills
    /// and reads the wizard's controls.
    /// </summary>
    internal static class WizardDriver
    {
        /// <summary>
        /// How a test class drives its wizards: how long a step (and the wait for its window) may
        /// take, the pause after each step, how long the run may go on after the last step (0: as
        /// long as it takes), and whether a message box is answered by its first button (OK, Yes)
        /// rather than closed.
        /// </summary>
        internal sealed class Pace
        {
            internal int StepSeconds = 60;
            internal int PauseAfterStep;
            internal int CloseSeconds;
            internal bool FirstButton;
        }

        /// <summary>
        /// Runs a script with its parameters (name, value, ...) through the Deployment Center, as
        /// `start.sh script -name value ...` does (its runner, progress window and host), while the
        /// steps drive the wizard it shows, one step a page; with messages, the message boxes shown
        /// are answered and their texts added to messages. A failed run's progress window is closed
        /// once the run has finished. Returns null when the run succeeded, else what the progress
        /// window showed: its status line ("Error - ..." or, for a cancel, "Information - ..."),
        /// then its log.
        /// </summary>
        internal static string RunScript(string script, string[] parameters, Pace pace, List<string> messages, params Action<Form>[] steps)
        {
            List<string> args = new List<string> { script };
            for (int i = 0; i < parameters.Length; i += 2)
            {
                args.Add("-" + parameters[i]);
                args.Add(parameters[i + 1]);
            }
            int exitCode = 0;
            string report = null;
            bool running = true;
            Thread watcher = new Thread(() =>
            {
                Form hooked = null;
                while (running)
                {
                    Thread.Sleep(100);
                    Form progress = Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(f => f.GetType().Name == "ScriptProgressForm" && f.IsHandleCreated && !f.IsDisposed);
                    if (progress == null)
                    {
                        continue;
                    }
                    try
                    {
                        progress.Invoke((MethodInvoker)delegate
                        {
                            if (progress != hooked)
                            {
                                hooked = progress;
                                progress.FormClosing += (sender, e) => report = Find(progress, "StatusTextBox").Text + "\n" + Find(progress, "ProgressRichTextBox").Text;
                            }
                            Button close = (Button)Find(progress, "CloseButton");
                            if (close.Enabled)
                            {
                                close.PerformClick();
                            }
                        });
                    }
                    catch (Exception)
                    {
                        // The window closed meanwhile.
                    }
                }
            });
            watcher.IsBackground = true;
            watcher.Start();
            try
            {
                Drive(() => exitCode = MessageBoxes.Main(args.ToArray()), pace, messages, steps);
            }
            finally
            {
                running = false;
                // A failed run sets the process's exit code; this process goes on.
                Environment.ExitCode = 0;
            }
            return exitCode == 0 ? null : report ?? "Exit code " + exitCode;
        }

        /// <summary>
        /// Runs the action while another thread performs each step on the open wizard window, on
        /// the window's own thread, and, with messages, a third answers message boxes (their texts
        /// added to messages). A step that fails or hangs closes every window.
        /// </summary>
        internal static void Drive(Action run, Pace pace, List<string> messages, params Action<Form>[] steps)
        {
            ManualResetEvent finished = new ManualResetEvent(false);
            if (messages != null)
            {
                Thread answer = new Thread(() =>
                {
                    while (!finished.WaitOne(200))
                    {
                        foreach (Form box in Application.OpenForms.Cast<Form>().ToArray().Where(f => f.GetType().Name.Contains("MessageBox")))
                        {
                            lock (messages)
                            {
                                messages.Add(MessageBoxes.Text(box));
                            }
                            Button first = pace.FirstButton ? box.Controls.OfType<Button>().FirstOrDefault() : null;
                            box.Invoke((MethodInvoker)delegate
                            {
                                if (first != null)
                                {
                                    first.PerformClick();
                                }
                                else
                                {
                                    box.Close();
                                }
                            });
                        }
                    }
                });
                answer.IsBackground = true;
                answer.Start();
            }
            Exception stepError = null;
            Thread driver = new Thread(() =>
            {
                try
                {
                    foreach (Action<Form> step in steps)
                    {
                        Form wizard = OpenWizard(pace.StepSeconds);
                        IAsyncResult stepDone = wizard.BeginInvoke((MethodInvoker)delegate { step(wizard); });
                        if (!stepDone.AsyncWaitHandle.WaitOne(pace.StepSeconds * 1000))
                        {
                            throw new TimeoutException("The wizard did not finish a step");
                        }
                        wizard.EndInvoke(stepDone);
                        // A finished wizard closes before the next one opens.
                        Thread.Sleep(pace.PauseAfterStep);
                    }
                    // A wizard still open long after the last step waits for a step the test
                    // lacks: it is closed, so the run ends.
                    if (pace.CloseSeconds > 0 && !finished.WaitOne(pace.CloseSeconds * 1000))
                    {
                        throw new TimeoutException("The wizard was still open after the last step");
                    }
                }
                catch (Exception ex)
                {
                    stepError = ex;
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        form.BeginInvoke((MethodInvoker)delegate { form.Close(); });
                    }
                }
            });
            driver.Start();
            try
            {
                run();
            }
            finally
            {
                finished.Set();
            }
            driver.Join();
            if (stepError != null)
            {
                throw new InvalidOperationException("A wizard step failed", stepError);
            }
        }

        private static Form OpenWizard(int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                Form wizard = Application.OpenForms.Cast<Form>().ToArray()
                    .FirstOrDefault(f => f.GetType().Name == "WizardFrameForm" && f.IsHandleCreated && f.Visible && !f.IsDisposed);
                if (wizard != null)
                {
                    return wizard;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("No wizard window opened");
        }

        /// <summary>
        /// The named control; of several so named, the one of the page on show.
        /// </summary>
        internal static Control Find(Form wizard, string name)
        {
            Control[] found = wizard.Controls.Find(name, true);
            return found.Length == 1 ? found[0] : found.Single(c => Shown(c));
        }

        private static bool Shown(Control control)
        {
            for (Control c = control; c != null; c = c.Parent)
            {
                if (c is UserControl && c.Parent != null && c.Parent.Name == "InstallationPanel")
                {
                    return c.Visible;
                }
            }
            return true;
        }

        internal static void Click(Form wizard, string button)
        {
            ((Button)Find(wizard, button)).PerformClick();
        }

        /// <summary>
        /// Types the text into the field and leaves it, as a user tabbing on does.
        /// </summary>
        internal static void Type(Form wizard, string field, string text)
        {
            Control control = Find(wizard, field);
            control.Text = text;
            typeof(Control).GetMethod("OnLeave", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// Fills the installer's SQL login of the SQL Server stand-in, and the server where the
        /// page lets the user choose it.
        /// </summary>
        internal static void FillInstallerLogin(Form wizard)
        {
            if (Find(wizard, "SQLServerComboBox").Enabled)
            {
                Type(wizard, "SQLServerComboBox", "127.0.0.1");
                Type(wizard, "SQLServerPortTextBox", SqlStandIn.Port.ToString());
            }
            ((RadioButton)Find(wizard, "InstallerSQLAuthRadioButton")).Checked = true;
            Type(wizard, "InstallerSQLLoginTextBox", "sa");
            Type(wizard, "InstallerSQLPasswordTextBox", SqlStandIn.Password);
        }

        /// <summary>
        /// The error the page's error provider shows beside the named field.
        /// </summary>
        internal static string Error(Form wizard, string field)
        {
            return Error(Find(wizard, field));
        }

        /// <summary>
        /// The error an error provider of the pages holding the control shows beside it.
        /// </summary>
        internal static string Error(Control control)
        {
            for (Control page = control.Parent; page != null; page = page.Parent)
            {
                for (Type type = page.GetType(); type != typeof(Control); type = type.BaseType)
                {
                    foreach (FieldInfo info in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    {
                        ErrorProvider errors = info.GetValue(page) as ErrorProvider;
                        string text = errors == null ? null : errors.GetError(control);
                        if (!string.IsNullOrEmpty(text))
                        {
                            return text;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The sites the page's web server tree offers.
        /// </summary>
        internal static IEnumerable<string> SiteNames(Form wizard)
        {
            TreeView sites = (TreeView)Find(wizard, "webServerTreeView");
            return sites.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).Select(n => n.Text);
        }

        internal static void SelectSite(Form wizard, string name)
        {
            TreeView sites = (TreeView)Find(wizard, "webServerTreeView");
            TreeNode site = sites.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).SingleOrDefault(n => n.Text == name);
            if (site == null)
            {
                throw new InvalidOperationException("The site " + name + " is not offered: " + string.Join(", ", SiteNames(wizard)));
            }
            sites.SelectedNode = site;
        }
    }
}
