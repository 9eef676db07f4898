/*
 * Holds the friend graph as vertices keyed by user id, with a running count, and adds or removes
 * undirected edges by linking each vertex to the other. BFSContainer pairs a queued vertex with
 * its depth for the breadth-first shortest-path search.
 */
using System.Collections;
using LormeVexServer.Common;
using LormeVexServer.Common.Security;
using LormeVexServer.Community;
using LormeVexServer.Community.ConnectionLink;
using LormeVexServer.Community.Contact;

namespace LormeVexServer.Community.ConnectionLink
{
	/// <summary>
	/// Represents a connection link between users.
	/// </summary>
	internal class ConnectionLinkGraph
	{		
		#region Member variables
		/// <summary>
		/// Maps a user id to its vertex; GetVertex returns null for an id that has no entry.
		/// </summary>
		private Hashtable m_vertices;
		private int m_count = 0;
		#endregion
		
		#region Constructors
		internal ConnectionLinkGraph()
		{			
			m_vertices = new Hashtable();
		}
		#endregion
		
		#region Methods
		
		internal void AddVertex(ConnectionLinkVertex vertex)
		{			
			m_vertices[vertex.User.ID] = vertex;
			m_count++;
		}
		
		/// <summary>
		/// Removing a vertex whose id is not in the table leaves both the table and the count
		/// untouched.
		/// </summary>
		internal void RemoveVertex(ConnectionLinkVertex vertex)
		{
			if(m_vertices[vertex.User.ID] != null)
			{
				m_vertices.Remove(vertex.User.ID);
				m_count--;
			}
		}
		
		internal ConnectionLinkVertex GetVertex(int userId)
		{
			return (ConnectionLinkVertex) m_vertices[userId];
		}

		internal ConnectionLinkVertex GetVertex(IUser user)
		{
			return GetVertex(user.ID);
		}		
		
		/// <summary>
		/// The edge is stored on both vertices so either end can reach the other; RemoveEdge undoes
		/// both sides the same way.
		/// </summary>
		internal void AddEdge(ConnectionLinkVertex v1, ConnectionLinkVertex v2)
		{
			v1.AddEdge(v2);
			v2.AddEdge(v1);
		}
		
		internal void RemoveEdge(ConnectionLinkVertex n1, ConnectionLinkVertex n2)
		{
			n1.RemoveEdge(n2);
			n2.RemoveEdge(n1);
		}		
		#endregion

		#region Properties
		
		internal ICollection Vertices
		{
			get {return m_vertices.Values;}
		}
		
		internal int Count
		{
			get {return m_count;}
		}
		
		#endregion

	}
	
	internal class BFSContainer
	{
		internal int depth;
		internal ConnectionLinkVertex vertex;

		internal BFSContainer(int depth, ConnectionLinkVertex vertex)
		{
			this.depth = depth;
			this.vertex = vertex;
		}		
	}
}
