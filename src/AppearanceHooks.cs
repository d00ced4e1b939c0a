/*
 * Relays skin and colour requests to delegates published in AppDomain data, and shares a
 * wolf-preview flag. Every call re-reads its delegate, so calls do nothing or return null until
 * publication. Skin calls take a bool that selects the werewolf look when true and the human look
 * when false.
 */
using System;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Aspect des personnages, branché par le mod d'apparence. Loup-garou et
    /// humain se choisissent séparément.
    /// </summary>
    public static class AppearanceHooks
    {
        private const string CurrentKey = "lycans.appearance.skin.current";
        private const string ChooseKey = "lycans.appearance.skin.choose";
        private const string ColorKey = "lycans.appearance.color.request";
        private const string PreviewKey = "lycans.appearance.preview.wolf";

        /// <summary>Faux tant qu'aucun choix d'aspect n'est publié.</summary>
        public static bool SkinsAvailable
        {
            // Checks only the choose delegate; the current-skin getter may still be missing, and
            // CurrentSkin then returns null.
            get { return AppDomain.CurrentDomain.GetData(ChooseKey) is Action<bool, string>; }
        }

        public static string CurrentSkin(bool werewolf)
        {
            Func<bool, string> current = AppDomain.CurrentDomain.GetData(CurrentKey) as Func<bool, string>;
            return current == null ? null : current(werewolf);
        }

        public static void ChooseSkin(bool werewolf, string key)
        {
            Action<bool, string> choose = AppDomain.CurrentDomain.GetData(ChooseKey) as Action<bool, string>;
            if (choose != null) choose(werewolf, key);
        }

        public static bool ColorsAvailable
        {
            get { return AppDomain.CurrentDomain.GetData(ColorKey) is Action<int>; }
        }

        public static void RequestColor(int color)
        {
            Action<int> request = AppDomain.CurrentDomain.GetData(ColorKey) as Action<int>;
            if (request != null) request(color);
        }

        /// <summary>Vrai tant que l'aperçu montre le loup.</summary>
        public static bool PreviewWolf
        {
            get
            {
                bool[] flag = AppDomain.CurrentDomain.GetData(PreviewKey) as bool[];
                // An unset flag reads as false.
                return flag != null && flag[0];
            }
            set
            {
                bool[] flag = AppDomain.CurrentDomain.GetData(PreviewKey) as bool[];
                // The flag lives in a one-element array created on first write; later writes
                // change that array in place instead of storing a new value.
                if (flag == null) AppDomain.CurrentDomain.SetData(PreviewKey, flag = new bool[1]);
                flag[0] = value;
            }
        }

        public static void PublishSkins(Func<bool, string> current, Action<bool, string> choose)
        {
            AppDomain.CurrentDomain.SetData(CurrentKey, current);
            // Publishing null for choose makes SkinsAvailable false again.
            AppDomain.CurrentDomain.SetData(ChooseKey, choose);
        }

        public static void PublishColorRequest(Action<int> request)
        {
            AppDomain.CurrentDomain.SetData(ColorKey, request);
        }
    }
}
