/*
 * Loads a site's root node from a trace service and then shows live visitors moving over a site
 * tree, together with statistics and site highways. The constructor asks for the root node. That
 * completion builds the tree, asks for the current visitors, highways and transfers, and loads
 * saved settings. The visitor-list completion then starts live updates: a polling-duplex
 * subscription when pollTimeout is zero, or a poll timer otherwise. Changes to view models and
 * page controls from service callbacks go through Dispatcher.BeginInvoke, and failed requests are
 * retried 60 seconds later through Delay60. The visitor cache is built over the node cache, and
 * each visitor it creates triggers a request for that visitor's details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using LormeVexServer.Trace.Models;
using System.ServiceModel;
using LormeVexServer.Trace.Silverlight.TraceService;
using LormeVexServer.Trace.Silverlight.Models;
using System.ComponentModel;
using LormeVexServer.Trace.Silverlight.Settings;
using LormeVexServer.Trace.Silverlight.Controls;
using System.Windows.Threading;
using LormeVexServer.Trace.Silverlight.VisitorService;
using System.Windows.Browser;
using System.Threading;
using System.IO.IsolatedStorage;

namespace LormeVexServer.Trace.Silverlight
{
    public partial class StartPage : UserControl
    {
        /// <summary>
        /// Stays null until the root node has loaded, which is why the transfer and highway
        /// handlers check it before use.
        /// </summary>
        public static readonly DependencyProperty SiteTreeProperty =
            DependencyProperty.Register("SiteTree", typeof (SiteTreeViewModel), typeof (StartPage), new PropertyMetadata(null));

        /// <summary>
        /// The default instance is created once, when the property is registered, so every
        /// StartPage that never sets Visitors shares that same view model.
        /// </summary>
        public static readonly DependencyProperty VisitorsProperty =
            DependencyProperty.Register("Visitors", typeof (VisitorsViewModel), typeof (StartPage),
                                        new PropertyMetadata(new VisitorsViewModel()));

        /// <summary>
        /// Like Visitors, the default StatisticsViewModel is one instance shared by every page that
        /// does not replace it.
        /// </summary>
        public static readonly DependencyProperty StatisticsProperty =
            DependencyProperty.Register("Statistics", typeof (StatisticsViewModel), typeof (StartPage),
                                        new PropertyMetadata(new StatisticsViewModel()));

        public static readonly DependencyProperty VisitorsFilteringVisibilityProperty =
            DependencyProperty.Register("VisitorsFilteringVisibility", typeof (Visibility), typeof (StartPage),
                                        new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty StatisticsGaugesVisibilityProperty =
            DependencyProperty.Register("StatisticsGaugesVisibility", typeof(Visibility), typeof(StartPage),
                                        new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty IsVisitorListExpandedProperty =
            DependencyProperty.Register("IsVisitorListExpanded", typeof(bool), typeof(StartPage),
                                        new PropertyMetadata(false));

        /// <summary>
        /// "10:00" is shown only until the first clock tick, five seconds after construction,
        /// replaces it with the current time.
        /// </summary>
        public static readonly DependencyProperty TimeProperty =
            DependencyProperty.Register("Time", typeof(string), typeof(StartPage),
                                        new PropertyMetadata("10:00"));

        /// <summary>
        /// Shown both when a duplex connect send fails and when the duplex channel faults; each
        /// case hides it again when its retry runs.
        /// </summary>
        private const string _connectionErrorMessage = "Connection failed, retrying...";

        /// <summary>
        /// LoadSettings replaces this with the stored copy, the highway radio handlers update it,
        /// and SaveSettings writes it back.
        /// </summary>
        private ApplicationSettings settings = new ApplicationSettings();
        private TraceServiceClient traceClient;
        private DuplexServiceClient visitorClient;
        /// <summary>
        /// Created only in polling mode and started only after the first visitor list succeeds; it
        /// stays null in duplex mode.
        /// </summary>
        private DispatcherTimer pollTimer;
        private DispatcherTimer time;
        private NodeCache nodeCache;
        private VisitorCache visitorCache;
        /// <summary>
        /// Statistics and highways are refreshed on the first clock tick that comes more than this
        /// long after the last refresh.
        /// </summary>
        private readonly TimeSpan updateInterval = TimeSpan.FromMinutes(1);
        /// <summary>
        /// MinValue makes the very first clock tick qualify for a refresh.
        /// </summary>
        private DateTime lastUpdated = DateTime.MinValue;

        /// <summary>
        /// Interval in milliseconds between visitor-list polls; zero selects the duplex push client
        /// instead.
        /// </summary>
        private int pollTimeout;
        private Uri visitorServiceUrl;
        private Uri traceServiceUrl;
        private string rootNodeId;
        private string languageId;

        /// <summary>
        /// Incremented with Interlocked on each channel fault and shown next to the mode letter
        /// once the reconnect runs.
        /// </summary>
        private int duplexFailureCount;
        /// <summary>
        /// "D" for duplex or "P" for polling, shown in DuplexFailures as the prefix of the failure
        /// count.
        /// </summary>
        private string mode = "";

        public StartPage(Uri traceService, Uri visitorService, string rootNodeId, string languageId, bool rememberLayout, int pollTimeout, bool isStatisticsControlsVisible, bool isVisitorListExpanded)
        {
            InitializeComponent();

            // The node cache must exist before the visitor cache, which is built over it to
            // resolve visitor locations.
            nodeCache = new NodeCache();
            visitorCache = new VisitorCache(nodeCache);
            // Subscribed before any visitor can be created, so every new visitor triggers a
            // ClientsPerHour increment and a details request.
            visitorCache.VisitorCreated += visitorCache_VisitorCreated;

            this.pollTimeout = pollTimeout;

            siteTree.UseSavedLayout = rememberLayout;

            traceServiceUrl = traceService;
            visitorServiceUrl = visitorService;
            StatisticsGaugesVisibility = isStatisticsControlsVisible ? Visibility.Visible : Visibility.Collapsed;
            IsVisitorListExpanded = isVisitorListExpanded;

            this.rootNodeId = rootNodeId;
            this.languageId = languageId;

            loadingPanel.Visibility = Visibility.Visible;

            // Must run before GetNodeAsync, because it creates traceClient and attaches every
            // completion handler the requests rely on.
            RegisterTraceClient();
            traceClient.GetNodeAsync(App.ClientId, rootNodeId, languageId);

            // Only the transport is set up here. Nothing is connected or started until a visitor
            // list arrives, and that list is requested only after the root node loads.
            if (pollTimeout == 0)
            {
                RegisterDuplexClient();
                mode = "D";
                DuplexFailures.Text = mode;
            }
            else
            {
                RegisterPolling(pollTimeout);
                mode = "P";
                DuplexFailures.Text = mode;
            }
            RegisterTimer();
        }


        private void RegisterTimer()
        {
            time = new DispatcherTimer();
            // A five-second tick drives the clock display, the pruning of inactive visitors and
            // the once-a-minute refresh check.
            time.Interval = TimeSpan.FromSeconds(5);
            time.Tick += time_Tick;
            time.Start();
        }

        private void RegisterTraceClient()
        {
            bool isHttps = (traceServiceUrl.Scheme == Uri.UriSchemeHttps);
            // HTTPS endpoints get transport security. The int.MaxValue limits let large node,
            // visitor and highway replies through without hitting the binding's size caps.
            BasicHttpBinding binding = new BasicHttpBinding(isHttps ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None) { MaxBufferSize = int.MaxValue, MaxReceivedMessageSize = int.MaxValue };
            traceClient = new TraceServiceClient(binding, new EndpointAddress(traceServiceUrl));
            traceClient.InnerChannel.Faulted += (e, o) => { };
            traceClient.InnerChannel.Opened += (e, o) => { };
            traceClient.InnerChannel.Closed += (e, o) => { };
            // One client serves every trace request, so each completion handler is attached once
            // here and reused for all later calls.
            traceClient.GetCurrentVisitorsCompleted += traceClient_GetCurrentVisitorsCompleted;
            traceClient.GetNodeCompleted += traceClient_GetNodeCompleted;
            traceClient.GetChildNodesCompleted += traceClient_GetChildNodesCompleted;
            traceClient.GetSiteTransfersCompleted += traceClient_GetSiteTransfersCompleted;
            traceClient.GetSiteHighwaysCompleted += traceClient_GetSiteHighwaysCompleted;
            traceClient.GetVisitorInfoCompleted += traceClient_GetVisitorInfoCompleted;
            traceClient.GetCurrentStatisticsCompleted += traceClient_GetCurrentStatisticsCompleted;
        }

        private void traceClient_GetVisitorInfoCompleted(object sender, GetVisitorInfoCompletedEventArgs e)
        {
            if (IsError(e))
            {
                return;
            }

            // Merges the fetched details into the visitor list; a failed request is dropped
            // without retry.
            Dispatcher.BeginInvoke(() => Visitors.Update(e.Result));  
        }

        private void traceClient_GetCurrentStatisticsCompleted(object sender, GetCurrentStatisticsCompletedEventArgs e)
        {
            if (IsError(e))
            {
                return;
            }

            // A failed statistics request is simply skipped, and the next qualifying clock tick
            // asks again.
            Dispatcher.BeginInvoke(() => Statistics.Update(e.Result));
        }

        private void traceClient_GetCurrentVisitorsCompleted(object sender, GetCurrentVisitorsCompletedEventArgs e)
        {
            if (IsError(e))
            {
                // Live updates start only from a visitor list, so a failed list is asked for again
                // 60 s later until polling runs; a running poll timer asks again itself.
                if (pollTimer == null || !pollTimer.IsEnabled)
                {
                    Delay60(() => traceClient.GetCurrentVisitorsAsync(App.ClientId, languageId));
                }
                return;
            }

            Dispatcher.BeginInvoke(() =>
                                       {
                                           // Select is lazy, so GetOrCreate runs only when the
                                           // sequence is enumerated. The cache returns existing
                                           // visitors and creates new ones, which raises
                                           // VisitorCreated.
                                           IEnumerable<Visitor> visitors = e.Result.Select(vmd => visitorCache.GetOrCreate(vmd));
                                           Visitors.AddOrUpdate(visitors);
                                       });
            // In duplex mode every successful list sends a connect message. In polling mode the
            // timer is started only if it is not already running.
            if (visitorClient != null)
            {
                ConnectDuplexClient();
            }
            else if (pollTimer != null && !pollTimer.IsEnabled)
            {
                pollTimer.Start();
            }
        }

        private void traceClient_GetNodeCompleted(object sender, GetNodeCompletedEventArgs e)
        {
            // The loading panel is hidden for both outcomes; the retry path shows it again.
            Dispatcher.BeginInvoke(() => loadingPanel.Visibility = Visibility.Collapsed);

            // A null root node is treated the same as a failed call: show an error and try again
            // in 60 s.
            if (IsError(e) || e.Result == null)
            {
                Dispatcher.BeginInvoke(() => ShowError("Failed to load root node!"));
                Action repluctantlyRetry = () =>
                                               {
                                                   HideError();
                                                   loadingPanel.Visibility = Visibility.Visible;
                                                   traceClient.GetNodeAsync(App.ClientId, rootNodeId, languageId);
                                               };

                Delay60(repluctantlyRetry);
            }
            else
            {
                Dispatcher.BeginInvoke(() =>
                                           {
                                               errorPanel.Visibility = Visibility.Collapsed;

                                               // The root goes into the cache first, so visitors
                                               // that arrive later can resolve to it.
                                               nodeCache.Set(e.Result);
                                               NodeViewModel node = new NodeViewModel(e.Result, NodeSettings.GetSettings(e.Result.Id), traceClient, Dispatcher);
                                               node.Initialize();
                                               SiteTree = new SiteTreeViewModel(node);

                                               // These three requests are issued after SiteTree is
                                               // assigned, so their handlers normally find a tree
                                               // to update.
                                               traceClient.GetCurrentVisitorsAsync(App.ClientId,languageId);
                                               traceClient.GetSiteHighwaysAsync(App.ClientId,languageId);
                                               traceClient.GetSiteTransfersAsync(App.ClientId,languageId);

                                               // Checking a highway radio button here fires its
                                               // Checked handler, which applies the mode to the
                                               // tree.
                                               LoadSettings();
                                           });

            }
        }

        private void traceClient_GetChildNodesCompleted(object sender, GetChildNodesCompletedEventArgs e)
        {
            if (IsError(e))
            {
                return;
            }

            Dispatcher.BeginInvoke(() =>
                                     {
                                         foreach (Node node in e.Result)
                                         {
                                             // Each child is cached before NodeLoaded is raised,
                                             // so the visitor list can look the node up when it
                                             // reacts.
                                             nodeCache.Set(node);
                                             Visitors.NodeLoaded(node.Id);
                                         }
                                     });
        }

        private void traceClient_GetSiteTransfersCompleted(object sender, GetSiteTransfersCompletedEventArgs e)
        {
            if (IsError(e))
            {
                return;
            }

            Dispatcher.BeginInvoke(()=>
                                       {
                                           // Replies that arrive before the tree exists are
                                           // discarded, not queued.
                                           if (SiteTree == null)
                                           {
                                               return;
                                           }

                                           SiteTree.AddSiteTransfers(e.Result);
                                       });
        }

        private void traceClient_GetSiteHighwaysCompleted(object sender, GetSiteHighwaysCompletedEventArgs e)
        {
            if (IsError(e))
            {
                return;
            }

            Dispatcher.BeginInvoke(() =>
            {
                if (SiteTree == null)
                {
                    return;
                }

                // Replaces the whole highway set rather than merging it, so each reply reflects
                // the current mode's request.
                SiteTree.SiteHighways = e.Result;
            });
        }

        /// <summary>
        /// Builds the push client for the visitor service; ConnectDuplexClient then subscribes it.
        /// </summary>
        private void RegisterDuplexClient()
        {
            // The new client is not subscribed until ConnectDuplexClient sends a ConnectMessage.
            visitorClient = new DuplexServiceClient(new PollingDuplexHttpBinding(), new EndpointAddress(visitorServiceUrl));
            visitorClient.SendToClientReceived += visitorClient_SendToClientReceived;
            visitorClient.SendToServiceCompleted += visitorClient_SendToServiceCompleted;
            // A fault tears this client down and schedules a replacement 60 s later.
            visitorClient.InnerChannel.Faulted += visitorClient_InnerChannel_Faulted;
        }

        private void ConnectDuplexClient()
        {
            // The "Connecting" user state is what SendToServiceCompleted checks to decide whether
            // a failure needs a reconnect.
            visitorClient.SendToServiceAsync(new ConnectMessage(), "Connecting");
        }

        private void UnregisterDuplexClient()
        {
            visitorClient.SendToClientReceived -= visitorClient_SendToClientReceived;
            visitorClient.InnerChannel.Faulted -= visitorClient_InnerChannel_Faulted;
            // Setting the field to null makes pending reconnect actions skip this client, and it
            // is what the visitor-list handler tests to choose duplex mode.
            visitorClient.Abort();
            visitorClient = null;
        }

        private void RegisterPolling(int pollTimeout)
        {
            pollTimer = new DispatcherTimer();
            // Example: pollTimeout 5000 polls every 5 s. The timer is only configured here, not
            // started.
            pollTimer.Interval = TimeSpan.FromMilliseconds(pollTimeout);
            pollTimer.Tick += pollTimer_Tick;
        }

        private void visitorClient_SendToServiceCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Only a failed send tagged "Connecting" schedules a reconnect 60 s later. Failures of
            // other sends are ignored. When the channel has faulted meanwhile, the client is gone
            // and the fault handler's own reconnect builds and connects a new one.
            if (IsError(e) && e.UserState is string && (string)e.UserState == "Connecting")
            {
                ShowError(_connectionErrorMessage);

                Action repluctantlyReconnect = () =>
                                                 {
                                                     HideError();
                                                     if (visitorClient != null)
                                                     {
                                                         ConnectDuplexClient();
                                                     }
                                                 };
                Delay60(repluctantlyReconnect);
            }
        }

        private void visitorClient_SendToClientReceived(object sender, SendToClientReceivedEventArgs e)
        {
            if (IsError(e))
            {
                return;
            }

            // Process all recieved messages.
            Dispatcher.BeginInvoke(() =>
                                       {
                                           // Only VisitorMessageData entries are handled; any
                                           // other message type in the batch is skipped.
                                           foreach (DuplexMessage message in e.messages)
                                           {
                                               VisitorMessageData visitorMessage = message as VisitorMessageData;
                                               if (visitorMessage != null)
                                               {
                                                   Visitor visitor = visitorCache.GetOrCreate(visitorMessage);

                                                   // Each pushed visitor message counts as one hit,
                                                   // whether the visitor is new or already known.
                                                   Statistics.HitsPerHour++;

                                                   Visitors.AddOrUpdate(visitor);
                                               }
                                           }
                                       });
        }

        private void visitorClient_InnerChannel_Faulted(object sender, EventArgs e)
        {
            // The count is captured at fault time, so the label shows this failure's number even
            // if more faults occur during the wait.
            int numberOfFailures = Interlocked.Increment(ref duplexFailureCount);

            // The faulted client is unhooked and discarded first; its replacement is built only
            // when the delay ends.
            UnregisterDuplexClient();

            ShowError(_connectionErrorMessage);

            Delay60(() =>
                        {
                            HideError();

                            DuplexFailures.Text = mode + " " + numberOfFailures;

                            RegisterDuplexClient();
                            // The replacement subscribes directly, without fetching the visitor
                            // list again.
                            ConnectDuplexClient();
                        });
        }

        public SiteTreeViewModel SiteTree
        {
            get { return (SiteTreeViewModel)GetValue(SiteTreeProperty); }
            set { SetValue(SiteTreeProperty, value); }
        }

        public VisitorsViewModel Visitors
        {
            get { return (VisitorsViewModel)GetValue(VisitorsProperty); }
            set { SetValue(VisitorsProperty, value); }
        }

        public StatisticsViewModel Statistics
        {
            get { return (StatisticsViewModel)GetValue(StatisticsProperty); }
            set { SetValue(StatisticsProperty, value); }
        }

        public Visibility VisitorsFilteringVisibility
        {
            get { return (Visibility)GetValue(VisitorsFilteringVisibilityProperty); }
            set { SetValue(VisitorsFilteringVisibilityProperty, value); }
        }

        public Visibility StatisticsGaugesVisibility
        {
            get { return (Visibility)GetValue(StatisticsGaugesVisibilityProperty); }
            set { SetValue(StatisticsGaugesVisibilityProperty, value); }
        }

        public bool IsVisitorListExpanded
        {
            get { return (bool)GetValue(IsVisitorListExpandedProperty); }
            set { SetValue(IsVisitorListExpandedProperty, value); }
        }

        public string Time
        {
            get { return (string)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }

        public void time_Tick(object sender, EventArgs e)
        {
            // Inactive visitors are pruned from both the view model and the cache so the cache
            // does not keep visitors the list has dropped.
            Dispatcher.BeginInvoke(() =>
                                       {
                                           Time = DateTime.Now.ToShortTimeString();
                                           Visitors.ClearInactiveVisitors();
                                           visitorCache.ClearInactiveVisitors();
                                       });
            // Ticks come every 5 s and the test is strictly greater, so a refresh at t=5 s is
            // followed by the next one at about t=70 s, on the first tick more than a minute
            // later.
            if (DateTime.Now.Subtract(lastUpdated) > updateInterval)
            {
                // The timestamp is set through the dispatcher, while the two requests go out at
                // once.
                Dispatcher.BeginInvoke(() => lastUpdated = DateTime.Now);
                traceClient.GetCurrentStatisticsAsync(App.ClientId, languageId);
                traceClient.GetSiteHighwaysAsync(App.ClientId, languageId);
            }
        }

        void pollTimer_Tick(object sender, EventArgs e)
        {
            // Each tick fetches the full current list; its completion adds or updates visitors and
            // leaves the running timer alone.
            traceClient.GetCurrentVisitorsAsync(App.ClientId, languageId);
        }

        void visitorCache_VisitorCreated(Visitor visitor)
        {
            Dispatcher.BeginInvoke(() => Statistics.ClientsPerHour++);

            // Details are requested by the visitor's id and IP, and the reply is merged in
            // traceClient_GetVisitorInfoCompleted.
            traceClient.GetVisitorInfoAsync(App.ClientId, visitor.Id, visitor.IP);
        }

        private void ToggleFullScreenButton_Click(object sender, RoutedEventArgs e)
        {
            App.Current.Host.Content.IsFullScreen = !App.Current.Host.Content.IsFullScreen;
        }

        private void HighwayOff_Checked(object sender, RoutedEventArgs e)
        {
            if (siteTree != null)
            {
                // Each highway handler applies its mode to the tree control and records it in
                // settings so SaveSettings persists the choice.
                siteTree.HighwayMode = HighwayMode.Off;
                settings.HighwayMode = siteTree.HighwayMode;
            }
        }

        private void HighwayTo_Checked(object sender, RoutedEventArgs e)
        {
            if (siteTree != null)
            {
                siteTree.HighwayMode = HighwayMode.To;
                settings.HighwayMode = siteTree.HighwayMode;
            }
        }

        private void HighwayFrom_Checked(object sender, RoutedEventArgs e)
        {
            if (siteTree != null)
            {
                siteTree.HighwayMode = HighwayMode.From;
                settings.HighwayMode = siteTree.HighwayMode;
            }
        }

        private void HighwayGlobal_Checked(object sender, RoutedEventArgs e)
        {
            if (siteTree != null)
            {
                siteTree.HighwayMode = HighwayMode.Global;
                settings.HighwayMode = siteTree.HighwayMode;
            }

            // Request global site highways
            traceClient.GetSiteHighwaysAsync(App.ClientId, languageId);
        }

        public void SaveSettings()
        {
            // The tree's layout is stored by the control itself, while the highway mode goes into
            // isolated storage under the key "Settings" that LoadSettings reads.
            siteTree.SaveLayout();

            IsolatedStorageSettings.ApplicationSettings["Settings"] = settings;
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        private void LoadSettings()
        {
            // TryGetValue leaves settings null when the key is missing, which the next check turns
            // into fresh defaults.
            IsolatedStorageSettings.ApplicationSettings.TryGetValue("Settings", out settings);

            if (settings == null)
            {
                settings = new ApplicationSettings();
            }

            // Restores the saved mode by checking the matching radio button rather than setting
            // siteTree directly, so the normal Checked handler applies it.
            switch (settings.HighwayMode)
            {
                case HighwayMode.Off:
                    highwayOff.IsChecked = true;
                    break;
                case HighwayMode.From:
                    highwayFrom.IsChecked = true;
                    break;
                case HighwayMode.To:
                    highwayTo.IsChecked = true;
                    break;
                case HighwayMode.Global:
                    highwayGlobal.IsChecked = true;
                    break;
                default:
                    break;
            }
        }

        private void Delay60(Action whatToDo)
        {
            // The wait blocks a thread-pool thread for 60 s, and the action is then queued on the
            // dispatcher so it can touch controls. Each pending retry holds its own thread.
            ThreadPool.QueueUserWorkItem(o =>
                                             {
                                                 Thread.Sleep(TimeSpan.FromSeconds(60));
                                                 Dispatcher.BeginInvoke(whatToDo);
                                             });
        }

        private static bool IsError(AsyncCompletedEventArgs e)
        {
            // A cancelled call counts as a failure too; reading Result in either case would throw
            // through RaiseExceptionIfNecessary.
            if (e.Error != null || e.Cancelled)
            {
                return true;
            }
            return false;
        }

        private void HideError()
        {
            // Sets the panel directly, so it must run on the UI thread; its callers run inside
            // Delay60 actions, which are dispatched there.
            errorPanel.Visibility = Visibility.Collapsed;
        }

        private void ShowError(string text)
        {
            // Dispatched, so it can be called from any completion handler, unlike HideError.
            Dispatcher.BeginInvoke(() =>
                                       {
                                           errorText.Text = text;
                                           errorPanel.Visibility = Visibility.Visible;
                                       });
        }
    }
}
