using System;
using LormeVexServer.Common.Services.Replication.Shared.Transfer;

namespace LormeVexServer.Common.Services.Replication.Shared
{
	/// <summary>
	/// A request one subscriber sends to the others. The sender's name and instance (site) are set
	/// when the request is sent; subscribers of the same instance receive it.
	/// </summary>
	public interface IReplicationRequest
	{
		/// <summary>
		/// Gets or sets the name of the subscriber that sent the request.
		/// </summary>
		string SubscriberName { get; set; }

		/// <summary>
		/// Gets or sets the instance of the subscriber that sent the request.
		/// </summary>
		string SubscriberInstance { get; set; }
	}

	/// <summary>
	/// What the receiver of a file request does with the path.
	/// </summary>
	public enum FileRequestAction
	{
		Download = 0,
		Delete = 1
	}

	/// <summary>
	/// Whether the path of a file request is a file or a directory.
	/// </summary>
	public enum FileType
	{
		File = 0,
		Directory = 1
	}

	/// <summary>
	/// Base of the requests: the sender's name and instance.
	/// </summary>
	[Serializable]
	public abstract class ReplicationRequest : IReplicationRequest
	{
		private string m_subscriberName;
		private string m_subscriberInstance;

		/// <summary>
		/// Gets or sets the name of the subscriber that sent the request.
		/// </summary>
		public string SubscriberName
		{
			get { return m_subscriberName; }
			set { m_subscriberName = value; }
		}

		/// <summary>
		/// Gets or sets the instance of the subscriber that sent the request.
		/// </summary>
		public string SubscriberInstance
		{
			get { return m_subscriberInstance; }
			set { m_subscriberInstance = value; }
		}
	}

	/// <summary>
	/// A file or directory of a section that was written (download it) or deleted. The path is
	/// relative to the section's path. A request to download a file carries the source its content is
	/// read from on the sending server; two requests are equal when section, path, action and type are.
	/// </summary>
	[Serializable]
	public class FileReplicationRequest : ReplicationRequest
	{
		private readonly string m_section;
		private readonly string m_filePath;
		private readonly FileRequestAction m_action;
		private readonly FileType m_fileType;
		private readonly FileContentSource m_source;

		/// <summary>
		/// Initializes a new instance of the <see cref="FileReplicationRequest"/> class.
		/// </summary>
		/// <param name="section">The section.</param>
		/// <param name="filePath">The path relative to the section's path.</param>
		/// <param name="action">The action.</param>
		/// <param name="fileType">The type of the path.</param>
		public FileReplicationRequest(string section, string filePath, FileRequestAction action, FileType fileType)
		{
			m_section = section;
			m_filePath = filePath;
			m_action = action;
			m_fileType = fileType;

			if (action == FileRequestAction.Download && fileType == FileType.File)
			{
				m_source = new FileContentSource(section, filePath);
			}
		}

		/// <summary>
		/// Gets the section.
		/// </summary>
		public string Section
		{
			get { return m_section; }
		}

		/// <summary>
		/// Gets the path relative to the section's path.
		/// </summary>
		public string FilePath
		{
			get { return m_filePath; }
		}

		/// <summary>
		/// Gets the action.
		/// </summary>
		public FileRequestAction Action
		{
			get { return m_action; }
		}

		/// <summary>
		/// Gets the type of the path.
		/// </summary>
		public FileType FileType
		{
			get { return m_fileType; }
		}

		/// <summary>
		/// Gets the content of the file for the given (receiving) subscriber. Every call for the same
		/// subscriber gives the same content, read on from where the last portion ended.
		/// </summary>
		/// <param name="subscriber">The receiving subscriber.</param>
		/// <returns>The content, read portion by portion.</returns>
		public ITransferableContent GetDownloadableContent(ISubscriber subscriber)
		{
			return m_source.GetContent(subscriber.ID);
		}

		/// <summary>
		/// Determines whether the specified object is a request for the same path and action.
		/// </summary>
		public override bool Equals(object obj)
		{
			FileReplicationRequest other = obj as FileReplicationRequest;
			return other != null && other.m_section == m_section && other.m_filePath == m_filePath
				&& other.m_action == m_action && other.m_fileType == m_fileType;
		}

		/// <summary>
		/// Serves as a hash function for the request.
		/// </summary>
		public override int GetHashCode()
		{
			return (m_section + "|" + m_filePath).GetHashCode() ^ ((int)m_action << 4) ^ (int)m_fileType;
		}
	}

	/// <summary>
	/// A file or directory of a section that was renamed. The names are relative to the section's
	/// path.
	/// </summary>
	[Serializable]
	public class FileRenameRequest : ReplicationRequest
	{
		private readonly string m_section;
		private readonly string m_oldName;
		private readonly string m_newName;
		private readonly FileType m_fileType;

		/// <summary>
		/// Initializes a new instance of the <see cref="FileRenameRequest"/> class.
		/// </summary>
		/// <param name="section">The section.</param>
		/// <param name="oldName">The old name.</param>
		/// <param name="newName">The new name.</param>
		/// <param name="fileType">The type of the path.</param>
		public FileRenameRequest(string section, string oldName, string newName, FileType fileType)
		{
			m_section = section;
			m_oldName = oldName;
			m_newName = newName;
			m_fileType = fileType;
		}

		/// <summary>
		/// Gets the section.
		/// </summary>
		public string Section
		{
			get { return m_section; }
		}

		/// <summary>
		/// Gets the old name.
		/// </summary>
		public string OldName
		{
			get { return m_oldName; }
		}

		/// <summary>
		/// Gets the new name.
		/// </summary>
		public string NewName
		{
			get { return m_newName; }
		}

		/// <summary>
		/// Gets the type of the path.
		/// </summary>
		public FileType FileType
		{
			get { return m_fileType; }
		}
	}

	/// <summary>
	/// A cache key that was removed.
	/// </summary>
	[Serializable]
	public class CacheReplicationRequest : ReplicationRequest
	{
		private readonly string m_key;

		/// <summary>
		/// Initializes a new instance of the <see cref="CacheReplicationRequest"/> class.
		/// </summary>
		/// <param name="key">The cache key.</param>
		public CacheReplicationRequest(string key)
		{
			m_key = key;
		}

		/// <summary>
		/// Gets the cache key.
		/// </summary>
		public string Key
		{
			get { return m_key; }
		}
	}

	/// <summary>
	/// Thrown by the replication service when the subscriber is subscribed already.
	/// </summary>
	[Serializable]
	public class AlreadySubscribedException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AlreadySubscribedException"/> class.
		/// </summary>
		public AlreadySubscribedException() : base("The subscriber is already subscribed.")
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AlreadySubscribedException"/> class from
		/// serialized data.
		/// </summary>
		protected AlreadySubscribedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
	}
}
