using System.Collections.Generic;

namespace go_nfc_bt.Interface
{
    /// <summary>
    /// Usage analytics: one named event with its parameters. Obtained through DependencyService.
    /// </summary>
    public interface IEventTracker
    {
        void SendEvent(string eventName, Dictionary<string, string> parameters);
    }
}
