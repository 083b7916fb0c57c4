/*
 * Declares the analytics sink that the game reports to: session start and end, user and device
 * ids, one-off and repeating events, and a read-back of the latest actions.
 */
using System.Collections.Generic;

namespace Unity.Statistics
{
    /// <summary>
    /// Where the game's analytics events go; withTime adds the time since the previous event.
    /// </summary>
    public interface IStatisticClient
    {
        void SessionStart(string appVersion, string deviceUniqueIdentifier, string language);
        void SessionEnd();
        void Split(string s);
        void SendSystemStatistics();
        void SetUserId(string id);
        void SetDeviceId(string id);
        /// <summary>
        /// The overloads differ only in how parameters are given: none, one name and value pair, or
        /// a dictionary.
        /// </summary>
        void SendEvent(string action, bool withTime = true);
        void SendEvent(string action, string param, string value, bool withTime = true);
        void SendEvent(string action, Dictionary<string, string> param, bool withTime = true);
        void SendRepeatingEvent(string action, Dictionary<string, string> param = null, bool withTime = true, bool withNum = true);
        IEnumerable<string> LastActions();
    }
}
