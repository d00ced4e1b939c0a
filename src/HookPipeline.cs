/*
 * Keeps a priority-sorted list of steps for each method name, stored in AppDomain data so every
 * plugin shares one registry. Register adds or replaces a step, records a conflict when another
 * owner holds the same priority, and clears the per-phase cache. RunBefore and RunAfter get their
 * steps from that cache through Active, which drops every step whose priority is held twice. An
 * exception in a step is logged and the run goes on. In the Before phase, a step that sets the
 * cancel entry to true stops the remaining steps and makes RunBefore return true.
 */
using System;
using System.Collections.Generic;
using BepInEx;

namespace LycansMods.Shared
{
    /// <summary>
    /// Point d'entrée unique pour étendre le jeu depuis un plugin.
    ///
    /// Un plugin enregistre une étape sur une méthode nommée, avec une
    /// priorité explicite ; les étapes s'exécutent par priorité croissante.
    ///
    /// Deux priorités identiques sont refusées pour les deux mods : le conflit
    /// est signalé et les deux étapes sont désactivées.
    /// </summary>
    public static class HookPipeline
    {
        /// <summary>
        /// The rules classes seed this key with False in every data dictionary they build, so
        /// IsCancelled finds a bool from the start.
        /// </summary>
        public const string CancelKey = "cancel";
        /// <summary>
        /// Every loaded copy of this library must use these exact strings to reach the same steps,
        /// conflicts and cache.
        /// </summary>
        private const string StepsKey = "lycans.mods.hooks.steps";
        private const string ConflictsKey = "lycans.mods.hooks.conflicts";
        private const string CacheKey = "lycans.mods.hooks.cache";

        public static void Register(string method, int priority, string owner, HookPhase phase,
            Action<IDictionary<string, object>> step)
        {
            lock (Lock)
            {
                // Each tuple holds priority (Item1), owner (Item2), phase stored as an int (Item3)
                // and the step itself (Item4).
                var all = Steps();
                if (!all.TryGetValue(method, out var list))
                {
                    list = new List<Tuple<int, string, int, Action<IDictionary<string, object>>>>();
                    all[method] = list;
                }

                // Le même plugin peut être rechargé : lui seul peut remplacer sa priorité.
                list.RemoveAll(s => s.Item1 == priority && s.Item2 == owner);
                // The owner's own entry at this priority was removed just above, so any step still
                // found here belongs to another owner.
                var clash = list.Find(s => s.Item1 == priority);

                if (clash != null)
                {
                    var message = method + " : priorité " + priority + " demandée par « " +
                        owner + " » mais déjà prise par « " + clash.Item2 + " ». Les deux étapes " +
                        "sont désactivées — change la priorité de l'un des deux mods.";
                    Conflicts().Add(message);
                    Log.Error("[HookPipeline] " + message);
                }

                // The step is added even when there is a clash, so both entries stay in the list.
                // Active and Describe then see the pair through IsDuplicate. Example: A takes 10,
                // then B asks for 10; the list holds two entries at 10 and neither runs.
                list.Add(Tuple.Create(priority, owner, (int)phase, step));
                // Sorting is by priority only. Equal priorities have no defined order, but such
                // steps are disabled anyway.
                list.Sort((a, b) => a.Item1.CompareTo(b.Item1));
                // The whole cache is cleared so Active rebuilds its arrays on the next run and
                // sees the new step and any new conflict.
                Cache().Clear();
            }
        }

        /// <summary>Vrai si une étape a annulé le jeu d'origine.</summary>
        public static bool RunBefore(string method, IDictionary<string, object> data)
        {
            // Active returns an array built under the lock. The steps then run outside the lock,
            // and a registration made during the run leaves this loop unchanged.
            foreach (var step in Active(method, HookPhase.Before))
            {
                try
                {
                    // Every step gets the same dictionary, so a value one step changes is seen by
                    // later steps and by the caller.
                    step.Item4(data);
                }
                catch (Exception e)
                {
                    Log.Error("[HookPipeline] " + method + " / « " + step.Item2 + " » (priorité " +
                        step.Item1 + ") en erreur : " + e);
                }

                // The flag is checked even after an exception, so a step that set cancel before
                // throwing still stops the chain.
                if (IsCancelled(data))
                {
                    return true;
                }
            }
            return false;
        }

        public static void RunAfter(string method, IDictionary<string, object> data)
        {
            foreach (var step in Active(method, HookPhase.After))
            {
                try
                {
                    step.Item4(data);
                }
                catch (Exception e)
                {
                    Log.Error("[HookPipeline] " + method + " / « " + step.Item2 + " » (priorité " +
                        step.Item1 + ") en erreur : " + e);
                }
            }
        }

        public static bool IsCancelled(IDictionary<string, object> data)
        {
            // Only a boxed bool true counts. A missing key or a value of another type means not
            // cancelled.
            return data.TryGetValue(CancelKey, out var v) && v is bool && (bool)v;
        }

        public static object Box(bool value)
        {
            // Returning the two shared boxes means calling Box never allocates.
            return value ? True : False;
        }

        /// <summary>Les conflits signalés : deux mods ont pris la même priorité.</summary>
        public static IReadOnlyList<string> ConflictMessages
        {
            get
            {
                lock (Lock)
                {
                    // The copy lets callers read the messages without holding the lock and without
                    // seeing later additions.
                    return Conflicts().ToArray();
                }
            }
        }

        /// <summary>Inspection : ordre d'exécution d'une méthode.
        /// Une étape dont la priorité est déjà prise par une autre est
        /// signalée et désactivée.</summary>
        public static IReadOnlyList<string> Describe(string method)
        {
            lock (Lock)
            {
                var result = new List<string>();
                if (Steps().TryGetValue(method, out var list))
                {
                    foreach (var s in list)
                    {
                        // Example line: "10 · ModA · Before". The conflict suffix is added
                        // whenever another entry in the list shares that priority.
                        result.Add(s.Item1 + " · " + s.Item2 + " · " + (HookPhase)s.Item3 +
                            (IsDuplicate(list, s.Item1) ? " · CONFLIT (désactivée)" : ""));
                    }
                }
                return result;
            }
        }

        private static Tuple<int, string, int, Action<IDictionary<string, object>>>[] Active(
            string method, HookPhase phase)
        {
            lock (Lock)
            {
                var cache = Cache();
                if (!cache.TryGetValue(method, out var both))
                {
                    // Two slots, one per phase, indexed by the phase cast to int.
                    both = new Tuple<int, string, int, Action<IDictionary<string, object>>>[2][];
                    cache[method] = both;
                }

                // A null slot means this phase has not been computed since the last Register
                // cleared the cache.
                if (both[(int)phase] != null)
                {
                    return both[(int)phase];
                }

                var active = new List<Tuple<int, string, int, Action<IDictionary<string, object>>>>();
                if (Steps().TryGetValue(method, out var list))
                {
                    foreach (var s in list)
                    {
                        // A clash counts across phases: a Before step and an After step from
                        // different owners at the same priority disable each other.
                        if (s.Item3 == (int)phase && !IsDuplicate(list, s.Item1))
                        {
                            active.Add(s);
                        }
                    }
                }

                both[(int)phase] = active.ToArray();
                return both[(int)phase];
            }
        }

        private static bool IsDuplicate(List<Tuple<int, string, int, Action<IDictionary<string, object>>>> list,
            int priority)
        {
            // Example: entries at 10, 10 and 20 give true for 10 and false for 20.
            return list.FindAll(s => s.Item1 == priority).Count > 1;
        }

        private static Dictionary<string, List<Tuple<int, string, int, Action<IDictionary<string, object>>>>> Steps()
        {
            return GetOrCreate<Dictionary<string, List<Tuple<int, string, int, Action<IDictionary<string, object>>>>>>(
                StepsKey);
        }

        private static List<string> Conflicts()
        {
            return GetOrCreate<List<string>>(ConflictsKey);
        }

        private static Dictionary<string, Tuple<int, string, int, Action<IDictionary<string, object>>>[][]> Cache()
        {
            return GetOrCreate<Dictionary<string, Tuple<int, string, int, Action<IDictionary<string, object>>>[][]>>(
                CacheKey);
        }

        /// <summary>
        /// If the key holds a value of another type, it is replaced by a new empty instance.
        /// </summary>
        private static T GetOrCreate<T>(string key) where T : class, new()
        {
            if (AppDomain.CurrentDomain.GetData(key) is T existing)
            {
                return existing;
            }

            var created = new T();
            AppDomain.CurrentDomain.SetData(key, created);
            return created;
        }

        // Boîtes partagées : Box() les renvoie sans jamais en créer de nouvelle.
        public static readonly object True = true;
        public static readonly object False = false;
        // Shared by every loaded copy of the library, like the state it guards.
        private static readonly object Lock = AppDomain.CurrentDomain;
    }
}
