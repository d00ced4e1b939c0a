using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>
    /// Registre des skins d’apparence qu’un mod peut enregistrer d’un seul
    /// appel : définition, calibration, couleurs et choix par joueur.
    /// </summary>
    public static class PlayerSkins
    {
        /// <summary>
        /// Every registry below is stored in AppDomain data under a fixed string key, so all loaded
        /// mods share one instance. Renaming a key splits mods that use the old name from those
        /// that use the new one.
        /// </summary>
        private const string DefinitionsKey = "lycans.mods.skins.definitions";
        private const string CalibrationKey = "lycans.mods.skins.calibration";

        private const string ColorsKey = "lycans.mods.skins.colors";
        private const string ChosenGetKey = "lycans.mods.skins.chosen.get";
        private const string ChosenSetKey = "lycans.mods.skins.chosen.set";

        /// <summary>
        /// Returns null when no mod has published the chosen-skin getter.
        /// </summary>
        public static string GetChosen(int playerIndex, bool werewolf)
        {
            var f = AppDomain.CurrentDomain.GetData(ChosenGetKey) as Func<int, bool, string>;
            return f != null ? f(playerIndex, werewolf) : null;
        }

        /// <summary>
        /// Returns false when no setter is published, so callers can tell that the choice was not
        /// applied.
        /// </summary>
        public static bool SetChosen(int playerIndex, bool werewolf, string key)
        {
            var f = AppDomain.CurrentDomain.GetData(ChosenSetKey) as Action<int, bool, string>;
            if (f == null)
            {
                return false;
            }
            f(playerIndex, werewolf, key);
            return true;
        }

        /// <summary>
        /// Both delegates are replaced together. A later call wins for every reader, and passing
        /// null for one of them turns that side off.
        /// </summary>
        public static void PublishChosen(Func<int, bool, string> get, Action<int, bool, string> set)
        {
            AppDomain.CurrentDomain.SetData(ChosenGetKey, get);
            AppDomain.CurrentDomain.SetData(ChosenSetKey, set);
        }

        /// <summary>
        /// Indique si un skin gère les couleurs ; false pour une clé inconnue
        /// ou si la fonction lève une exception.
        /// </summary>
        public static void RegisterColors(string key, Func<bool> hasColors)
        {
            // A second registration with the same key replaces the earlier function. A null key
            // makes the dictionary indexer throw.
            ColorSupport()[key] = hasColors;
        }

        /// <summary>
        /// Answers false for a null key, an unknown key, or a function that throws, so a faulty
        /// skin mod cannot break the caller.
        /// </summary>
        public static bool HasColors(string key)
        {
            Func<bool> f;
            if (key == null || !ColorSupport().TryGetValue(key, out f))
            {
                return false;
            }
            try
            {
                return f();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Created on first use and stored before returning, so later calls from any mod get the
        /// same dictionary. The dictionary has no locking.
        /// </summary>
        private static Dictionary<string, Func<bool>> ColorSupport()
        {
            var d = AppDomain.CurrentDomain.GetData(ColorsKey) as Dictionary<string, Func<bool>>;
            if (d != null)
            {
                return d;
            }
            d = new Dictionary<string, Func<bool>>();
            AppDomain.CurrentDomain.SetData(ColorsKey, d);
            return d;
        }

        /// <param name="key">identifiant du skin</param>
        /// <param name="label">libellé affiché</param>
        /// <param name="werewolf">loup-garou plutôt que joueur</param>
        /// <param name="select">active le skin</param>
        /// <param name="setVisible">bascule son apparition ou non</param>
        /// <param name="setColor">plage de couleurs (colorMin, colorMax)</param>
        /// <param name="animator">l’Animator qu’il ajoute au personnage</param>
        public static void Register(string key, string label, bool werewolf,
            Action<int, bool> select, Action<int, bool> setVisible,
            Action<int, int> setColor, Func<int, UnityEngine.Animator> animator)
        {
            // The array order is label, werewolf, select, setVisible, setColor, animator. Readers
            // index it by position, so the order must not change. Registering the same key again
            // replaces the entry.
            Definitions()[key] = new object[] { label, werewolf, select, setVisible, setColor, animator };

            // The extra animator is registered under "skin." + key. A null player gives null; any
            // other player is handed to the skin's animator by Index.
            CustomAnimations.RegisterExtraAnimator("skin." + key, p =>
                p == null ? null : animator(p.Index));
        }

        /// <summary>
        /// Calibration d’un skin : échelle, position et caméra par joueur,
        /// bascule vers l’apparence d’origine et mode calibration optionnel.
        /// </summary>
        public static void RegisterCalibration(string key,
            Func<int, UnityEngine.Vector3> getScale, Action<int, UnityEngine.Vector3> setScale,
            Func<int, UnityEngine.Vector3> getPosition, Action<int, UnityEngine.Vector3> setPosition,
            Func<int, UnityEngine.Vector3> getCamera, Action<int, UnityEngine.Vector3> setCamera,
            Action<int> toggleOriginal, Action<bool> setCalibrationMode = null)
        {
            // The array order is getScale, setScale, getPosition, setPosition, getCamera,
            // setCamera, toggleOriginal, setCalibrationMode. The last one may be null when the
            // skin has no calibration mode.
            Calibrations()[key] = new object[] { getScale, setScale, getPosition, setPosition, getCamera, setCamera, toggleOriginal, setCalibrationMode };
        }

        /// <summary>Trié par clé, en ordre ordinal.</summary>
        public static SortedDictionary<string, object[]> Calibrations()
        {
            var d = AppDomain.CurrentDomain.GetData(CalibrationKey) as SortedDictionary<string, object[]>;
            if (d != null)
            {
                return d;
            }
            // The ordinal comparer keeps iteration order the same whatever the current culture is,
            // for example "B" before "a".
            d = new SortedDictionary<string, object[]>(StringComparer.Ordinal);
            AppDomain.CurrentDomain.SetData(CalibrationKey, d);
            return d;
        }

        /// <summary>Trié par clé, en ordre ordinal.</summary>
        public static SortedDictionary<string, object[]> Definitions()
        {
            var d = AppDomain.CurrentDomain.GetData(DefinitionsKey) as SortedDictionary<string, object[]>;
            if (d != null)
            {
                return d;
            }
            // This uses the same ordinal ordering as the calibrations, so definitions and
            // calibrations list their keys in the same order.
            d = new SortedDictionary<string, object[]>(StringComparer.Ordinal);
            AppDomain.CurrentDomain.SetData(DefinitionsKey, d);
            return d;
        }
    }
}
