/*
 * Registered with the Xamarin.Forms DependencyService, so shared code asking for IEventTracker
 * gets this class, which passes the name and properties straight to Analytics.TrackEvent.
 */
using System.Collections.Generic;
using go_nfc_bt.Interface;
using Microsoft.AppCenter.Analytics;

[assembly: Xamarin.Forms.Dependency(typeof(go_nfc_bt.Droid.DependencyObject.EventTracker))]
namespace go_nfc_bt.Droid.DependencyObject
{
    /// <summary>Usage events go to AppCenter analytics.</summary>
    public class EventTracker : IEventTracker
    {
        public void SendEvent(string eventName, Dictionary<string, string> parameters) => Analytics.TrackEvent(eventName, parameters);
    }
}
