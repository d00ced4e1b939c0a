using System;

namespace LycansMods.Shared
{
    /// <summary>
    /// Points d'attache pour les morts : la voix des morts (entendre ou non les vivants, basculé par
    /// une touche) et l'indication qu'un mod fournit son propre HUD pour le mort.
    ///
    /// Sans implémentation publiée : voix indisponible, HearLiving faux, VoiceKey vide.
    /// </summary>
    public static class DeadHooks
    {
        private const string HearKey = "lycans.dead.hearLiving";   // Func<bool>
        private const string ToggleKey = "lycans.dead.toggleLiving";
        private const string KeyNameKey = "lycans.dead.voiceKey"; // Func<string> = "" si indisponible
        private const string HudKey = "lycans.dead.hudOwner";       // Func<bool>

        /// <summary>Une bascule de voix des morts est-elle publiée ?</summary>
        public static bool HasVoice
        {
            // Only the presence of the toggle decides HasVoice; the hear and key delegates are not
            // checked.
            get { return AppDomain.CurrentDomain.GetData(ToggleKey) is Action; }
        }

        /// <summary>Le mort entend-il les vivants ?</summary>
        public static bool HearLiving
        {
            get
            {
                var f = AppDomain.CurrentDomain.GetData(HearKey) as Func<bool>;
                return f != null && f();
            }
        }

        /// <summary>Nom de la touche qui bascule vivants/silence ("" si indisponible).</summary>
        public static string VoiceKey
        {
            get
            {
                var f = AppDomain.CurrentDomain.GetData(KeyNameKey) as Func<string>;
                // A published delegate may still return null; only the unpublished case is
                // guaranteed to give "".
                return f == null ? "" : f();
            }
        }

        /// <summary>Un mod fournit-il son propre HUD pour le mort ?</summary>
        public static bool AfterlifeOwnsHud
        {
            get
            {
                var f = AppDomain.CurrentDomain.GetData(HudKey) as Func<bool>;
                // Defaults to false, so without a publisher the game's own dead HUD stays in
                // charge.
                return f != null && f();
            }
        }

        public static void ToggleVoice()
        {
            var a = AppDomain.CurrentDomain.GetData(ToggleKey) as Action;
            if (a != null) a();
        }

        public static void PublishVoice(Func<bool> hearLiving, Action toggle, Func<string> key)
        {
            AppDomain.CurrentDomain.SetData(HearKey, hearLiving);
            // All three voice delegates are replaced together, so a later publisher fully
            // overrides an earlier one.
            AppDomain.CurrentDomain.SetData(ToggleKey, toggle);
            AppDomain.CurrentDomain.SetData(KeyNameKey, key);
        }

        public static void PublishHud(Func<bool> owns)
        {
            AppDomain.CurrentDomain.SetData(HudKey, owns);
        }
    }
}
