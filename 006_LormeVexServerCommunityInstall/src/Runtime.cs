/*
 * Exposes this assembly's version and the installation path of the Community product for that
 * version, both computed anew on each read.
 */
using System;
using System.IO;
using System.Reflection;
using LormeVexServer.Install.Common;

namespace LormeVexServer.Community.Install
{
	public static class Runtime
	{
		public static Version Version
		{
			get { return Assembly.GetExecutingAssembly().GetName().Version; }
		}

		public static string Path
		{
			get { return new Product("Community", Version).InstallationPath; }
		}
	}
}
