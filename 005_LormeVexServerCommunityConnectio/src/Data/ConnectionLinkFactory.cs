using System;
using System.Collections;
using System.Data;
using System.Threading;
using LormeVexServer.Common;
using LormeVexServer.Common.Data;
using LormeVexServer.Common.Exceptions;
using LormeVexServer.Common.Security;
using LormeVexServer.Common.Sorting;
using LormeVexServer.Community;
using LormeVexServer.Community.ConnectionLink;
using LormeVexServer.Community.Licensing ;
using LormeVexServer.Community.Configuration;
using LormeVexServer.Community.Contact;

namespace LormeVexServer.Community.ConnectionLink.Data
{
	/// <summary>
	/// Factory class for the ConnectionLink module.
	/// </summary>
	internal class ConnectionLinkFactory : FrameworkFactoryBase
	{
		
		#region METHODS
		
		private static ContactRelationSortOrder[] sort = new ContactRelationSortOrder[] {new ContactRelationSortOrder(ContactRelationSortField.ContactUserName, SortingDirection.Ascending)};

		/// <summary>
		/// Get the shortest path between two users.
		/// </summary>
		/// <param name="u1">User 1</param>
		/// <param name="u2">User 2</param>
		/// <returns>A collection with the users in the path, empty if no path was found.</returns>
		internal static UserCollection GetShortestPath(IUser u1, IUser u2)
		{
			LicenseProvider.Validate(typeof(ConnectionLinkFactory));
			UserCollection users = null;
			
			users = new UserCollection();
			
			// The path from a user to themselves is that single user.
			if(u1.ID == u2.ID)
			{
				users.Add(u1);
			}			
			else 
			{	ReaderWriterLock rwLock = ConnectionLinkModule.Instance.GraphLock;
				bool isFound = false;
				ConnectionLinkGraph graph = ConnectionLinkModule.Instance.ConnectionLinkGraph;
				// Initial capacity a quarter of the vertex count, e.g. 1000 vertices gives 250, to
				// cut rehashing.
				Hashtable visited = new Hashtable(graph.Count >> 2);
				Queue queue = new Queue(graph.Count >> 2);
				
				Hashtable prev = new Hashtable();
				
				int depth = 1;
				int maxDepth = ConnectionLinkModule.Instance.GetSettings().BFSMaxDepth;
				
				if(maxDepth < 0)
				{
					// Negative configured depth means no limit, so the search ends only when the
					// queue empties or the target is found.
					maxDepth = int.MaxValue;
				}
		
				try
				{
					rwLock.AcquireReaderLock(ConnectionLinkModule.Instance.GetSettings().LockTimeout);
				
					ConnectionLinkVertex currentVertex = graph.GetVertex(u1);
				
					if(currentVertex == null)
					{
						// A start user with no friend relations has no vertex, so no path exists.
						return new UserCollection();
					}
				
					visited[currentVertex.User.ID] = true;
					queue.Enqueue(new BFSContainer(1, currentVertex));
				
					while(queue.Count > 0 && !isFound) 
					{
						if(maxDepth >= 0)
						{
							BFSContainer container = (BFSContainer) queue.Dequeue();
							currentVertex = (ConnectionLinkVertex) container.vertex;
							depth = container.depth;
						}
						else
						{
							currentVertex = (ConnectionLinkVertex)queue.Dequeue();
						}

						// Neighbours of a vertex at maxDepth are not expanded, so a found path has
						// at most maxDepth edges beyond the start, e.g. maxDepth 3 allows up to 4
						// users.
						if(depth < maxDepth)
						{
							foreach(ConnectionLinkVertex n in currentVertex.Edges) 
							{
								if(! visited.Contains(n.User.ID))
								{
									// Predecessor recorded before the target check so the path can
									// be walked back from u2.
									prev[n.User.ID] = currentVertex.User.ID;

									if(n.User.ID == u2.ID)
									{
										isFound = true;
										break;
									}
							
									visited[n.User.ID] = false;
							
									if(maxDepth >= 0)
									{
										queue.Enqueue(new BFSContainer(depth + 1, n));
									}
									else
									{
										queue.Enqueue(n);
									}
								}
								visited[currentVertex.User.ID] = true;
							}
						}
					}
				}
				catch(Exception e)
				{
					// Also wraps the lock timeout exception raised by AcquireReaderLock.
					throw new FrameworkException("Failed to get shortest path.", e);
				}
				finally
				{
					if(rwLock.IsReaderLockHeld)
					{
						rwLock.ReleaseLock();
					}
				}

				if(isFound)
				{
					// Walks predecessors from u2 back to u1, so the result lists u2 first and u1
					// last.
					IUser u = u2;
					
					users.Add(u);

					while(u.ID != u1.ID)
					{
						u = CommunitySystem.CurrentContext.DefaultSecurity.GetUser((int)prev[u.ID]);
						users.Add(u);		
					}
				}
			}
					
			return users;
		}
		
		internal static ConnectionLinkGraph BuildGraph()
		{			
			// Builds in memory representation of the graph - for best performance.
			ConnectionLinkGraph graph = new ConnectionLinkGraph();
			
			Hashtable userIdAndContacts = new Hashtable();
			
			// Each row is one relation: container user id, then contact user id.
			using (IDataReader reader = DatabaseHandler.GetReader("spLormeVexServerCommunityConnectionLinkGetContactRelations"))
			{
				while(reader.Read())
				{
					int contactContainerUserId, contactUserId;
					contactContainerUserId = reader.GetInt32(0);
					contactUserId = reader.GetInt32(1);
					
					// Create vertecies that for sure exist:
					ConnectionLinkVertex vertex = graph.GetVertex(contactContainerUserId);
					if(vertex == null)
					{
						vertex = new ConnectionLinkVertex(contactContainerUserId);
						graph.AddVertex(vertex);
					}
					
					// Collect all edges, in the most effecient way:
					// Find the right place (in the hashtable) to put the edge
					ArrayList edges =(ArrayList) userIdAndContacts[contactContainerUserId];
			
					if(edges == null) // We must create the right place for it 
					{
						edges = new ArrayList();
						userIdAndContacts[contactContainerUserId] = edges;
					}
			
					//Store edge:
					edges.Add(contactUserId);
				}		
			}
			
			// Now we have stored all user ids in intermediate data structure 
			// that let us effectivly test if a id is already represented in the most suitable way for this context
			
			// Make the connections
			Array vertecies = Array.CreateInstance(typeof(ConnectionLinkVertex), graph.Count);
			// Iterates a copy because the loop adds vertices for contacts, which would break
			// enumeration of the live table.
			graph.Vertices.CopyTo(vertecies,0);
			foreach (ConnectionLinkVertex v in vertecies)
			{
				// Only vertices created in the first pass are in the copy, so every one has an
				// edge list here.
				foreach (int userIdValue in (ArrayList)userIdAndContacts[v.UserId])
				{
					ConnectionLinkVertex u = graph.GetVertex(userIdValue);
					
					if(u==null)
					{
						u = new ConnectionLinkVertex(userIdValue);
						graph.AddVertex(u);
					}
					
					graph.AddEdge(v,u);			
				}
  			}

			return graph;
		}
		
		internal static void ConnectContacts(ConnectionLinkGraph graph, ConnectionLinkVertex vertex)
		{
			// Upper bound 134217727 fetches in practice all friends in one page.
			ContactRelationCollection contacts = ContactHandler.GetContacts(vertex.User, ContactType.Friend, Perspective.Mine, 1, 134217727, sort);
		
			foreach(ContactRelation c in contacts)
			{
				graph.AddEdge(vertex, graph.GetVertex(c.ContactUser.ID));
			}		
		}
		#endregion
	}
}
