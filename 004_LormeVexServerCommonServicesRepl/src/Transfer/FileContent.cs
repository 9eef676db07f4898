using System;
using System.Collections;
using System.IO;

namespace LormeVexServer.Common.Services.Replication.Shared.Transfer
{
	/// <summary>
	/// The file a download request was made for, on the server that made it. It stays on that server
	/// and is reached by the receivers through Remoting; each receiver reads its own content.
	/// </summary>
	public class FileContentSource : MarshalByRefObject
	{
		private readonly string m_section;
		private readonly string m_filePath;
		private readonly Hashtable m_contents = Hashtable.Synchronized(new Hashtable());

		/// <summary>
		/// Initializes a new instance of the <see cref="FileContentSource"/> class.
		/// </summary>
		/// <param name="section">The section.</param>
		/// <param name="filePath">The path relative to the section's path.</param>
		public FileContentSource(string section, string filePath)
		{
			m_section = section;
			m_filePath = filePath;
		}

		/// <summary>
		/// Gets the content read by the given subscriber, begun on its first call.
		/// </summary>
		/// <param name="subscriberId">The ID of the receiving subscriber.</param>
		public ITransferableContent GetContent(Guid subscriberId)
		{
			lock (m_contents.SyncRoot)
			{
				FileContent content = (FileContent)m_contents[subscriberId];

				if (content == null)
				{
					content = new FileContent(Path.Combine(SectionSettings.GetSectionPath(m_section), m_filePath), this, subscriberId);
					m_contents[subscriberId] = content;
				}

				return content;
			}
		}

		internal void Remove(Guid subscriberId)
		{
			m_contents.Remove(subscriberId);
		}
	}

	/// <summary>
	/// A file read portion by portion; an empty portion marks its end.
	/// </summary>
	public class FileContent : MarshalByRefObject, ITransferableContent
	{
		private readonly string m_path;
		private readonly FileContentSource m_source;
		private readonly Guid m_subscriberId;
		private FileStream m_stream;

		internal FileContent(string path, FileContentSource source, Guid subscriberId)
		{
			m_path = path;
			m_source = source;
			m_subscriberId = subscriberId;
		}

		/// <summary>
		/// Gets the next portion.
		/// </summary>
		/// <param name="portionSize">Size of the portion.</param>
		/// <returns>Up to portionSize bytes; none at the end of the file.</returns>
		public byte[] GetNextPortion(int portionSize)
		{
			if (m_stream == null)
			{
				m_stream = new FileStream(m_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
			}

			byte[] buffer = new byte[portionSize];
			int read = m_stream.Read(buffer, 0, portionSize);

			if (read == 0)
			{
				m_stream.Close();
				m_source.Remove(m_subscriberId);
			}

			byte[] portion = new byte[read];
			Array.Copy(buffer, portion, read);
			return portion;
		}
	}
}
