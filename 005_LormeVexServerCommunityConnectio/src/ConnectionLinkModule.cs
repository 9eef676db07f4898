/*
 * Keeps an in-memory friend graph current and hands it to the shortest-path search.
 * OnApplicationStart loads settings and, when the feature is enabled and licensed, builds the
 * graph on a background thread; handlers for user and contact-relation events are subscribed only
 * after a successful build. Each handler only removes a cache entry whose key names the event and
 * the user ids, and drops the matching cached shortest path. The cache's removal event then routes
 * that key to CacheEventHandler, which takes the writer side of GraphLock and adds or removes a
 * vertex or edge, while searches in ConnectionLinkFactory hold the reader side.
 */
using System;
using System.Collections;
using LormeVexServer.Common;
using LormeVexServer.Common.Cache;
using LormeVexServer.Common.Modules;
using LormeVexServer.Common.Security;
using LormeVexServer.Community;
using LormeVexServer.Community.ConnectionLink;
using LormeVexServer.Community.ConnectionLink.Data;
using LormeVexServer.Community.Configuration;
using LormeVexServer.Community.Contact;
using LormeVexServer.Community.Licensing;
using LormeVexServer.Community.Modules;
using System.Threading;

namespace LormeVexServer.Community.ConnectionLink
{
	/// <summary>
	/// The graph is built from contact relations and kept current by ContactHandler events, so
	/// ContactModule is declared as a dependency.
	/// </summary>
	[ModuleDependency(typeof(ContactModule))]
	public class ConnectionLinkModule : IModule
	{
		// Event handler cache strings 		
		private const string NEW_USER_EVENT_CACHE_STR = "connectionLinkNewUserEvent";
		/// <summary>
		/// These strings, with NEW_USER_EVENT_CACHE_STR, each mark one kind of graph change inside
		/// a cache key; ModuleContext_RemovedCache and CacheEventHandler tell the events apart by
		/// searching the key for them.
		/// </summary>
		private const string REMOVED_USER_EVENT_CACHE_STR = "connectionLinkRemovedUserEvent";
		private const string NEW_CONTACTRELATION_EVENT_CACHE_STR = "connectionLinkNewContactRelationEvent";
		private const string REMOVED_CONTACTRELATION_EVENT_CACHE_STR = "connectionLinkRemovedContactRelationEvent";
		
		#region MEMBER VARIABLES
		/// <summary>
		/// Static and shared; replaced as a whole by BuildGraph and read by searches through
		/// ConnectionLinkGraph.
		/// </summary>
		private static ConnectionLinkGraph m_graph;
		private static ConnectionLinkSettings m_settings;
		/// <summary>
		/// Created eagerly so Instance is never null; OnApplicationStart replaces it with the
		/// module it was called on.
		/// </summary>
		private static ConnectionLinkModule m_instance = new ConnectionLinkModule();
		/// <summary>
		/// Searches take the reader side with LockTimeout; event handling takes the writer side.
		/// </summary>
		private static ReaderWriterLock m_rwLock = new ReaderWriterLock();
		
		/// <summary>
		/// True while BuildGraph runs; ConnectionLinkHandler.GetShortestPath returns an empty path
		/// while it is set.
		/// </summary>
		private bool m_buildingGraph = false;
		private CommunityContext m_context;
		#endregion
		
		#region CONSTRUCTOR
		public ConnectionLinkModule()
		{
		}

		#endregion	

		#region PROPERTIES
		
		internal ReaderWriterLock GraphLock
		{			
			get {return m_rwLock;}
		}		
		
		internal ConnectionLinkGraph ConnectionLinkGraph
		{
			get {return m_graph;}
		}
		
		/// <summary>
		/// Returns an instance of the ConnectionLinkModule for internal use.
		/// </summary>
		public static ConnectionLinkModule Instance
		{
			get {return m_instance;}
		}
		
		internal ConnectionLinkSettings GetSettings()
		{
			return m_settings;
		}

		private void LoadSettings()
		{	
			int bfsMaxDepth = -1;
			// The shortest-path search treats a negative BFSMaxDepth as unlimited depth.
			bfsMaxDepth = LormeVexServerCommunitySection.Instance.ConnectionLinkElement.BFSMaxDepth;
			TimeSpan shortestPathCacheTime = LormeVexServerCommunitySection.Instance.ConnectionLinkElement.ShortestPathCacheTime;
			TimeSpan lockTimeout = LormeVexServerCommunitySection.Instance.ConnectionLinkElement.TimeoutLock;
			
			m_settings = new ConnectionLinkSettings(bfsMaxDepth, shortestPathCacheTime, lockTimeout);
		}
		
		#endregion

		#region METHODS

		/// <summary>
		/// Called by Community on application start.
		/// </summary>
		public void OnApplicationStart(CommunityContext context)
		{
			// Makes Instance return this started module, so the handlers and searches share its
			// context and settings.
			m_instance = this;
			m_context = context;
			
			
			// With the feature disabled neither settings nor graph are loaded, so GetSettings
			// returns null and ConnectionLinkGraph stays null; shortest-path requests then return
			// an empty path.
			if(LormeVexServerCommunitySection.Instance.ConnectionLinkElement.Enabled)
			{
				LoadSettings();
				// Both modules must be licensed; otherwise settings are loaded but no graph is
				// built and no handlers are subscribed.
				if(LicenseProvider.IsLicensed(typeof(ConnectionLinkModule)) && LicenseProvider.IsLicensed(typeof(ContactModule)))
				{
					// The build runs on its own thread, so start-up does not wait for the whole
					// contact table to be read.
					Thread graphBuilder = new Thread(new ThreadStart(BuildGraph));
					graphBuilder.Name = "ConnectionLink graph builder";
					graphBuilder.Start();
				}
			}
		}
		
		private void BuildGraph()
		{
			try
			{
				DateTime start = DateTime.Now;
				m_buildingGraph = true;
				// m_buildingGraph is set before building and cleared in finally, so it is false
				// again even if the build throws; on a throw m_graph keeps its previous value.
				m_graph = ConnectionLinkFactory.BuildGraph();
			
				// Add Event Handlers for events
				LormeVexServer.Common.Settings.DefaultSecurity.RemovedUser += new RemoveUserEventHandler(DefaultSecurity_RemovedUser);
				LormeVexServer.Common.Settings.DefaultSecurity.CreatedUser += new UserCreateEventHandler(DefaultSecurity_CreatedUser);				
				ContactHandler.ContactRelationAdded += new LormeVexServerCommonEventHandler(this.Contact_UpdateContactRelation);
				ContactHandler.ContactRelationUpdated += new LormeVexServerCommonEventHandler(this.Contact_UpdateContactRelation);
				ContactHandler.ContactRelationRemoved += new LormeVexServerCommonEventHandler(this.Contact_RemovedContactRelation);
				// Graph changes are applied only when the cache reports removal of an event key,
				// so this subscription is what turns the handlers below into graph updates.
				CacheHandler.RemovedCache += new CacheHandler.RemoveCacheEventHandler(ModuleContext_RemovedCache);
				LogHandler.WriteLogEntry(string.Format("ConnectionLink Module finished building its graph of {0} vertices in {1} seconds.", m_graph.Count, DateTime.Now.Subtract(start).TotalSeconds), LogEntryType.Information);
			}
			catch(Exception e)
			{
				LogHandler.WriteLogEntry(string.Format("ConnectionLink Module failed to build its graph because: {0} {1}",  e.Message, e.StackTrace), LogEntryType.Error);
			}
			finally
			{
				m_buildingGraph = false;
			}		
		}

		/// <summary>
		/// Gets the URL to the admin control for this module
		/// </summary>
		public string AdministrationControl
		{
			get
			{
				return null;
			}
		}
		
		/// <summary>
		/// Indicates whether the graph is currently being built.
		/// </summary>
		public bool IsBuildingGraph
		{
			get{return m_buildingGraph;}
		}

		/// <summary>
		/// Gets the name of this module
		/// </summary>
		public string Name
		{
			get
			{
				return "Connection Link";
			}
		}
		
		/// <summary>
		/// Gets the Unique name of the module
		/// </summary>
		public string UniqueName
		{
			get
			{
				return "ConnectionLink";
			}
		}


		// Event handlers that remove cache entries to signal changes to the graph.
		private void DefaultSecurity_CreatedUser(ISecurityHandler sender, ICreateUserEventArgs args)
		{
			// Removing this key, made of the event string and the new user's id, raises the cache
			// removal event that ends in CreateNewNode.
			CacheHandler.RemoveCachedObject(ConnectionLinkModule.Instance.UniqueName, NEW_USER_EVENT_CACHE_STR, args.User.ID.ToString());
		}

		private void DefaultSecurity_RemovedUser(ISecurityHandler sender, IRemoveUserEventArgs args)
		{
			// Same pattern for a deleted user; the removal event ends in RemoveNode.
			CacheHandler.RemoveCachedObject(ConnectionLinkModule.Instance.UniqueName, REMOVED_USER_EVENT_CACHE_STR, args.User.ID.ToString());
		}

		private void Contact_UpdateContactRelation(string sender, LormeVexServerCommonEventArgs e)
		{
			LicenseProvider.BeginTrustedMode();
			
			ContactRelation cr = (ContactRelation) e.Object;
			
			// First Build a key from the the ContactContainerUserId and ContactUserId
			// to invalidate the cache of shortest paths
			int userId1 = Math.Min(cr.ContactContainer.User.ID, cr.ContactUser.ID);
			// Example: container user 7 and contact 3 give 3 and 7, the order
			// ConnectionLinkHandler uses for its shortest-path key, so the cached path for either
			// direction is dropped.
			int userId2 = Math.Max(cr.ContactContainer.User.ID, cr.ContactUser.ID);
			
			// Only Friend relations are edges; an update to any other type is handled as a
			// removal, so a relation changed away from Friend loses its edge.
			if(cr.ContactType == ContactType.Friend)
			{
				// Container id comes before contact id; DecodeContactRelation reads them back in
				// that order from the last two key parameters.
				CacheHandler.RemoveCachedObject(Instance.UniqueName, NEW_CONTACTRELATION_EVENT_CACHE_STR, cr.ContactContainer.User.ID.ToString(), cr.ContactUser.ID.ToString());
	
				CacheHandler.RemoveCachedObject(Instance.UniqueName, ConnectionLinkHandler.SHORTEST_PATH_CACHE_STR, userId1.ToString(), userId2.ToString());
			}
			else
			{
				Contact_RemovedContactRelation(sender, e);
			}

			LicenseProvider.EndTrustedMode();
		}
		
		private void Contact_RemovedContactRelation(string sender, LormeVexServerCommonEventArgs e)
		{
			LicenseProvider.BeginTrustedMode();
			
			ContactRelation cr = (ContactRelation) e.Object;
			
			// First Build a key from the the ContactContainerUserId and ContactUserId
			// to invalidate the cache of shortest paths
			int userId1 = Math.Min(cr.ContactContainer.User.ID, cr.ContactUser.ID);
			int userId2 = Math.Max(cr.ContactContainer.User.ID, cr.ContactUser.ID);
			
			// Same key order as the update handler, read back as container then contact.
			CacheHandler.RemoveCachedObject(Instance.UniqueName, REMOVED_CONTACTRELATION_EVENT_CACHE_STR, cr.ContactContainer.User.ID.ToString(), cr.ContactUser.ID.ToString());


			CacheHandler.RemoveCachedObject(Instance.UniqueName, ConnectionLinkHandler.SHORTEST_PATH_CACHE_STR, userId1.ToString(), userId2.ToString());

			LicenseProvider.EndTrustedMode();
		}
		
		/// <summary>
		/// Carries one event key to the graph so it can be run inline or on a new thread.
		/// </summary>
		internal class CacheEventHandler
		{
			private string key;
			private ConnectionLinkModule context;
			
			internal CacheEventHandler(string key, ConnectionLinkModule context)
			{
				this.key = key;
				this.context = context;	
			}
			
			internal void HandlerEvent()
			{
				try
				{
					// ModuleContext_RemovedCache may already hold the writer lock on this thread;
					// acquiring only when it is not held keeps a single hold, so the one release
					// in finally frees it.
					if(!context.GraphLock.IsWriterLockHeld)
					{
						// If the lock is not gained within LockTimeout, AcquireWriterLock throws;
						// the catch below logs it and the event is not applied.
						context.GraphLock.AcquireWriterLock(context.GetSettings().LockTimeout);
					}
					
					// The first event string found in the key, in this order, decides the action.
					if(key.IndexOf(NEW_USER_EVENT_CACHE_STR) >= 0)
					{
						context.CreateNewNode(DecodeUser(key));
					}
					else if(key.IndexOf(REMOVED_USER_EVENT_CACHE_STR) >= 0)
					{
						context.RemoveNode(DecodeUser(key));
					}
					else if(key.IndexOf(NEW_CONTACTRELATION_EVENT_CACHE_STR) >= 0)
					{
						int contactContainerUserId, contactUserId;
						DecodeContactRelation(key, out contactContainerUserId, out contactUserId);
						context.CreateNewEdge(contactContainerUserId, contactUserId);
					}
					else if(key.IndexOf(REMOVED_CONTACTRELATION_EVENT_CACHE_STR) >= 0)
					{
						int contactContainerUserId, contactUserId;
						DecodeContactRelation(key, out contactContainerUserId, out contactUserId);
						context.RemoveEdge(contactContainerUserId, contactUserId);
					}
					
				}
				catch(Exception e)
				{					
					LogHandler.WriteLogEntry(string.Format("ConnectionLink Module failed to handle contact relation event because: {0} {1}",  e.Message, e.StackTrace), LogEntryType.Error);
				}
				finally
				{
					if(context.GraphLock.IsWriterLockHeld)
					{
						context.GraphLock.ReleaseWriterLock();
					}
				}

			}
			
			private void DecodeContactRelation(string key, out int contactContainerUserId, out int contactUserId)
			{
				string[] foundParameters = CacheHandler.ParseCacheKey(key);
				// Example: key parameters ending in 7 and 3 give container 7 and contact 3.
				contactContainerUserId = Int32.Parse(foundParameters[foundParameters.Length-2]);
				contactUserId = Int32.Parse(foundParameters[foundParameters.Length-1]);
			}
			
			private IUser DecodeUser(string key)
			{
				string[] foundParameters = CacheHandler.ParseCacheKey(key);
				int userId = Int32.Parse(foundParameters[foundParameters.Length-1]);
				return CommunitySystem.CurrentContext.DefaultSecurity.GetUser(userId);
			}
		}
		
		
		
		internal void CreateNewNode(IUser newUser)
		{
			// ConnectContacts then links the new vertex to the existing vertices of the user's
			// Friend contacts.
			ConnectionLinkVertex vertex = new ConnectionLinkVertex(newUser.ID);
			
			m_graph.AddVertex(vertex);
			ConnectionLinkFactory.ConnectContacts(m_graph, vertex);
		}
		
		internal void RemoveNode(IUser removedUser)
		{
			ConnectionLinkVertex vertex = m_graph.GetVertex(removedUser);
			
			// Edges are copied first because RemoveEdge removes entries from the hashtable whose
			// Values would otherwise be enumerated while it changes, which throws.
			ICollection edges = new System.Collections.ArrayList(vertex.Edges);
			foreach(ConnectionLinkVertex edge in edges)
			{
				m_graph.RemoveEdge(vertex,edge);
			}
			
			m_graph.RemoveVertex(vertex);	
		}
		
		internal void CreateNewEdge(int contactContainerUserId, int contactUserId)
		{			
			ConnectionLinkVertex v1 = m_graph.GetVertex(contactContainerUserId);
			ConnectionLinkVertex v2 = m_graph.GetVertex(contactUserId);

			// A user whose first relation this is has no vertex yet.
			if(v1 == null)
			{
				v1 = new ConnectionLinkVertex(contactContainerUserId);
				m_graph.AddVertex(v1);
			}
			if(v2 == null)
			{
				v2 = new ConnectionLinkVertex(contactUserId);
				m_graph.AddVertex(v2);
			}

			// Both directions, as BuildGraph makes them.
			m_graph.AddEdge(v1, v2);
		}
		
		internal void RemoveEdge(int contactContainerUserId, int contactUserId)
		{			
			ConnectionLinkVertex v1 = m_graph.GetVertex(contactContainerUserId);
			ConnectionLinkVertex v2 = m_graph.GetVertex(contactUserId);

			// Both vertices must exist; a missing one makes this throw, which HandlerEvent logs.
			m_graph.RemoveEdge(v1, v2);
		}
		
		/// <summary>
		/// Event handler that gets called every time a object that it is registered
		/// to has been removed. In practice this method gets called every time an
		/// object that this application has added to the Cache is removed.
		/// 
		/// If the graph writer lock can be acquired quickly the event is handled on the
		/// calling thread; otherwise a separate thread is started to handle the invalidated item.
		/// </summary>
		private void ModuleContext_RemovedCache(string key, object val, System.Web.Caching.CacheItemRemovedReason reason)
		{
			// Only explicit removals count as events; expired or evicted entries are ignored.
			if(reason != System.Web.Caching.CacheItemRemovedReason.Removed)
			{
				return;
			}			
			else if(key.IndexOf(NEW_USER_EVENT_CACHE_STR) >= 0 || key.IndexOf(REMOVED_USER_EVENT_CACHE_STR) >= 0 ||
				key.IndexOf(NEW_CONTACTRELATION_EVENT_CACHE_STR) >= 0 || key.IndexOf(REMOVED_CONTACTRELATION_EVENT_CACHE_STR) >= 0)
			{
				
				try
				{
					// A wait of at most 25 milliseconds bounds how long the thread raising the
					// event is blocked; on timeout AcquireWriterLock throws ApplicationException.
					GraphLock.AcquireWriterLock(25);
					// HandlerEvent sees the lock already held, skips acquiring it and releases it
					// when done.
					new CacheEventHandler(key, this).HandlerEvent();
				}
				catch(ApplicationException)
				{			
					// The lock could not be acquired in time; handle the event on a separate thread.
					Thread objectProcessorThread = new Thread(new ThreadStart(new CacheEventHandler(key, this).HandlerEvent));
					// The handler on the new thread acquires the lock itself, waiting up to
					// LockTimeout.
					objectProcessorThread.Name = "ConnectionLink Event Handler";
					objectProcessorThread.Start();
				}
				catch(Exception e)
				{
					LogHandler.WriteLogEntry(string.Format("ConnectionLink Module failed to handle contact relation event because: {0} {1}",  e.Message, e.StackTrace), LogEntryType.Error);
				}
			}
		}
		
		#endregion
	}
}
