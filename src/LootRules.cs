/*
 * Before and After steps around Loot.Rpc_Collect share one dictionary made by NewData, which seeds
 * score and hunger from the loot's own values. Before steps can change those gains or set Cancel,
 * which stops the remaining Before steps. After steps read whatever values the Before steps left.
 */
using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>
    /// Accès typé à Loot.Rpc_Collect — la collecte d'un objet ramassable.
    /// `score` et `hunger` sont les gains de la collecte, modifiables par
    /// les étapes.
    /// </summary>
    public sealed class LootCollectContext
    {
        private readonly IDictionary<string, object> _data;

        internal LootCollectContext(IDictionary<string, object> data)
        {
            _data = data;
        }

        public PlayerController Player { get { return (PlayerController)_data["player"]; } }
        public Loot Loot { get { return (Loot)_data["loot"]; } }
        /// <summary>
        /// Stored as a boxed int to match the getter's cast. Unlike the item-spawn quantities, no
        /// clamping is applied, so negative values pass through.
        /// </summary>
        public int Score { get { return (int)_data["score"]; } set { _data["score"] = value; } }
        public int Hunger { get { return (int)_data["hunger"]; } set { _data["hunger"] = value; } }
        /// <summary>Vrai : la collecte est supprimée.</summary>
        public bool Cancel { get { return HookPipeline.IsCancelled(_data); } set { _data["cancel"] = HookPipeline.Box(value); } }
    }

    public static class LootRules
    {
        public const string Method = "Loot.Rpc_Collect";

        public static void Before(int priority, string owner, Action<LootCollectContext> step)
        {
            HookPipeline.Register(Method, priority, owner, HookPhase.Before,
                data => step(new LootCollectContext(data)));
        }

        public static void After(int priority, string owner, Action<LootCollectContext> step)
        {
            HookPipeline.Register(Method, priority, owner, HookPhase.After,
                data => step(new LootCollectContext(data)));
        }

        public static IDictionary<string, object> NewData(PlayerController player, Loot loot)
        {
            // ScoreValue and HungerValue are read once here. Changes made to the loot afterwards
            // do not reach this run's data.
            return new Dictionary<string, object>
            {
                { "player", player },
                { "loot", loot },
                { "score", loot.ScoreValue },
                { "hunger", loot.HungerValue },
                { HookPipeline.CancelKey, HookPipeline.False }
            };
        }
    }
}
