/*
 * Declares two enums, ProgressType and WriteMode, with their named values.
 */
namespace LormeVexServer.Install
{
	public enum ProgressType { Warning, Error, Debug, Verbose };
	public enum WriteMode { Automatic, Immediate };
}
