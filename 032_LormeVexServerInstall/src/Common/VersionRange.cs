/*
 * Holds an inclusive range of System.Version values. The constructors store clones of their
 * inputs, so later changes by a caller cannot alter the range. A single version produces a range
 * whose start and end are equal.
 */
using System;

namespace LormeVexServer.Install.Common
{
	public class VersionRange
	{
		private Version _startVersion;
		private Version _endVersion;

		public Version StartVersion
		{
			get
			{
				return _startVersion;
			}
		}

		public Version EndVersion
		{
			get
			{
				return _endVersion;
			}
		}

		/// <summary>
		/// String forms are parsed by the Version constructor, which throws on text such as "1" or
		/// "abc".
		/// </summary>
		public VersionRange(string version)
			: this(new Version(version))
		{
		}

		public VersionRange(Version version)
		{
			_startVersion = (Version)version.Clone();
			_endVersion = (Version)version.Clone();
		}

		public VersionRange(string startVersion, string endVersion)
			: this(new Version(startVersion), new Version(endVersion))
		{
		}

		public VersionRange(Version startVersion, Version endVersion)
		{
			_startVersion = (Version)startVersion.Clone();
			_endVersion = (Version)endVersion.Clone();
		}

		public bool IsInRange(Version version)
		{
			// Both ends are inclusive. For the range 1.0 to 2.0, version 2.0 is in range but 2.0.1
			// is not, because a set build number compares greater than an unset one.
			return version >= _startVersion && version <= _endVersion;
		}

		public override string ToString()
		{
			string toString = StartVersion.ToString();

			// Version's != operator compares values, so a single-version range prints as "1.0" and
			// any other range as "1.0 - 2.0".
			if (EndVersion != StartVersion)
			{
				toString = toString + " - " + EndVersion.ToString();
			}

			return toString;
		}
    }
}
