using System.Data.Common;

using LormeVexServer.Common;
using LormeVexServer.Community.Moblog.Data;

namespace LormeVexServer.Community.Moblog
{
	/// <summary>
	/// Represents a text content in a received MMS message
	/// </summary>
	public class MmsTextContent : IMmsContent
	{
		// Variables
		private int m_id;
		private string m_name;
		private string m_text;


		/// <summary>
		/// Represents a Mms text content object
		/// </summary>
		/// <param name="name">Name of the content</param>
		/// <param name="text">Text content</param>
		public MmsTextContent(string name, string text)
		{
			// The id is left at 0 here rather than -1 as in the other content types.
			m_name = name;
			m_text = text;
		}


		/// <summary>
		/// Constructs a new MmsTextContent.
		/// Used by the provider.
		/// </summary>
		protected internal MmsTextContent(int id, string name, string text)
		{
			m_id = id;
			m_name = name;
			m_text = text;
		}


		/// <summary>
		/// Constructs a new MmsTextContent.
		/// Used by the provider.
		/// </summary>
		protected internal MmsTextContent(DbDataReader reader)
		{
			m_id = reader.GetInt32(MoblogFactory.MmsContentColumn.Id);
			m_name = reader.GetString(MoblogFactory.MmsContentColumn.Name);
			int mmsContentType = reader.GetInt32(MoblogFactory.MmsContentColumn.MmsContentType);
			// The text column is read without a DBNull check, so a null text makes GetString
			// throw.
			m_text = reader.GetString(MoblogFactory.MmsTextContentColumn.Text);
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
		/// Gets/sets the text content of the media content
		/// </summary>
		public virtual string Text
		{
			get
			{
				return m_text;
			}
			set
			{
				m_text = value;
			}
		}

		/// <summary>
		/// Gets the name of media content
		/// </summary>
		public virtual string Name
		{
			get
			{
				return m_name;
			}
		}
		#endregion
	}
}
