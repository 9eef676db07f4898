using System;

using LormeVexServer.Common.Cache;
using LormeVexServer.Common;

namespace LormeVexServer.Community.Moblog
{
	/// <summary>
	/// Validates arguemnts for Moblog module
	/// </summary>
	public class MoblogValidator : EntityValidator
	{
		/// <summary>
		/// Validates a filter
		/// </summary>
		/// <param name="filterType">Filter</param>
		public static void ValidateFilterType(Type filterType)
		{
			// Only distination filter type is supported
			if (filterType != typeof(MmsDestinationFilter))
			{
				throw new NotSupportedException("Only MMS filter type is supported");
			}
		}


		/// <summary>
		/// Validates adding a filter for null and invalid values
		/// </summary>
		/// <param name="filter">Filter</param>
		/// <param name="argumentName">Argument name</param>
		public static void ValidateAdd(IMessageDestinationFilter filter, string argumentName)
		{
			// If null
			ValidateIsNotNull(filter, argumentName);

			// Unlike Match, adding a filter requires both codes, so a stored filter is never a
			// wildcard.
			if (string.IsNullOrEmpty(filter.MediaCode))
			{
				throw new ArgumentException("Filter media code cannot be null or empty.", argumentName + ".MediaCode");
			}
			if (string.IsNullOrEmpty(filter.ShortCode))
			{
				throw new ArgumentException("Filter short code cannot be null or empty.", argumentName + ".ShortCode");
			}
		}


		/// <summary>
		/// Validates removing a filter for null
		/// </summary>
		/// <param name="filter">Filter</param>
		/// <param name="argumentName">Argument name</param>
		public static void ValidateRemove(IMessageDestinationFilter filter, string argumentName)
		{
			// If null
			ValidateIsNotNull(filter, argumentName);

			// Removing requires a stored id; a filter that was never added is rejected.
			if (!IsValidId(filter.ID))
			{
				throw new ArgumentException("Filter is not stored in database.", argumentName);
			}
		}


		/// <summary>
		/// Validates adding of a message and destination filter
		/// </summary>
		/// <param name="message">Messsage</param>
		/// <param name="messageArgName">Message argument name</param>
		/// <param name="filter">Filter</param>
		/// <param name="filterArgName">Filter argument name</param>
		public static void ValidateAdd(IMessage message, string messageArgName, IMessageDestinationFilter filter, string filterArgName)
		{
			// If null
			ValidateIsNotNull(message, messageArgName);
			ValidateIsNotNull(filter, filterArgName);

			if (filter != null)
			{
				// Validate filter
				ValidateIsNotNull(filter, filterArgName);
			}
			
			// The same code rules apply to the filter given with a message as to a filter being
			// added.
			if (string.IsNullOrEmpty(filter.MediaCode))
			{
				throw new ArgumentException("Filter media code cannot be null or empty.", filterArgName + ".MediaCode");
			}
			if (string.IsNullOrEmpty(filter.ShortCode))
			{
				throw new ArgumentException("Filter short code cannot be null or empty.", filterArgName + ".ShortCode");
			}
		}


		/// <summary>
		/// Validates updating a filter
		/// </summary>
		/// <param name="filter">Filter</param>
		/// <param name="argumentName">Argument name</param>
		public static void ValidateUpdate(IMessageDestinationFilter filter, string argumentName)
		{
			// Ensure no null
			ValidateIsNotNull(filter, argumentName);

			// Only destination filter type is supported
			ValidateFilterType(filter.GetType());

			// You cannot update read only filters.
			ValidateIsNotReadOnly((LormeVexServer.Common.Cache.ICloneable)filter);
		}



		/// <summary>
		/// Validates removing a messages for null
		/// </summary>
		/// <param name="message">Message</param>
		/// <param name="argumentName">Argument name</param>
		public static void ValidateRemove(IMessage message, string argumentName)
		{
			// If null
			ValidateIsNotNull(message, argumentName);

			// Removing requires a stored id; a message that was never added is rejected.
			if (!IsValidId(message.ID))
			{
				throw new ArgumentException("The message is not saved in database.", argumentName);
			}
		}
	}
}
