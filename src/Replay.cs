using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>
    /// Le journal de partie : un mod publie l’enregistreur, les autres y
    /// consignent leurs actions.
    /// </summary>
    public static class Replay
    {
        private const string RecordKey = "lycans.mods.replay.record";

        /// <summary>
        /// Only one recorder is kept; a later call replaces the earlier one.
        /// </summary>
        public static void PublishImplementation(Action<string, Dictionary<string, object>> record) { AppDomain.CurrentDomain.SetData(RecordKey, record); }

        /// <summary>
        /// Does nothing when no recorder is published. The payload may be null and is passed
        /// through unchanged.
        /// </summary>
        public static void Record(string action, Dictionary<string, object> payload = null)
        {
            var record = AppDomain.CurrentDomain.GetData(RecordKey) as Action<string, Dictionary<string, object>>;
            if (record != null)
            {
                record(action, payload);
            }
        }
    }
}
