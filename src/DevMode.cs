using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Clef du mode développeur (ModeDev dans BepInEx/config/lycans.core.cfg).
    ///
    /// Les mods au statut « dev » ou « private » ne s'activent que si le mode développeur est actif.
    /// Chaque mod appelle DevMode.Guard au démarrage :
    ///   - mod non dev-only, ou mode dev ON → le mod s'initialise normalement ;
    ///   - mode dev OFF → le plugin est désactivé et le mod est inscrit dans la liste des ignorés.
    /// Les listes « mods dev chargés/ignorés » sont partagées via l'AppDomain.
    /// </summary>
    public static class DevMode
    {
        private const string LoadedDevKey = "lycans.mods.devmode.loaded";  // HashSet<string>
        private const string SkippedKey = "lycans.mods.devmode.skipped"; // HashSet<string>

        /// <summary>
        /// Cached per copy of this assembly, not in the AppDomain, so each mod build reads the file
        /// once for itself.
        /// </summary>
        private static bool? _enabled; // null = pas encore lu

        /// <summary>Le mode développeur est-il actif ? (lu une fois)</summary>
        public static bool Enabled
        {
            get
            {
                if (!_enabled.HasValue)
                {
                    // Set before reading, so a missing file or a read error leaves dev mode off
                    // and is not retried.
                    _enabled = false;
                    try
                    {
                        string path = Path.Combine(Paths.ConfigPath, "lycans.core.cfg");
                        if (File.Exists(path))
                        {
                            foreach (string line in File.ReadAllLines(path))
                            {
                                // Splitting on '=' and requiring exactly two parts skips lines
                                // whose value contains '='. If the key appears more than once, the
                                // last line wins.
                                string[] kv = line.Split('=');
                                if (kv.Length == 2 && kv[0].Trim() == "ModeDev")
                                    _enabled = kv[1].Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Warning("[DevMode] Lecture de lycans.core.cfg impossible : " + e.Message);
                    }
                }
                return _enabled.Value;
            }
        }

        /// <summary>Un mod à ce statut relève-t-il du mode développeur ?</summary>
        public static bool IsDevOnly(string status)
        { return status == "dev" || status == "private"; }

        /// <summary>
        /// À appeler en tête d'Awake d'un mod. Renvoie true si le mod doit s'initialiser, false s'il
        /// doit attendre le mode dev (le plugin est alors désactivé).
        /// </summary>
        public static bool Guard(BaseUnityPlugin plugin, string modName, string status)
        {
            // Runs before the status check, so every guarded plugin survives scene loads,
            // including those then disabled.
            KeepAlive(plugin);
            if (!IsDevOnly(status))
                return true;

            if (!Enabled)
            {
                List(SkippedKey).Add(modName);
                // Disabling the plugin stops Unity's Update calls, but the caller must still
                // return from Awake when false is returned.
                plugin.enabled = false;
                Log.Info("[DevMode] « " + modName + " » (" + status
                    + ") non chargé : mode DEV désactivé (ModeDev dans lycans.core.cfg).");
                return false;
            }

            List(LoadedDevKey).Add(modName);
            return true;
        }

        /// <summary>
        /// Garde le GameObject du plugin en HideAndDontSave et le protège du déchargement de scène.
        /// </summary>
        private static void KeepAlive(BaseUnityPlugin plugin)
        {
            if (plugin == null) return;
            GameObject go = plugin.gameObject;
            // An exact flag comparison; a GameObject with only some of these flags is set again.
            if (go.hideFlags == (HideFlags.HideAndDontSave)) return; // déjà géré
            go.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(go);
        }

        /// <summary>Le mod dev-only a-t-il été chargé (mode dev ON) ?</summary>
        public static bool IsLoadedDevMod(string modName)
        { return List(LoadedDevKey).Contains(modName); }

        /// <summary>Mods dev-only qui n'ont pas démarré (mode dev OFF).</summary>
        public static IReadOnlyCollection<string> Skipped
        {
            // The live shared set is returned; later Guard calls keep adding to it.
            get { return List(SkippedKey); }
        }

        private static HashSet<string> List(string key)
        {
            HashSet<string> h = AppDomain.CurrentDomain.GetData(key) as HashSet<string>;
            if (h != null) return h;
            // HashSet makes repeated Guard calls for the same mod name idempotent.
            h = new HashSet<string>();
            AppDomain.CurrentDomain.SetData(key, h);
            return h;
        }
    }
}
