using System;
using System.Collections;

namespace LycansMods.Shared
{
    /// <summary>
    /// Annuaire des événements de partie déclenchables : chaque mod d'événement s'y enregistre.
    /// "allowed" = condition pour pouvoir déclencher ; "trigger" = action, qui renvoie true si elle a
    /// eu lieu.
    ///
    /// Entrées = Hashtable { id, fr, en, allowed (Func), trigger (Func) }, dans l'ordre d'enregistrement.
    /// </summary>
    public static class EventHooks
    {
        private const string Key = "lycans.events.triggerable";

        public static void Register(string id, string fr, string en, Func<bool> allowed, Func<bool> trigger)
        {
            // Nothing prevents duplicates: registering the same id twice adds a second entry. The
            // keys "allowed" and "trigger" are read by name elsewhere.
            All().Add(new Hashtable { { "id", id }, { "fr", fr }, { "en", en }, { "allowed", allowed }, { "trigger", trigger } });
        }

        public static ArrayList All()
        {
            // ArrayList keeps insertion order, which fixes the order in which events are listed.
            ArrayList list = AppDomain.CurrentDomain.GetData(Key) as ArrayList;
            if (list == null)
            {
                list = new ArrayList();
                AppDomain.CurrentDomain.SetData(Key, list);
            }
            return list;
        }
    }
}
