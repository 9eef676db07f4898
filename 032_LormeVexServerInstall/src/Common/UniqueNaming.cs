/*
 * Picks one suffix shared by all entries so that each entry's own IsUnique check accepts its name.
 * It tries no suffix first, then "2", "3" and so on, and finally passes the resulting names to
 * each entry's SetUniqueName.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeVexServer.Install.Common
{
	public class UniqueNaming
	{
		public static void MakeNamesUnique(List<UniqueNameEntry> entries)
		{
			string postFix = "";
			int i = 0;
			while (i < entries.Count)
			{
				foreach (UniqueNameEntry entry in entries)
				{
					bool isUnique = entry.IsUnique(entry.InputName + postFix);

					if (isUnique)
					{
						i++;
					}
					else
					{
						// Any failing entry resets the count and ends the pass. A suffix is
						// therefore accepted only when every entry passes within a single pass.
						i = 0;
						break;
					}
				}

				if (i < entries.Count)
				{
					if (String.IsNullOrEmpty(postFix))
						postFix = "2";
					else
						postFix = (int.Parse(postFix) + 1).ToString();
				}
			}

			// For an empty list the loop never runs, so no suffix is added.
			foreach (UniqueNameEntry entry in entries)
			{
				entry.SetUniqueName(entry.InputName + postFix);
			}
		}
	}

	public class UniqueNameEntry
	{
		public IsUniqueNameDelegate IsUnique { get; set; }
		public string InputName { get; set; }
		public SetUniqueNameDelegate SetUniqueName { get; set; }

	}
}
