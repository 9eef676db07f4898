using System.Data.Common;

using LormeVexServer.Common;
using LormeVexServer.Community.Moblog.Data;
using LormeVexServer.Community.DocumentArchive;

namespace LormeVexServer.Community.Moblog
{
	/// <summary>
	/// Represents an sound contnet that has been sent in a MMS message
	/// </summary>
	public class MmsSoundContent : IMmsContent
	{
		// Variables
		private int m_id;
		private string m_name;
		private int m_documentId;

		private Document m_document;



		/// <summary>
		/// Constructs a new MmsSoundContent
		/// </summary>
		/// <param name="name">Name of content</param>
		/// <param name="soundDocument">The sound document</param>
		public MmsSoundContent(string name, Document soundDocument) : this (-1, name, -1)
		{
			// A new content has id -1 and document id -1, so the getter relies on this object
			// until it is stored.
			m_document = soundDocument;
		}


		/// <summary>
		/// Constructs a new MmsSoundContent
		/// Used by the provider
		/// </summary>
		protected internal MmsSoundContent(int id, string name, int documentId)
		{
			m_id = id;
			m_name = name;
			m_documentId = documentId;
		}


		/// <summary>
		/// Constructs a new MmsSoundContent.
		/// Used by the provider.
		/// </summary>
		protected internal MmsSoundContent(DbDataReader reader)
		{
			this.m_id = reader.GetInt32(MoblogFactory.MmsContentColumn.Id);
			this.m_name = reader.GetString(MoblogFactory.MmsContentColumn.Name);
			int mmsContentType = reader.GetInt32(MoblogFactory.MmsContentColumn.MmsContentType);
			this.m_documentId = reader.GetInt32(MoblogFactory.MmsSoundContentColumn.SoundDocumentId);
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
		/// Gest or sets the sound
		/// </summary>
		public virtual Document Sound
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
