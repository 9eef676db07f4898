/*
 * Carries the connection-link settings read from configuration: the breadth-first depth limit,
 * where a negative value means no limit, how long cached shortest paths live, and the timeout for
 * taking the graph lock.
 */
using System;
using LormeVexServer;
using LormeVexServer.Community;
using LormeVexServer.Community.Configuration;

namespace LormeVexServer.Community.ConnectionLink
{	
	internal class ConnectionLinkSettings
	{
		private int m_bfsMaxDepth;
		private TimeSpan m_shortestPathCacheTime;
		private TimeSpan m_lockTimeout;
		
		internal ConnectionLinkSettings(int bfsMaxDepth, TimeSpan shortestPathCacheTime, TimeSpan lockTimeout)
		{
			m_bfsMaxDepth = bfsMaxDepth;
			m_shortestPathCacheTime = shortestPathCacheTime;
			m_lockTimeout = lockTimeout;
		}
		
		internal int BFSMaxDepth
		{
			get{return m_bfsMaxDepth;}
		}
		
		internal TimeSpan ShortestPathCacheTime
		{			
			get{return m_shortestPathCacheTime;}
		}
		
		internal TimeSpan LockTimeout
		{			
			get{return m_lockTimeout;}
		}
				
	}
}
