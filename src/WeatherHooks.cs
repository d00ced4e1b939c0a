using System;
using System.Collections;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Les conditions météo qu’un mod ajoute, et l’accès à la météo et à la
    /// température en cours.
    /// </summary>
    public static class WeatherHooks
    {
        private const string RegistryKey = "lycans.weather.extra";
        private const string CurrentKey = "lycans.weather.current";
        private const string ForceKey = "lycans.weather.force";

        /// <summary>La météo réservée pour la prochaine manche.</summary>
        private const string ForceNextKey = "lycans.weather.forceNext";

        /// <summary>Les mods publient leur météo au moment du chargement.</summary>
        public static void Register(int id, string name, string label, int baseType, bool nightOnly, Func<int> weight, System.Collections.Generic.Dictionary<string, float> overrides)
        {
            // A Hashtable with plain string keys, so readers in other mods look up fields by name
            // without sharing a type. The weight is a Func<int>, evaluated when weather is picked.
            var entry = new Hashtable
            {
                { "id", id },
                { "name", name },
                { "label", label },
                { "base", baseType },
                { "nightOnly", nightOnly },
                { "weight", weight },
                { "overrides", overrides }
            };
            // Entries are appended and never deduplicated; registering the same id twice adds two
            // entries.
            Registry().Add(entry);
        }

        public static ArrayList Registry()
        {
            // A non-generic ArrayList shared process-wide. It is created on first access and never
            // cleared.
            var registry = AppDomain.CurrentDomain.GetData(RegistryKey) as ArrayList;
            if (registry == null)
            {
                registry = new ArrayList();
                AppDomain.CurrentDomain.SetData(RegistryKey, registry);
            }
            return registry;
        }

        /// <summary>L’id de la météo en cours (-1 sinon).</summary>
        public static int Current
        {
            get
            {
                var current = AppDomain.CurrentDomain.GetData(CurrentKey) as Func<int>;
                // -1 when no weather mod is published.
                return current == null ? -1 : current();
            }
        }

        /// <summary>Pose immédiatement une météo d’id du registre.</summary>
        public static void Force(int id)
        {
            // Does nothing without a publisher; the id is passed on unchecked.
            var force = AppDomain.CurrentDomain.GetData(ForceKey) as Action<int>;
            if (force != null)
            {
                force(id);
            }
        }

        /// <summary>Réserve la prochaine manche à une météo d’id du registre.</summary>
        public static void ForceNext(int id)
        {
            var force = AppDomain.CurrentDomain.GetData(ForceNextKey) as Action<int>;
            if (force != null)
            {
                force(id);
            }
        }

        /// <summary>Publie la fonction de température qui remplace celle du jeu ; la dernière publiée l’emporte.</summary>
        public static void OverrideTemperature(Func<float> temperature)
        {
            // Publishing null removes the override, and the getter then gives NaN.
            AppDomain.CurrentDomain.SetData(TemperatureOverrideKey, temperature);
        }

        /// <summary>La température imposée, ou NaN si aucun mod n’agit.</summary>
        public static float TemperatureOverride
        {
            get
            {
                var temperature = AppDomain.CurrentDomain.GetData(TemperatureOverrideKey) as Func<float>;
                // NaN marks "no override"; callers must test it with float.IsNaN, since NaN is
                // never equal to any value.
                return temperature == null ? float.NaN : temperature();
            }
        }

        /// <summary>La dernière température publiée, ou NaN.</summary>
        public static float Temperature
        {
            get
            {
                var t = AppDomain.CurrentDomain.GetData(TemperatureKey);
                // Only a boxed float is accepted. Any other type stored under the key reads as
                // NaN.
                return t is float ? (float)t : float.NaN;
            }
        }

        private const string TemperatureOverrideKey = "lycans.weather.temperatureOverride";
        private const string TemperatureKey = "lycans.weather.temperature";

        /// <summary>Publie l’id courant et les fonctions pour forcer la météo, maintenant ou à la prochaine manche.</summary>
        public static void Publish(Func<int> current, Action<int> force, Action<int> forceNext)
        {
            // All three delegates are replaced together. A null argument turns that single
            // operation into a no-op, or -1 for Current.
            AppDomain.CurrentDomain.SetData(CurrentKey, current);
            AppDomain.CurrentDomain.SetData(ForceKey, force);
            AppDomain.CurrentDomain.SetData(ForceNextKey, forceNext);
        }
    }
}
