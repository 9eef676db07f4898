using System;
using System.Data.Common;

using LormeVexServer.Common;
using LormeVexServer.Common.Attributes;
using LormeVexServer.Common.Cache;
using LormeVexServer.Common.Categories;
using LormeVexServer.Common.Comments;
using LormeVexServer.Common.Logging;
using LormeVexServer.Common.Reporting;
using LormeVexServer.Common.Rating;
using LormeVexServer.Common.Tags;
using LormeVexServer.Common.Visits;
using LormeVexServer.Community.Moblog.Data;

namespace LormeVexServer.Community.Moblog
{
	/// <summary>
	/// Represents an MMS (multimedia message service).
	/// 
	/// Message sent from a MS (mobile station) with ability to send text, image and media contents.
	/// </summary>
	public class Mms
		: FrameworkEntityBase
		, IMessage
		, IAttributeExtendableEntity
		, ITaggableEntity
		, ICategorizableEntity
		, IRatableEntity
		, IReportableEntity
		, ILoggableEntity
		, IVisitableEntity
		, ICommentableEntity
	{
		// Variables
		private string m_shortCode;
		private string m_mediaCode;
		private string m_presentation;
		private MessageRecipientCollection m_recipients;
		private MmsContentCollection m_content;
		private MessageRecipient m_sender;
		private string[] m_cacheKey;



		// Constructors
		/// <summary>
		/// Constructs an Mms
		/// </summary>
		/// <param name="shortCode">Short code</param>
		/// <param name="mediaCode">Media code</param>
		/// <param name="presentation">Presentation</param>
		/// <param name="sender">Sender</param>
		/// <param name="content">Mms content</param>
		public Mms(string shortCode, string mediaCode, string presentation, MessageRecipient sender, MmsContentCollection content) : this(-1, shortCode, mediaCode, presentation, sender, new MessageRecipientCollection(), content)
		{
		}

		/// <summary>
		/// Constructs a new Mms object.
		/// Used by the provider to construct objects, if you want to create an <see cref="Mms"/> object, please create an <see cref="MmsContentCollection"/> and call the <see cref="Mms.Mms(string, string, string, MessageRecipient, MmsContentCollection)"/> constructor.
		/// </summary>
		/// <param name="id">Mms id</param>
		/// <param name="shortCode">Short code</param>
		/// <param name="mediaCode">Media code</param>
		/// <param name="presentation">Presentation</param>
		/// <param name="sender">Sender</param>
		/// <param name="recipients">Recipients</param>
		/// <param name="content">Mms content</param>
		protected internal Mms(int id, string shortCode, string mediaCode, string presentation, MessageRecipient sender, MessageRecipientCollection recipients, MmsContentCollection content) : base(id)
		{
			// The sender is the only argument checked here; recipients and content may be null and
			// are stored as given.
			if (sender == null)
				throw new ArgumentNullException("sender", "The sender of an MMS can not be null");

			m_shortCode = shortCode;
			m_mediaCode = mediaCode;
			m_presentation = presentation;
			m_recipients = recipients;
			m_content = content;
			m_sender = sender;
			// The key is built once from the id passed in, so an object created with id -1 keeps a
			// key ending in "-1" even after it is stored.
			m_cacheKey = ConstructCacheKey(id);
		}

		/// <summary>
		/// Construct an Mms object
		/// </summary>
		/// <param name="reader">Data reader</param>
		protected internal Mms(DbDataReader reader) : base(reader.GetInt32(MoblogFactory.MessageColumn.Id))
		{
			// The id will not change here
			int id = reader.GetInt32(MoblogFactory.MessageColumn.Id);
			// Short code, media code and sender columns are read without a DBNull check, so a null
			// in any of them makes GetString throw.
			m_shortCode = reader.GetString(MoblogFactory.MessageColumn.ShortCode);
			m_mediaCode = reader.GetString(MoblogFactory.MessageColumn.MediaCode);
			string senderName = reader.GetString(MoblogFactory.MessageColumn.SenderName);
			string senderMsIsdn = reader.GetString(MoblogFactory.MessageColumn.SenderMsIsdn);
			int pageId = reader.GetInt32(MoblogFactory.MessageColumn.PageId);

			m_sender = new MessageRecipient(senderMsIsdn, senderName);
			// Recipients and content are loaded by separate factory calls while this reader is
			// still open on the message row.
			m_recipients = MoblogFactory.GetMessageRecipients(id);
			m_content = MoblogFactory.GetMmsContent(id);

			// Presentation is the only nullable column read here; when it is null the field stays
			// null.
			if (!reader.IsDBNull(MoblogFactory.MessageColumn.Presentation))
			{
				m_presentation = reader.GetString(MoblogFactory.MessageColumn.Presentation);
			}
			m_cacheKey = ConstructCacheKey(id);
		}






		#region Code

		/// <summary>
		/// Gets the short code of message
		/// </summary>
		public virtual string ShortCode
		{
			get
			{
				return m_shortCode;
			}
		}

		/// <summary>
		/// Gets the media code for this message
		/// </summary>
		public virtual string MediaCode
		{
			get
			{
				return m_mediaCode;
			}
		}

		/// <summary>
		/// Gets the presentation section of message
		/// </summary>
		public virtual string Presentation
		{
			get
			{
				return m_presentation;
			}
		}

		/// <summary>
		/// Gets the recipients of the message
		/// </summary>
		public virtual MessageRecipientCollection Recipients
		{
			get
			{
				return m_recipients;
			}
		}

		/// <summary>
		/// Gets the sender of the message
		/// </summary>
		public virtual MessageRecipient Sender
		{
			get
			{
				return m_sender;
			}
		}

		/// <summary>
		/// Gets the content of message
		/// </summary>
		public virtual MmsContentCollection Content
		{
			get
			{
				return m_content;
			}
		}

		/// <summary>
		/// Gets the unique cache key of this object
		/// </summary>
		public override string[] CacheKey
		{
			get
			{
				return m_cacheKey;
			}
		}

		/// <summary>
		/// Creates a unique cache key from message id
		/// </summary>
		/// <param name="id">Message id</param>
		/// <returns>Cache key</returns>
		internal static string[] ConstructCacheKey(int id)
		{
			// The key has three parts: module unique name, "Mms" and the id, for example {
			// "moblog", "Mms", "42" }.
			return new string[] { MoblogModule.Instance.UniqueName, MoblogHandler.MMS_CACHE_KEY, id.ToString() };
		}
		#endregion
	}





	/// <summary>
	/// Represents a collection of Mms content objects
	/// </summary>
	[Serializable]
	public class MmsContentCollection : System.Collections.CollectionBase, System.Collections.IEnumerable
	{


		/// <summary>
		/// Constructs a new MmsContentCollection instance
		/// </summary>
		public MmsContentCollection()
		{
		}


		/// <summary>
		/// Adds a content to the collection
		/// </summary>
		/// <param name="content">Mms content</param>
		public void Add(IMmsContent content)
		{
			List.Add(content);
		}


		/// <summary>
		/// Removes a content from the colleciton
		/// </summary>
		/// <param name="content">Mms content</param>
		public void Remove(IMmsContent content)
		{
			List.Remove(content);
		}


		/// <summary>
		/// Gets/Sets a content for the specific index
		/// </summary>
		public IMmsContent this[int index]
		{
			get
			{
				return (IMmsContent)List[index];
			}
			set
			{
				List[index] = value;
			}
		}


		/// <summary>
		/// Returns an <see cref="MmsContentEnumerator"/>for this <see cref="MmsContentCollection"/>.
		/// </summary>
		/// <returns>An <see cref="MmsContentEnumerator"/> for this <see cref="MmsContentCollection"/>.</returns>
		public new MmsContentEnumerator GetEnumerator()
		{
			return new MmsContentEnumerator(this);
		}


		/// <summary>
		/// Sorts the collection
		/// </summary>
		/// <param name="comparer">Comparer</param>
		public void Sort(System.Collections.IComparer comparer)
		{
			// ArrayList.Adapter wraps the inner list without copying it, so sorting the adapter
			// reorders this collection in place.
			System.Collections.ArrayList arrayList = System.Collections.ArrayList.Adapter(this.List);
			arrayList.Sort(0, arrayList.Count, comparer);
		}


		#region IEnumerable Members
		/// <summary>
		/// Returns an <see cref="MmsContentEnumerator"/> that can be used to iterate through the 
		/// collection.
		/// </summary>
		/// <returns>An <see cref="MmsContentEnumerator"/> for this 
		/// <see cref="MmsContentCollection"/>.</returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		#endregion


	}





	/// <summary>
	/// Enumerator for Mms content
	/// </summary>
	[Serializable]
	public class MmsContentEnumerator : System.Collections.IEnumerator
	{
		private MmsContentCollection m_collection;
		private int m_index = -1;


		/// <summary>
		/// Constructs a new MmsContentEnumerator
		/// </summary>
		/// <param name="collection">Mms content collection</param>
		public MmsContentEnumerator(MmsContentCollection collection)
		{
			m_collection = collection;
		}







		/// <summary>
		/// Resets index
		/// </summary>
		public void Reset()
		{
			m_index = -1;
		}


		/// <summary>
		/// Move to the next
		/// </summary>
		/// <returns>Returns if there is more</returns>
		public bool MoveNext()
		{
			// The index starts at -1, so the first MoveNext moves to 0; on an empty collection it
			// returns false straight away.
			m_index++;
			return m_index < m_collection.Count;
		}


		/// <summary>
		/// Gets the current Mms content
		/// </summary>
		public IMmsContent Current
		{
			get
			{
				// Current is only valid after MoveNext has returned true; before that, or past the
				// end, the indexer gets an out-of-range index.
				return m_collection[m_index];
			}
		}


		#region IEnumerator Members

		object System.Collections.IEnumerator.Current
		{
			get
			{
				return this.Current;
			}
		}
		#endregion
	}
}
