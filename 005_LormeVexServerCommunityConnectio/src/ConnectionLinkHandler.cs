using System;
using LormeVexServer;
using LormeVexServer.Common.Cache;
using LormeVexServer.Common.Security;
using LormeVexServer.Common.Sorting;
using LormeVexServer.Community;
using LormeVexServer.Community.ConnectionLink;
using LormeVexServer.Community.ConnectionLink.Data ;
using LormeVexServer.Community.Contact;

namespace LormeVexServer.Community.ConnectionLink
{
	public class ConnectionLinkHandler
	{
		/// <summary>
		/// Cache key prefix for shortest-path results; the module's relation handlers remove
		/// entries under this prefix.
		/// </summary>
		internal const string SHORTEST_PATH_CACHE_STR = "connectionLinkShortestPath";

		#region Delegates
		internal delegate UserCollection GetShortestPathCacheObjectDelegate(IUser u1, IUser u2);
		#endregion
		
		#region Public methods
		/// <summary>
		/// Get shortest path between two users
		/// </summary>
		/// <param name="u1">User 1</param>
		/// <param name="u2">User 2</param>
		public static UserCollection GetShortestPath(IUser u1, IUser u2)
		{	
			if (u1 == null)
			{
				throw new ArgumentNullException("u1", "User cannot be null.");
			}
			else if (u2 == null)
			{
				throw new ArgumentNullException("u2", "User cannot be null.");
			}	
						
			// While the graph is still being built or failed to build, callers get an empty path
			// instead of waiting.
			if (ConnectionLinkModule.Instance == null || ConnectionLinkModule.Instance.IsBuildingGraph || ConnectionLinkModule.Instance.ConnectionLinkGraph == null)
			{
				return new UserCollection();
			}
						
						
			// The key orders the ids so that (7, 3) and (3, 7) share one cache entry, and the path
			// is always searched from the user with the lower id, so a cached path has one
			// direction; it is turned round when the caller asked the other way.
			int userId1 = Math.Min(u1.ID, u2.ID);
			int userId2 = Math.Max(u1.ID, u2.ID);
			IUser lower = (u1.ID == userId1) ? u1 : u2;
			IUser higher = (u1.ID == userId1) ? u2 : u1;
				
			// On a cache miss the factory search runs and its result is kept for the configured
			// ShortestPathCacheTime.
			UserCollection path = (UserCollection) CacheHandler.GetCachedObject(m_getShortestPathCacheObjectDelegate, new object[]{lower,higher}, new TimeSpan(ConnectionLinkModule.Instance.GetSettings().ShortestPathCacheTime.Ticks), ConnectionLinkModule.Instance.UniqueName, SHORTEST_PATH_CACHE_STR, userId1.ToString(), userId2.ToString());

			if (lower == u1)
			{
				return path;
			}

			UserCollection reversed = new UserCollection();
			for (int i = path.Count - 1; i >= 0; i--)
			{
				reversed.Add(path[i]);
			}
			return reversed;
		}
		#endregion	
		
		#region Private methods and vars
		
		private static ContactRelationSortOrder[] sort = new ContactRelationSortOrder[] {new ContactRelationSortOrder(ContactRelationSortField.ContactUserName, SortingDirection.Ascending)};

		private static readonly GetShortestPathCacheObjectDelegate m_getShortestPathCacheObjectDelegate = new GetShortestPathCacheObjectDelegate(ConnectionLinkFactory.GetShortestPath);
				
		#endregion
	}
}
