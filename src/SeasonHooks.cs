/*
 * Resolves season values from delegates published in the AppDomain: the current season, the weight
 * of each weather, the temperature offset, and the grass and light tints. There are two sources.
 * Publish fills separate slots, one per value. PublishOverride stores a five-element array. Every
 * getter checks the override array first and uses it only while its season function returns 0 or
 * more. Otherwise each value comes from its own slot, with a neutral fallback when that slot is
 * empty.
 */
using System;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Les saisons : la saison courante, le poids de chaque météo, le décalage
    /// de température, la teinte de l’herbe et celle de la lumière.
    /// </summary>
    public static class SeasonHooks
    {
        private const string CurrentKey = "lycans.season.current";
        private const string WeightKey = "lycans.season.weatherWeight";
        private const string TemperatureKey = "lycans.season.temperature";
        private const string GrassKey = "lycans.season.grass";
        private const string LightKey = "lycans.season.light";

        /// <summary>
        /// Le lot publié par PublishOverride l’emporte sur l’ensemble tant que
        /// sa saison est positive ou nulle.
        /// </summary>
        private const string OverrideKey = "lycans.season.override";

        private static object[] ActiveOverride
        {
            get
            {
                // The override counts only when element 0 is a Func<int> returning 0 or more. A
                // result of -1, or a null season function, hands reads back to the Publish slots
                // without removing the array.
                var set = AppDomain.CurrentDomain.GetData(OverrideKey) as object[];
                var current = set != null ? set[0] as Func<int> : null;
                return current != null && current() >= 0 ? set : null;
            }
        }

        public static readonly string[] Labels = new[] { "Printemps", "Été", "Automne", "Hiver", "Halloween" };
        public const int Spring = 0, Summer = 1, Autumn = 2, Winter = 3, Halloween = 4;

        /// <summary>La saison courante (Spring…Halloween) ; -1 sans mod.</summary>
        public static int Current
        {
            get
            {
                var set = ActiveOverride;
                if (set == null)
                {
                    var current = AppDomain.CurrentDomain.GetData(CurrentKey) as Func<int>;
                    return current != null ? current() : -1;
                }
                // The season function runs a second time here, after ActiveOverride has already
                // called it once to test it.
                return ((Func<int>)set[0])();
            }
        }

        public static string Label(int season)
        {
            // The -1 meaning no season, and any index past the end, yield an empty string. For
            // example, 4 gives "Halloween" and 5 gives "".
            return season >= 0 && season < Labels.Length ? Labels[season] : "";
        }

        /// <summary>Le poids d’une météo pour la saison courante (1 = inchangé).</summary>
        public static float WeatherWeight(int weatherId)
        {
            var set = ActiveOverride;
            if (set == null)
            {
                var weight = AppDomain.CurrentDomain.GetData(WeightKey) as Func<int, float>;
                // Negative weights are floored at 0: a published -0.5 becomes 0 and 1.5 stays 1.5.
                // With no function, every weather keeps weight 1.
                return weight != null ? Math.Max(0, weight(weatherId)) : 1f;
            }
            // While the override is active, elements 1 to 4 are cast and invoked with no fallback.
            // Each one must therefore be a non-null delegate of exactly the type read here.
            return Math.Max(0, ((Func<int, float>)set[1])(weatherId));
        }

        /// <summary>Décalage de température ; 0 sinon.</summary>
        public static float TemperatureOffset
        {
            get
            {
                var set = ActiveOverride;
                if (set == null)
                {
                    var temperature = AppDomain.CurrentDomain.GetData(TemperatureKey) as Func<float>;
                    return temperature != null ? temperature() : 0f;
                }
                return ((Func<float>)set[2])();
            }
        }

        /// <summary>Teinte de l’herbe pour la saison ; transparent sans effet.</summary>
        public static Color Grass
        {
            get
            {
                var set = ActiveOverride;
                if (set == null)
                {
                    var grass = AppDomain.CurrentDomain.GetData(GrassKey) as Func<Color>;
                    return grass != null ? grass() : Color.clear;
                }
                return ((Func<Color>)set[3])();
            }
        }

        /// <summary>Teinte de la lumière extérieure ; blanc sans effet.</summary>
        public static Color LightTint
        {
            get
            {
                var set = ActiveOverride;
                if (set == null)
                {
                    var light = AppDomain.CurrentDomain.GetData(LightKey) as Func<Color>;
                    return light != null ? light() : Color.white;
                }
                return ((Func<Color>)set[4])();
            }
        }

        public static void PublishOverride(Func<int> season, Func<int, float> weight, Func<float> temperature,
            Func<Color> grass, Func<Color> light)
        {
            // The array order (season, weight, temperature, grass, light) must match the indices 0
            // to 4 that the getters read. Each call replaces the whole array.
            AppDomain.CurrentDomain.SetData(OverrideKey,
                new object[] { season, weight, temperature, grass, light });
        }

        public static void Publish(Func<int> current, Func<int, float> weight, Func<float> temperature,
            Func<Color> grass, Func<Color> light)
        {
            // These slots are independent of the override. While an override is active, none of
            // these functions are called.
            AppDomain.CurrentDomain.SetData(CurrentKey, current);
            AppDomain.CurrentDomain.SetData(WeightKey, weight);
            AppDomain.CurrentDomain.SetData(TemperatureKey, temperature);
            AppDomain.CurrentDomain.SetData(GrassKey, grass);
            AppDomain.CurrentDomain.SetData(LightKey, light);
        }
    }
}
