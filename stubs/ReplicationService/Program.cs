// Stand-in for the replication service of a server farm: the IRequestHandler the subscribers reach
// through Remoting (tcp://<address>:<port>/RequestHandler). Subscribers register with Subscribe; each
// request one of them enqueues is handed to every other subscriber of the same instance (site), on a
// pool thread. Nothing is kept for subscribers that are away (no missed requests), and EndSubscription,
// which does not say who ends, does nothing. Usage: ReplicationService.exe <port> (runs until stdin ends).

using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using LormeVexServer.Common.Services.Replication.Shared;
using LormeVexServer.Common.Services.Replication.Shared.Modules;

namespace LormeVexServer.Stubs.ReplicationService
{
    /// <summary>
    /// Holds one shared subscriber list under a lock and relays requests to the subscribers on pool
    /// threads. Subscribe first drops any entry with the same name and instance, and any entry that
    /// can no longer be asked its name, then adds the new one. Forwarding works on a copy of the
    /// list, so calls run outside the lock; a failed call is only logged. Protocol objects reach
    /// every subscriber except the sender, whatever its instance. Main publishes one handler, whose
    /// lease never expires.
    /// </summary>
    public class RequestHandler : MarshalByRefObject, IRequestHandler
    {
        private readonly List<ISubscriber> m_subscribers = new List<ISubscriber>();

        public void Ping()
        {
        }

        public void Subscribe(ISubscriber subscriber)
        {
            string name = subscriber.Name;
            string instance = subscriber.Instance;
            lock (m_subscribers)
            {
                m_subscribers.RemoveAll(delegate(ISubscriber s) { return Is(s, name, instance); });
                m_subscribers.Add(subscriber);
            }
            Console.WriteLine("subscribed " + name + " (" + instance + ")");
        }

        public void EndSubscription()
        {
        }

        public IReplicationRequest[] GetMissedReplicationRequests()
        {
            return new IReplicationRequest[0];
        }

        public void EnqueueForReplication(FileRenameRequest request)
        {
            Forward(request, delegate(ISubscriber s) { s.HandleReplicationRequest(request); });
        }

        public void EnqueueForReplication(FileReplicationRequest request)
        {
            Forward(request, delegate(ISubscriber s) { s.HandleReplicationRequest(request); });
        }

        public void EnqueueForReplication(CacheReplicationRequest request)
        {
            Forward(request, delegate(ISubscriber s) { s.HandleReplicationRequest(request); });
        }

        public object RequestProtocolObject(ProtocolObject request)
        {
            ForwardProtocolObject(request);
            return null;
        }

        public object RespondProtocolObject(ProtocolObject response)
        {
            ForwardProtocolObject(response);
            return null;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        private void ForwardProtocolObject(ProtocolObject protocolObject)
        {
            string sender = protocolObject.Subscriber != null ? protocolObject.Subscriber.Name : null;
            foreach (ISubscriber subscriber in Subscribers())
            {
                ISubscriber receiver = subscriber;
                if (receiver.Name != sender)
                    ThreadPool.QueueUserWorkItem(delegate { Call(receiver, delegate(ISubscriber s) { s.HandleReplicationRequest(protocolObject); }); });
            }
        }

        private void Forward(IReplicationRequest request, Action<ISubscriber> handle)
        {
            Console.WriteLine(request.GetType().Name + " from " + request.SubscriberName);
            foreach (ISubscriber subscriber in Subscribers())
            {
                ISubscriber receiver = subscriber;
                if (receiver.Name != request.SubscriberName && (request.SubscriberInstance == null || receiver.Instance == request.SubscriberInstance))
                    ThreadPool.QueueUserWorkItem(delegate { Call(receiver, handle); });
            }
        }

        private static void Call(ISubscriber subscriber, Action<ISubscriber> handle)
        {
            try
            {
                handle(subscriber);
            }
            catch (Exception e)
            {
                Console.WriteLine("could not reach a subscriber: " + e.Message);
            }
        }

        private ISubscriber[] Subscribers()
        {
            lock (m_subscribers)
            {
                return m_subscribers.ToArray();
            }
        }

        private static bool Is(ISubscriber subscriber, string name, string instance)
        {
            try
            {
                return subscriber.Name == name && subscriber.Instance == instance;
            }
            catch (Exception)
            {
                return true;
            }
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ReplicationService.exe <port>");
                return 2;
            }
            BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
            serverProvider.TypeFilterLevel = TypeFilterLevel.Full;
            Hashtable properties = new Hashtable();
            properties["port"] = int.Parse(args[0]);
            ChannelServices.RegisterChannel(new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), serverProvider), false);
            RemotingServices.Marshal(new RequestHandler(), "RequestHandler");
            Console.WriteLine("listening on " + args[0]);
            while (Console.In.ReadLine() != null)
            {
            }
            return 0;
        }
    }
}
