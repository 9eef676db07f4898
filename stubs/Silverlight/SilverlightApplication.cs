// Stand-in for the members a Silverlight Application has and a WPF one lacks: the start-up event
// with the host page's init params, the unhandled-exception event, RootVisual, Host, and Current
// typed to this class. A Silverlight App.xaml names this class as its root when built as WPF; the
// nested event args are found first by name inside the App class.

using System.Collections.Generic;
using System.Windows.Interop;

namespace System.Windows
{
    public class SilverlightApplication : Application
    {
        private SilverlightHost host = new SilverlightHost();

        public new event EventHandler<StartupEventArgs> Startup;

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public new static SilverlightApplication Current
        {
            get { return (SilverlightApplication)Application.Current; }
        }

        public UIElement RootVisual { get; set; }

        public SilverlightHost Host
        {
            get { return host; }
        }

        public class StartupEventArgs : EventArgs
        {
            public StartupEventArgs(IDictionary<string, string> initParams)
            {
                InitParams = initParams;
            }

            public IDictionary<string, string> InitParams { get; private set; }
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception exceptionObject)
        {
            ExceptionObject = exceptionObject;
        }

        public Exception ExceptionObject { get; private set; }

        public bool Handled { get; set; }
    }

    /// <summary>
    /// The deployment of the running application; gives the UI thread's dispatcher.
    /// </summary>
    public class Deployment
    {
        private static Deployment current = new Deployment();

        public static Deployment Current
        {
            get { return current; }
        }

        public DeploymentDispatcher Dispatcher
        {
            get { return new DeploymentDispatcher(); }
        }
    }

    /// <summary>
    /// The UI thread's dispatcher with Silverlight's BeginInvoke(Action) as a method of its own.
    /// </summary>
    public sealed class DeploymentDispatcher
    {
        public Threading.DispatcherOperation BeginInvoke(Action action)
        {
            return Threading.Dispatcher.CurrentDispatcher.BeginInvoke(action);
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        private Content content = new Content();

        public Content Content
        {
            get { return content; }
        }
    }

    public class Content
    {
        public bool IsFullScreen { get; set; }
    }
}
