// Stand-in for Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes
// (not served here): nothing is sent anywhere. AppCenter.Start records which services run, and
// Analytics.TrackEvent prints each event to standard output once Analytics has been started.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        static readonly HashSet<Type> started = new HashSet<Type>();

        public static void Start(string appSecret, params Type[] services)
        {
            lock (started)
                started.UnionWith(services ?? new Type[0]);
            Console.WriteLine("[AppCenter] started: " + string.Join(", ", (services ?? new Type[0]).Select(t => t.Name)));
        }

        internal static bool IsStarted(Type service)
        {
            lock (started)
                return started.Contains(service);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        /// <summary>Before AppCenter.Start has started Analytics the event is dropped, as the service is not running.</summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (!AppCenter.IsStarted(typeof(Analytics)))
                return;
            var text = properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
            Console.WriteLine("[AppCenter] event " + name + text);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>The crash-reporting service; it is only named when AppCenter starts.</summary>
    public static class Crashes
    {
    }
}
