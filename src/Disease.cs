using System;

namespace LycansMods.Shared
{
    /// <summary>
    /// Interface commune de la « maladie » : infecter, soigner, et lire le stade d'un joueur.
    /// Sans implémentation publiée : désactivée, stade 0.
    /// </summary>
    public static class Disease
    {
        private const string EnabledKey     = "lycans.mods.disease.enabled";
        /// <summary>
        /// Each slot holds the delegate passed to PublishImplementation; a null argument disables
        /// only that operation.
        /// </summary>
        private const string InfectKey = "lycans.mods.disease.infect";   // Action<PlayerController>
        private const string CureKey        = "lycans.mods.disease.cure";
        private const string StageKey       = "lycans.mods.disease.stage";    // Func<PlayerController,int>

        /// <summary>Publication de l'implémentation.</summary>
        public static void PublishImplementation(Func<bool> enabled, Action<PlayerController> infect,
                                                 Action<PlayerController> cure, Func<PlayerController, int> stage)
        {
            AppDomain.CurrentDomain.SetData(EnabledKey, enabled);
            AppDomain.CurrentDomain.SetData(InfectKey, infect);
            AppDomain.CurrentDomain.SetData(CureKey, cure);
            AppDomain.CurrentDomain.SetData(StageKey, stage);
        }

        /// <summary>La maladie est-elle active pour cette partie ?</summary>
        public static bool IsEnabled
        {
            // False when unpublished, so callers can check IsEnabled before Infect or Cure, which
            // would otherwise do nothing.
            get { var f = AppDomain.CurrentDomain.GetData(EnabledKey) as Func<bool>; return f != null && f(); }
        }

        public static void Infect(PlayerController player)
        {
            var a = AppDomain.CurrentDomain.GetData(InfectKey) as Action<PlayerController>;
            // The player is passed on unchecked, including null; unlike the other bridges, there
            // is no null guard here.
            if (a != null) a(player);
        }

        public static void Cure(PlayerController player)
        {
            var a = AppDomain.CurrentDomain.GetData(CureKey) as Action<PlayerController>;
            if (a != null) a(player);
        }

        /// <summary>Stade de la maladie du joueur (0 = sain ou indisponible).</summary>
        public static int Stage(PlayerController player)
        {
            var f = AppDomain.CurrentDomain.GetData(StageKey) as Func<PlayerController, int>;
            // 0 covers both a healthy player and a missing implementation; the two cannot be told
            // apart.
            return f == null ? 0 : f(player);
        }
    }
}
