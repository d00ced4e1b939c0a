/*
 * Opens PlayerController.Interact to Before and After steps through InteractContext. NewData
 * captures the player, whether this is the primary action, and the player's current target object,
 * with cancel set to false. Every step of that run reads that same target, even if the player's
 * own target changes in the meantime. A Before step that sets Handled to true stops the later
 * Before steps and makes RunBefore report cancellation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Accès typé aux actions d'interaction (PlayerController.Interact) :
    /// un mod empêche l'action d'origine avec ctx.Handled = true.
    /// L'objet visé au moment de l'appel (`target`) est figé pour toute la
    /// durée.
    /// </summary>
    public sealed class InteractContext
    {
        private readonly IDictionary<string, object> _data;

        internal InteractContext(IDictionary<string, object> data)
        {
            _data = data;
        }

        public PlayerController Player { get { return (PlayerController)_data["player"]; } }
        /// <summary>
        /// Unboxes the bool that NewData stored through Box.
        /// </summary>
        public bool IsPrimary { get { return (bool)_data["primary"]; } }
        public GameObject Target { get { return (GameObject)_data["target"]; } }

        public PlayerController TargetPlayer
        {
            // Searches the target and its parents for a PlayerController. Returns null when there
            // is no target or the target is not part of a player.
            get { return Target != null ? Target.GetComponentInParent<PlayerController>() : null; }
        }

        /// <summary>Vrai : l'interaction est traitée, le jeu d'origine ne s'exécute pas.</summary>
        public bool Handled { get { return HookPipeline.IsCancelled(_data); } set { _data["cancel"] = HookPipeline.Box(value); } }
    }

    public static class InteractRules
    {
        public const string Method = "PlayerController.Interact";

        public static void Before(int priority, string owner, Action<InteractContext> step)
        {
            HookPipeline.Register(Method, priority, owner, HookPhase.Before,
                data => step(new InteractContext(data)));
        }

        public static void After(int priority, string owner, Action<InteractContext> step)
        {
            HookPipeline.Register(Method, priority, owner, HookPhase.After,
                data => step(new InteractContext(data)));
        }

        public static IDictionary<string, object> NewData(PlayerController player, bool isPrimary)
        {
            // _targetObject is read only here, which is why the target stays fixed for the run.
            return new Dictionary<string, object>
            {
                { "player", player },
                { "primary", HookPipeline.Box(isPrimary) },
                { "target", player._targetObject },
                { HookPipeline.CancelKey, HookPipeline.False }
            };
        }
    }
}
