using System;
using System.Reflection;
using LormeVexServer.Install.Common;

namespace LormeVexServer.Mail.Install
{
	public static class Runtime
	{
		public static Version Version
		{
			// Version of this wizard assembly, which is also the version of the Mail product it installs.
			get { return Assembly.GetExecutingAssembly().GetName().Version; }
		}

		public static string Path
		{
			get { return new Product("Mail", Version).InstallationPath; }
		}
	}
}
