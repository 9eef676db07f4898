/*
 * Removes every whitespace character from a string, including inner spaces, tabs and line breaks.
 */
using System.Text.RegularExpressions;

namespace LormeVexServer.Install.Extensions
{
	public static class StringExtensions
	{
		public static string TrimAll(this string value)
		{
			var result = Regex.Replace(value, @"\s", string.Empty);
			return result;
		}
	}
}
