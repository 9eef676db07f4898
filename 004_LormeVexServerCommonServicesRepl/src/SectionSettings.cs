using System;
using System.Collections;
using System.Configuration;
using System.IO;

namespace LormeVexServer.Common.Services.Replication.Shared
{
	/// <summary>
	/// The sections whose files are replicated: section name to local path, read from the
	/// configuration section "replicationSections" (a System.Configuration.DictionarySectionHandler:
	/// &lt;add key="name" value="path" /&gt;). A relative path is taken from the application folder.
	/// </summary>
	public static class SectionSettings
	{
		/// <summary>
		/// Gets the sections, name to path.
		/// </summary>
		public static IDictionary Sections
		{
			get
			{
				Hashtable sections = new Hashtable();
				IDictionary configured = ConfigurationManager.GetSection("replicationSections") as IDictionary;

				if (configured != null)
				{
					foreach (DictionaryEntry entry in configured)
					{
						sections[entry.Key] = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, (string)entry.Value));
					}
				}

				return sections;
			}
		}

		/// <summary>
		/// Gets the local path of a section, or null when this server does not have the section.
		/// </summary>
		/// <param name="section">The section name.</param>
		public static string GetSectionPath(string section)
		{
			if (section == null)
			{
				return null;
			}

			return (string)Sections[section];
		}
	}
}
