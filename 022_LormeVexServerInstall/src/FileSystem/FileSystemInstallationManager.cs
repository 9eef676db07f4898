/*
 * Turns file system requests into installer objects and hands each one to the shared
 * InstallationManager through Install, so copying, moving, removing, zipping and access changes
 * all run under that manager's install, commit and rollback handling. Each public method builds
 * one installer from its arguments, optionally attaches a progress helper, then installs it. File
 * masks are converted to anchored, case-insensitive regular expressions before they reach the copy
 * and remove installers. An access rights string is checked against a pattern and split into
 * rights, inheritance and propagation flags, and the identity is resolved to a security
 * identifier, before that installer is created.
 */
using System;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using LormeVexServer.Install.FileSystem.Installers;
using LormeVexServer.Install.UI;

namespace LormeVexServer.Install.FileSystem
{
    public class FileSystemInstallationManager
    {
        /// <summary>
        /// Accepts optional [OI]/[CI] then [IO]/[NP] prefixes followed by rights letters, e.g.
        /// "[CI][OI]RW". The match is anchored, so the whole string must follow this form.
        /// </summary>
        private static readonly Regex _operationRegex = 
            new Regex(@"^(?:(?<InheritanceFlags>\[OI\]|\[CI\])*(?<PropagationFlags>\[IO\]|\[NP\])*)*(?<FileSystemRights>X|W|R|M|F|D)+$", 
            RegexOptions.IgnoreCase);

        #region Fields
        /// <summary>
        /// Passed to every installer this class creates; the constructor stores it without checks.
        /// </summary>
        private InstallationManager _installationManager;
        #endregion

        #region Constructors
        public FileSystemInstallationManager(InstallationManager installationManager)
        {
            _installationManager = installationManager;
        }
        #endregion

        #region Methods
        public void CopyFile(string sourceFile, string destinationFile, bool overwriteExistingFile)
        {
            CopyFileInstaller cfi = new CopyFileInstaller(_installationManager, sourceFile, destinationFile, overwriteExistingFile);
            _installationManager.Install(cfi);
        }

        public void CopyFiles(string sourceDirectory, string destinationDirectory, string fileSearchPattern, bool include, bool recursive, int progressPercent)
        {
            // A null or empty mask becomes the match-everything pattern. With include true every
            // file is then copied, and with include false (the Exclude form) every file is
            // skipped.
            CopyFilesInstaller cfi = new CopyFilesInstaller(_installationManager, sourceDirectory, destinationDirectory, CreateRegex(fileSearchPattern), include, recursive);
            // The helper is attached before Install so that the installer can step progress while
            // it copies.
            SetTaskProgressPercent(progressPercent, cfi);
            _installationManager.Install(cfi);
        }
        public void CopyFiles(string sourceDirectory, string destinationDirectory, bool recursive, int progressPercent)
        {
            CopyFilesInstaller cfi = new CopyFilesInstaller(_installationManager, sourceDirectory, destinationDirectory, CreateAllMatchingRegex(), true, recursive);
            SetTaskProgressPercent(progressPercent, cfi);
            _installationManager.Install(cfi);
        }

        public void MoveFile(string srcFile, string destFile, bool overwriteExistingFile)
        {
            MoveFileInstaller mfi = new MoveFileInstaller(_installationManager, srcFile, destFile, overwriteExistingFile);
            _installationManager.Install(mfi);
        }

        public void MoveDirectory(string srcDirectory, string destDirectory)
        {
            MoveDirectoryInstaller mfi = new MoveDirectoryInstaller(_installationManager, srcDirectory, destDirectory);
            _installationManager.Install(mfi);
        }

        public void RemoveFiles(string targetDirectory, string fileSearchPattern, bool include, bool recursive, bool forceDelete, int progressPercent)
        {
            RemoveFilesInstaller rfi = new RemoveFilesInstaller(_installationManager, targetDirectory, CreateRegex(fileSearchPattern), include, recursive, forceDelete);
            SetTaskProgressPercent(progressPercent, rfi);
            _installationManager.Install(rfi);
        }
        public void RemoveFiles(string targetDirectory, string fileSearchPattern, bool include, int progressPercent)
        {
            RemoveFilesInstaller rfi = new RemoveFilesInstaller(_installationManager, targetDirectory, CreateRegex(fileSearchPattern), include, false);
            SetTaskProgressPercent(progressPercent, rfi);
            _installationManager.Install(rfi);
        }

        public void CreateDirectory(string directoryPath)
        {
            NewDirectoryInstaller ndi = new NewDirectoryInstaller(_installationManager, directoryPath);
            _installationManager.Install(ndi);
        }

        public void RemoveDirectory(string directoryPath, bool failIfNotEmpty, bool forceDelete, bool removeEmptyParents)
        {
            RemoveDirectoryInstaller rdi = new RemoveDirectoryInstaller(_installationManager, directoryPath, failIfNotEmpty, forceDelete, removeEmptyParents);
            _installationManager.Install(rdi);
        }

        public void Zip(string inputPath, bool includeRootFolder, string zipFilePath, bool createEmptyZip, int progressPercent)
        {
            ZipInstaller zi = new ZipInstaller(_installationManager, zipFilePath, inputPath, includeRootFolder, createEmptyZip);
            SetTaskProgressPercent(progressPercent, zi);
            _installationManager.Install(zi);
        }

        public void Unzip(string zipFilePath, string outputPath, bool removeOutputOnCompletion, int progressPercent)
        {
            UnzipInstaller ui = new UnzipInstaller(_installationManager, zipFilePath, outputPath, removeOutputOnCompletion);
            SetTaskProgressPercent(progressPercent, ui);
            _installationManager.Install(ui);
        }

		/// <summary>
		/// Grants NTFS access rights for the specified identity on the specified file or folder
		/// </summary>
		/// <param name="path">Path to new or existing file or folder</param>
		/// <param name="identity">User or group to grant access rights</param>
		/// <param name="operation">Access level letters (WRXDM or F), optionally prefixed by [CI] = Container inherit, [OI] = Object inherit, [IO] = inherit only, [NP] = No propagate</param>
		public void SetAccessRights(string path, string identity, string operation)
		{
			// Both inputs are checked before the installer is built, so a bad identity or rights
			// string throws here and nothing is handed to the installation manager.
			SecurityIdentifier validatedIdentity = ValidateIdentity(identity);
			// The returned match carries the captures that the three Parse methods read. For
			// "[CI][OI]XWD" they yield ExecuteFile | Write | Delete, ContainerInherit |
			// ObjectInherit and no propagation flags.
			Match match = ValidateOperation(operation);
			SetAccessRightsInstaller setAccessRightsInstaller = new SetAccessRightsInstaller(
				_installationManager,
				path,
				validatedIdentity,
				ParseFileSystemRights(match),
				ParseInheritanceFlags(match),
				ParsePropagationFlags(match));
			_installationManager.Install(setAccessRightsInstaller);
		}

		private void SetTaskProgressPercent(int percent, ISupportTaskProgressPercentHelper installer)
		{
			// A zero or negative percent attaches no helper, so the installer reports no task
			// progress. For example, 50 percent over 200 items gives an increment of 0.25 per
			// item.
			if(percent > 0)
			{
				// With zero items this divides by zero and gives Infinity, but no progress step
				// happens because no item is processed.
				float increment = (float)percent / (float)installer.ItemCount;
				installer.TaskProgressHelper = new TaskProgressPercentHelper(_installationManager, increment);
			}
		}

		private SecurityIdentifier ValidateIdentity(string identity)
		{
			NTAccount account = new NTAccount(identity);
			try
			{
				// Translate resolves a name such as DOMAIN\USER to a security identifier and
				// throws IdentityNotMappedException when the name is unknown; that exception is
				// rethrown below with the name in the message.
				return (SecurityIdentifier)account.Translate(typeof(SecurityIdentifier));

			}
			catch (IdentityNotMappedException ex)
			{
				throw new Exception(string.Format("{0} is not a valid user or group", identity), ex);
			}
		}

		private Match ValidateOperation(string operation)
		{
			// The pattern is anchored at both ends, so stray characters anywhere in the string
			// fail the match, as in "[XX]R" or "R W".
			Match match = _operationRegex.Match(operation);
			if (!match.Success)
			{
				throw new Exception(string.Format("{0} is not a valid file operation", operation));
			}
			return match;
		}

		private FileSystemRights ParseFileSystemRights(Match match)
		{
			FileSystemRights rights = 0;
			// The group repeats, so Captures holds one entry per letter. The letters are ORed
			// together, repeats such as "RR" add nothing, and F alone already yields FullControl.
			foreach (Capture cap in match.Groups["FileSystemRights"].Captures)
			{
				// ToUpper is needed because the pattern ignores case: "rw" matches and must still
				// reach these upper-case cases.
				switch (cap.Value.ToUpper())
				{
					case "R":
						rights = rights | FileSystemRights.Read;
						break;
					case "W":
						rights = rights | FileSystemRights.Write;
						break;
					case "X":
						rights = rights | FileSystemRights.ExecuteFile;
						break;
					case "M":
						rights = rights | FileSystemRights.Modify;
						break;
					case "D":
						rights = rights | FileSystemRights.Delete;
						break;
					case "F":
						rights = rights | FileSystemRights.FullControl;
						break;
					default:
						throw new ArgumentException(String.Format("'{0}' is not a valid access level flag.", cap.Value)); ;
				}
			}
			return rights;
		}

		private InheritanceFlags ParseInheritanceFlags(Match match)
		{
			InheritanceFlags flags = InheritanceFlags.None;
			// Each [CI] and [OI] prefix is its own capture even though the group sits inside an
			// outer repeated group, so "[CI][OI]" yields both flags. With no prefix the result is
			// None.
			foreach (Capture cap in match.Groups["InheritanceFlags"].Captures)
			{
				switch (cap.Value.ToUpper())
				{
					case "[CI]":
						flags = flags | InheritanceFlags.ContainerInherit;
						break;
					case "[OI]":
						flags = flags | InheritanceFlags.ObjectInherit;
						break;
				}
			}
			return flags;
		}

		private PropagationFlags ParsePropagationFlags(Match match)
		{
			// [IO] maps to InheritOnly and [NP] to NoPropagateInherit; both may be given, and they
			// combine.
			PropagationFlags flags = PropagationFlags.None;
			foreach (Capture cap in match.Groups["PropagationFlags"].Captures)
			{
				switch (cap.Value.ToUpper())
				{
					case "[IO]":
						flags = flags | PropagationFlags.InheritOnly;
						break;
					case "[NP]":
						flags = flags | PropagationFlags.NoPropagateInherit;
						break;
				}
			}
			return flags;
		}
		#endregion

		#region Helper methods
		/// <summary>
		/// Converts a wildcard mask into an anchored, case-insensitive pattern. For example,
		/// "*.txt" becomes "^.*\.txt$" and "file?.log" becomes "^file.\.log$".
		/// </summary>
		private Regex CreateRegex(string fileSearchPattern)
        {
            if (string.IsNullOrEmpty(fileSearchPattern))
            {
                return CreateAllMatchingRegex();
            }
            // Dots are escaped first. If "*" were replaced first, the dot in its ".*" replacement
            // would also be escaped and would no longer act as a wildcard.
            string s = fileSearchPattern.Replace(".", "\\.");
            s = s.Replace("*", ".*");
            s = s.Replace("?", ".");
            s = "^" + s + "$";
            return new Regex(s, RegexOptions.IgnoreCase);
        }

        private Regex CreateAllMatchingRegex()
        {
            // Unlike CreateRegex, this pattern has no IgnoreCase option; that makes no difference
            // because it matches any file name.
            return new Regex("^.*$");
        }
        #endregion
    }
}
