using System;
using System.Data.Common;

using LormeVexServer.Common;
using LormeVexServer.Common.Cache;
using LormeVexServer.Common.Data;
using LormeVexServer.Community.Moblog.Data;
using LormeVexServer.Community.ImageGallery;
using LormeVexServer.Community.DocumentArchive;

namespace LormeVexServer.Community.Moblog
{
	/// <summary>
	/// Capture MMS messages
	/// </summary>
	public class MmsDestinationFilter
		: IMessageDestinationFilter
	{
		// Variables
		private int m_id;
		private string m_shortCode;
		private string m_mediaCode;
		private int m_siteId;
		private MmsContentDestination m_imageDestination;
		private int m_imageGalleryId;
		private MmsContentDestination m_soundDestination;
		private int m_soundDocumentArchiveId;
		private MmsContentDestination m_videoDestination;
		private int m_videoDocumentArchiveId;

		private string[] m_cacheKey;

		/// <summary>
		/// Constructs a new MmsDestinationFilter
		/// </summary>
		/// <param name="shortCode">Short code</param>
		/// <param name="mediaCode">Media code</param>
		/// <param name="imageDestination">What image destination to use</param>
		/// <param name="soundDestination">What sound destination to use</param>
		/// <param name="videoDestination">What video destination to use</param>
		public MmsDestinationFilter(string shortCode, string mediaCode, MmsContentDestination imageDestination, MmsContentDestination soundDestination, MmsContentDestination videoDestination)
			: this(shortCode, mediaCode, null, imageDestination, soundDestination, videoDestination)
		{
		}


		/// <summary>
		/// Constructs a new MmsDestinationFilter
		/// </summary>
		/// <param name="shortCode">Short code</param>
		/// <param name="mediaCode">Media code</param>
		/// <param name="site">Site</param>
		/// <param name="imageDestination">What image destination to use</param>
		/// <param name="soundDestination">What sound destination to use</param>
		/// <param name="videoDestination">What video destination to use</param>
		public MmsDestinationFilter(string shortCode, string mediaCode, ISite site, MmsContentDestination imageDestination, MmsContentDestination soundDestination, MmsContentDestination videoDestination)
			: this(shortCode, mediaCode, site, imageDestination, null, soundDestination, null, videoDestination, null)
		{
		}



		/// <summary>
		/// Constructs a new MmsDestinationFilter
		/// </summary>
		/// <param name="shortCode">Short code</param>
		/// <param name="mediaCode">Media code</param>
		/// <param name="site">Site</param>
		/// <param name="imageDestination">What image destination to use</param>
		/// <param name="imageGallery">What image gallery to use</param>
		/// <param name="soundDestination">What sound destination to use</param>
		/// <param name="soundDocumentArchive">What sound document archive to use</param>
		/// <param name="videoDestination">What video destination to use</param>
		/// <param name="videoDocumentArchive">What video document archive to use</param>
		public MmsDestinationFilter(string shortCode, string mediaCode, ISite site, MmsContentDestination imageDestination, ImageGallery.ImageGallery imageGallery, MmsContentDestination soundDestination, DocumentArchive.DocumentArchive soundDocumentArchive, MmsContentDestination videoDestination, DocumentArchive.DocumentArchive videoDocumentArchive) :
			this(-1, shortCode, mediaCode, (site != null ? site.ID : -1), imageDestination, (imageGallery != null ? imageGallery.ID : -1), soundDestination, (soundDocumentArchive != null ? soundDocumentArchive.ID : -1), videoDestination, (videoDocumentArchive != null ? videoDocumentArchive.ID : -1))
		{
		}


		/// <summary>
		/// Filters start read-only; only the id-based constructor clears the flag for an id that is
		/// not valid, and Clone clears it for copies.
		/// </summary>
		private bool m_readOnly = true;


		/// <summary>
		/// Constructs a MmsDestinationFilter instance used by the provider.
		/// For creating a new filter please using the <see cref="MmsDestinationFilter.MmsDestinationFilter(string, string, MmsContentDestination, MmsContentDestination, MmsContentDestination)"/> constructor.
		/// </summary>
		protected internal MmsDestinationFilter(int id, string shortCode, string mediaCode, int siteId, MmsContentDestination imageDestination, int imageGalleryId, MmsContentDestination soundDestination, int soundDocumentArchiveId, MmsContentDestination videoDestination, int videoDocumentArchiveId)
		{
			m_id = id;
			m_shortCode = shortCode;
			m_mediaCode = mediaCode;
			m_siteId = siteId;
			m_imageDestination = imageDestination;
			m_imageGalleryId = imageGalleryId;
			m_soundDestination = soundDestination;
			m_soundDocumentArchiveId = soundDocumentArchiveId;
			m_videoDestination = videoDestination;
			m_videoDocumentArchiveId = videoDocumentArchiveId;

			// A new filter (id -1) is editable, while one built with a stored id stays read-only
			// until cloned.
			if (!EntityValidator.IsValidId(id))
			{
				m_readOnly = false;
			}

			// The key is fixed at construction, so it does not change if the filter is later given
			// a stored id.
			m_cacheKey = ConstructCacheKey(id);
		}



		/// <summary>
		/// Constructs a MmsDestinationFilter instance used by the provider.
		/// For creating a new filter please using the <see cref="MmsDestinationFilter.MmsDestinationFilter(string, string, MmsContentDestination, MmsContentDestination, MmsContentDestination)"/> constructor.
		/// </summary>
		protected internal MmsDestinationFilter(DbDataReader reader)
		{
			m_id = reader.GetInt32(MoblogFactory.MessageDestinationFilterColumn.Id);
			m_shortCode = reader.GetString(MoblogFactory.MessageDestinationFilterColumn.ShortCode);
			m_mediaCode = reader.GetString(MoblogFactory.MessageDestinationFilterColumn.MediaCode);

			// A missing site id is stored as -1, which is the same value the setters use for "no
			// site".
			if (!reader.IsDBNull(MoblogFactory.MessageDestinationFilterColumn.SiteId))
				m_siteId = reader.GetInt32(MoblogFactory.MessageDestinationFilterColumn.SiteId);
			else
				m_siteId = -1;

			// Only rows with columns past SiteId are taken as MMS filters; any shorter row is
			// rejected below.
			if (reader.FieldCount > MoblogFactory.MessageDestinationFilterColumn.SiteId + 1)
			{
				// MmsDestinationFilter, we have a few more fields
				m_imageDestination = (MmsContentDestination)reader.GetInt16(MoblogFactory.MmsDestinationFilterColumn.ImageDestinationType);
				// Missing gallery and archive ids each fall back to -1, matching the null handling
				// in the property setters.
				if (!reader.IsDBNull(MoblogFactory.MmsDestinationFilterColumn.ImageGalleryId))
					m_imageGalleryId = reader.GetInt32(MoblogFactory.MmsDestinationFilterColumn.ImageGalleryId);
				else
					m_imageGalleryId = -1;
				
				m_soundDestination = (MmsContentDestination)reader.GetInt16(MoblogFactory.MmsDestinationFilterColumn.SoundDestinationType);
				if (!reader.IsDBNull(MoblogFactory.MmsDestinationFilterColumn.SoundDocumentArchiveId))
					m_soundDocumentArchiveId = reader.GetInt32(MoblogFactory.MmsDestinationFilterColumn.SoundDocumentArchiveId);
				else
					m_soundDocumentArchiveId = -1;

				m_videoDestination = (MmsContentDestination)reader.GetInt16(MoblogFactory.MmsDestinationFilterColumn.VideoDestinationType);
				if (!reader.IsDBNull(MoblogFactory.MmsDestinationFilterColumn.VideoDocumentArchiveId))
					m_videoDocumentArchiveId = reader.GetInt32(MoblogFactory.MmsDestinationFilterColumn.VideoDocumentArchiveId);
				else
					m_videoDocumentArchiveId = -1;

				m_cacheKey = ConstructCacheKey(m_id);

			}

			else
			{
				// Not supported
				throw new NotSupportedException("Only MMS filter type is supported");
			}
		}








		#region Code

		/// <summary>
		/// Gets the filter id
		/// </summary>
		public virtual int ID
		{
			get
			{
				return m_id;
			}
		}

		/// <summary>
		/// Gets/sets the filter short code
		/// </summary>
		public virtual string ShortCode
		{
			get
			{
				return m_shortCode;
			}
			set
			{
				m_shortCode = value;
			}
		}

		/// <summary>
		/// Gets/sets the filter media code
		/// </summary>
		public virtual string MediaCode
		{
			get
			{
				return m_mediaCode;
			}
			set
			{
				m_mediaCode = value;
			}
		}

		/// <summary>
		/// Gets/sets the image destination type
		/// </summary>
		public virtual MmsContentDestination ImageDestination
		{
			get
			{
				return m_imageDestination;
			}
			set
			{
				m_imageDestination = value;
			}
		}



		/// <summary>
		/// Gets/sets the image gallery
		/// </summary>
		public virtual ImageGallery.ImageGallery ImageGallery
		{
			get
			{
				// Each read makes a new handler lookup from the stored id; only the id is held,
				// never the gallery object.
				return ImageGalleryHandler.GetImageGallery(m_imageGalleryId);
			}
			set
			{
				m_imageGalleryId = (value != null ? value.ID : -1);
			}
		}


		/// <summary>
		/// Gets/sets the sound destination type
		/// </summary>
		public virtual MmsContentDestination SoundDestination
		{
			get
			{
				return m_soundDestination;
			}
			set
			{
				m_soundDestination = value;
			}
		}



		/// <summary>
		/// Gets/sets the sound document arhive
		/// </summary>
		public virtual DocumentArchive.DocumentArchive SoundDocumentArchive
		{
			get
			{
				return DocumentArchive.DocumentArchiveHandler.GetDocumentArchive(m_soundDocumentArchiveId);
			}
			set
			{
				m_soundDocumentArchiveId = (value != null ? value.ID : -1);
			}
		}


		/// <summary>
		/// Gets/sets the video destination type
		/// </summary>
		public virtual MmsContentDestination VideoDestination
		{
			get
			{
				return m_videoDestination;
			}
			set
			{
				m_videoDestination = value;
			}
		}


		/// <summary>
		/// Gets/sets the video document archive
		/// </summary>
		public virtual DocumentArchive.DocumentArchive VideoDocumentArchive
		{
			get
			{
				return DocumentArchive.DocumentArchiveHandler.GetDocumentArchive(m_videoDocumentArchiveId);
			}
			set
			{
				m_videoDocumentArchiveId = (value != null ? value.ID : -1);
			}
		}


		/// <summary>
		/// Matches the filter to a message
		/// </summary>
		/// <param name="message">Message</param>
		/// <returns>Returns true if the filter matched the message</returns>
		public virtual bool Match(IMessage message)
		{
			// An empty short code or media code on the filter acts as a wildcard, so a filter with
			// both empty matches every message.
			bool returnValue = true;
			bool mediaCodeExecuted = true;

			if (!string.IsNullOrEmpty(ShortCode))
			{
				// The comparison ignores case, so "ABC" and "abc" match.
				returnValue = (string.Compare(message.ShortCode, this.ShortCode, true) == 0);
			}

			if (!string.IsNullOrEmpty(MediaCode))
			{
				mediaCodeExecuted = (string.Compare(message.MediaCode, this.MediaCode, true) == 0);
			}

			return (returnValue && mediaCodeExecuted);
		}


		/// <summary>
		/// Gets/sets the site
		/// </summary>
		public virtual ISite Site
		{
			get
			{
				return SiteHandler.GetSite(m_siteId);
			}
			set
			{
				m_siteId = (value != null ? value.ID : -1);
			}
		}


		/// <summary>
		/// Gets the cache key
		/// </summary>
		public string[] CacheKey
		{
			get
			{
				return m_cacheKey;
			}
		}


		/// <summary>
		/// Constructs a cache key for the specific id
		/// </summary>
		/// <param name="id">Id</param>
		/// <returns>Returns the cache key</returns>
		internal static string[] ConstructCacheKey(int id)
		{
			// The key has three parts, for example { "moblog", "DestinationFilter", "7" };
			// GetDestinationFilter builds the same key to find cached filters.
			return new string[] { MoblogModule.Instance.UniqueName, MoblogHandler.DESTINATION_FILTER_CACHE_KEY, id.ToString() };
		}
		#endregion






        #region Implementation of ICloneable

        /// <summary>
        /// Gets if this object is read only and cannot be changed
        /// </summary>
        public bool ReadOnly
        {
            get { return m_readOnly; }
        }


        /// <summary>
        /// Create a clone of this object.
        /// All children are also cloned.
        /// Make sure to se it to not be readonly
        /// </summary>
        public object Clone()
        {
            // MemberwiseClone copies every field, including the cache key and id, so the clone
            // shares identity with the cached original.
            MmsDestinationFilter entity = (MmsDestinationFilter) MemberwiseClone();
            // Clearing the flag lets the clone pass ValidateIsNotReadOnly in
            // UpdateDestinationFilter.
            entity.m_readOnly = false;

            entity.CloneReferenceMembers();

            return entity;
        }


        /// <summary>
        /// Clones the reference members of the clone, such as strings and lists
        /// All reference members should be cloned here
        /// </summary>
        protected virtual void CloneReferenceMembers()
        {
        }

        #endregion
	}
}
