using System;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Lumière des bougies, partagée entre mods via l'AppDomain. Sans publieur, personne
    /// n'est dans la lumière et aucune bougie n'est trouvée.
    /// </summary>
    public static class CandleHooks
    {
        /// <summary>
        /// These keys are shared with other assemblies and must match exactly wherever they are
        /// used.
        /// </summary>
        private const string InLightKey = "lycans.candles.inLight";
        private const string NearestKey = "lycans.candles.nearest";

        public static bool InLight(Vector3 point)
        {
            Func<Vector3, bool> api = AppDomain.CurrentDomain.GetData(InLightKey) as Func<Vector3, bool>;
            // Without a publisher, nothing is ever lit.
            return api != null && api(point);
        }

        public static Vector3? Nearest(Vector3 point)
        {
            Func<Vector3, Vector3?> api = AppDomain.CurrentDomain.GetData(NearestKey) as Func<Vector3, Vector3?>;
            // Without a publisher, the result is null.
            return api != null ? api(point) : default;
        }

        public static void Publish(Func<Vector3, bool> inLight, Func<Vector3, Vector3?> nearest)
        {
            // Publishing again replaces the previous functions for every mod.
            AppDomain.CurrentDomain.SetData(InLightKey, inLight);
            AppDomain.CurrentDomain.SetData(NearestKey, nearest);
        }
    }
}
