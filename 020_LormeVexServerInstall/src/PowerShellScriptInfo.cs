/*
 * Wraps the FileInfo of a PowerShell script so it can be passed around and serialized. The path
 * constructor does not check that the file exists, so callers test ScriptFile.Exists.
 */
using System;
using System.IO;

namespace LormeVexServer.Install
{
    [Serializable]
    public class PowerShellScriptInfo
    {
        private readonly FileInfo _scriptFile;

        public PowerShellScriptInfo(FileInfo scriptFile)
        {
            _scriptFile = scriptFile;
        }

        public PowerShellScriptInfo(string scriptFilePath)
            : this(new FileInfo(scriptFilePath))
        {
        }

        public FileInfo ScriptFile
        {
            get { return _scriptFile; }
        }
    }
}
