/*
 * Models one user in the friend graph as a user id plus a table of neighbouring vertices keyed by
 * their user ids, and provides an index-based enumerator over a vertex collection.
 */
using System;
using System.Collections;
using LormeVexServer.Common;
using LormeVexServer.Common.Security;
using LormeVexServer.Community;
using LormeVexServer.Community.ConnectionLink;

namespace LormeVexServer.Community.ConnectionLink
{
	[Serializable()]
	internal class ConnectionLinkVertex
	{
		#region Member variables

		private int m_userId;
		/// <summary>
		/// Keyed by neighbour user id, so adding the same friend twice keeps one edge.
		/// </summary>
		private Hashtable m_friends;
		
		#endregion
		
		#region Constructors
		
		internal ConnectionLinkVertex(int userId)
		{
			m_userId = userId;
			m_friends = new Hashtable();
		}
		
		#endregion
		
		#region Methods
		
		internal void AddEdge(ConnectionLinkVertex vertex)
		{
			m_friends[vertex.UserId] = vertex;
		}
		
		internal void RemoveEdge(ConnectionLinkVertex vertex)
		{
			// Looks up by the stored user id, so no security query is needed.
			if(m_friends[vertex.UserId] != null)
			{
				m_friends.Remove(vertex.UserId);
			}
		}
		
		#endregion
		
		#region Properties
				
		/// <summary>
		/// Each read asks the security service for the user, so it costs a lookup every time;
		/// UserId gives the id without one.
		/// </summary>
		internal IUser User
		{
			get { return CommunitySystem.CurrentContext.DefaultSecurity.GetUser(m_userId);}
		}
		
		internal int UserId
		{
			get{return m_userId;}
		}
		
		internal ICollection Edges
		{
			get {return m_friends.Values;}
		}
		#endregion

	}

	[Serializable()]
	internal class ConnectionLinkVertexEnumerator : IEnumerator
	{
		private ConnectionLinkVertexCollection m_collection;
		/// <summary>
		/// Starts before the first element; MoveNext must be called before Current is read.
		/// </summary>
		private int m_index = -1;
		
		internal ConnectionLinkVertexEnumerator(ConnectionLinkVertexCollection collection)
		{
			m_collection = collection;
		}
		
		#region IEnumerator Members

		public void Reset()
		{
			m_index = -1;
		}

		public bool MoveNext()
		{
			m_index++;
			return m_index < m_collection.Count;
		}

		internal ConnectionLinkVertex Current
		{
			get{return m_collection[m_index];}
		}

		object IEnumerator.Current
		{
			get {return Current;}
		}
		#endregion
	}
}
