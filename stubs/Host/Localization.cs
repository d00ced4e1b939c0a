// Stand-in for Unity Localization (UnityEngine.Localization), written for this project: string
// tables held in memory, one selected locale, and its change event.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code) { Code = code; }
        public string Code { get; }
    }

    public class Locale
    {
        public Locale(string code) { Identifier = new LocaleIdentifier(code); }
        public LocaleIdentifier Identifier { get; }
    }
}

namespace UnityEngine.Localization.Tables
{
    public struct TableReference
    {
        public string TableCollectionName;
        public static implicit operator TableReference(string name) { return new TableReference { TableCollectionName = name }; }
    }

    public class StringTableEntry
    {
        public string Key { get; internal set; }
        public string Value { get; set; }
    }

    public class StringTable
    {
        private readonly Dictionary<string, StringTableEntry> _entries = new Dictionary<string, StringTableEntry>();
        public string TableCollectionName { get; internal set; }
        public StringTableEntry GetEntry(string key)
        {
            StringTableEntry entry;
            return _entries.TryGetValue(key, out entry) ? entry : null;
        }
        public StringTableEntry AddEntry(string key, string localized)
        {
            var entry = new StringTableEntry { Key = key, Value = localized };
            _entries[key] = entry;
            return entry;
        }
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalizedStringDatabase
    {
        private readonly Dictionary<string, StringTable> _tables = new Dictionary<string, StringTable>();

        /// <summary>The table of that name, or null while it is not loaded.</summary>
        public StringTable GetTable(TableReference tableReference)
        {
            StringTable table;
            return _tables.TryGetValue(tableReference.TableCollectionName ?? "", out table) ? table : null;
        }

        /// <summary>The entry's text; a missing table or entry gives the engine's "No translation found" text.</summary>
        public string GetLocalizedString(TableReference tableReference, string key)
        {
            StringTableEntry entry = GetTable(tableReference)?.GetEntry(key);
            return entry != null ? entry.Value
                : "No translation found for '" + key + "' in " + tableReference.TableCollectionName;
        }

        /// <summary>Stand-in only: what the game does when it loads a table.</summary>
        public StringTable LoadTable(string name)
        {
            var table = new StringTable { TableCollectionName = name };
            _tables[name] = table;
            return table;
        }

        /// <summary>Stand-in only: drops every loaded table.</summary>
        public void Clear() { _tables.Clear(); }
    }

    public static class LocalizationSettings
    {
        private static Locale _selected = new Locale("en");
        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();
        public static event Action<Locale> SelectedLocaleChanged;

        public static Locale SelectedLocale
        {
            get { return _selected; }
            set
            {
                _selected = value;
                if (SelectedLocaleChanged != null) SelectedLocaleChanged(value);
            }
        }
    }
}
