/*
 * Base for one shared WCF duplex service that tracks clients by session id and pushes serialized
 * objects to them over their callback channels. Every incoming Operation first registers the
 * caller's session, then deserializes the body against the known types. A DisconnectMessage
 * removes the client, a ConnectMessage only registers it, and anything else goes to OnMessage.
 * Subclasses supply extra known types, react through OnConnected, OnDisconnected and OnMessage,
 * and send with PushToAllClients or PushMessageToClient. The client map is copied under a lock on
 * every change and then swapped in, so readers use a snapshot without locking.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace LormeVexServer.Modules.ZensaRex.Services
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public abstract class AbstractDuplexService : IUniversalDuplexContract
    {
        /// <summary>
        /// Types the serializer accepts when reading incoming bodies and writing pushed ones; built
        /// once in the constructor.
        /// </summary>
        private readonly List<Type> knownTypes;
        private readonly object syncRoot = new object();
        /// <summary>
        /// After construction this map is replaced but never edited. AddClient and RemoveClient
        /// build a copy and assign it, so a reference taken earlier stays unchanged while another
        /// thread edits.
        /// </summary>
        private Dictionary<string, IUniversalDuplexContractAsync> clients = new Dictionary<string, IUniversalDuplexContractAsync>();

        protected AbstractDuplexService(IEnumerable<Type> possibleTypes)
        {
            // Connect and disconnect messages are added so the base can recognise them whatever
            // types the subclass passes.
            knownTypes = new List<Type>(possibleTypes);
            knownTypes.Add(typeof (ConnectMessage));
            knownTypes.Add(typeof (DisconnectMessage));
        }

        protected virtual void OnConnected(string sessionId)
        {
        }

        protected virtual void OnDisconnected(string sessionId)
        {
        }

        protected virtual void OnMessage(string sessionId, object message)
        {
        }

        /// <summary>
        /// Returns the key view of the map current at the time of the call. Because the map is
        /// replaced rather than edited, that view keeps the sessions as they were when read.
        /// </summary>
        protected ICollection<string> ClientSessions
        {
            get { return clients.Keys; }
        }

        /// <summary>
        /// Iterates a snapshot, so clients joining during the loop are missed, and clients that
        /// left are skipped by PushMessageToClient.
        /// </summary>
        protected void PushToAllClients(object message)
        {
            foreach (string clientSessionId in ClientSessions)
            {
                PushMessageToClient(clientSessionId, message);
            }
        }

        protected void PushMessageToClient(string clientSessionId, object message)
        {
            IUniversalDuplexContractAsync clientChannel;
            // A client that left after the caller took its list of sessions is skipped.
            if (!clients.TryGetValue(clientSessionId, out clientChannel))
            {
                return;
            }
            // ObjectBodyWriter writes the body with the same known types, so the client must know
            // the object's data contract to read it.
            Message myMessage = Message.CreateMessage(MessageVersion.Soap11, "urn:none", new ObjectBodyWriter(message, knownTypes));
            // The state carries the channel and session id, so completion can end the call and, on
            // failure, drop that client.
            IAsyncResult ar = clientChannel.BeginOperation(myMessage, OnPushMessageComplete, new PushMessageState(clientChannel, clientSessionId));
            // if synchronously completed, complete here because our callback won't get called
            if (ar.CompletedSynchronously)
            {
                CompletePushMessage(ar);
            }
        }

        /// <summary>
        /// Callback passed to BeginOperation. Together with the check in PushMessageToClient, it
        /// makes EndOperation run once per push.
        /// </summary>
        private void OnPushMessageComplete(IAsyncResult asyncResult)
        {
            // if async completed, call CompletePushMessage
            if (asyncResult.CompletedSynchronously)
            {
                return;
            }
            CompletePushMessage(asyncResult);
        }

        /// <summary>
        /// A timeout leaves the client registered. Any other failure from EndOperation runs
        /// OnDisconnected and removes the session.
        /// </summary>
        private void CompletePushMessage(IAsyncResult asyncResult)
        {
            IUniversalDuplexContractAsync channel = ((PushMessageState) asyncResult.AsyncState).Channel;
            try
            {
                channel.EndOperation(asyncResult);
            }
            catch (TimeoutException)
            {
                // could not receive within the timeout specified by OperationTimeout in the config
            }
            catch (Exception)
            {
                // this is here to keep this service from dying if the client disconnected unexpectedly
                string clientChannel = ((PushMessageState) asyncResult.AsyncState).SessionId;
                ClientDisconnected(clientChannel);
            }
        }

        /// <summary>
        /// Runs for every message a client sends. AddClient ignores a session it already knows, so
        /// OnConnected runs only for the first message of each session.
        /// </summary>
        void IUniversalDuplexContract.Operation(Message message)
        {
            IUniversalDuplexContractAsync channel = OperationContext.Current.GetCallbackChannel<IUniversalDuplexContractAsync>();
            string sessionId = OperationContext.Current.Channel.SessionId;
            AddClient(sessionId, channel);

            XmlReader bodyReader = message.GetReaderAtBodyContents();
            // A new serializer is built per call with root type object, so the body must carry one
            // of the known types to be read.
            var dcs = new DataContractSerializer(typeof (object), knownTypes);

            object content = dcs.ReadObject(bodyReader);
            // A disconnect runs OnDisconnected and removes the session, and it never reaches
            // OnMessage.
            if (content is DisconnectMessage)
            {
                ClientDisconnected(sessionId);
                return;
            }
            // Connect messages only register the session, which AddClient has already done above.
            if (!(content is ConnectMessage))
            {
                OnMessage(sessionId, content);
            }
        }

        /// <summary>
        /// AddClient hooks this to the channel's Closing event, so a channel that closes without
        /// sending DisconnectMessage is still removed.
        /// </summary>
        private void Channel_Closing(object sender, EventArgs e)
        {
            var channel = (IContextChannel) sender;
            ClientDisconnected(channel.SessionId);
        }

        /// <summary>
        /// OnDisconnected runs before removal, so the session is still in ClientSessions during
        /// that call. Nothing here stops OnDisconnected from running more than once for a session,
        /// for example after a DisconnectMessage followed by Closing.
        /// </summary>
        private void ClientDisconnected(string sessionId)
        {
            OnDisconnected(sessionId);
            RemoveClient(sessionId);
        }

        private void AddClient(string sessionId, IUniversalDuplexContractAsync channel)
        {
            lock (syncRoot)
            {
                if (clients.ContainsKey(sessionId))
                {
                    return;
                }
                Dictionary<string, IUniversalDuplexContractAsync> newClients = Clone(clients);
                newClients.Add(sessionId, channel);
                clients = newClients;
                // Subscribed only on first registration and inside the lock, on the current
                // operation's channel, which belongs to the caller; OnConnected also runs under
                // the lock.
                OperationContext.Current.Channel.Closing += Channel_Closing;
                OnConnected(sessionId);
            }
        }

        private void RemoveClient(string sessionId)
        {
            lock (syncRoot)
            {
                if (!clients.ContainsKey(sessionId))
                {
                    return;
                }
                Dictionary<string, IUniversalDuplexContractAsync> newClients = Clone(clients);
                newClients.Remove(sessionId);
                clients = newClients;
            }
        }

        /// <summary>
        /// Sized to the existing entry count; used so the published map is never edited in place.
        /// </summary>
        private Dictionary<string, IUniversalDuplexContractAsync> Clone(Dictionary<string, IUniversalDuplexContractAsync> clients)
        {
            var clone = new Dictionary<string, IUniversalDuplexContractAsync>(clients.Count);
            foreach (KeyValuePair<string, IUniversalDuplexContractAsync> client in clients)
            {
                clone.Add(client.Key, client.Value);
            }
            return clone;
        }

        /// <summary>
        /// Defers serialization until WCF writes the message body. base(true) marks the body as
        /// buffered, so it can be written more than once.
        /// </summary>
        private class ObjectBodyWriter : BodyWriter
        {
            private readonly IEnumerable<Type> knowTypes;
            private readonly object o;

            internal ObjectBodyWriter(object o, IEnumerable<Type> knownTypes) : base(true)
            {
                this.o = o;
                knowTypes = knownTypes;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                var dcs = new DataContractSerializer(typeof (object), knowTypes);
                dcs.WriteObject(writer, o);
            }
        }

        /// <summary>
        /// Async state for BeginOperation that pairs the channel to end with the session to drop if
        /// ending fails.
        /// </summary>
        private class PushMessageState
        {
            private readonly IUniversalDuplexContractAsync channel;
            private readonly string sessionId;

            internal PushMessageState(IUniversalDuplexContractAsync channel, string sessionId)
            {
                this.channel = channel;
                this.sessionId = sessionId;
            }

            internal IUniversalDuplexContractAsync Channel
            {
                get { return channel; }
            }

            internal string SessionId
            {
                get { return sessionId; }
            }
        }
    }

    /// <summary>
    /// Empty marker a client sends to register; it carries no data.
    /// </summary>
    [DataContract(Namespace = "http://episerver.com")]
    public class ConnectMessage
    {
        public ConnectMessage()
        {
        }
    }

    /// <summary>
    /// Empty marker a client sends to leave; Operation removes the session when it arrives.
    /// </summary>
    [DataContract(Namespace = "http://episerver.com")]
    public class DisconnectMessage
    {
        public DisconnectMessage()
        {
        }
    }
}
