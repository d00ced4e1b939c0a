using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>
    /// Hook « potions » — la constitution du pool de potions (GameManager.GenerateEffects).
    /// Un mod l'intercepte en Before via PotionRules pour modifier la liste d'effets native.
    /// </summary>
    public sealed class PotionPoolContext
    {
        private readonly IDictionary<string, object> _data;
        internal PotionPoolContext(IDictionary<string, object> data) { _data = data; }

        /// <summary>La liste d'effets préparée par le jeu.</summary>
        public List<Effect> NativeEffects { get { return (List<Effect>)_data["native"]; } }
    }

    public static class PotionRules
    {
        /// <summary>
        /// This string is the pipeline key; Before and the caller that builds NewData must use the
        /// same value.
        /// </summary>
        public const string Method = "GameManager.GenerateEffects";

        public static void Before(int priority, string owner, Action<PotionPoolContext> step)
        {
            // A fresh context wraps the same dictionary for each step, so edits to NativeEffects
            // are seen by later steps.
            HookPipeline.Register(Method, priority, owner, HookPhase.Before,
                data => step(new PotionPoolContext(data)));
        }

        public static IDictionary<string, object> NewData(List<Effect> native)
        {
            // The list is passed by reference: steps modify the game's own list in place. "cancel"
            // starts as false.
            return new Dictionary<string, object> { { "native", native }, { "cancel", HookPipeline.False } };
        }
    }
}
