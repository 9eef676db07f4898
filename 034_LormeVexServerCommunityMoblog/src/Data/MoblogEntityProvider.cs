using System;
using System.Data.Common;

using LormeVexServer.Common;

namespace LormeVexServer.Community.Moblog.Data
{
	/// <summary>
	/// Entity provider of all entities in the moblog module.
	/// Instantiates objects for the module.
	/// </summary>
	public class MoblogEntityProvider : LormeVexServer.Common.Data.IEntityProvider
	{
		private static readonly MoblogEntityProvider m_moblogEntityProvider;

		static MoblogEntityProvider()
		{
			m_moblogEntityProvider = new MoblogEntityProvider();
		}

		/// <summary>
		/// Returns the Singleton provider
		/// </summary>
		/// <returns>The provider</returns>
		public static LormeVexServer.Common.Data.IEntityProvider GetProviderInstance()
		{
			return m_moblogEntityProvider;
		}


		#region Implementation of IEntityProvider

		/// <summary>
		/// Gets an instance of a type from a reader
		/// </summary>
		/// <param name="type">Type</param>
		/// <param name="reader">Reader</param>
		/// <returns>The instance of the type specified by <paramref name="type"/>.</returns>
		public object GetEntityInstance(Type type, DbDataReader reader)
		{
			// Filters and messages always map to their MMS classes, since MMS is the only type
			// handled.
			if (type == typeof(IMessageDestinationFilter) || type == typeof(MmsDestinationFilter))
			{
				return new MmsDestinationFilter(reader);
			}
			else if (type == typeof(IMessage) || type == typeof(Mms))
			{
				return new Mms(reader);
			}
			else if (type == typeof(MmsImageContent))
			{
				return new MmsImageContent(reader);
			}
			else if (type == typeof(MmsSoundContent))
			{
				return new MmsSoundContent(reader);
			}
			else if (type == typeof(MmsTextContent))
			{
				return new MmsTextContent(reader);
			}
			else if (type == typeof(MmsVideoContent))
			{
				return new MmsVideoContent(reader);
			}
			else if (type == typeof(IMmsContent))
			{
				// For the interface type, the content type column decides which concrete class
				// reads the row.
				MmsContentType mmsContentType = (MmsContentType)reader.GetInt32(MoblogFactory.MmsContentColumn.MmsContentType);

				return ConstructMmsContent(reader, mmsContentType);
			}
			else if (type == typeof(MessageRecipient))
			{
				return new MessageRecipient(reader);
			}
			else
			{
				throw new NotSupportedException(string.Format("The type '{0}' is not supported by this provider.", type.ToString()));
			}
		}

		#endregion

		#region Implementation of IEntityProvider

		/// <summary>
		/// Gets an instance of an entity that is stored in the database.
		/// </summary>
		/// <param name="type">The type of entity to get.</param>
		/// <param name="id">The id of the wanted entity.</param>
		/// <returns>The instance of type specified by <paramref name="type"/>.</returns>
		/// <exception cref="NotSupportedException">If the type specified by <paramref name="type"/> is not supported.</exception>
		public object GetEntityInstance(Type type, int id)
		{
			// Lookups by id go through the handler, so they are served from the cache when
			// present.
			if (type == typeof(IMessageDestinationFilter) || type == typeof(MmsDestinationFilter))
			{
				return MoblogHandler.GetDestinationFilter(id);
			}
			else if (type == typeof(IMessage) || type == typeof(Mms))
			{
				return MoblogHandler.GetMessage(id);
			}
			else
			{
				throw new NotSupportedException(string.Format("The type '{0}' is not supported by this provider.", type.ToString()));
			}
		}
		#endregion





		/// <summary>
		/// Constructs a MMS content from a data reader
		/// </summary>
		/// <param name="reader">Data reader</param>
		/// <param name="mmsContentType">Mms content type</param>
		/// <returns>Returns an IMmsContent</returns>
		protected internal IMmsContent ConstructMmsContent(DbDataReader reader, MmsContentType mmsContentType)
		{
			if (mmsContentType == MmsContentType.Image)
			{
				return new MmsImageContent(reader);
			}
			else if (mmsContentType == MmsContentType.Sound)
			{
				return new MmsSoundContent(reader);
			}
			else if (mmsContentType == MmsContentType.Video)
			{
				return new MmsVideoContent(reader);
			}
			else if (mmsContentType == MmsContentType.Text)
			{
				return new MmsTextContent(reader);
			}
			
			// Any content type value other than the four handled ones ends here.
			throw new NotSupportedException("Not supported MmsContentType");
		}
	}
}
