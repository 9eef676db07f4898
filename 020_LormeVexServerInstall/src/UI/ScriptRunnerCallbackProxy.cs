using System;
using System.Collections;

namespace LormeVexServer.Install.UI
{
    //This is the proxy class to provide a "MarshalByRefObject" wrapping the RunScriptForm.
    //The RunScriptForm is a winforms object which is not possible to pass
    //as a parameter to ScriptRunner.Run() which is run within a separate AppDomain. 
    internal class ScriptRunnerCallbackProxy : MarshalByRefObject
    {
        private RunScriptForm _runScriptForm;
        private ScriptRunner _scriptRunner;
        private AppDomain _scriptAppDomain;

        /// <summary>
        /// Returning null gives the proxy an unlimited lease, so the reference held from the script
        /// AppDomain stays valid however long the script runs.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        internal ScriptRunnerCallbackProxy(RunScriptForm runScriptForm, ScriptRunner scriptRunner, AppDomain scriptAppDomain)
        {
            _runScriptForm = runScriptForm;
            _scriptRunner = scriptRunner;
            _scriptAppDomain = scriptAppDomain;

            // These handlers may run on a thread other than the form's, so the focus call goes
            // through Invoke when needed.
            _scriptRunner.Finished += delegate
            {
                //We can't unload the AppDomain directly here, since we're running in the context of the AppDomain into unloaded
                //so we add the AppDomain to a collection of "redundant" AppDomain instead.
                lock (((ICollection)Program.RedundantAppDomains).SyncRoot)
                {
                    Program.RedundantAppDomains.Add(_scriptAppDomain);
                }

                if (_runScriptForm.InvokeRequired)
                {
                    _runScriptForm.Invoke(new FocusHandler(_runScriptForm.Focus));
                }
                else
                {
                    _runScriptForm.Focus();
                }
            };

            _scriptRunner.ScriptExecutionStarted += delegate
            {
                _runScriptForm.ScriptIsExecuting = true;
            };

            _scriptRunner.ScriptExecutionFinished += delegate
            {
                _runScriptForm.ScriptIsExecuting = false;
            };
        }

        /// <summary>
        /// Matches the bool-returning signature of Control.Focus so it can be passed to Invoke.
        /// </summary>
        private delegate bool FocusHandler();
    }
}
