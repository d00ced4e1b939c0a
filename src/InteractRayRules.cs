/*
 * Lets Before steps change the interaction reach for PlayerInteract.Update through a dictionary
 * that is reused from run to run. NewData allocates the one-element float array once. Reset
 * refills the player, the cancel flag and the distance before each run. InteractRayContext reads
 * and writes that same array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Accès typé au Update du rayon d'interaction (PlayerInteract).
    /// `values[0]` est la portée calculée : ctx.Distance = X la modifie.
    /// </summary>
    public sealed class InteractRayContext
    {
        private readonly IDictionary<string, object> _data;

        internal InteractRayContext(IDictionary<string, object> data)
        {
            _data = data;
        }

        public PlayerController Player { get { return (PlayerController)_data["player"]; } }
        /// <summary>
        /// The setter writes into the shared array rather than replacing the dictionary entry.
        /// Later steps and the caller holding the array see the new value.
        /// </summary>
        public float Distance { get { return ((float[])_data["values"])[0]; } set { ((float[])_data["values"])[0] = value; } }
        /// <summary>
        /// Reads the global game state, not the data dictionary, so it holds the same value for
        /// every step of a run.
        /// </summary>
        public bool IsMeeting { get { return GameManager.LocalGameState == GameState.EGameState.Meeting; } }
    }

    public static class InteractRayRules
    {
        public const string Method = "PlayerInteract.Update";

        public static void AdjustDistance(int priority, string owner, Action<InteractRayContext> step)
        {
            HookPipeline.Register(Method, priority, owner, HookPhase.Before,
                data => step(new InteractRayContext(data)));
        }

        public static IDictionary<string, object> NewData()
        {
            return new Dictionary<string, object>
            {
                { "values", new float[1] }
            };
        }

        public static void Reset(IDictionary<string, object> data, PlayerController player, float distance)
        {
            data["player"] = player;
            // Cancel must be cleared on every reuse. A true flag left over from an earlier run
            // would stop RunBefore after its first step.
            data[HookPipeline.CancelKey] = HookPipeline.False;
            ((float[])data["values"])[0] = distance;
        }
    }
}
