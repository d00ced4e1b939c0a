/*
 * Sends messages to a BepInEx log source once Use has been called. Before that, they go to the
 * console with a level prefix. Throttled drops repeats of the same key within an interval,
 * measured in unscaled time, and logs the rest at Info level.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;

namespace LycansMods.Shared
{
    public static class Log
    {
        private static ManualLogSource _source;
        private static readonly Dictionary<string, float> _lastThrottled =
            new Dictionary<string, float>();

        public static void Use(ManualLogSource source)
        {
            _source = source;
        }

        public static void Info(string message)
        {
            if (_source != null) _source.LogInfo(message); else Console.WriteLine("[Info] " + message);
        }

        public static void Warning(string message)
        {
            if (_source != null) _source.LogWarning(message); else Console.WriteLine("[Warning] " + message);
        }

        public static void Error(string message)
        {
            if (_source != null) _source.LogError(message); else Console.WriteLine("[Error] " + message);
        }

        /// <summary>Au plus un message par clé et par intervalle.</summary>
        public static void Throttled(string key, float intervalSeconds, string message)
        {
            // Unscaled time keeps throttling steady when the game's time scale changes or is
            // paused.
            float now = Time.unscaledTime;
            float last;
            // Example: interval 5 and last log at 10.0. A call at 13.0 is dropped, while a call at
            // 15.0 logs and becomes the new last time. The first call for a key always logs.
            if (_lastThrottled.TryGetValue(key, out last) && now - last < intervalSeconds)
            {
                return;
            }

            _lastThrottled[key] = now;
            Info(message);
        }
    }
}
