/*
 * Exposes GameManager.EndVote to mods through HookPipeline. Before steps run ahead of the count
 * and After steps run after it. Each step gets the same data dictionary wrapped in a fresh
 * VoteContext. NewData creates that dictionary with an empty weights map and cancel cleared. The
 * "eliminated" entry is read only if something has stored it.
 */
using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    public sealed class VoteContext
    {
        private readonly IDictionary<string, object> _data;

        internal VoteContext(IDictionary<string, object> data)
        {
            _data = data;
        }

        private Dictionary<int, int> Weights
        {
            // This is a direct cast with no lookup guard, so any data dictionary not built by
            // NewData must still contain "weights".
            get { return (Dictionary<int, int>)_data["weights"]; }
        }

        public int GetWeight(PlayerController voter)
        {
            int weight;
            // Weights are keyed by voter.Ref.PlayerId. A player with no entry counts as 1, so an
            // empty map leaves every vote at one voice.
            return Weights.TryGetValue(voter.Ref.PlayerId, out weight) ? weight : 1;
        }

        /// <summary>Poids du vote d’un joueur : 0 vote nul, 2 double la voix.</summary>
        public void SetWeight(PlayerController voter, int weight)
        {
            // Any int is stored unclamped, and a later call for the same PlayerId replaces the
            // earlier weight.
            Weights[voter.Ref.PlayerId] = weight;
        }

        /// <summary>La personne éliminée, ou null si aucune.</summary>
        public PlayerController Eliminated
        {
            get
            {
                object gone;
                // A missing key gives null, for example in Before steps if nothing has stored an
                // elimination yet.
                return _data.TryGetValue("eliminated", out gone) ? (PlayerController)gone : null;
            }
        }

        public bool Cancel
        {
            get { return HookPipeline.IsCancelled(_data); }
            // Writes go through HookPipeline.Box, and reads go through HookPipeline.IsCancelled,
            // which is the same check the pipeline applies.
            set { _data["cancel"] = HookPipeline.Box(value); }
        }
    }

    /// <summary>
    /// Le décompte d’un vote : les mods peuvent peser les voix ou annuler
    /// avant le décompte, et réagir après.
    /// </summary>
    public static class VoteRules
    {
        public const string Method = "GameManager.EndVote";

        /// <summary>Avant le décompte.</summary>
        public static void Before(int priority, string owner, Action<VoteContext> step)
        {
            HookPipeline.Register(Method, priority, owner, HookPhase.Before, delegate(IDictionary<string, object> d)
            {
                step(new VoteContext(d));
            });
        }

        /// <summary>Après le décompte.</summary>
        public static void After(int priority, string owner, Action<VoteContext> step)
        {
            HookPipeline.Register(Method, priority, owner, HookPhase.After, delegate(IDictionary<string, object> d)
            {
                step(new VoteContext(d));
            });
        }

        public static IDictionary<string, object> NewData()
        {
            // "cancel" starts as HookPipeline.False, so a vote proceeds unless some Before step
            // sets Cancel.
            return new Dictionary<string, object>
            {
                { "weights", new Dictionary<int, int>() },
                { "cancel", HookPipeline.False }
            };
        }
    }
}
