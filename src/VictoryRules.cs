/*
 * Routes the end-of-game check through HookPipeline. Decide registers a Before step for
 * GameManager.CheckForEndGame. Run builds the data dictionary, runs the Before steps and returns
 * the stored decision as an int. VictoryContext wraps that dictionary for the steps. It reads the
 * alive counts and the score flag from the dictionary, and the meeting state and score straight
 * from GameManager.
 */
using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    public sealed class VictoryContext
    {
        private readonly IDictionary<string, object> _data;

        internal VictoryContext(IDictionary<string, object> data)
        {
            _data = data;
        }

        /// <summary>Vrai si la vérification vient du score.</summary>
        public bool FromScore
        {
            get { return (bool)_data["fromScore"]; }
        }

        /// <summary>Les loups vivants.</summary>
        public int WolvesAlive
        {
            get { return (int)_data["wolves"]; }
        }

        public int OthersAlive
        {
            get { return (int)_data["others"]; }
        }

        public bool IsMeeting
        {
            // A null GameState is read as not being in a meeting rather than throwing.
            get { return GameManager.State != null && GameManager.State.Current == GameState.EGameState.Meeting; }
        }

        public int Score
        {
            get { return GameManager.Instance.Score; }
        }

        public int MaxScore
        {
            get { return GameManager.Instance.MaxScore; }
        }
    }

    /// <summary>
    /// La décision de fin de partie : un mod peut trancher en faveur d’un camp,
    /// ce qui annule la suite de la vérification.
    /// </summary>
    public static class VictoryRules
    {
        public const string Method = "GameManager.CheckForEndGame";

        private const string DecisionKey = "decision";
        /// <summary>
        /// The decision ints are pre-boxed so each step stores a shared object. A decision whose
        /// int value lies outside 0 to 3 would index past this array.
        /// </summary>
        private static readonly object[] Boxed = { 0, 1, 2, 3 };

        public static void Decide(int priority, string owner, Func<VictoryContext, VictoryDecision> step)
        {
            HookPipeline.Register(Method, priority, owner, HookPhase.Before, delegate(IDictionary<string, object> d)
            {
                var decision = step(new VictoryContext(d));
                // NoOpinion leaves the decision and cancel untouched, so later steps still get a say.
                if (decision == VictoryDecision.NoOpinion)
                {
                    return;
                }
                // A step that decides writes its boxed int and raises cancel. Any earlier decision
                // stored under the same key is overwritten.
                d[DecisionKey] = Boxed[(int)decision];
                d["cancel"] = HookPipeline.True;
            });
        }

        public static int Run(bool fromScore, int wolvesAlive, int othersAlive)
        {
            var data = new Dictionary<string, object>
            {
                { "fromScore", fromScore },
                { "wolves", wolvesAlive },
                { "others", othersAlive },
                { DecisionKey, Boxed[0] },
                { "cancel", HookPipeline.False }
            };
            HookPipeline.RunBefore(Method, data);
            // If no step wrote a decision, this returns the 0 that Run placed in the dictionary
            // beforehand.
            return (int)data[DecisionKey];
        }
    }
}
