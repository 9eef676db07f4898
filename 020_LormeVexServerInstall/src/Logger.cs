/*
 * Writes log entries through a single trace source named MelmeRen and maps the installer's log
 * levels to trace event types; where entries go depends on the listeners configured for that
 * source.
 */
using System;
using System.Diagnostics;
using LormeVexServer.Install.UI;

namespace LormeVexServer.Install
{
    public class Logger
    {
        private static readonly TraceSource _melmeRenTrace = new TraceSource("MelmeRen");

        public static void Log(LogType progressType, Exception e)
        {
            Log(progressType, null, e);
        }

        public static void Log(LogType progressType, string message)
        {
            Log(progressType, message, null);
        }

        public static void Log(LogType progressType, string message, Exception e)
        {
            // Debug entries are dropped whether or not they carry an exception, so nothing is
            // traced for them.
            if (progressType == LogType.Debug)
            {
                if (e != null)
                {
                    return;
                }
            }
            else
			{
				try
				{
					// The message and the exception are passed as separate data items, so either
					// may be null. A failing listener is reported on the console instead of
					// propagating to the caller.
					_melmeRenTrace.TraceData(GetTraceType(progressType), 0, message, e);
				}
				catch (Exception ex)
				{
					Console.WriteLine("*** Error when writing trace log ***");
					Console.WriteLine(ex.Message);
					Console.WriteLine(ex.StackTrace);
				}
            }
        }

        private static TraceEventType GetTraceType(LogType progressType)
        {
            switch (progressType)
            {
                case LogType.Error:
                    return TraceEventType.Error;
                case LogType.Warning:
                    return TraceEventType.Warning;
                case LogType.Information:
                    return TraceEventType.Information;
                case LogType.Verbose:
                    return TraceEventType.Verbose;
                // Debug is filtered out in Log before this mapping, so any other value not listed
                // here is traced as Verbose.
                default:
                    return TraceEventType.Verbose;
            }
        }
    }
}
