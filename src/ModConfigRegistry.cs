using System;
using System.Collections;

namespace LycansMods.Shared
{
    /// <summary>
    /// Registre des options de mods : chaque mod y inscrit son interrupteur, son chapitre, son wiki
    /// et ses champs ; le panneau d'options (<see cref="ModConfigPanel"/>) les lit tous.
    ///
    /// Partagé via l'AppDomain en types BCL (ArrayList de Hashtable, délégués), pour que la copie de
    /// la bibliothèque de chaque mod lise les inscriptions des autres.
    /// </summary>
    public static class ModConfigRegistry
    {
        private const string ModsKey = "lycans.mods.config.mods"; // ArrayList<Hashtable>, ordre d'inscription

        /// <summary>Inscrit un mod avec son interrupteur ; les appels du constructeur complètent l'entrée.</summary>
        public static Builder RegisterMod(string name, Func<bool> getEnabled, Action<bool> setEnabled)
        {
            var mod = new Hashtable
            {
                { "name", name }, { "get", getEnabled }, { "set", setEnabled },
                { "chapter", "" }, { "summary", "" }, { "wiki", "" }, { "fields", new ArrayList() }
            };
            ArrayList mods = Mods();
            // Registration order is kept: the panel lists mods in the order they were added.
            lock (mods.SyncRoot) mods.Add(mod);
            return new Builder(mod);
        }

        /// <summary>Les mods inscrits, chacun une Hashtable (name, get, set, chapter, summary, wiki, fields).</summary>
        public static ArrayList Mods()
        {
            ArrayList mods = AppDomain.CurrentDomain.GetData(ModsKey) as ArrayList;
            if (mods == null)
            {
                mods = new ArrayList();
                AppDomain.CurrentDomain.SetData(ModsKey, mods);
            }
            return mods;
        }

        public sealed class Builder
        {
            private readonly Hashtable _mod;

            internal Builder(Hashtable mod)
            {
                _mod = mod;
            }

            /// <summary>Le chapitre du panneau (son identifiant) et le résumé du mod qui s'y affiche.</summary>
            public Builder Chapter(string id, string summary)
            {
                _mod["chapter"] = id;
                _mod["summary"] = summary;
                return this;
            }

            /// <summary>Texte riche affiché sous le nom du mod.</summary>
            public Builder Wiki(string text)
            {
                _mod["wiki"] = text;
                return this;
            }

            public Builder AddBool(string label, Func<bool> get, Action<bool> set, string description)
            {
                // The type is stored as its int value: another copy of the library has its own enum
                // type, but reads the same number.
                ((ArrayList)_mod["fields"]).Add(new Hashtable
                {
                    { "label", label }, { "type", (int)ModConfigFieldType.Bool },
                    { "get", get }, { "set", set }, { "description", description }
                });
                return this;
            }
        }
    }
}
