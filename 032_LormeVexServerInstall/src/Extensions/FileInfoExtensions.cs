/*
 * Compares the first character of two file paths case-insensitively, so files on "C:" and "c:"
 * count as on the same drive.
 */
using System.IO;

namespace LormeVexServer.Install.Extensions
{
	public static class FileInfoExtensions
	{
		public static bool IsSameDrive(this System.IO.FileInfo obj, FileInfo filePath)
		{
			return IsSameDrive(obj, filePath.FullName);
		}

		public static bool IsSameDrive(this FileInfo obj, string filePath)
		{
			return obj.FullName.Substring(0, 1).Equals(filePath.Substring(0, 1), System.StringComparison.InvariantCultureIgnoreCase);
		}
	}
}
