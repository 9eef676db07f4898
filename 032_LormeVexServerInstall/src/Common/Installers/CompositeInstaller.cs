using System.Collections;
using System.Configuration.Install;

namespace LormeVexServer.Install.Common.Installers
{
    /// <summary>
    /// An installer whose nested <see cref="Installer.Installers"/> are installed, committed and
    /// rolled back with it, as the .NET Framework's Installer does; Mono's Installer leaves them
    /// out. They are installed and committed in order and rolled back in reverse order, each with
    /// its own saved state.
    /// </summary>
    public class CompositeInstaller : Installer
    {
        private const string NestedSavedStatesKey = "_reserved_nestedSavedStates";

        public override void Install(IDictionary stateSaver)
        {
            // Each state is stored before its installer runs, so a failing installer is rolled
            // back too.
            IDictionary[] nestedSavedStates = new IDictionary[Installers.Count];
            stateSaver[NestedSavedStatesKey] = nestedSavedStates;
            for (int i = 0; i < Installers.Count; i++)
            {
                nestedSavedStates[i] = new Hashtable();
                Installers[i].Install(nestedSavedStates[i]);
            }
        }

        public override void Commit(IDictionary savedState)
        {
            IDictionary[] nestedSavedStates = (IDictionary[])savedState[NestedSavedStatesKey];
            for (int i = 0; nestedSavedStates != null && i < Installers.Count; i++)
            {
                if (nestedSavedStates[i] != null)
                {
                    Installers[i].Commit(nestedSavedStates[i]);
                }
            }
        }

        public override void Rollback(IDictionary savedState)
        {
            IDictionary[] nestedSavedStates = (IDictionary[])savedState[NestedSavedStatesKey];
            for (int i = Installers.Count - 1; nestedSavedStates != null && i >= 0; i--)
            {
                if (nestedSavedStates[i] != null)
                {
                    Installers[i].Rollback(nestedSavedStates[i]);
                }
            }
        }
    }
}
