/*
 * Checks whether a Windows account name resolves to a security identifier through
 * LookupAccountName. The first call passes no SID buffer so the API can report the sizes it needs.
 * A second call then supplies buffers of those sizes.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace LormeVexServer.Install.Common
{
	public static class Win32Helper
	{
		private const int NO_ERROR = 0;
		private const int ERROR_INSUFFICIENT_BUFFER = 122;
		private const int ERROR_INVALID_FLAGS = 1004;

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool LookupAccountName(
			 string lpSystemName, string lpAccountName,
			 [MarshalAs(UnmanagedType.LPArray)] byte[] Sid,
			 out uint cbSid, StringBuilder ReferencedDomainName,
			 out uint cchReferencedDomainName, out short peUse);

		public static bool AccountExists(string account)
		{
			uint cbSid = 0;
			StringBuilder referencedDomainName = new StringBuilder();
			uint cchReferencedDomainName = (uint)referencedDomainName.Capacity;
			short sUse;
			int error = 0;

			// On a first-call failure, cbSid and cchReferencedDomainName hold the sizes the API
			// requires.
			if (!LookupAccountName(null, account, null, out cbSid, referencedDomainName, out cchReferencedDomainName, out sUse))
			{
				error = Marshal.GetLastWin32Error();
				// Only these two error codes lead to the sized retry. Any other error, such as an
				// unknown account, stays set and makes the method return false.
				if (error == ERROR_INSUFFICIENT_BUFFER || error == ERROR_INVALID_FLAGS)
				{
					byte[] Sid = new byte[cbSid];
					referencedDomainName.EnsureCapacity((int)cchReferencedDomainName);
					error = 0;
					if (!LookupAccountName(null, account, Sid, out cbSid, referencedDomainName, out cchReferencedDomainName, out sUse))
						error = Marshal.GetLastWin32Error();
				}
			}

			// The result is true if either call succeeded, or if the retry succeeded after a size
			// error.
			return error == 0;
		}

	}
}
