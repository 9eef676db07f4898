using System;
using System.IO;
using System.Text.RegularExpressions;

namespace LormeVexServer.Install.Common
{
	public static class ProductVersion
	{
		private static string regExAssemblyVersion = @"^\d+\.\d+\.\d+\.\d+$";

		public static string Version(string MapPath)
		{
			DirectoryInfo di = new DirectoryInfo(MapPath);
			string version = getVersionFromMapPath(di);
			if (version.Length > 0)
				return version;
			
			throw new System.ApplicationException(String.Format("Directory with version number does not exist, Path: {0}", MapPath));
		}

		private static string getVersionFromMapPath(DirectoryInfo di)
		{
			if (di != null && di.Exists)
			{
				Regex versionRegex = new Regex(ProductVersion.regExAssemblyVersion);
				Match foundVersion = versionRegex.Match(di.Name);
				if (foundVersion.Success)
				{
					return di.Name;
				}
				else
				{
					// The search continues at the parent. Once it passes the root, Parent is null
					// and the empty result makes Version throw.
					return getVersionFromMapPath(di.Parent);
				}
				
			}
			return String.Empty;
		}
    }
}
