using System.Collections;
using System.Configuration.Install;
using Microsoft.Win32;

namespace LormeVexServer.Install.Registry.Installers
{
    /// <summary>
    /// Sets a value under a key of HKEY_LOCAL_MACHINE, or deletes it when the value is null. A
    /// rollback puts the previous value back.
    /// </summary>
    public class SetRegistryValueInstaller : Installer
    {
        private string _keyName;
        private string _valueName;
        private object _value;

        private bool _previousValueRead;
        private object _previousValue;
        private RegistryValueKind _previousValueKind;

        /// <param name="keyName">The key, relative to HKEY_LOCAL_MACHINE.</param>
        /// <param name="valueName">The name of the value.</param>
        /// <param name="value">The new value, or null to delete the value.</param>
        public SetRegistryValueInstaller(string keyName, string valueName, object value)
        {
            _keyName = keyName;
            _valueName = valueName;
            _value = value;
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // Deleting never creates the key; setting creates it when it is missing.
            using (RegistryKey key = _value == null
                ? Microsoft.Win32.Registry.LocalMachine.OpenSubKey(_keyName, true)
                : Microsoft.Win32.Registry.LocalMachine.CreateSubKey(_keyName))
            {
                if (key == null)
                    return;

                _previousValue = key.GetValue(_valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                if (_previousValue != null)
                {
                    _previousValueKind = key.GetValueKind(_valueName);
                }
                _previousValueRead = true;

                if (_value == null)
                {
                    key.DeleteValue(_valueName, false);
                }
                else
                {
                    key.SetValue(_valueName, _value);
                }
            }
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            if (!_previousValueRead)
                return;

            using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(_keyName, true))
            {
                if (key == null)
                    return;

                if (_previousValue == null)
                {
                    key.DeleteValue(_valueName, false);
                }
                else
                {
                    key.SetValue(_valueName, _previousValue, _previousValueKind);
                }
            }
        }
    }
}
