using System;

using LormeVexServer.Common;
using LormeVexServer.Common.Cache;
using LormeVexServer.Community.Moblog.Data;

namespace LormeVexServer.Community.Moblog
{
	/// <summary>
	/// Contains methods and events for handling Moblogs
	/// </summary>
	public class MoblogHandler
	{
		internal const string DESTINATION_FILTER_CACHE_KEY = "DestinationFilter";
		internal const string DESTINATION_FILTERS_CACHE_KEY = "DestinationFilters";
		internal const string MESSAGE_CACHE_KEY = "Message";
		internal const string MESSAGE_RECIPIENTS_CACHE_KEY = "MessageRecipients";
		internal const string MMS_CACHE_KEY = "Mms";


		#region Destination filter
		/// <summary>
		/// Matches a message to a filter
		/// </summary>
		/// <param name="message">Message to match</param>
		/// <returns>First matching filter</returns>
		public static IMessageDestinationFilter MatchFilter(IMessage message)
		{
			EntityValidator.ValidateIsNotNull(message, "message");

			if (message is Mms)
			{
				// The first filter in the list that matches wins, so list order decides between
				// overlapping filters.
				foreach (MmsDestinationFilter filter in GetDestinationFilters(typeof(MmsDestinationFilter)))
				{
					if (filter.Match(message))
					{
						return filter;
					}
				}

				// Not found any matching filters
				return null;
			}

			// Not supported
			throw new NotSupportedException("Only MMS message type is supported");
		}








		internal delegate DestinationFilterCollection GetDestinationFilterListDelegate(Type filterType);

		private static readonly GetDestinationFilterListDelegate m_getDestinationFiltersDelegate = new GetDestinationFilterListDelegate(MoblogFactory.GetDestinationFilters);

		/// <summary>
		/// Gets the destination filters 
		/// </summary>
		/// <param name="filterType">Filter type</param>
		/// <returns>Returns the filters</returns>
		public static DestinationFilterCollection GetDestinationFilters(Type filterType)
		{
			MoblogValidator.ValidateFilterType(filterType);

			// The list is cached under { "moblog", "DestinationFilters", type name };
			// RemoveCacheDestinationFilter clears this same key.
			return (DestinationFilterCollection)CacheHandler.GetCachedObject(m_getDestinationFiltersDelegate, new object[] { filterType }, new string[] { MoblogModule.Instance.UniqueName, DESTINATION_FILTERS_CACHE_KEY, filterType.ToString() });
		}



		internal delegate IMessageDestinationFilter GetDestinationFilterDelegate(int id);

		private static readonly GetDestinationFilterDelegate m_getDestinationFilterDelegate = new GetDestinationFilterDelegate(MoblogFactory.GetDestinationFilter);

		/// <summary>
		/// Gets a destination filter
		/// </summary>
		/// <param name="id">Id</param>
		/// <returns>Returns the filter</returns>
		public static IMessageDestinationFilter GetDestinationFilter(int id)
		{
			// An id that is not valid returns null without touching the cache or the database.
			if (!EntityValidator.IsValidId(id))
				return null;

			return (IMessageDestinationFilter)CacheHandler.GetCachedObject(m_getDestinationFilterDelegate, new object[] { id }, LormeVexServer.Community.Moblog.MmsDestinationFilter.ConstructCacheKey(id));
		}


		private static void RemoveCacheDestinationFilter(IMessageDestinationFilter filter, bool add)
		{
			// A newly added filter has no cached entry of its own, so only the list is cleared in
			// that case.
			if (!add)
				CacheHandler.RemoveCachedObject(filter);

			// The list key uses the runtime type of the filter, which matches the list key only
			// when the filter is exactly MmsDestinationFilter.
			CacheHandler.RemoveCachedObject(new string[] { MoblogModule.Instance.UniqueName, DESTINATION_FILTERS_CACHE_KEY, filter.GetType().ToString() });
		}

		/// <summary>
		/// Adds a destination filter
		/// </summary>
		/// <param name="filter">Filter</param>
		/// <returns>Return the added filter with updated id</returns>
		public static IMessageDestinationFilter AddDestinationFilter(IMessageDestinationFilter filter)
		{
			// Validate arguments
			MoblogValidator.ValidateAdd(filter, "filter");

			// Add filter
			IMessageDestinationFilter addded = MoblogFactory.AddDestinationFilter(filter);

			// Remove from cache
			RemoveCacheDestinationFilter(filter, true);

			return addded;
		}


		/// <summary>
		/// Updates a destination filter
		/// </summary>
		/// <param name="filter">Filter</param>
		public static void UpdateDestinationFilter(IMessageDestinationFilter filter)
		{
			// Validate arguments
			MoblogValidator.ValidateUpdate(filter, "filter");

			// Update filter
			MoblogFactory.UpdateDestinationFilter(filter);

			// Remove from cache
			RemoveCacheDestinationFilter(filter, false);
		}


		/// <summary>
		/// Removes a destination filter
		/// </summary>
		/// <param name="filter">Filter</param>
		public static void RemoveDestinationFilter(IMessageDestinationFilter filter)
		{
			// Validate arguments
			MoblogValidator.ValidateRemove(filter, "filter");

			// Remove filter
			MoblogFactory.RemoveDestinationFilter(filter);

			// Remove from cache
			RemoveCacheDestinationFilter(filter, false);
		}
		#endregion




		#region Messages




		/// <summary>
		/// Sends a new message to all <see cref="ContentProviderBase"/>
		/// </summary>
		/// <param name="message">Message</param>
		public static void Send(IMessage message)
		{
			if (message == null)
				throw new ArgumentNullException("message");

			// Every configured provider receives every message, in the order they were loaded.
			foreach (ContentProviderBase provider in MoblogModule.Instance.ContentProviders)
			{
				provider.OnSendMessage(message);
			}
		}




		internal delegate IMessage GetMessageDelegate(int id);

		private static readonly GetMessageDelegate m_getMessageDelegate = new GetMessageDelegate(MoblogFactory.GetMessage);

		/// <summary>
		/// Gets a message from database
		/// </summary>
		/// <param name="id">Id</param>
		/// <returns>Returns the message</returns>
		public static IMessage GetMessage(int id)
		{
			if (!EntityValidator.IsValidId(id))
				return null;

			// This key has the parts { "moblog", "Message", id }, the same key RemoveMessage
			// clears.
			return (IMessage)CacheHandler.GetCachedObject(m_getMessageDelegate, new object[] { id }, new string[] { MoblogModule.Instance.UniqueName, MESSAGE_CACHE_KEY, id.ToString() });
		}




		internal delegate MessageRecipientCollection GetMessageRecipientListDelegate(int messageId);

		private static readonly GetMessageRecipientListDelegate m_getMessageRecipientsDelegate = new GetMessageRecipientListDelegate(MoblogFactory.GetMessageRecipients);




		/// <summary>
		/// Adds a new message to database
		/// </summary>
		/// <param name="message">Message</param>
		/// <param name="filter">Filter</param>
		/// <returns>Return the added message with updated id</returns>
		internal static IMessage AddMessage(IMessage message, IMessageDestinationFilter filter)
		{
			// Validate arguments
			MoblogValidator.ValidateAdd(message, "message", filter, "filter");

			// Add message
			return MoblogFactory.AddMessage(message, filter);
		}



		/// <summary>
		/// Removes a message from database
		/// </summary>
		/// <param name="message">Message</param>
		public static void RemoveMessage(IMessage message)
		{
			// Validate arguments
			MoblogValidator.ValidateRemove(message, "message");

			// Remove message
			MoblogFactory.RemoveMessage(message);


			// Remove from cache
			CacheHandler.RemoveCachedObject(new string[] { MoblogModule.Instance.UniqueName, MESSAGE_CACHE_KEY, message.ID.ToString() });
		}

		#endregion

	}
}
