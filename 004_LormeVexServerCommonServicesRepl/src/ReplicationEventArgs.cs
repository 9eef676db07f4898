using System;

namespace LormeVexServer.Common.Services.Replication.Shared
{
	/// <summary>
	/// Handlers get only the event args and no sender argument.
	/// </summary>
	public delegate void CacheReplicationEventHandler(CacheReplicationEventArgs args);

	/// <summary>
	/// Handlers get only the event args and no sender argument.
	/// </summary>
	public delegate void FileReplicationEventHandler(FileReplicationEventArgs args);

	/// <summary>
	/// Handlers get only the event args and no sender argument.
	/// </summary>
	public delegate void FileRenameEventHandler(FileRenameEventArgs args);

	/// <summary>
	/// Carries a received cache request.
	/// </summary>
	public class CacheReplicationEventArgs : EventArgs
	{
		private readonly CacheReplicationRequest m_replicationRequest;

		/// <summary>
		/// Initializes a new instance of the <see cref="CacheReplicationEventArgs"/> class.
		/// </summary>
		/// <param name="replicationRequest">The request.</param>
		public CacheReplicationEventArgs(CacheReplicationRequest replicationRequest)
		{
			m_replicationRequest = replicationRequest;
		}

		/// <summary>
		/// Gets the request.
		/// </summary>
		public CacheReplicationRequest ReplicationRequest
		{
			get { return m_replicationRequest; }
		}
	}

	/// <summary>
	/// Carries a received file request.
	/// </summary>
	public class FileReplicationEventArgs : EventArgs
	{
		private readonly FileReplicationRequest m_replicationRequest;

		/// <summary>
		/// Initializes a new instance of the <see cref="FileReplicationEventArgs"/> class.
		/// </summary>
		/// <param name="replicationRequest">The request.</param>
		public FileReplicationEventArgs(FileReplicationRequest replicationRequest)
		{
			m_replicationRequest = replicationRequest;
		}

		/// <summary>
		/// Gets the request.
		/// </summary>
		public FileReplicationRequest ReplicationRequest
		{
			get { return m_replicationRequest; }
		}
	}

	/// <summary>
	/// Carries a received rename request.
	/// </summary>
	public class FileRenameEventArgs : EventArgs
	{
		private readonly FileRenameRequest m_renameRequest;

		/// <summary>
		/// Initializes a new instance of the <see cref="FileRenameEventArgs"/> class.
		/// </summary>
		/// <param name="renameRequest">The request.</param>
		public FileRenameEventArgs(FileRenameRequest renameRequest)
		{
			m_renameRequest = renameRequest;
		}

		/// <summary>
		/// Gets the request.
		/// </summary>
		public FileRenameRequest RenameRequest
		{
			get { return m_renameRequest; }
		}
	}
}
