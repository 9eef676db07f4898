/*
 * Carries cache and file replication for this server in both directions: local cache removals and
 * file system changes under the configured sections are sent to the other servers, and their cache
 * removals, downloads, deletes and renames are applied here. Watcher events become
 * FileReplicationRequest objects on a synchronized local queue, which a background thread hands to
 * SubscriptionCommunicator, retrying files it cannot open for writing; local renames skip that
 * queue and go to the communicator directly. Two guards keep applied remote changes from echoing
 * back. Cache keys in m_loopBackIgnores each absorb one removal event. Paths marked in
 * m_replicatedPaths with an expiry, and any path containing the staging suffix, are dropped by the
 * watcher handlers. OnApplicationStart must run first, since it wires all of this up.
 */
using System;
using System.IO;
using System.Web;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Web.Caching;

using LormeVexServer.Common.Modules;
using LormeVexServer.Common.Configuration;
using LormeVexServer.Common.Configuration.Replication;
using LormeVexServer.Common.Services.Replication.Shared;
using LormeVexServer.Common.Services.Replication.Subscriber;
using LormeVexServer.Common.Cache;

namespace LormeVexServer.Common.Replication
{
	public class ReplicationModule : IModule
	{
		public string Name
		{
			get
			{
				return "LormeVexServer Common Replication Subscriber";
			}
		}

		private IModuleContext m_context;
		
		public void OnApplicationStart(IModuleContext context)
		{
            m_context = context;
	
			InitReplicationSubscriber();
		}

				/// <summary>
				/// Set only when file replication is configured; every download request passes it
				/// to GetDownloadableContent to fetch its content.
				/// </summary>
				private ISubscriber m_subscriber;

		/// <summary>
		/// Failure counts per queued request, keyed by the request itself; read and written only on
		/// the queue thread, so it is not synchronized.
		/// </summary>
		private readonly Hashtable m_failCount = new Hashtable();

		/// <summary>
		/// Shared by the queue thread and RetryDeleteStep: each gives up after the first attempt
		/// plus this many retries, one second apart, so six attempts in all.
		/// </summary>
		const int MAX_ALLOWED_FAILURES = 5;
		/// <summary>
		/// Upper size in bytes asked of the download content per read; a zero-length portion marks
		/// the end.
		/// </summary>
		const int PORTION_SIZE = 65536;
		/// <summary>
		/// Suffix for staging paths while a replicated change is written; the watcher handlers drop
		/// any path that contains it anywhere, not only at the end, so staged names are never sent
		/// out.
		/// </summary>
		const string TEMP_FILEEXT = "_proxyrequest";

        /// <summary>
        /// Cache keys removed at another server's request; each entry absorbs the one removal event
        /// expected for that key, so the removal is not broadcast again. Guarded by locking the
        /// table itself.
        /// </summary>
        private readonly Hashtable m_loopBackIgnores = new Hashtable();

		// Paths written here for another server's request, with the time until which the watcher's
		// events on them are not sent back. The staging through TEMP_FILEEXT relies on the watcher
		// reporting renames; Mono's reports a rename as a delete and a create of the two names.
		private readonly Hashtable m_replicatedPaths = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// Example: a download marked at t=0 and again when it finishes at t=3 seconds has its
		/// watcher events dropped until t=5 seconds.
		/// </summary>
		const int REPLICATED_PATH_SECONDS = 2;

		/// <summary>
		/// Auto-reset, so each Set wakes the queue thread for one pass; the thread also wakes on
		/// its own every two seconds.
		/// </summary>
		AutoResetEvent m_queueEvent = new AutoResetEvent(false);
		/// <summary>
		/// Filled by watcher callbacks and drained by the queue thread, hence synchronized; only
		/// FileReplicationRequest objects are put in it, which ProcessQueue relies on when it
		/// casts.
		/// </summary>
		Queue m_requestQueue = Queue.Synchronized(new Queue());
        /// <summary>
        /// Maps each watcher to its section name, so the shared handlers know which section an
        /// event belongs to.
        /// </summary>
        private Hashtable m_watchers;

		public IModuleTreeNode AdministrationNode
		{
			get
			{
				return null;	
			}
		}

		public string UniqueName
		{
			get
			{
				return "replication";
			}
		}

		/// <summary>
		/// Without a subscriber configuration nothing is replicated, but the cache removal hook
		/// below is attached either way.
		/// </summary>
		private void InitReplicationSubscriber()
		{
			ReplicationElement c = LormeVexServerCommonSection.Instance.ReplicationElement;

			if (c != null && c.Subscriber != null)
			{
				CacheReplicationSettings r = new CacheReplicationSettings(
                    c.Subscriber.ServerName, 
                    c.Subscriber.SiteName,
					c.Subscriber.Port,
                    c.Subscriber.AlternatePort,
                    c.Subscriber.BroadcastAddress);

                SubscriptionCommunicator.Instance.StartCacheReplication(r);
				SubscriptionCommunicator.Instance.CacheReplicationNotification += 
						new CacheReplicationEventHandler(Instance_CacheReplicationNotification);

				// Files are replicated through the replication service, when one is configured: the
				// sections are watched, the queue is sent on its own thread, and the other servers'
				// requests are carried out here.
				if (c.Subscriber.ServiceAddress.Length > 0)
				{
					SubscriptionCommunicator.Instance.StartFileReplication(new FileReplicationSettings(
						c.Subscriber.ServerName,
						c.Subscriber.SiteName,
						c.Subscriber.ServiceAddress,
						c.Subscriber.ServicePort));
					SubscriptionCommunicator.Instance.FileReplicationNotification +=
						new FileReplicationEventHandler(Instance_FileReplicationNotification);
					SubscriptionCommunicator.Instance.FileRenameNotification +=
						new FileRenameEventHandler(Instance_FileRenameNotification);
					// Taken before the watchers and queue thread start; every download applied
					// later passes it on to fetch content.
					m_subscriber = SubscriptionCommunicator.Instance.Subscribe();

					WatchSectionPaths();

					// Background, so the endless loop in ProcessQueue does not keep the process
					// alive.
					Thread queueThread = new Thread(new ThreadStart(ProcessQueue));
					queueThread.IsBackground = true;
					queueThread.Name = "Replication queue";
					queueThread.Start();
				}
			}

            // A failure here is only logged, so module start-up is not aborted.
            try
            {
                WatchCacheChange();
            }
            catch (Exception e)
            {
                WriteLogEntry( "Exception in WatchCacheChange(): " + e.Message + " " + e.StackTrace, EventLogEntryType.Error);
            }
		}

		private void WatchSectionPaths()
		{
			m_watchers = new Hashtable();

			foreach (string section in SectionSettings.Sections.Keys)
			{
				string path = SectionSettings.GetSectionPath(section);

				try
				{
					// A section whose path cannot be watched is logged and skipped; the remaining
					// sections are still watched.
					FileSystemWatcher watcher = new FileSystemWatcher(path);
					// File and directory names plus last writes: creation, deletion and renaming
					// of files and directories, and content writes.
					watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;

					watcher.Changed += new FileSystemEventHandler(HandleFileChange);
					watcher.Created += new FileSystemEventHandler(HandleFileChange);
					watcher.Deleted += new FileSystemEventHandler(HandleFileChange);
					watcher.Renamed += new RenamedEventHandler(HandleFileRename);
					watcher.Error += new ErrorEventHandler(Watcher_Error);

					watcher.IncludeSubdirectories = true;
					watcher.InternalBufferSize = 20480000;

					// Recorded before events are enabled, so a handler never looks up a watcher
					// that is not yet in the table.
					m_watchers[watcher] = section;
					watcher.EnableRaisingEvents = true;

					WriteLogEntry("Beginning watch of section '" + section 
									+ "' at path '" + path + "'", EventLogEntryType.Information);
				}
				catch (Exception e)
				{
					WriteLogEntry("Failed to add watch of section '" + section 
									+ "' at path '" + path + "'" + Environment.NewLine
									+ e.Message + " " + e.StackTrace, EventLogEntryType.Warning);
				}
			}
		}

        private void WatchCacheChange()
        {
            CacheHandler.RemovedCache += new CacheHandler.RemoveCacheEventHandler(HandleRemovedCache);
        }

		/// <summary>
		/// Adding a key that is already present keeps one entry, so two quick remote removals of
		/// the same key absorb only one local event.
		/// </summary>
		private void IgnoreLoopBack(string key)
		{
            lock (m_loopBackIgnores)
            {

                if (!m_loopBackIgnores.Contains(key))
                {
                    m_loopBackIgnores.Add(key, null);
                }
            }
		}

		/// <summary>
		/// Returns true at most once per ignored key, consuming the entry.
		/// </summary>
		private bool RemoveLoopBackIgnore(string key)
		{
			lock (m_loopBackIgnores)
			{
				if (m_loopBackIgnores.Contains(key))
				{
					m_loopBackIgnores.Remove(key);
					return true;
				}

				return false;
			}
		}

		private void Instance_CacheReplicationNotification(CacheReplicationEventArgs args)
		{
			string key = args.ReplicationRequest.Key;

		    try
		    {
		        // The key is marked before the removal so that, if RemovedCache fires during
		        // RemoveCachedObject, HandleRemovedCache already finds it and does not send it
		        // back.
		        IgnoreLoopBack(key);
		        CacheHandler.RemoveCachedObject(key);
		    }
		    catch (Exception e)
		    {
				WriteLogEntry("Failed to remove Cache Key: " + e.Message + "|" + e.StackTrace, EventLogEntryType.Error);
			}
		}

		/// <summary>
		/// Called before and after a change is applied; the later call restarts the window, so
		/// events raised while the change was written are still covered.
		/// </summary>
		private void MarkReplicatedPath(string fullPath)
		{
			m_replicatedPaths[fullPath] = DateTime.UtcNow.AddSeconds(REPLICATED_PATH_SECONDS);
		}

		/// <summary>
		/// An entry past its time stays in the table but no longer matches.
		/// </summary>
		private bool IsReplicatedPath(string fullPath)
		{
			object until = m_replicatedPaths[fullPath];
			return until != null && (DateTime)until > DateTime.UtcNow;
		}

		/// <summary>
		/// Applies another server's download or delete; a section not configured here gives a null
		/// path and the request is ignored.
		/// </summary>
		private void Instance_FileReplicationNotification(FileReplicationEventArgs args)
		{
			string sectionPath = SectionSettings.GetSectionPath(args.ReplicationRequest.Section);

			if (sectionPath != null)
			{
				string fullpath = Path.Combine(sectionPath, args.ReplicationRequest.FilePath);
				string tempPath = fullpath + TEMP_FILEEXT;
				MarkReplicatedPath(fullpath);
				
				//if DownloadFileRequest
				if (args.ReplicationRequest.Action == FileRequestAction.Download)
				{
					if (args.ReplicationRequest.FileType == FileType.File)
					{
						// The current file is moved to the staging name and the new content
						// written there, so the final name reappears only once the download has
						// finished.
						if (File.Exists(fullpath))
						{
							File.Move(fullpath, tempPath);
						}

						string tempdir = Path.GetDirectoryName(tempPath);
						
						if (!Directory.Exists(tempdir))
						{
							Directory.CreateDirectory(tempdir);
						}

						FileStream fs = new FileStream(tempPath, FileMode.Create, FileAccess.Write);
						byte[] portion;

						try
						{
							while (true)
							{
								// Writes each portion as it arrives and stops at the first empty
								// one.
								portion = args.ReplicationRequest.GetDownloadableContent(m_subscriber).GetNextPortion(PORTION_SIZE);

								if (portion.Length == 0)
								{
									break; //EOF
								}

								fs.Write(portion, 0, portion.Length);
							} 
						}
						catch(FileNotFoundException)
						{
							fs.Close();
							File.Delete(tempPath);
						}
						catch(IOException)
						{
							fs.Close();
							File.Delete(tempPath);
						}

						fs.Close();

						if (File.Exists(tempPath))
						{
							File.Move(tempPath, fullpath);
						}					
					}
					else if (args.ReplicationRequest.FileType == FileType.Directory)
					{
						if (!Directory.Exists(fullpath))
						{
							// A missing directory is created under the staging name and then moved
							// into place; the watcher handlers drop both steps by that name.
							Directory.CreateDirectory(tempPath);
							Directory.Move(tempPath, fullpath);
						}
					}
				}
				//else if DeleteFileRequest (IOException occurs since FSW retains a handle on the dir created by the download a request 
					//until after the first event is processed and the handler returns
				else if (args.ReplicationRequest.Action == FileRequestAction.Delete)
				{
					// The path is moved aside and then deleted; a step that still fails after its
					// retries (a handle held on the path) ends the request here.
					if (Directory.Exists(fullpath))
					{
						// The || short-circuits: the delete runs only after the move has
						// succeeded, and a failed move ends the request without deleting.
						if (!RetryDeleteStep(() => Directory.Move(fullpath, tempPath), "directory", fullpath) ||
							!RetryDeleteStep(() => Directory.Delete(tempPath, true), "directory", fullpath))
						{
							return;
						}
					}
					else if (File.Exists(fullpath))
					{
						if (!RetryDeleteStep(() => File.Move(fullpath, tempPath), "file", fullpath) ||
							!RetryDeleteStep(() => File.Delete(tempPath), "file", fullpath))
						{
							return;
						}
					}
				}

				// Reached after any download, and after a delete whose steps all ran; renews the
				// window begun above.
				MarkReplicatedPath(fullpath);
			}
		}

		/// <summary>
		/// Runs one step of a delete request until it succeeds, once a second, and gives up after
		/// MAX_ALLOWED_FAILURES further attempts with a logged warning. Returns whether the step ran.
		/// </summary>
		private bool RetryDeleteStep(Action step, string kind, string fullpath)
		{
			// failures counts failed attempts: failures 0 to 4 each wait one second, and the
			// failure seen at 5 is logged and ends it, so six attempts with about five seconds of
			// waiting.
			for (int failures = 0; ; failures++)
			{
				try
				{
					step();
					return true;
				}
				catch (Exception e)
				{
					if (failures >= MAX_ALLOWED_FAILURES)
					{
						WriteLogEntry("Failed to delete " + kind + " '" + fullpath + "': " + e.Message, EventLogEntryType.Warning);
						return false;
					}

					Thread.Sleep(1000);
				}
			}
		}

		/// <summary>
		/// Applies another server's rename of a file or directory; nothing happens unless the old
		/// name exists and the new one does not.
		/// </summary>
		private void Instance_FileRenameNotification(FileRenameEventArgs args)
		{
			string sectionPath = SectionSettings.GetSectionPath(args.RenameRequest.Section);

			// We received a request from a publisher to rename a directory residing under
			// one of the sections this server is subscribed to
			if (sectionPath != null)
			{
				string oldPath = Path.Combine(sectionPath, args.RenameRequest.OldName);
				string newPath = Path.Combine(sectionPath, args.RenameRequest.NewName);
				string tempPath = newPath + TEMP_FILEEXT;
				MarkReplicatedPath(oldPath);
				MarkReplicatedPath(newPath);
									
				if (args.RenameRequest.FileType == FileType.File)
				{
					if (File.Exists(oldPath))
					{
						if (!File.Exists(newPath))
						{
							// Both moves pass through the staging name, so HandleFileRename drops
							// the rename events they raise and the rename is not sent back.
							File.Move(oldPath, tempPath);
							File.Move(tempPath, newPath);
						}
					}
				}
				else
				{
					if (Directory.Exists(oldPath))
					{
						if (!Directory.Exists(newPath))
						{
							Directory.Move(oldPath, tempPath);
							Directory.Move(tempPath, newPath);
						}
					}
				}
			}
		}

		/// <summary>
		/// Turns a watcher event into a FileReplicationRequest on the local queue and wakes the
		/// queue thread; runs on the watcher's callback thread.
		/// </summary>
		private void HandleFileChange(object sender, FileSystemEventArgs e)
		{
			string section = (string)m_watchers[sender];
			
			//some programs creates temp files that are never intended to be sent to subscribers, exclude these .tmp files
			if (e.FullPath.IndexOf(TEMP_FILEEXT) > -1 || IsReplicatedPath(e.FullPath))
			{
				return;
			}
			
			FileInfo fileInfo = new FileInfo(e.FullPath);

			// Drops events whose change type is -1, and Changed events on a path whose attributes
			// read as -1 or that is a directory; created, deleted and file-change events go on.
			if (e.ChangeType == (WatcherChangeTypes)(-1) ||
				((e.ChangeType & WatcherChangeTypes.Changed) != 0
				&& (fileInfo.Attributes == (FileAttributes)(-1)
				|| (fileInfo.Attributes & FileAttributes.Directory) != 0)))
			{
				return;
			}

			FileRequestAction action = FileRequestAction.Download;		//we assume that we should download
			FileType fileType = FileType.File;							//we assume that the modified file is a file
			
			// Only an event that is exactly Deleted becomes a delete; its type is left as -1 since
			// the path can no longer be inspected.
			if (e.ChangeType == WatcherChangeTypes.Deleted)
			{
				action = FileRequestAction.Delete;
				fileType = (FileType)(-1);
			}
			else
				fileType = ((fileInfo.Attributes & FileAttributes.Directory) != 0) ? FileType.Directory : FileType.File;
						
			string virtualPath = null;
			
			// Existing paths are sent with their on-disk casing; a deleted path cannot be looked
			// up, so the watcher's name is sent as given.
			if (e.ChangeType != WatcherChangeTypes.Deleted)
			{
				if ((fileInfo.Attributes & FileAttributes.Directory) != 0)
				{
					virtualPath = CorrectCase(new DirectoryInfo(e.FullPath), e.Name);
				}
				else
				{
					virtualPath = CorrectCase(fileInfo, e.Name);
				}
			}
			else
			{
				virtualPath = e.Name;
			}
			FileReplicationRequest receivedRequest = new FileReplicationRequest(section, virtualPath, action, fileType);

			//filter double events on file writes (not unnecessary on folder writes or deletes)
		    if (!m_requestQueue.Contains(receivedRequest))
		    {
				//enqueue request
				m_requestQueue.Enqueue(receivedRequest);
		    }

			// A directory can arrive with its content (moved or copied in), and that content raises no
			// events of its own, so it is queued as well.
			if (action == FileRequestAction.Download && fileType == FileType.Directory)
			{
				// Queues everything beneath the directory after its own request, so a subscriber
				// receives the directory before its content.
				EnqueueRecursiveFileRequests(section, new DirectoryInfo(e.FullPath));
			}

			//signal active thread to empty queue
		    if (m_requestQueue.Count > 0)
		    {
		        m_queueEvent.Set();
		    }
		}

		/// <summary>
		/// Queues download requests for everything under dir, depth first: the directory's files,
		/// then each subdirectory followed by its own content. The section path must not end in a
		/// separator, since one character is skipped after it; e.g. section C:\Site and file
		/// C:\Site\a\b.txt give a\b.txt.
		/// </summary>
		private void EnqueueRecursiveFileRequests(string section, DirectoryInfo dir)
		{
			string sectionPath = SectionSettings.GetSectionPath(section);

			FileInfo[] fileList = null;
			
			do 
			{
				try
				{
					// Repeats the listing every 200 ms until every file in it opens for writing,
					// so files are queued only once nothing holds them open against writers.
					dir.Refresh();
					fileList = dir.GetFiles();

					foreach(FileInfo file in fileList)
					{
						// Opening and closing without writing leaves the content unchanged.
						file.OpenWrite().Close();
					}
				}
				catch (IOException)
				{
					Thread.Sleep(200);
					continue;
				}
				break;
			} while (true);
			
			foreach(FileInfo file in fileList)
			{
				string virtualPath = file.FullName.Substring(sectionPath.Length + 1);
				FileReplicationRequest receivedRequest = new FileReplicationRequest(section, virtualPath, FileRequestAction.Download, FileType.File);
				if (m_requestQueue.Contains(receivedRequest))
					continue;

				m_requestQueue.Enqueue(receivedRequest);
			}
			
			DirectoryInfo[] dirList = null;
			
			do 
			{
				try 
				{
					// Retried on an IOException without a pause.
					dirList = dir.GetDirectories();
					break;
				}
				catch (IOException)
				{
					continue;
				}
			} 
			while (true);

			foreach(DirectoryInfo d in dirList)
			{
				string virtualPath = d.FullName.Substring(sectionPath.Length + 1);
				FileReplicationRequest receivedRequest = new FileReplicationRequest(section, virtualPath, FileRequestAction.Download, FileType.Directory);
				if (!m_requestQueue.Contains(receivedRequest))
				{
					m_requestQueue.Enqueue(receivedRequest);
				}
				
				EnqueueRecursiveFileRequests(section, d);
			}
		}

		/// <summary>
		/// Sends a local cache removal to the other servers unless it was caused by one of their
		/// requests, in which case the ignore entry is consumed instead.
		/// </summary>
		private void HandleRemovedCache(string key, object val, CacheItemRemovedReason reason)
		{
			if (!RemoveLoopBackIgnore(key))
			{
                SubscriptionCommunicator.Instance.EnqueueForReplication(new CacheReplicationRequest(key));
			}
		}

		/// <summary>
		/// Sends a local rename straight to the communicator rather than through the local queue,
		/// then wakes the queue thread; renames staged by this server through TEMP_FILEEXT are
		/// dropped by name.
		/// </summary>
		private void HandleFileRename(object sender, RenamedEventArgs e)
		{
			if (e.OldFullPath.IndexOf(TEMP_FILEEXT) > -1 || e.FullPath.IndexOf(TEMP_FILEEXT) > -1)
			{
				return;
			}

			string section = (string)m_watchers[sender];
			// The type is read from the new path, since the old one no longer exists.
			FileInfo fileInfo = new FileInfo(e.FullPath);

			FileType fileType = ((fileInfo.Attributes & FileAttributes.Directory) != 0)
				? FileType.Directory
				: FileType.File;

			string newName = null;

			if ((fileInfo.Attributes & FileAttributes.Directory) != 0)
			{
				newName = CorrectCase(new DirectoryInfo(e.FullPath), e.Name);
			}
			else
			{
				newName = CorrectCase(fileInfo, e.Name);
			}

            SubscriptionCommunicator.Instance.EnqueueForReplication(new FileRenameRequest(section, e.OldName, newName, fileType));
			m_queueEvent.Set();
		}

		/// <summary>
		/// Runs forever on the background thread: waits for a signal or two seconds, pings the
		/// communicator, then drains the queue in order while the connection is not being
		/// re-established.
		/// </summary>
		private void ProcessQueue()
		{
			while(true)
			{
				//continuously dump the queue when containing items
				m_queueEvent.WaitOne(2000, true);

				try
				{
                    SubscriptionCommunicator.Instance.Ping(); 
				}
                catch (Exception e)
                {
                    WriteLogEntry("Ping Exception: " + e.Message + "|" + e.StackTrace, EventLogEntryType.Warning);
                }

                while (m_requestQueue.Count > 0 && !SubscriptionCommunicator.Instance.IsConnectionReestablishing)
				{
					// The head is only peeked here and dequeued once it is handed over or given
					// up; this thread is the only one that dequeues, so Dequeue removes the same
					// request.
					FileReplicationRequest request = (FileReplicationRequest)m_requestQueue.Peek();

					try
					{
						//to guarantee file is ready for send (we're on a separate thread).
						if ((request.Action == FileRequestAction.Download) && (request.FileType == FileType.File))
						{
							string fullPath = Path.Combine(SectionSettings.GetSectionPath(request.Section), request.FilePath);

							// Opening for write throws while another process holds the file or
							// once it is gone, which sends the request to the retry path below.
							FileStream fs = new FileStream(fullPath, FileMode.Open, FileAccess.Write);
							fs.Close();
						}

						//send request on opened file
						SubscriptionCommunicator.Instance.EnqueueForReplication(request);

                        //if no exception is thrown, the file was successfully enqueued - remove it from queue and failcount collection
						m_failCount.Remove(request);
						m_requestQueue.Dequeue();
					}
					catch (Exception e)
					{
                        WriteLogEntry("Queue Exception: " + e.Message + "|" + e.StackTrace, EventLogEntryType.Warning);

						// Counts run from 0: the first five failures each add one and wait a
						// second, and the sixth finds 5 and drops the request, so one request can
						// hold up the queue for about five seconds.
						if (!m_failCount.Contains(request))
						{
							m_failCount.Add(request, 0);
						}
						
						int failCount = (int)m_failCount[request];

						if (failCount >= MAX_ALLOWED_FAILURES)
						{
							m_requestQueue.Dequeue();
							m_failCount.Remove(request);
							
							WriteLogEntry("Trashed a request that reached the max failures limit", EventLogEntryType.Warning);
						}
						else
						{
							m_failCount[request] = failCount + 1;
							Thread.Sleep(1000); //(if the file is locked we wait 1 sec before trying again)
						}
					}
				}
            }
		}

		/// <summary>
		/// Rebuilds the path with on-disk casing from the root down: the parent is corrected first,
		/// then searched for this name. Returns dir unchanged at the root or when nothing matches,
		/// and repeats the step on an IOException.
		/// </summary>
		private DirectoryInfo CorrectCase(DirectoryInfo dir)
		{
			//attempt recursive correction of full path
			
		    do 
			{
				try 
				{
					if (dir.Parent == null)
					{
						//reached the top, no correction possible
						return dir;
					}
					else 
					{
						DirectoryInfo[] hit = CorrectCase(dir.Parent).GetDirectories(dir.Name);
						
						if (hit.Length > 0)
						{
							return new DirectoryInfo(hit[0].FullName);
						}
						else 
						{
							return dir;
						}
					}
				}
				catch (IOException)
				{
					continue;
				}
			}
		    while (true);
		}

		private string CorrectCase(DirectoryInfo dir, string virtualPath)
		{
			DirectoryInfo correctedInfo = CorrectCase(dir);

			// Keeps only the tail as long as the watcher's relative name; e.g. name docs\img (8
			// characters) against C:\Site\Docs\Img gives Docs\Img.
			return correctedInfo.FullName.Substring(correctedInfo.FullName.Length - virtualPath.Length);
		}

		/// <summary>
		/// Corrects the directory, then looks the file name up in it, keeping the file as given
		/// when nothing matches; the tail is cut as in the directory overload.
		/// </summary>
		private string CorrectCase(FileInfo file, string virtualPath)
		{
			DirectoryInfo dir = CorrectCase(file.Directory);
			
			FileInfo[] hit = null;

			do 
			{
				try 
				{
					hit = dir.GetFiles(file.Name);
				}
				catch (IOException)
				{
					continue;
				}
				break;
			}
			while (true);

			FileInfo correctedInfo = null;
			
			if (hit.Length > 0)
			{
				correctedInfo = hit[0];
			}
			else 
			{
				correctedInfo = file;
			}

			return correctedInfo.FullName.Substring(correctedInfo.FullName.Length - virtualPath.Length);
		}

		/// <summary>
		/// Any failure to write the event log is swallowed, so logging never throws into a watcher
		/// callback or the queue thread.
		/// </summary>
		internal static void WriteLogEntry(string message, EventLogEntryType type)
		{
			try
			{
				EventLog.WriteEntry("LormeVexServer Common Replication", message, type);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Only logs the watcher's error; the watcher itself is left as it is.
		/// </summary>
		private void Watcher_Error(object sender, ErrorEventArgs e)
		{
			Exception ex = e.GetException();
			WriteLogEntry("Watcher threw an exception: " + ex.Message + " " + ex.StackTrace, EventLogEntryType.Error);
		}
	}
}
