/*
 * Extension helpers for DirectoryInfo: an ancestry test, a drive comparison on the first character
 * of each path, and a check for an empty directory.
 */
using System.IO;

namespace LormeVexServer.Install.Extensions
{
	public static class DirectoryInfoExtensions
	{
		/// <summary>
		/// Walks from path up through its parents, comparing full names case-insensitively. It
		/// returns true when obj is path itself or one of its ancestors: C:\a contains C:\a\b, but
		/// C:\a\b does not contain C:\a.
		/// </summary>
		public static bool Contains(this DirectoryInfo obj, DirectoryInfo path)
		{
			DirectoryInfo parent = path;
			do
			{
				if (string.Compare(parent.FullName, obj.FullName, true) == 0)
				{
					return true;
				}
				parent = parent.Parent;
			} while (parent != null);
			return false;
		}

		public static bool IsSameDrive(this DirectoryInfo obj, DirectoryInfo path)
		{
			return IsSameDrive(obj, path.FullName);
		}

		public static bool IsSameDrive(this DirectoryInfo obj, string path)
		{
			// Only the first character is compared, so "C:\x" and "c:\y" count as the same drive.
			return obj.FullName.Substring(0, 1).Equals(path.Substring(0, 1), System.StringComparison.InvariantCultureIgnoreCase);
		}

		public static bool IsEmpty(this DirectoryInfo obj)
		{
			return obj.GetFiles().Length == 0 && obj.GetDirectories().Length == 0;
		}
	}
}
