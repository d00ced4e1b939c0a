using System;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Items personnalisés déclarés par des mods, en complément des items du jeu.
    ///
    /// Le pont passe par l'AppDomain : les définitions (type, visuel, disponibilité), les infos
    /// d'affichage (icône, nom) et la fonction de spawn y sont partagées entre les mods.
    /// </summary>
    public static class CustomItems
    {
        private const string DefinitionsKey = "lycans.mods.items.definitions";   // SortedDictionary<string, object[]>
        private const string SpawnKey = "lycans.mods.items.spawn";               // Func<string, Vector3, Quaternion, Item>
        private const string IconsKey = "lycans.mods.items.icons";               // Dictionary<string, object[3]>

        /// <summary>
        /// Déclare (ou écrase) un item custom : type (sous-classe de Item), fabrique du visuel,
        /// échelle du visuel et disponibilité.
        /// </summary>
        public static void Define(string key, Type itemType, Func<GameObject> visual, float visualScale, Func<bool> enabled)
        {
            // Slot order is itemType, visual, visualScale, enabled; KeyOf reads slot 0 as a Type.
            Definitions()[key] = new object[] { itemType, visual, visualScale, enabled };
        }

        /// <summary>Icône d'inventaire + nom affiché (fr/en) d'un item, lus via IconOf/NameOf.</summary>
        public static void DefineInfo(string key, Func<Sprite> icon, string nameFr, string nameEn)
        {
            Infos()[key] = new object[] { icon, nameFr, nameEn };
        }

        public static Sprite IconOf(string key)
        {
            object[] info;
            Func<Sprite> f;
            // Returns null for a null key, an unknown key or a missing icon factory; the factory
            // runs on every call.
            return key != null && Infos().TryGetValue(key, out info) && (f = info[0] as Func<Sprite>) != null
                ? f() : null;
        }

        public static string NameOf(string key)
        {
            object[] info;
            // Falls back to the raw key, so an item without info still shows something (null stays
            // null).
            return key != null && Infos().TryGetValue(key, out info)
                ? Translations.Text((string)info[1], (string)info[2]) : key;
        }

        private static Dictionary<string, object[]> Infos()
        {
            Dictionary<string, object[]> m = AppDomain.CurrentDomain.GetData(IconsKey) as Dictionary<string, object[]>;
            if (m != null) return m;
            m = new Dictionary<string, object[]>();
            AppDomain.CurrentDomain.SetData(IconsKey, m);
            return m;
        }

        /// <summary>Instancie l'item. No-op (null) sans fonction de spawn publiée.</summary>
        public static Item Spawn(string key, Vector3 position, Quaternion rotation)
        {
            var spawn = AppDomain.CurrentDomain.GetData(SpawnKey) as Func<string, Vector3, Quaternion, Item>;
            // Returns null when no spawn function is published, so callers must handle a null
            // item.
            return spawn == null ? null : spawn(key, position, rotation);
        }

        /// <summary>Clé enregistrée du type exact d'un item custom (null si inconnu).</summary>
        public static string KeyOf(Item item)
        {
            if (item == null) return null;
            // Linear scan with an exact type match; a subclass of a registered type does not
            // match. If two keys share a type, the first in ordinal order wins.
            foreach (KeyValuePair<string, object[]> e in Definitions())
                if ((Type)e.Value[0] == item.GetType()) return e.Key;
            return null;
        }

        // ---- côté implémentation ----
        public static void PublishSpawn(Func<string, Vector3, Quaternion, Item> spawn)
        {
            AppDomain.CurrentDomain.SetData(SpawnKey, spawn);
        }

        public static SortedDictionary<string, object[]> Definitions()
        {
            var d = AppDomain.CurrentDomain.GetData(DefinitionsKey) as SortedDictionary<string, object[]>;
            if (d != null) return d;
            d = new SortedDictionary<string, object[]>(System.StringComparer.Ordinal);
            AppDomain.CurrentDomain.SetData(DefinitionsKey, d);
            return d;
        }
    }
}
