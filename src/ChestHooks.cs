using System;
using System.Collections;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Coffres partagés entre mods via l'AppDomain. Sans API publiée, tout renvoie une
    /// valeur neutre : aucun coffre n'existe.
    /// </summary>
    public static class ChestHooks
    {
        private const string ApiKey = "lycans.chests.api";
        private const string RefillKey = "lycans.chests.onRefill";
        private const string OpenKey = "lycans.chests.beforeOpen";

        /// <summary>
        /// Read again on each access, so an API published later is picked up without restarting.
        /// </summary>
        private static Hashtable Api => AppDomain.CurrentDomain.GetData(ApiKey) as Hashtable;

        /// <summary>Nombre de coffres publiés.</summary>
        public static int Count => (Api?["count"] as Func<int>)?.Invoke() ?? 0;

        /// <summary>Centre en monde du coffre, ou zéro sans API.</summary>
        public static Vector3 Position(int chest) => (Api?["position"] as Func<int, Vector3>)?.Invoke(chest) ?? Vector3.zero;

        /// <summary>Racine du coffre ; nulle sans API.</summary>
        public static Transform Root(int chest) => (Api?["root"] as Func<int, Transform>)?.Invoke(chest);

        public static Transform Lid(int chest) => (Api?["lid"] as Func<int, Transform>)?.Invoke(chest);

        public static bool IsOpen(int chest) => (Api?["isOpen"] as Func<int, bool>)?.Invoke(chest) ?? false;

        /// <summary>Place un objet rare dans un emplacement du coffre.</summary>
        public static bool PutRareLoot(int chest, int slot) => (Api?["putRare"] as Func<int, int, bool>)?.Invoke(chest, slot) ?? false;

        /// <summary>Abonne une étape au remplissage des coffres (vrai la nuit).</summary>
        public static void OnRefill(Action<bool> step) => List(RefillKey).Add(step);

        /// <summary>Abonne une étape appelée avant l'ouverture ; vrai interrompt l'ouverture.</summary>
        public static void BeforeOpen(Func<PlayerController, int, bool> step) => List(OpenKey).Add(step);

        public static void Publish(Hashtable api) => AppDomain.CurrentDomain.SetData(ApiKey, api);

        public static void RaiseRefill(bool night)
        {
            // Iterating over a copy lets a subscriber add steps without breaking the loop; a
            // throwing step is logged and the rest still run.
            foreach (object step in List(RefillKey).ToArray())
            {
                try { (step as Action<bool>)?.Invoke(night); }
                catch (Exception e) { Log.Error("[ChestHooks] Abonné au remplissage en erreur : " + e); }
            }
        }

        public static bool RaiseBeforeOpen(PlayerController player, int chest)
        {
            foreach (object step in List(OpenKey).ToArray())
            {
                // The first step returning true stops the rest and blocks the opening; null or
                // false lets the opening continue.
                try { if ((step as Func<PlayerController, int, bool>)?.Invoke(player, chest) == true) return true; }
                catch (Exception e) { Log.Error("[ChestHooks] Abonné à l'ouverture en erreur : " + e); }
            }
            return false;
        }
        private static ArrayList List(string key)
        {
            ArrayList list = AppDomain.CurrentDomain.GetData(key) as ArrayList;
            // The list lives in the AppDomain, so subscribers from any assembly share one list.
            if (list == null) AppDomain.CurrentDomain.SetData(key, list = new ArrayList());
            return list;
        }
    }
}
