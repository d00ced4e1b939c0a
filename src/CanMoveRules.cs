using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>
    /// Verrou de mouvement centralisé.
    ///
    /// <para>Chaque mod <b>déclare</b> sa règle avec sa priorité dans le pipeline de
    /// IsCanMove ; la décision est rangée dans les données du hook et toute règle qui
    /// tranche demande l'annulation.</para>
    /// </summary>
    public static class CanMoveRules
    {
        public const string Method = "PlayerController.IsCanMove";
        private const string DecisionKey = "decision";
        /// <summary>
        /// Cached boxes avoid allocating on each call; a decision value outside 0 to 2 would throw
        /// when indexed.
        /// </summary>
        private static readonly object[] Boxed = { 0, 1, 2 };

        /// <summary>Déclare une règle de mouvement ; <b>NoOpinion</b> laisse le jeu trancher.</summary>
        public static void Decide(int priority, string owner, Func<PlayerController, CanMoveDecision> step)
        {
            HookPipeline.Register(Method, priority, owner, HookPhase.Before, data =>
            {
                // The cast fails if Run was not used to fill "player".
                CanMoveDecision decision = step((PlayerController)data["player"]);
                // NoOpinion leaves the data as it is and does not cancel, so lower-priority rules
                // still run.
                if (decision == CanMoveDecision.NoOpinion) return;
                data[DecisionKey] = Boxed[(int)decision];
                // Setting cancel stops the pipeline, so the first rule that decides wins.
                data["cancel"] = HookPipeline.True;
            });
        }

        /// <summary>Nouvelles données vides pour <see cref="Run"/>.</summary>
        public static IDictionary<string, object> NewData()
        {
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Prépare les données, exécute les règles et renvoie la décision.
        /// </summary>
        public static int Run(IDictionary<string, object> data, PlayerController player)
        {
            data["player"] = player;
            // Defaults are reset on each run, so reused data never carries over an earlier
            // decision.
            data[DecisionKey] = Boxed[0];
            data["cancel"] = HookPipeline.False;
            HookPipeline.RunBefore(Method, data);
            // 0 means no rule decided and the game's own answer applies.
            return (int)data[DecisionKey];
        }
    }
}
