/*
 * Connects this server to a replication service as a subscriber and relays replication traffic
 * both ways. File replications, renames and protocol objects go through a .NET Remoting handler
 * reached over TCP, while cache-key changes travel as UDP broadcast datagrams on a primary and an
 * alternate port. Callers configure the shared Instance with StartFileReplication and
 * StartCacheReplication, then call Subscribe. If subscribing fails, a background thread retries
 * every ten seconds while outgoing file and rename requests wait in a synchronized queue; they are
 * replayed after reconnection, along with requests the service reports as missed. Incoming
 * notifications are filtered so a server does not act on its own requests before the public events
 * fire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading;


namespace LormeVexServer.Common.Services.Replication.Subscriber
{
    /// <summary>
    /// Identifies a subscriber by name and instance. The cache datagram code sends both and accepts
    /// a datagram only when the name differs from its own and the instance matches, so the instance
    /// groups peers that share cache changes.
    /// </summary>
    public class ReplicationSettings
    {
        private string m_subscriberName;
        private string m_instanceName;
        public ReplicationSettings(string subscriberName, string instanceName)
        {
            m_subscriberName = subscriberName;
            m_instanceName = instanceName;
        }

        public string SubscriberName
        {
            get { return m_subscriberName; }
        }
        public string InstanceName
        {
            get { return m_instanceName; }
        }
    }

    /// <summary>
    /// Holds the ports and broadcast address for UDP cache replication. StartCacheReplication does
    /// nothing unless both ports are non-zero. The socket binds the primary port and falls back to
    /// the alternate, and each send goes to the broadcast address on both ports, so peers bound to
    /// either one receive it.
    /// </summary>
    public class CacheReplicationSettings : ReplicationSettings
    {
        private readonly int m_altSubscriberPort;
        private readonly System.Net.IPAddress m_broadcastAddress;
        private readonly int m_subscriberPort;

        public CacheReplicationSettings(string subscriberName, string instanceName, int subscriberPort, int altSubscriberPort, System.Net.IPAddress broadcastAddress) : base(subscriberName, instanceName)
        {
            m_subscriberPort = subscriberPort;
            m_altSubscriberPort = altSubscriberPort;
            m_broadcastAddress = broadcastAddress;
        }

        public int SubscriberPort
        {
            get { return m_subscriberPort; }
        }
        public int AlternateSubscriberPort
        {
            get { return m_altSubscriberPort; }
        }
        public System.Net.IPAddress BroadcastAddress
        {
            get { return m_broadcastAddress; }
        }
    }

    /// <summary>
    /// Gives the location of the remote replication service. StartFileReplication builds the tcp
    /// URL from these values and skips all setup when the address is null or empty or the port is
    /// zero.
    /// </summary>
    public class FileReplicationSettings : ReplicationSettings
    {
        private string m_address;
        private int m_port;
        public FileReplicationSettings(string subscriberName, string instanceName, string remoteServerAddress, int remoteServerPort) : base(subscriberName, instanceName)
        {
            m_address = remoteServerAddress;
            m_port = remoteServerPort;
        }
        public string ServerAddress
        {
            get { return m_address; }
        }
        public int ServerPort
        {
            get { return m_port; }
        }
    }

    /// <summary>
    /// Uses the single shared instance for both channels. Remoting state (m_requestHandler,
    /// m_subscriber) must be set by StartFileReplication before Subscribe, EndCommunicator or the
    /// EnqueueForReplication overloads for files and renames are used. Cache state is set by
    /// StartCacheReplication.
    /// </summary>
    public class SubscriptionCommunicator
    {
        #region Constants

        /// <summary>
        /// Separates the four datagram fields. PACKET_VERSION is always the first field, and a
        /// receiver drops any datagram that does not start with it.
        /// </summary>
        private const string CRLF = "\r\n";
        private const string PACKET_VERSION = "CRQ11";

        #endregion

        #region Fields

        /// <summary>
        /// Holds the broadcast destinations for outgoing cache datagrams, one per configured port;
        /// both are built only when both ports are non-zero.
        /// </summary>
        private System.Net.IPEndPoint m_altCacheEndPoint;
        private System.Net.IPEndPoint m_cacheEndPoint;
        private CacheReplicationSettings m_cacheReplicationSettings;
        private System.Net.Sockets.Socket m_cacheSocket;
        /// <summary>
        /// Receives the sender address of each datagram. It is reset before every receive, and only
        /// one receive is posted at a time.
        /// </summary>
        private System.Net.EndPoint m_endPoint;
        private FileReplicationSettings m_fileReplicationSettings;
        /// <summary>
        /// Holds file and rename requests made while m_retrying is true. Queue.Synchronized lets
        /// caller threads enqueue while the replay thread peeks and dequeues.
        /// </summary>
        private readonly System.Collections.Queue m_disconnectedQueue = System.Collections.Queue.Synchronized(new System.Collections.Queue());
        private LormeVexServer.Common.Services.Replication.Shared.IRequestHandler m_requestHandler;
        /// <summary>
        /// Set to true when StartSubscriptionRetry starts the retry thread, and set back to false
        /// once a subscription succeeds. While it is true, file and rename requests are queued and
        /// protocol object calls throw SubscriptionDownException.
        /// </summary>
        private bool m_retrying = false;
        private LormeVexServer.Common.Services.Replication.Shared.ISubscriber m_subscriber;
        /// <summary>
        /// Serves as the single receive buffer, reused for every datagram. The next receive is
        /// posted only after the current datagram is handled, so the contents are not overwritten
        /// mid-parse.
        /// </summary>
        private readonly byte[] m_cacheBuff = new byte[4096];

        #endregion

        public bool IsConnectionReestablishing
        {
            get { return m_retrying; }
        }

        /// <summary>
        /// Returns the one object created by the static initializer of m_communicator;
        /// EndCommunicator also goes through it.
        /// </summary>
        public static SubscriptionCommunicator Instance
        {
            get { return m_communicator; }
        }
        
        /// <summary>
        /// Registers m_subscriber with the service and logs the result. On any exception it logs
        /// the error and starts the background retry, but it still returns the subscriber, so the
        /// caller gets it even while the service is unreachable.
        /// </summary>
        public LormeVexServer.Common.Services.Replication.Shared.ISubscriber Subscribe()
        {
            try
            {
                Subscribe(m_subscriber);
                WriteLogEntry("Subscribed to Replication Service", System.Diagnostics.EventLogEntryType.Information);
            }
            catch (System.Exception ex)
            {
                WriteLogEntry("Failed to Subscribe to Replication Service" + System.Environment.NewLine + ex.Message + ' ' + ex.StackTrace, System.Diagnostics.EventLogEntryType.Error);
                StartSubscriptionRetry();
            }

            return m_subscriber;
        }

        /// <summary>
        /// Starts the replay thread only after registration succeeds. If registration throws, no
        /// replay thread is started here, and the exception reaches the caller, which is
        /// Subscribe() or RetrySubscription.
        /// </summary>
        private void Subscribe(LormeVexServer.Common.Services.Replication.Shared.ISubscriber subscriber)
        {
            m_requestHandler.Subscribe(m_subscriber);
            StartMissedReplicationRequestsThread();
        }

        private void StartMissedReplicationRequestsThread()
        {
            // Catches everything inside the thread body, because an unhandled exception on a
            // thread would end the process; a failure here is logged instead.
            var t = new System.Threading.Thread(() =>
            {
                try
                {
                    FireMissedReplicationRequests();
                }
                catch (System.Exception e)
                {
                    WriteLogEntry("Failed to send missed Replication Requests" + System.Environment.NewLine + e.Message + ' ' + e.StackTrace, System.Diagnostics.EventLogEntryType.Error);
                }
            });
            // Runs as a background thread, so a replay in progress does not keep the process alive
            // at shutdown.
            t.IsBackground = true;
            t.Name = "FireMissedReplicationRequests Thread";
            t.Start();
        }

        private void FireMissedReplicationRequests()
        {
            System.Threading.Thread.Sleep(1000);
            WriteLogEntry("Sending any missed Replication Requests", System.Diagnostics.EventLogEntryType.Information);
            
            // Replays queued requests in FIFO order. Each request is peeked and dequeued only
            // after it has been handed on, so a request whose send throws stays at the head; the
            // loop ends and the remaining items wait for the next replay. A request of any other
            // type is dequeued without being sent.
            while (m_disconnectedQueue.Count > 0)
            {
                LormeVexServer.Common.Services.Replication.Shared.IReplicationRequest request = (LormeVexServer.Common.Services.Replication.Shared.IReplicationRequest) m_disconnectedQueue.Peek();
                if (request is LormeVexServer.Common.Services.Replication.Shared.FileReplicationRequest)
                    m_requestHandler.EnqueueForReplication((LormeVexServer.Common.Services.Replication.Shared.FileReplicationRequest) request);
                else if (request is LormeVexServer.Common.Services.Replication.Shared.FileRenameRequest)
                    m_requestHandler.EnqueueForReplication((LormeVexServer.Common.Services.Replication.Shared.FileRenameRequest) request);
                else if (request is LormeVexServer.Common.Services.Replication.Shared.CacheReplicationRequest)
                    m_requestHandler.EnqueueForReplication((LormeVexServer.Common.Services.Replication.Shared.CacheReplicationRequest) request);
                m_disconnectedQueue.Dequeue();
            }

            WriteLogEntry("Getting any missed Replication Requests", System.Diagnostics.EventLogEntryType.Information);
            // Asks the service for requests this subscriber missed and dispatches each one to the
            // same handlers as live notifications. File and rename requests therefore pass the
            // same self and section checks, and cache requests go straight to
            // CacheReplicationNotification.
            LormeVexServer.Common.Services.Replication.Shared.IReplicationRequest[] missedRequests = m_requestHandler.GetMissedReplicationRequests();
            foreach (LormeVexServer.Common.Services.Replication.Shared.IReplicationRequest replicationRequest in missedRequests)
            {
                if (replicationRequest is LormeVexServer.Common.Services.Replication.Shared.FileReplicationRequest)
                    HandleFileReplicationNotification(new LormeVexServer.Common.Services.Replication.Shared.FileReplicationEventArgs((LormeVexServer.Common.Services.Replication.Shared.FileReplicationRequest) replicationRequest));
                else if (replicationRequest is LormeVexServer.Common.Services.Replication.Shared.CacheReplicationRequest)
                    HandleCacheReplicationNotification(new LormeVexServer.Common.Services.Replication.Shared.CacheReplicationEventArgs((LormeVexServer.Common.Services.Replication.Shared.CacheReplicationRequest) replicationRequest));
                else if (replicationRequest is LormeVexServer.Common.Services.Replication.Shared.FileRenameRequest)
                    HandleFileRenameNotification(new LormeVexServer.Common.Services.Replication.Shared.FileRenameEventArgs((LormeVexServer.Common.Services.Replication.Shared.FileRenameRequest) replicationRequest));
            }
        }

        /// <summary>
        /// Stamps the request with this subscriber's name and instance, so every receiver can
        /// recognise and skip its own requests in HandleFileReplicationNotification.
        /// </summary>
        public void EnqueueForReplication(LormeVexServer.Common.Services.Replication.Shared.FileReplicationRequest request)
        {
            request.SubscriberName = m_subscriber.Name;
            request.SubscriberInstance = m_subscriber.Instance;

            if (m_retrying)
                m_disconnectedQueue.Enqueue(request);
            else
                m_requestHandler.EnqueueForReplication(request);
        }

        /// <summary>
        /// Shares the same queue as file replications, so a rename made during an outage is
        /// replayed in order relative to them.
        /// </summary>
        public void EnqueueForReplication(LormeVexServer.Common.Services.Replication.Shared.FileRenameRequest request)
        {
            request.SubscriberName = m_subscriber.Name;
            request.SubscriberInstance = m_subscriber.Instance;

            if (m_retrying)
                m_disconnectedQueue.Enqueue(request);
            else
                m_requestHandler.EnqueueForReplication(request);
        }

        /// <summary>
        /// Protocol object calls return a result and are never queued. While the connection is
        /// being re-established, the caller gets SubscriptionDownException and must try again
        /// later.
        /// </summary>
        public object RequestProtocolObject(LormeVexServer.Common.Services.Replication.Shared.Modules.ProtocolObject request)
        {
            request.Subscriber = m_subscriber;

            if (m_retrying)
                throw new SubscriptionDownException();
            
            return m_requestHandler.RequestProtocolObject(request);
        }

        /// <summary>
        /// Follows the same rules as RequestProtocolObject: the subscriber is stamped first, then
        /// the call either throws while retrying or goes straight to the handler.
        /// </summary>
        public object RespondProtocolObject(LormeVexServer.Common.Services.Replication.Shared.Modules.ProtocolObject response)
        {
            response.Subscriber = m_subscriber;

            if (m_retrying)
                throw new SubscriptionDownException();
            
            return m_requestHandler.RespondProtocolObject(response);
        }

        /// <summary>
        /// Raises the event only when the request came from another subscriber name, a listener is
        /// attached and SectionSettings returns a path for its section; otherwise the request is
        /// dropped silently. The path serves only as this check and is not passed on.
        /// </summary>
        private void HandleFileReplicationNotification(LormeVexServer.Common.Services.Replication.Shared.FileReplicationEventArgs args)
        {
            string sectionPath = LormeVexServer.Common.Services.Replication.Shared.SectionSettings.GetSectionPath(args.ReplicationRequest.Section);
            bool fireEvent = args.ReplicationRequest.SubscriberName != m_subscriber.Name;

            if (fireEvent && (FileReplicationNotification != null) && (sectionPath != null))
            {
                FileReplicationNotification(args);
            }
        }

        /// <summary>
        /// Applies the same three checks as file notifications, comparing the rename request's
        /// SubscriberName and section.
        /// </summary>
        private void HandleFileRenameNotification(LormeVexServer.Common.Services.Replication.Shared.FileRenameEventArgs args)
        {
            string sectionPath = LormeVexServer.Common.Services.Replication.Shared.SectionSettings.GetSectionPath(args.RenameRequest.Section);
            bool fireEvent = args.RenameRequest.SubscriberName != m_subscriber.Name;
            
            if (fireEvent && (FileRenameNotification != null) && (sectionPath != null))
            {
                FileRenameNotification(args);
            }
        }

        /// <summary>
        /// Stores the settings even when no socket will be made. For example, settings with a zero
        /// alternate port pass the null check in the cache EnqueueForReplication, but m_cacheSocket
        /// stays null and nothing is sent. When both ports are set, BindSocket blocks this call
        /// until one port binds.
        /// </summary>
        public void StartCacheReplication(CacheReplicationSettings settings)
        {
            m_cacheReplicationSettings = settings;
            if ((settings != null) && (settings.SubscriberPort != 0) && (settings.AlternateSubscriberPort != 0))
            {
                m_cacheEndPoint = new System.Net.IPEndPoint(settings.BroadcastAddress, settings.SubscriberPort);
                m_altCacheEndPoint = new System.Net.IPEndPoint(settings.BroadcastAddress, settings.AlternateSubscriberPort);
                BindSocket();
                SetupCacheDatagramReceive();
            }
        }

        /// <summary>
        /// Reaches the replication service at the address and port of the settings (Remoting over TCP,
        /// object "RequestHandler") and makes the subscriber the service calls back, whose requests are
        /// handed on to this communicator's notifications. Subscribe() then registers it.
        /// </summary>
        public void StartFileReplication(FileReplicationSettings settings)
        {
            m_fileReplicationSettings = settings;
            if ((settings != null) && !string.IsNullOrEmpty(settings.ServerAddress) && (settings.ServerPort != 0))
            {
                RegisterRemotingChannel();
                // Activator.GetObject returns a proxy without contacting the server, so an
                // unreachable service is reported only on the first call, typically in Subscribe.
                m_requestHandler = (LormeVexServer.Common.Services.Replication.Shared.IRequestHandler) System.Activator.GetObject(
                    typeof(LormeVexServer.Common.Services.Replication.Shared.IRequestHandler),
                    "tcp://" + settings.ServerAddress + ":" + settings.ServerPort + "/RequestHandler");
                // Routes incoming callbacks through the same handlers used for replayed requests,
                // so live and missed requests are filtered identically.
                var subscriber = new ReplicationSubscriber(settings.SubscriberName, settings.InstanceName);
                subscriber.FileReplicationNotification += HandleFileReplicationNotification;
                subscriber.FileRenameNotification += HandleFileRenameNotification;
                subscriber.CacheReplicationNotification += HandleCacheReplicationNotification;
                subscriber.ProtocolObjectReplicationNotification += HandleProtocolObjectNotification;
                m_subscriber = subscriber;
            }
        }

        /// <summary>
        /// Registers the remoting channel at most once per process: if a channel named "tcp" (the
        /// TcpChannel default name) is already registered, it is reused.
        /// </summary>
        private static void RegisterRemotingChannel()
        {
            if (System.Runtime.Remoting.Channels.ChannelServices.GetChannel("tcp") != null)
                return;

            // The service calls the subscriber back and receivers read file content from the sending
            // server, so this server listens too (on a port of the system's choosing).
            var serverProvider = new System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider();
            // Sets the server sink to Full, so incoming calls may carry types that the default Low
            // level refuses, such as object references passed from the other side.
            serverProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;
            var properties = new System.Collections.Hashtable();
            properties["port"] = 0;
            System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(new System.Runtime.Remoting.Channels.Tcp.TcpChannel(
                properties, new System.Runtime.Remoting.Channels.BinaryClientFormatterSinkProvider(), serverProvider), false);
        }

        /// <summary>
        /// Swallows any failure, neither logging it nor starting a retry, so a ping to a down
        /// service tells the caller nothing. It does nothing when StartFileReplication has not set
        /// up a handler.
        /// </summary>
        public void Ping()
        {
            if (m_requestHandler != null)
            {
                try
                {
                    m_requestHandler.Ping();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Skips objects whose sender name equals this subscriber's; a null Subscriber gives a null
        /// name and passes. When SoleReceiver is set, only that named subscriber raises the event;
        /// for example, with SoleReceiver "B", subscriber "C" drops the object.
        /// </summary>
        private void HandleProtocolObjectNotification(LormeVexServer.Common.Services.Replication.Shared.Modules.ProtocolObjectEventArgs args)
        {
            var subName = args.ReplicationRequest.Subscriber != null ? args.ReplicationRequest.Subscriber.Name : null;

            if (subName != m_subscriber.Name)
                if ((args.ReplicationRequest.SoleReceiver == null || args.ReplicationRequest.SoleReceiver.Name == m_subscriber.Name) &&
                    (ProtocolObjectReplicationNotification != null))
                    ProtocolObjectReplicationNotification(args);
        }

        #region Events
        /// <summary>
        /// These events are raised on whichever thread delivers the request: a remoting callback
        /// thread, the replay thread or a socket callback thread.
        /// </summary>
        public event LormeVexServer.Common.Services.Replication.Shared.Modules.ProtocolObjectReplicationEventHandler ProtocolObjectReplicationNotification;
        public event LormeVexServer.Common.Services.Replication.Shared.CacheReplicationEventHandler CacheReplicationNotification;
        public event LormeVexServer.Common.Services.Replication.Shared.FileReplicationEventHandler FileReplicationNotification;
        public event LormeVexServer.Common.Services.Replication.Shared.FileRenameEventHandler FileRenameNotification;
        #endregion

        /// <summary>
        /// Ends the subscription through the shared instance's handler, which StartFileReplication
        /// must have set.
        /// </summary>
        public static void EndCommunicator()
        {
            Instance.m_requestHandler.EndSubscription();
        }

        /// <summary>
        /// Any failure while writing to the event log is swallowed, so logging never breaks a
        /// replication or recovery path.
        /// </summary>
        private void WriteLogEntry(string message, System.Diagnostics.EventLogEntryType type)
        {
            try
            {
                System.Diagnostics.EventLog.WriteEntry("LormeVexServer Common Replication", message, type);
            }
            catch (System.Exception)
            {
                //ignore
            }
        }

        #region Communication Recovery Operations

        /// <summary>
        /// Logs the warning on every call but starts at most one retry thread. The second
        /// m_retrying test inside lock(this) stops two callers that fail at the same moment from
        /// both starting threads.
        /// </summary>
        private void StartSubscriptionRetry()
        {
            WriteLogEntry("Lost Connection to Replication Service, trying to reconnect.", System.Diagnostics.EventLogEntryType.Warning);
            if (!m_retrying)
            {
                lock (this)
                {
                    if (!m_retrying)
                    {
                        m_retrying = true;
                        var t = new System.Threading.Thread(RetrySubscription);
                        t.IsBackground = true;
                        t.Name = "SubscriptionCommunicator Connection Retry Thread";
                        t.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Tries every ten seconds until it succeeds. Only the first failure is logged, so an
        /// hour-long outage writes one error entry rather than 360 (3600 s / 10 s).
        /// </summary>
        private void RetrySubscription()
        {
            var subscribed = false;
            var time = 0;
            while (!subscribed)
            {
                try
                {
                    Subscribe(m_subscriber);
                    subscribed = true;
                    // Clears the flag once Subscribe returns, so new requests go straight to the
                    // handler while the replay thread started by Subscribe drains the queue after
                    // its one-second wait.
                    m_retrying = false;
                }
                catch (LormeVexServer.Common.Services.Replication.Shared.AlreadySubscribedException)
                {
                    // Treats AlreadySubscribedException as success. Because the private Subscribe
                    // threw before starting the replay thread, the thread is started here instead.
                    subscribed = true;
                    m_retrying = false;
                    StartMissedReplicationRequestsThread();
                    break;
                }
                catch (System.Exception e)
                {
                    if (time == 0)
                    {
                        WriteLogEntry("Failed to Subscribe to Replication Service" + System.Environment.NewLine + e.Message + ' ' + e.StackTrace, System.Diagnostics.EventLogEntryType.Error);
                    }
                }
                time++;

                // Also runs once after a successful Subscribe, since only the AlreadySubscribed
                // path breaks out; in that case the reconnection entry is logged about ten seconds
                // later.
                System.Threading.Thread.Sleep(10000);
            }
            WriteLogEntry("Reestablished Connection to Replication Service.", System.Diagnostics.EventLogEntryType.Information);
        }

        #endregion

        #region Cache Replication Operations

        /// <summary>
        /// Loops until a port binds, trying the primary and then the alternate with a 500 ms pause
        /// between rounds. Each failed attempt logs a warning, so a blocked machine writes two
        /// warnings per round.
        /// </summary>
        private void BindSocket()
        {
            while (true)
            {
                if (BindPrimarySocket())
                {
                    WriteLogEntry("Successfully bound to primary cache socket.", System.Diagnostics.EventLogEntryType.Information);
                    break;
                }
                if (BindAlternateSocket())
                {
                    WriteLogEntry("Successfully bound to alternate cache socket.", System.Diagnostics.EventLogEntryType.Information);
                    break;
                }
                System.Threading.Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Creates an IPv4 UDP socket with the Broadcast option, which sending to a broadcast
        /// address requires, and 64 KB send and receive buffers.
        /// </summary>
        private void SetupCacheSocket(System.Net.IPEndPoint endPoint)
        {
            m_cacheSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
            m_cacheSocket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.Broadcast, 1);
            m_cacheSocket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReceiveBuffer, 65536);
            m_cacheSocket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.SendBuffer, 65536);
            m_cacheSocket.Bind(endPoint);
        }

        private bool BindPrimarySocket()
        {
            try
            {
                // Binds IPAddress.Any on the primary port, so datagrams arriving on any local
                // interface are received.
                var localEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, m_cacheReplicationSettings.SubscriberPort);
                SetupCacheSocket(localEndPoint);
                return true;
            }
            catch (System.Exception e)
            {
                WriteLogEntry("Failed to bind primary cache socket: " + e.Message + ' ' + e.StackTrace, System.Diagnostics.EventLogEntryType.Warning);
            }

            return false;
        }

        private bool BindAlternateSocket()
        {
            try
            {
                var localEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, m_cacheReplicationSettings.AlternateSubscriberPort);
                SetupCacheSocket(localEndPoint);
                return true;
            }
            catch (System.Exception e)
            {
                WriteLogEntry("Failed to bind alternate cache socket: " + e.Message + ' ' + e.StackTrace, System.Diagnostics.EventLogEntryType.Warning);
            }

            return false;
        }

        private void SetupCacheDatagramReceive()
        {
            // Resets the sender placeholder to Any:0; EndReceiveFrom fills it in. Each receive
            // accepts up to 4096 bytes into m_cacheBuff.
            m_endPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
            m_cacheSocket.BeginReceiveFrom(m_cacheBuff, 0, m_cacheBuff.Length, System.Net.Sockets.SocketFlags.None, ref m_endPoint, OnReceiveCacheDatagram, null);
        }

        /// <summary>
        /// Uses two separate try blocks, so the next receive is posted even when reading or parsing
        /// the current datagram throws. If posting itself fails, the error is logged and no further
        /// datagrams are received on this socket.
        /// </summary>
        private void OnReceiveCacheDatagram(System.IAsyncResult ar)
        {
            try
            {
                var packetLength = m_cacheSocket.EndReceiveFrom(ar, ref m_endPoint);
                // Returns null for datagrams without the version prefix, from this subscriber's
                // own name or from another instance, so those raise nothing.
                var key = GetCacheKey(m_cacheBuff, packetLength);
                if (key != null)
                {
                    HandleCacheReplicationNotification(new LormeVexServer.Common.Services.Replication.Shared.CacheReplicationEventArgs(new LormeVexServer.Common.Services.Replication.Shared.CacheReplicationRequest(key)));
                }
            }
            catch (System.Exception e)
            {
                WriteLogEntry("Failed to receive Cache Datagram: " + e.Message + ' ' + e.StackTrace, System.Diagnostics.EventLogEntryType.Warning);
            }
            try
            {
                SetupCacheDatagramReceive();
            }
            catch (System.Exception e)
            {
                WriteLogEntry("Failed to setup asynchronous receive: " + e.Message + ' ' + e.StackTrace, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Does not check m_retrying, because UDP cache replication is independent of the remoting
        /// subscription. The same datagram is sent to both the primary and the alternate port. It
        /// returns silently when cache replication was never configured.
        /// </summary>
        public void EnqueueForReplication(LormeVexServer.Common.Services.Replication.Shared.CacheReplicationRequest request)
        {
            if (m_cacheReplicationSettings == null)
                return;
            try
            {
                var data = GetCacheDatagram(request.Key);
                if (m_cacheSocket != null)
                {
                    m_cacheSocket.SendTo(data, m_cacheEndPoint);
                    m_cacheSocket.SendTo(data, m_altCacheEndPoint);
                }
            }
            catch (System.Exception e)
            {
                WriteLogEntry("Failed to send Cache Datagram: " + e.Message + '|' + e.StackTrace, System.Diagnostics.EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// Lays out the datagram as version, name, instance and key, separated by CRLF. For
        /// example, name "A", instance "X" and key "k1" give "CRQ11\r\nA\r\nX\r\nk1".
        /// Encoding.Default follows the machine's code page, so sender and receiver must share it
        /// for non-ASCII text.
        /// </summary>
        private byte[] GetCacheDatagram(string key)
        {
            var encoding = System.Text.Encoding.Default;
            return encoding.GetBytes(PACKET_VERSION + CRLF +
                                     m_cacheReplicationSettings.SubscriberName + CRLF +
                                     m_cacheReplicationSettings.InstanceName + CRLF +
                                     key);
        }

        /// <summary>
        /// Splits on '\r' and '\n' as separate characters and removes empty entries, so each CRLF
        /// leaves nothing behind. Exactly four parts are required: an empty instance gives three
        /// parts, and a key containing a line break gives five; either one throws, and
        /// OnReceiveCacheDatagram logs it.
        /// </summary>
        private string GetCacheKey(byte[] buff, int received)
        {
            var cacheDatagram = System.Text.Encoding.Default.GetString(buff, 0, received);
            if (cacheDatagram.StartsWith(PACKET_VERSION))
            {
                var parts = cacheDatagram.Split(CRLF.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 4)
                    throw new ApplicationException("Cache packet format invalid.");
                
                var subscriberName = parts[1];
                var subscriberInstance = parts[2];
                var key = parts[3];

                if (subscriberName != m_cacheReplicationSettings.SubscriberName &&
                    subscriberInstance == m_cacheReplicationSettings.InstanceName)
                    return key;
            }
            return null;
        }

        /// <summary>
        /// Applies no self-filtering here: live cache datagrams are filtered in GetCacheKey, while
        /// missed cache requests from the service arrive unfiltered.
        /// </summary>
        private void HandleCacheReplicationNotification(LormeVexServer.Common.Services.Replication.Shared.CacheReplicationEventArgs args)
        {
            if (CacheReplicationNotification != null)
            {
                CacheReplicationNotification(args);
            }
        }

        #endregion

        #region Singleton

        /// <summary>
        /// The type initializer creates this instance once, and the Instance property returns it.
        /// </summary>
        private static readonly SubscriptionCommunicator m_communicator = new SubscriptionCommunicator();

        #endregion
    }

    /// <summary>
    /// Thrown by RequestProtocolObject and RespondProtocolObject while the retry thread is running,
    /// so callers can catch it and try again once the connection is back.
    /// </summary>
    public class SubscriptionDownException : System.Exception
    {
        public SubscriptionDownException() : base("The Replication Subscription is down. Trying to reconnect.")
        {
        }
    }
}
