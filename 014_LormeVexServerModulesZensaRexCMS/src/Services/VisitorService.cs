/*
 * Pushes visitor hits to every connected duplex client in one of two modes, picked from
 * configuration at construction. With polling on, a one-shot timer reads the hits stored since the
 * previous poll, pushes them and re-arms itself. Otherwise the service subscribes to the shared
 * tracker's PageHit event and buffers each hit under a lock. A half-second timer then flushes the
 * buffer as one batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Activation;
using System.Timers;
using LormeVexServer.Modules.ZensaRex.CMS.Configuration;
using LormeVexServer.Modules.ZensaRex.Models;
using LormeVexServer.Modules.ZensaRex.Services;
using log4net;

namespace LormeVexServer.Modules.ZensaRex.CMS.Services
{
    /// <summary>
    /// VisitorService is a duplex service started by a client side request.
    /// Visitor service pushes visitor information down to the clients.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class VisitorService : AbstractDuplexService
    {

        private static readonly ILog log = LogManager.GetLogger(typeof(VisitorService));
        private Timer _timer;
        private Timer _pushTimer;
        private ActivityTracker _tracker = ActivityTracker.GetTracker("LormeVexServer.CMS");
        /// <summary>
        /// Start of the next polling range. Each poll moves it to the current time, so consecutive
        /// polls cover adjacent ranges.
        /// </summary>
        private DateTime _lastSentTime = DateTime.Now;
        private object _syncRoot = new object();
        private List<VisitorMessageData> _visitorBuffer = new List<VisitorMessageData>();

        /// <summary>
        /// Creates a visitor service instance.
        /// </summary>
        public VisitorService()
            : base(new Type[] { typeof(VisitorMessageData[]), typeof(VisitorMessageData) })
        {
            var config = ZensaRexSection.GetSection();
            // A null section falls back to event mode, the same as polling turned off.
            if (config != null && config.UsePolling)
            {
                _timer = new Timer(1000 * (config.PollingInterval));
                // With AutoReset off, the timer fires once. pushVisitsToClients re-enables it only
                // after its work, so two polls never overlap.
                _timer.AutoReset = false;
                _timer.Elapsed += new ElapsedEventHandler(pushVisitsToClients);                
                _timer.Start();
            }
            else
            {
                _tracker.PageHit += new EventHandler<VisitorEventArgs>(tracker_PageHit);
            }
            _pushTimer = new Timer(500);
            _pushTimer.Elapsed += new ElapsedEventHandler(_pushTimer_Elapsed);
        }

        private void _pushTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Disabling first makes the timer fire once per batch, and the next hit re-enables it.
            // The buffer is emptied under the lock, so hits arriving during the push wait for the
            // next batch.
            _pushTimer.Enabled = false;
            VisitorMessageData[] output;
            lock (_syncRoot)
            {
                output = _visitorBuffer.ToArray();
                _visitorBuffer.Clear();
            }
            PushToAllClients(output);
        }

        private void tracker_PageHit(object sender, VisitorEventArgs e)
        {
            lock (_syncRoot)
            {
                _visitorBuffer.Add(e.CurrentVisit);
            }
            if (!_pushTimer.Enabled)
            {
                _pushTimer.Enabled = true;
            }
        }

        private void pushVisitsToClients(object sender, ElapsedEventArgs e)
        {
            DateTime fromDate = _lastSentTime;
            // Set before querying, so a failed query still advances the range, and those hits are
            // not pushed by a later poll.
            _lastSentTime = DateTime.Now;
            if (ClientSessions.Count > 0)
            {
                try
                {
                    IList<VisitorMessageData> visits = _tracker.Transfers.GetVisits(fromDate, _lastSentTime);
                    if (visits.Count > 0)
                    {
                        PushToAllClients(visits.ToArray());
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Visitor service failed when pushing visitor information to clients", ex);
                }
            }
            _timer.Enabled = true;
        }
    }
}
