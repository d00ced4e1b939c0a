using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>
    /// A typed view over the pipeline's shared data dictionary. Reads cast directly, so every key
    /// must already be set by NewData and Reset.
    /// </summary>
    public sealed class PlayerTargetContext
    {
        private readonly IDictionary<string, object> _data;

        internal PlayerTargetContext(IDictionary<string, object> data)
        {
            _data = data;
        }

        /// <summary>
        /// A shared float array: index 0 is the distance and index 1 is the range. Setting Range
        /// writes into the array in place, so later steps see the change.
        /// </summary>
        private float[] Values
        {
            get { return (float[])_data["values"]; }
        }

        /// <summary>Le joueur qui interroge le rayon.</summary>
        public PlayerController Player
        {
            get { return (PlayerController)_data["player"]; }
        }

        /// <summary>La cible visée par le rayon.</summary>
        public PlayerController Target
        {
            get { return (PlayerController)_data["target"]; }
        }

        public float Distance
        {
            get { return Values[0]; }
        }

        /// <summary>La portée du rayon (1.5 de base).</summary>
        public float Range
        {
            get { return Values[1]; }
            set { Values[1] = value; }
        }

        /// <summary>
        /// Strict comparison. With a range of 1.5, a distance of exactly 1.5 is out of range.
        /// </summary>
        public bool InRange
        {
            get { return Distance < Range; }
        }

        public bool Offered
        {
            get { return (bool)_data["offered"]; }
            // Stored through HookPipeline.Box so it is written as a boxed bool, which is what the
            // getter casts back from.
            set { _data["offered"] = HookPipeline.Box(value); }
        }
    }

    /// <summary>
    /// Le ciblage d’un joueur par rayon : les mods peuvent étendre la portée
    /// avant la mesure, ou offrir une cible après.
    /// </summary>
    public static class PlayerTargetRules
    {
        public const string Method = "PlayerController.CheckPlayerRayCast";

        /// <summary>Avant la mesure : ajuste la portée pour ce joueur.</summary>
        public static void AdjustRange(int priority, string owner, Action<PlayerTargetContext> step)
        {
            // Before-phase steps run ahead of the distance check, so they change Range and not the
            // result.
            HookPipeline.Register(Method, priority, owner, HookPhase.Before, delegate(IDictionary<string, object> d)
            {
                step(new PlayerTargetContext(d));
            });
        }

        /// <summary>Après la mesure : offre la cible si elle ne l’est pas déjà.</summary>
        public static void Offer(int priority, string owner, Func<PlayerTargetContext, bool> offer)
        {
            HookPipeline.Register(Method, priority, owner, HookPhase.After, delegate(IDictionary<string, object> d)
            {
                var c = new PlayerTargetContext(d);
                // The first After step that offers the target wins. Later steps are skipped once
                // Offered is true, so the priority order decides which mod's rule counts.
                if (!c.Offered && offer(c))
                {
                    c.Offered = true;
                }
            });
        }

        /// <summary>
        /// The values array is allocated once here. Reset refills it in place so the same
        /// dictionary can be reused for each raycast.
        /// </summary>
        public static IDictionary<string, object> NewData()
        {
            return new Dictionary<string, object>
            {
                { "values", new float[2] }
            };
        }

        /// <summary>
        /// This must run before each pipeline pass. It clears offered and cancel and sets the range
        /// back to 1.5, so nothing from the previous target carries over.
        /// </summary>
        public static void Reset(IDictionary<string, object> data, PlayerController player, PlayerController target, float distance)
        {
            data["player"] = player;
            data["target"] = target;
            data["offered"] = HookPipeline.False;
            data["cancel"] = HookPipeline.False;
            var v = (float[])data["values"];
            v[0] = distance;
            v[1] = 1.5f;
        }
    }
}
