using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using UnityEngine;
using UnityEngine.Localization.Settings;

// The code keeps global state in the AppDomain: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A new world for each test: no object, no hook, no shared key, no config file; the log captured.</summary>
    public abstract class Harness : IDisposable
    {
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _log = new StringWriter();

        protected Harness()
        {
            StandIn.Clear();
            On.HookEndpoints.Clear();
            Fusion.NetworkProjectConfig.Reset();
            LocalizationSettings.StringDatabase.Clear();
            var store = (Dictionary<string, object>)typeof(AppContext)
                .GetField("s_dataStore", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            if (store != null)
                lock (store) foreach (string key in new List<string>(store.Keys)) if (key.StartsWith("lycans.")) store.Remove(key);
            // Log writes through the last plug-in's source once one has loaded: back to the plain console.
            typeof(LycansMods.Shared.Log).GetField("_source", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            if (Directory.Exists(Paths.ConfigPath)) Directory.Delete(Paths.ConfigPath, true);
            Console.SetOut(_log);
        }

        /// <summary>What was written to standard output since the test began.</summary>
        protected string Logged { get { return _log.ToString(); } }

        public void Dispose() { Console.SetOut(_console); }
    }
}
