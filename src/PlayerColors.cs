/*
 * Looks up player colours through delegates that another mod publishes in AppDomain slots, keyed
 * by the player's Index. PublishImplementation stores the base get, set and count delegates, and
 * PublishDisguise separately stores the shown-colour and disguise delegates. Reads fall back when
 * nothing is published: GetShown falls back to Get, which falls back to the player's own Index,
 * and Count gives 0. Setters with no published delegate or a null player do nothing, and a null
 * player reads as colour 0.
 */
using System;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Couleur d'un joueur, fournie par le mod qui publie son implémentation.
    /// </summary>
    public static class PlayerColors
    {
        private const string GetKey = "lycans.mods.colors.get";
        private const string SetKey = "lycans.mods.colors.set";
        private const string CountKey = "lycans.mods.colors.count";
        private const string ShownKey = "lycans.mods.colors.shown";
        private const string DisguiseKey = "lycans.mods.colors.disguise";

        /// <summary>
        /// Publie la couleur affichée (déguisement compris) et la pose d'un déguisement.
        /// </summary>
        public static void PublishDisguise(Func<int, int> shown, Action<int, int> disguise)
        {
            AppDomain.CurrentDomain.SetData(ShownKey, shown);
            AppDomain.CurrentDomain.SetData(DisguiseKey, disguise);
        }

        /// <summary>
        /// La couleur telle qu'elle s'affiche ; à défaut, <see cref="Get"/>.
        /// </summary>
        public static int GetShown(PlayerController player)
        {
            if (player == null)
            {
                return 0;
            }
            // With nothing published at all, a player with Index 3 reads as colour 3 through the
            // Get fallback.
            return AppDomain.CurrentDomain.GetData(ShownKey) is Func<int, int> shown
                ? shown(player.Index)
                : Get(player);
        }

        public static void SetDisguise(PlayerController player, int color)
        {
            if (player != null)
            {
                if (AppDomain.CurrentDomain.GetData(DisguiseKey) is Action<int, int> disguise)
                {
                    // Passes the colour as given, with no range check against Count.
                    disguise(player.Index, color);
                }
            }
        }

        public static void PublishImplementation(Func<int, int> get, Action<int, int> set, Func<int> count)
        {
            AppDomain.CurrentDomain.SetData(GetKey, get);
            AppDomain.CurrentDomain.SetData(SetKey, set);
            AppDomain.CurrentDomain.SetData(CountKey, count);
        }

        /// <summary>
        /// Checks only the get slot; the disguise slots are published separately and may be absent
        /// while this is true.
        /// </summary>
        public static bool IsAvailable => AppDomain.CurrentDomain.GetData(GetKey) != null;

        public static int Get(PlayerController player)
        {
            if (player == null)
            {
                return 0;
            }
            // Without an implementation the index doubles as the colour.
            return AppDomain.CurrentDomain.GetData(GetKey) is Func<int, int> get
                ? get(player.Index)
                : player.Index;
        }

        public static void Set(PlayerController player, int color)
        {
            if (player != null)
            {
                if (AppDomain.CurrentDomain.GetData(SetKey) is Action<int, int> set)
                {
                    set(player.Index, color);
                }
            }
        }

        /// <summary>
        /// Reads 0 when unpublished, although Get still returns indices in that case.
        /// </summary>
        public static int Count => AppDomain.CurrentDomain.GetData(CountKey) is Func<int> count
            ? count()
            : 0;
    }
}
