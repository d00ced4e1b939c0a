/*
 * Reads the moon phase and darkness that another mod publishes as delegates in AppDomain slots,
 * with -1 and 0 when nothing is published. Illumination turns a phase into brightness on a cosine:
 * phase 2 of 8 gives 0.5 and phase 4 gives 1.
 */
using System;

namespace LycansMods.Shared
{
    public static class MoonHooks
    {
        public const int PhaseCount = 8;

        private const string PhaseKey = "lycans.moon.phase";
        private const string DarknessKey = "lycans.moon.darkness";

        /// <summary>
        /// An unpublished phase returns -1, which Illumination maps to full brightness 1.
        /// </summary>
        public static int Phase =>
            AppDomain.CurrentDomain.GetData(PhaseKey) is Func<int> phase ? phase() : -1;

        /// <summary>
        /// Luminosité de la phase, 0 (nouvelle lune) à 1 (pleine lune).
        /// </summary>
        public static float Illumination(int phase) =>
            phase < 0 ? 1f : (float)((1.0 - Math.Cos(Math.PI * 2.0 * phase / PhaseCount)) / 2.0);

        /// <summary>
        /// The published value is clamped to [0, 1]: 1.3 reads as 1 and -0.2 as 0.
        /// </summary>
        public static float Darkness =>
            AppDomain.CurrentDomain.GetData(DarknessKey) is Func<float> darkness
                ? Math.Max(0f, Math.Min(1f, darkness()))
                : 0f;

        public static void Publish(Func<int> phase, Func<float> darkness)
        {
            AppDomain.CurrentDomain.SetData(PhaseKey, phase);
            AppDomain.CurrentDomain.SetData(DarknessKey, darkness);
        }

        /// <summary>
        /// Les 8 libellés des phases, dans l'ordre.
        /// </summary>
        public static readonly string[] Labels =
        {
            "Nouvelle lune",
            "Premier croissant",
            "Premier quartier",
            "Lune gibbeuse croissante",
            "Pleine lune",
            "Lune gibbeuse décroissante",
            "Dernier quartier",
            "Dernier croissant"
        };
    }
}
