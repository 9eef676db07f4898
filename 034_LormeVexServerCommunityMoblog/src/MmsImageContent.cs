using System.Data.Common;

using LormeVexServer.Common;
using LormeVexServer.Community.Moblog.Data;
using LormeVexServer.Community.ImageGallery;

namespace LormeVexServer.Community.Moblog
{
	/// <summary>
	/// Represents an image document that has been received by MMS message
	/// </summary>
	public class MmsImageContent : IMmsContent
	{
		// Variables
		private int m_id;
		private string m_name;
		private int m_imageId;

		private Image m_image;



		/// <summary>
		/// Constructs a new MmsImageContent
		/// </summary>
		/// <param name="name">Name of content</param>
		/// <param name="image">Image document</param>
		public MmsImageContent(string name, Image image) : this(-1, name, -1)
		{
			// A new content has id -1 and image id -1, so the getter relies on this object until
			// it is stored.
			m_image = image;
		}


		/// <summary>
		/// Constructs a new MmsImageContent.
		/// Used by the provider.
		/// </summary>
		protected internal MmsImageContent(int id, string name, int imageId)
		{
			m_id = id;
			m_name = name;
			m_imageId = imageId;
		}


		/// <summary>
		/// Constructs a new MmsImageContent.
		/// Used by the provider.
		/// </summary>
		protected internal MmsImageContent(DbDataReader reader)
		{
			m_id = reader.GetInt32(MoblogFactory.MmsContentColumn.Id);
			m_name = reader.GetString(MoblogFactory.MmsContentColumn.Name);
			int mmsContentType = reader.GetInt32(MoblogFactory.MmsContentColumn.MmsContentType);
			m_imageId = reader.GetInt32(MoblogFactory.MmsImageContentColumn.ImageId);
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
		/// Gets the name of media content
		/// </summary>
		public virtual string Name
		{
			get
			{
				return m_name;
			}
		}



		/// <summary>
		/// Gets or sets the image
		/// </summary>
		public virtual Image Image
		{
			get
			{
				// An image set directly wins; otherwise the stored id is looked up each time the
				// property is read.
				if (m_image != null)
				{
					return m_image;
				}
				else
				{
					return ImageGalleryHandler.GetImage(m_imageId);
				}
			}
			set
			{
				m_image = value;
			}
		}
		#endregion
	}
}
