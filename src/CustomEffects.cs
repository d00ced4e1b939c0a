using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>
    /// Effets personnalisés — miroir de CustomItems. Le pont passe par l'AppDomain :
    ///   - Define(key, type, enabled, duration, onDrink) : enregistre le type d'effet et ses fabriques ;
    ///   - Apply(key, target, duration) : applique l'effet — no-op sans implémentation publiée.
    /// </summary>
    public static class CustomEffects
    {
        private const string DefinitionsKey = "lycans.mods.effects.definitions";   // SortedDictionary<string, object[]>
        private const string ApplyKey = "lycans.mods.effects.apply";               // Action<string, PlayerController, float>

        /// <param name="onDrink">optionnel — appelé quand une potion de l'effet est bue.</param>
        public static void Define(string key, Type effectType, Func<bool> enabled, Func<float> duration,
            Action<PlayerController, bool> onDrink = null)
        {
            // Slot order is effectType, enabled, duration, onDrink; readers index by position, so
            // this order must not change.
            Definitions()[key] = new object[] { effectType, enabled, duration, onDrink };
        }

        /// <summary>Applique l'effet. No-op sans implémentation publiée.</summary>
        public static void Apply(string key, PlayerController target, float duration)
        {
            if (target == null) return;
            // Apply ignores null targets before looking up the delegate, so the implementation
            // never receives a null player.
            var a = AppDomain.CurrentDomain.GetData(ApplyKey) as Action<string, PlayerController, float>;
            if (a != null) a(key, target, duration);
        }

        public static void PublishApply(Action<string, PlayerController, float> apply)
        {
            AppDomain.CurrentDomain.SetData(ApplyKey, apply);
        }

        public static SortedDictionary<string, object[]> Definitions()
        {
            var d = AppDomain.CurrentDomain.GetData(DefinitionsKey) as SortedDictionary<string, object[]>;
            if (d != null) return d;
            // Ordinal comparison keeps the key order independent of culture.
            d = new SortedDictionary<string, object[]>(StringComparer.Ordinal);
            AppDomain.CurrentDomain.SetData(DefinitionsKey, d);
            return d;
        }
    }
}
