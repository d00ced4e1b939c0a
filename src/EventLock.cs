using System;
using System.Collections;

namespace LycansMods.Shared
{
    /// <summary>
    /// Verrou « un seul événement à la fois » : chaque mod d'événement publie sa condition d'activité
    /// (AppDomain) et peut vérifier si un AUTRE événement est actif, ou si un événement a déjà été
    /// joué durant le cycle courant.
    /// </summary>
    public static class EventLock
    {
        private const string Key = "lycans.events.active";
        /// <summary>
        /// A one-element array is shared by reference, so writing index 0 is seen by every mod
        /// without calling SetData again.
        /// </summary>
        private const string CycleKey = "lycans.events.cycle";   // string[1] : l'événement du cycle
        private const string HookKey = "lycans.events.cyclehook";
        /// <summary>
        /// The priority with which the cycle reset runs among AfterEnter hooks.
        /// </summary>
        private const int ResetPriority = 2;

        // Noms canoniques (clé de la table) — repris pour les messages.
        public const string Necromancer = "necromancer";
        public const string DemonCar = "demon-car";
        public const string WildHunt = "wild-hunt";

        public static void Publish(string name, Func<bool> active)
        {
            Table()[name] = active;
            // Every Publish tries to install the reset; the AppDomain flag ensures the hooks are
            // registered only once in total.
            InstallCycleReset();
        }

        /// <summary>Le mod d'événement appelle ceci à son démarrage effectif : il « prend » le cycle.</summary>
        public static void MarkStarted(string name)
        {
            // Last caller wins; no check is made that another event already holds the cycle.
            Cycle()[0] = name;
        }

        /// <summary>Nom (traduit) de l'événement déjà joué ce cycle, s'il n'est pas "self" ; null si le
        /// cycle est libre.</summary>
        public static string UsedThisCycle(string self)
        {
            string used = Cycle()[0];
            return used != null && used != self ? Label(used) : null;
        }

        private static string[] Cycle()
        {
            string[] c = AppDomain.CurrentDomain.GetData(CycleKey) as string[];
            if (c == null)
            {
                c = new string[1];
                AppDomain.CurrentDomain.SetData(CycleKey, c);
            }
            return c;
        }

        private static void InstallCycleReset()
        {
            // The flag lives in the AppDomain, not in a static field, so that separate copies of
            // this library do not register the reset twice.
            if (AppDomain.CurrentDomain.GetData(HookKey) is bool && (bool)AppDomain.CurrentDomain.GetData(HookKey)) return;
            AppDomain.CurrentDomain.SetData(HookKey, true);
            // Entrée en Vote ou en Chargement, ou entrée en partie depuis le Chargement → nouveau cycle libre.
            GameState.EGameState[] toReset =
            {
                GameState.EGameState.Vote, GameState.EGameState.Loading, GameState.EGameState.Start
            };
            foreach (var s in toReset)
                GameStateRules.AfterEnter(s, ResetPriority, "EventLock (un événement par cycle)", ctx =>
                {
                    // Vote and Loading always free the cycle; Start frees it only when coming from
                    // Loading, so that returning to Start after a vote keeps the event played.
                    if (ctx.Entered != GameState.EGameState.Start || ctx.From == GameState.EGameState.Loading)
                        Cycle()[0] = null;
                });
        }

        /// <summary>Nom (traduit) d'un événement déjà actif (autre que "self"), ou null. Exceptions d'un
        /// prédicat ignorées.</summary>
        public static string OtherActive(string self)
        {
            foreach (DictionaryEntry e in Table())
            {
                string name = (string)e.Key;
                if (name == self) continue;
                Func<bool> f = e.Value as Func<bool>;
                if (f == null) continue;
                bool on;
                // A throwing predicate counts as inactive, so one faulty mod cannot block the
                // others.
                try { on = f(); } catch { on = false; }
                if (on) return Label(name);
            }
            return null;
        }

        public static string Label(string name)
        {
            if (name == Necromancer) return Translations.Text("la Bête", "the Beast");
            if (name == DemonCar) return Translations.Text("la Ka Maudite", "the Cursed Ka");
            if (name == WildHunt) return Translations.Text("la Chasse sauvage", "the Wild Hunt");
            // Unknown names are shown untranslated.
            return name;
        }

        private static Hashtable Table()
        {
            Hashtable t = AppDomain.CurrentDomain.GetData(Key) as Hashtable;
            if (t == null)
            {
                // Synchronized wraps writes only; enumerating in OtherActive is not protected
                // against a concurrent Publish.
                t = Hashtable.Synchronized(new Hashtable());
                AppDomain.CurrentDomain.SetData(Key, t);
            }
            return t;
        }
    }
}
