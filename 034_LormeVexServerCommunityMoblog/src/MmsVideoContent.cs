using System.Data.Common;

using LormeVexServer.Common;
using LormeVexServer.Community.Moblog.Data;
using LormeVexServer.Community.DocumentArchive;

namespace LormeVexServer.Community.Moblog
{
	/// <summary>
	/// Represents a video document that has been received by a MMS
	/// </summary>
	public class MmsVideoContent : IMmsContent
	{
		// Variables
		private int m_id;
		private string m_name;
		private int m_documentId;

		private Document m_document;



		/// <summary>
		/// Constructs a new MmsVideoContent
		/// </summary>
		/// <param name="name">Name of content</param>
		/// <param name="videoDocument">The video document</param>
		public MmsVideoContent(string name, Document videoDocument) : this(-1, name, -1)
		{
			// A new content has id -1 and document id -1, so the getter relies on this object
			// until it is stored.
			m_document = videoDocument;
		}


		/// <summary>
		/// Constructs a MmsVideoContent
		/// Used by the provider
		/// </summary>
		protected internal MmsVideoContent(int id, string name, int documentId)
		{
			m_id = id;
			m_name = name;
			m_documentId = documentId;
		}


		/// <summary>
		/// Constructs a new MmsVideoContent.
		/// Used by the provider.
		/// </summary>
		protected internal MmsVideoContent(DbDataReader reader)
		{
			m_id = reader.GetInt32(MoblogFactory.MmsContentColumn.Id);
			m_name = reader.GetString(MoblogFactory.MmsContentColumn.Name);
			int mmsContentType = reader.GetInt32(MoblogFactory.MmsContentColumn.MmsContentType);
			m_documentId = reader.GetInt32(MoblogFactory.MmsVideoContentColumn.VideoDocumentId);
		}


		#region Code






		/// <summary>
		/// Gets the id of media content
		/// </summary>
		public virtual int ID
		{
			get
			{
				return m_id;
			}
		}



		/// <summary>
		/// Gets the name of the content
		/// </summary>
		public virtual string Name
		{
			get
			{
				return m_name;
			}
		}



		/// <summary>
		/// Gets or sets the video document
		/// </summary>
		public virtual Document Video
		{
			get
			{
				// A document set directly wins; otherwise the stored document id is looked up on
				// each read.
				if (m_document != null)
				{
					return m_document;
				}
				else
				{
					return DocumentArchive.DocumentArchiveHandler.GetDocument(m_documentId);
				}
			}
			set
			{
				m_document = value;
			}
		}
		#endregion

	}
}
