/*
 * Three named pipelines for LightingManager: the lighting update, the day/night change and the
 * flat-ambient decision. All three run as After steps through LightingContext. The caller keeps
 * one dictionary from NewData and calls Reset with the manager before each run, which clears the
 * flat and cancel flags. In the ambient pipeline a ForceFlatAmbient step can only turn flat on.
 * Once one step sets it, the later predicates are not evaluated, and none of these steps sets it
 * back to false.
 */
using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>
    /// Accès typé à LightingManager : mise à jour de l'éclairage, passage
    /// jour/nuit et ambiance uniforme.
    /// </summary>
    public sealed class LightingContext
    {
        private readonly IDictionary<string, object> _data;

        internal LightingContext(IDictionary<string, object> data)
        {
            _data = data;
        }

        public LightingManager Manager { get { return (LightingManager)_data["manager"]; } }
        public float TimeOfDay { get { return Manager._localTimeOfDay; } }
        /// <summary>
        /// Night wraps past midnight. For example 18.0 and 5.9 count as night, while 6.0 and 17.9
        /// count as day.
        /// </summary>
        public bool IsNightTime { get { return TimeOfDay >= 18f || TimeOfDay < 6f; } }
        /// <summary>
        /// False when the manager has no runner yet.
        /// </summary>
        public bool IsServer { get { return Manager.Runner != null && Manager.Runner.IsServer; } }
        public bool FlatAmbient { get { return (bool)_data["flat"]; } set { _data["flat"] = HookPipeline.Box(value); } }
    }

    public static class LightingRules
    {
        public const string UpdateMethod = "LightingManager.UpdateLighting";
        public const string NightMethod = "LightingManager.NightChanged";
        public const string AmbientMethod = "LightingManager.FlatAmbient";

        public static void OnUpdate(int priority, string owner, Action<LightingContext> step)
        {
            HookPipeline.Register(UpdateMethod, priority, owner, HookPhase.After,
                data => step(new LightingContext(data)));
        }

        public static void OnNightChanged(int priority, string owner, Action<LightingContext> step)
        {
            HookPipeline.Register(NightMethod, priority, owner, HookPhase.After,
                data => step(new LightingContext(data)));
        }

        /// <summary>L'ambiance uniforme est demandée tant que le prédicat est vrai.
        /// `priority` ordonne les demandes ; la première qui l'active suffit.</summary>
        public static void ForceFlatAmbient(int priority, string owner, Func<LightingContext, bool> wantsFlat)
        {
            HookPipeline.Register(AmbientMethod, priority, owner, HookPhase.After,
                data =>
                {
                    var ctx = new LightingContext(data);
                    // The check short-circuits: once flat is true, later predicates are never
                    // called. A predicate's side effects therefore cannot be relied on.
                    if (!ctx.FlatAmbient && wantsFlat(ctx)) ctx.FlatAmbient = true;
                });
        }

        public static IDictionary<string, object> NewData()
        {
            // Empty until Reset fills it. Before that, the Manager and FlatAmbient getters throw
            // on the missing keys.
            return new Dictionary<string, object>();
        }

        public static void Reset(IDictionary<string, object> data, LightingManager manager)
        {
            data["manager"] = manager;
            // Flat is cleared on every run, so a true from an earlier run does not carry over.
            data["flat"] = HookPipeline.False;
            data[HookPipeline.CancelKey] = HookPipeline.False;
        }
    }
}
