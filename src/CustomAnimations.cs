using System;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Animations personnalisées pour les joueurs.
    ///
    /// Le pont passe par l'AppDomain : sans implémentation publiée, Play/Stop ne font rien et
    /// IsPlaying renvoie false. L'implémentation publie ses délégués via PublishImplementation.
    /// </summary>
    public static class CustomAnimations
    {
        /// <summary>
        /// Each key names one AppDomain slot shared by every mod that loads this library, so the
        /// strings must match across mods; the trailing comment gives the type stored there.
        /// </summary>
        private const string DefinitionsKey = "lycans.mods.animations.definitions";   // SortedDictionary<string, object[]>
        private const string AnimatorsKey = "lycans.mods.animations.animators";       // Dictionary<string, Func<PlayerController,Animator>>
        private const string PlayKey = "lycans.mods.animations.play";                 // Action<PlayerController,string>
        private const string StopKey = "lycans.mods.animations.stop";                 // Action<PlayerController>
        private const string PlayingKey = "lycans.mods.animations.playing";           // Func<PlayerController,bool>

        /// <summary>
        /// Déclare (ou écrase) une animation : clips = séquence de clips ; holdIndex = index du clip
        /// à retenir (-1 par défaut). Ignorée si l'id est vide ou si un clip manque.
        /// </summary>
        public static void Define(string id, AnimationClip[] clips, int holdIndex = -1)
        {
            // Array.IndexOf with null finds any missing clip, so one absent asset rejects the
            // whole definition instead of storing a partial sequence.
            if (string.IsNullOrEmpty(id) || clips == null || clips.Length == 0
                || Array.IndexOf(clips, null) >= 0)
            {
                // When id is null the message concatenates it as empty text rather than throwing.
                Log.Warning("[CustomAnimations] « " + id + " » ignorée : clip manquant."); return;
            }
            // Stored as an untyped object[] so any copy of this library can read it; slot 0 is the
            // clip array, slot 1 the hold index.
            Definitions()[id] = new object[] { clips, holdIndex };
        }

        /// <summary>Joue l'animation `id` sur ce joueur.</summary>
        public static void Play(PlayerController player, string id)
        {
            if (player == null) return;
            // The delegate is read on every call, so an implementation published later takes
            // effect without re-registering.
            var d = AppDomain.CurrentDomain.GetData(PlayKey) as Action<PlayerController, string>;
            if (d != null) d(player, id);
        }

        public static void Stop(PlayerController player)
        {
            if (player == null) return;
            var d = AppDomain.CurrentDomain.GetData(StopKey) as Action<PlayerController>;
            if (d != null) d(player);
        }

        /// <summary>Vrai si une animation est en cours sur ce joueur.</summary>
        public static bool IsPlaying(PlayerController player)
        {
            if (player == null) return false;
            var d = AppDomain.CurrentDomain.GetData(PlayingKey) as Func<PlayerController, bool>;
            return d != null && d(player);
        }

        /// <summary>Enregistre un animator supplémentaire pour les joueurs : la fabrique renvoie
        /// l'Animator sur lequel jouer aussi l'animation.</summary>
        public static void RegisterExtraAnimator(string key, Func<PlayerController, Animator> animator)
        { Animators()[key] = animator; }

        /// <summary>
        /// Keys come back in sorted order because the store is a SortedDictionary.
        /// </summary>
        public static IEnumerable<string> Ids { get { return Definitions().Keys; } }

        // ---- côté implémentation ----
        public static void PublishImplementation(
            Action<PlayerController, string> play,
            Action<PlayerController> stop,
            Func<PlayerController, bool> playing)
        {
            // The three delegates are set one by one, and a null argument leaves that operation a
            // no-op.
            AppDomain.CurrentDomain.SetData(PlayKey, play);
            AppDomain.CurrentDomain.SetData(StopKey, stop);
            AppDomain.CurrentDomain.SetData(PlayingKey, playing);
        }

        public static SortedDictionary<string, object[]> Definitions()
        {
            return GetOrCreate<SortedDictionary<string, object[]>>(DefinitionsKey);
        }

        public static Dictionary<string, Func<PlayerController, Animator>> Animators()
        {
            return GetOrCreate<Dictionary<string, Func<PlayerController, Animator>>>(AnimatorsKey);
        }

        /// <summary>
        /// Lazily creates the shared store on first use; whichever mod asks first creates the
        /// instance that all others then share.
        /// </summary>
        private static T GetOrCreate<T>(string key) where T : class, new()
        {
            // The "as T" cast yields null on a type mismatch, and the slot is then overwritten
            // with a fresh empty store.
            T existing = AppDomain.CurrentDomain.GetData(key) as T;
            if (existing != null) return existing;
            T created = new T();
            AppDomain.CurrentDomain.SetData(key, created);
            return created;
        }
    }
}
