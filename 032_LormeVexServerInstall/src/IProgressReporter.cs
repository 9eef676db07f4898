/*
 * Defines message severity kinds and a reporter contract that takes either an exception with text
 * or a typed message.
 */
using System;

namespace LormeVexServer.Install
{
    public enum ProgressType
    {
        Warning,
        Error,
        Debug,
        Verbose,
        Info,
        GeneralCommand
    }
}

namespace LormeVexServer.Install.Common
{
    public interface IProgressReporter
    {
        void WriteProgress(Exception ex, string message);
        void WriteProgress(ProgressType type, string message);
    }
}
