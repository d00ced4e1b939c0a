using System;
using UnityEngine;

namespace LycansMods.Shared
{
    public static class LootHooks
    {
        private const string RefillKey = "lycans.loot.chestsRefill";

        /// <summary>Refait le contenu des malles dans un rayon, via la fonction
        /// publiée par le mod qui les gère. Renvoie le nombre de malles refaites,
        /// 0 si aucune fonction n'est publiée.</summary>
        public static int RefillChestsNear(Vector3 center, float radius, int chancePercent)
        {
            var fn = AppDomain.CurrentDomain.GetData(RefillKey) as Func<Vector3, float, int, int>;
            // With no published function, nothing is refilled and 0 is returned.
            if (fn == null) return 0;
            return fn(center, radius, chancePercent);
        }

        public static void PublishChests(Func<Vector3, float, int, int> refillNear)
        {
            AppDomain.CurrentDomain.SetData(RefillKey, refillNear);
        }
    }
}
