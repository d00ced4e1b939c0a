using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace LycansMods.Shared
{
    /// <summary>
    /// L’infrastructure de traduction mutualisée. Un mod enregistre une fois
    /// ses textes dans chaque langue ; ils sont injectés dans la table « UI Text »
    /// du jeu selon la langue choisie, au chargement, à l’apparition du
    /// GameManager et à chaque changement de langue.
    /// </summary>
    public static class Translations
    {
        /// <summary>
        /// The index into this array is the position in each entry's text array: 0 fr, 1 en, 2 de,
        /// 3 es, 4 tr, 5 it. Reordering it changes which text is shown.
        /// </summary>
        public static readonly string[] Languages = { "fr", "en", "de", "es", "tr", "it" };
        public static readonly string[] LanguageNames = { "Français", "English", "Deutsch", "Español", "Türkçe", "Italiano" };

        private const string EntriesKey = "lycans.mods.translations.entries6";
        private const string InstalledKey = "lycans.mods.translations.installed6";
        /// <summary>Le choix de langue publié par les mods.</summary>
        private const string OverrideKey = "lycans.mods.translations.language";
        /// <summary>Le persisteur du choix de langue.</summary>
        private const string SetterKey = "lycans.mods.translations.languagesetter";

        /// <summary>Enregistre un texte pour chaque langue du jeu, `de` à `it` inclus.</summary>
        public static void Add(string key, string fr, string en,
            string de = null, string es = null, string tr = null, string it = null)
        {
            // A second Add with the same key replaces the earlier texts. The first call hooks the
            // repopulation, and every call pushes the table right away.
            Entries()[key] = new[] { fr, en, de, es, tr, it };
            EnsureInstalled();
            TryPush();
        }

        /// <summary>Le texte dans la langue active, l’anglais puis le français à défaut ; la clé si inconnue.</summary>
        public static string Get(string key)
        {
            string[] texts;
            // Returns the key itself for unknown keys, so a missing text shows up as its key
            // instead of null.
            return Entries().TryGetValue(key, out texts) ? Pick(texts) : key;
        }

        /// <summary>Un texte de mod, choisi dans <see cref="Language"/>, anglais à défaut.</summary>
        public static string Text(string fr, string en,
            string de = null, string es = null, string tr = null, string it = null)
        {
            return Pick(new[] { fr, en, de, es, tr, it });
        }

        private static string Pick(string[] texts)
        {
            // Falls back from the active language to English and then French, skipping null or
            // empty texts. For example, with Language "de" and an empty de text, the en text is
            // used.
            var i = Array.IndexOf(Languages, Language);
            var text = i >= 0 && i < texts.Length ? texts[i] : null;
            if (string.IsNullOrEmpty(text))
            {
                // Assumes at least two elements; Add and Text always build six.
                text = texts[1];
            }
            return string.IsNullOrEmpty(text) ? texts[0] : text;
        }

        /// <summary>Vrai si la langue retenue est le français.</summary>
        public static bool IsFrench() { return Language == "fr"; }

        /// <summary>Le choix de langue du joueur : "auto" (suit la langue du jeu) ou un code de <see cref="Languages"/>.</summary>
        public static string Choice
        {
            // A published value that is not a string, or no value, reads as "auto".
            get { return AppDomain.CurrentDomain.GetData(OverrideKey) as string ?? "auto"; }
        }

        /// <summary>La langue effective : le choix s’il est reconnu, sinon le français si la locale du jeu l’est, sinon la langue du système.</summary>
        public static string Language
        {
            get
            {
                var choice = Choice;
                // An unrecognised choice such as "pt" is handled like "auto".
                if (Array.IndexOf(Languages, choice) >= 0)
                {
                    return choice;
                }
                // Prefix check, so "fr-FR" and "fr-CA" both count as French. Only French is read
                // from the game locale; the other languages come from the system language.
                var locale = GameLocale().ToLowerInvariant();
                if (locale.StartsWith("fr", StringComparison.Ordinal))
                {
                    return "fr";
                }
                switch (Application.systemLanguage)
                {
                    case SystemLanguage.German: return "de";
                    case SystemLanguage.Spanish: return "es";
                    case SystemLanguage.Turkish: return "tr";
                    case SystemLanguage.Italian: return "it";
                    default: return "en";
                }
            }
        }

        /// <summary>Change la langue ("auto" si vide), la mémorise si un persisteur est branché et repeuple les textes.</summary>
        public static void SetLanguage(string choice)
        {
            // The raw choice is stored without being checked; Language later ignores codes it does
            // not know.
            AppDomain.CurrentDomain.SetData(OverrideKey, string.IsNullOrEmpty(choice) ? "auto" : choice);
            var save = AppDomain.CurrentDomain.GetData(SetterKey) as Action<string>;
            if (save != null)
            {
                // Saves the normalised value, so an empty choice is saved as "auto".
                save(Choice);
            }
            TryPush();
        }

        /// <summary>Branche la langue sauvegardée et le persisteur.</summary>
        public static void PublishLanguageSetting(string initial, Action<string> save)
        {
            AppDomain.CurrentDomain.SetData(SetterKey, save);
            // Unlike SetLanguage, this does not call save, so loading the saved setting does not
            // write it back.
            AppDomain.CurrentDomain.SetData(OverrideKey, string.IsNullOrEmpty(initial) ? "auto" : initial);
            TryPush();
        }

        /// <summary>Code de la locale en cours du jeu (ex. « fr », « fr-FR ») ; vide si indisponible.</summary>
        private static string GameLocale()
        {
            try
            {
                return LocalizationSettings.SelectedLocale?.Identifier.Code ?? "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Branche une seule fois le repeuplement sur le changement de langue et
        /// sur l’apparition du GameManager.
        /// </summary>
        private static void EnsureInstalled()
        {
            // The flag lives in the AppDomain, so several mods that copy this class still hook the
            // events only once.
            if (AppDomain.CurrentDomain.GetData(InstalledKey) != null)
            {
                return;
            }
            AppDomain.CurrentDomain.SetData(InstalledKey, true);
            LocalizationSettings.SelectedLocaleChanged += _ => TryPush();
            // The original Spawned runs first so the game sets up its tables before the mod texts
            // are pushed over them.
            On.GameManager.Spawned += (orig, self) => { orig(self); TryPush(); };
        }

        /// <summary>
        /// Injecte les textes dans la table « UI Text » : une entrée existante est
        /// remplacée, sinon ajoutée. Si la table n’est pas encore prête, l’exception
        /// est journalisée et le prochain repeuplement réessaie.
        /// </summary>
        private static void TryPush()
        {
            try
            {
                // Exceptions from an unready localization system are caught below. A null table
                // also returns quietly, and the next locale change or GameManager spawn tries
                // again.
                var table = LocalizationSettings.StringDatabase.GetTable((TableReference)"UI Text");
                if (table == null)
                {
                    return;
                }
                foreach (var pair in Entries())
                {
                    var text = Pick(pair.Value);
                    var entry = table.GetEntry(pair.Key);
                    if (entry != null)
                    {
                        // Overwrites entries already in the game table with the same key, so a mod
                        // key that matches a game key replaces the game's text.
                        entry.Value = text;
                    }
                    else
                    {
                        table.AddEntry(pair.Key, text);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning("[Translations] Table « UI Text » pas encore prête : " + e.Message);
            }
        }

        private static Dictionary<string, string[]> Entries()
        {
            var entries = AppDomain.CurrentDomain.GetData(EntriesKey) as Dictionary<string, string[]>;
            if (entries != null)
            {
                return entries;
            }

            entries = new Dictionary<string, string[]>();
            AppDomain.CurrentDomain.SetData(EntriesKey, entries);
            return entries;
        }
    }
}
