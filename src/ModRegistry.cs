using System;
using System.Collections.Generic;
using System.Linq;

namespace LycansMods.Shared
{
    /// <summary>
    /// Shared capability set and typed event bus, kept in AppDomain data so independently loaded
    /// mods see the same instance.
    /// </summary>
    public static class ModRegistry
    {
        // The collections are shared through the AppDomain, so every loaded copy of the library
        // locks the AppDomain itself, the one object they all see.
        private static readonly object Lock = AppDomain.CurrentDomain;

        private const string CapabilitiesKey = "lycans.mods.capabilities";
        private const string SubscribersKey = "lycans.mods.subscribers";

        /// <summary>
        /// Un mod récepteur s'enregistre ici : chaque capacité qu'il déclare est rendue
        /// "trouvable" globalement.
        /// </summary>
        public static void Register(string modGuid, params string[] capabilities)
        {
            lock (Lock)
            {
                HashSet<string> set = GetOrCreate<HashSet<string>>(CapabilitiesKey);
                foreach (string capability in capabilities)
                {
                    set.Add(capability);
                }
            }
        }

        /// <summary>
        /// Renvoie true si un mod a déclaré cette capacité.
        /// </summary>
        public static bool Has(string capability)
        {
            lock (Lock)
            {
                return GetOrCreate<HashSet<string>>(CapabilitiesKey).Contains(capability);
            }
        }

        public static System.Collections.Generic.IReadOnlyCollection<string> AllCapabilities()
        {
            lock (Lock)
            {
                // Returns a copy, so callers can enumerate it without holding the lock.
                return GetOrCreate<HashSet<string>>(CapabilitiesKey).ToArray();
            }
        }

        /// <summary>
        /// Écoute un événement typé diffusé par un autre mod : l'émetteur ne dépend en rien
        /// du récepteur lors de la compilation.
        /// </summary>
        public static void Subscribe<T>(Action<T> handler)
        {
            lock (Lock)
            {
                Dictionary<Type, List<Delegate>> subscribers = GetOrCreate<Dictionary<Type, List<Delegate>>>(SubscribersKey);
                // The same handler added twice is called twice per Publish.
                subscribers.GetOrAdd(typeof(T)).Add(handler);
            }
        }

        public static void Unsubscribe<T>(Action<T> handler)
        {
            lock (Lock)
            {
                Dictionary<Type, List<Delegate>> subscribers = GetOrCreate<Dictionary<Type, List<Delegate>>>(SubscribersKey);
                if (subscribers.TryGetValue(typeof(T), out List<Delegate> handlers))
                {
                    // Remove drops one occurrence, and only a delegate equal to the one
                    // subscribed.
                    handlers.Remove(handler);
                }
            }
        }

        /// <summary>
        /// Subscribers are matched on the exact type T: handlers for a base type or interface are
        /// not called.
        /// </summary>
        public static void Publish<T>(T payload)
        {
            Delegate[] handlers;
            lock (Lock)
            {
                Dictionary<Type, List<Delegate>> subscribers = GetOrCreate<Dictionary<Type, List<Delegate>>>(SubscribersKey);
                if (!subscribers.TryGetValue(typeof(T), out List<Delegate> list))
                {
                    return;
                }
                // Handlers are copied and run outside the lock, so a handler may subscribe,
                // unsubscribe or publish without deadlock.
                handlers = list.ToArray();
            }

            foreach (Delegate handler in handlers)
            {
                try
                {
                    ((Action<T>)handler)(payload);
                }
                catch (Exception ex)
                {
                    // A failing handler is logged and does not stop the rest.
                    Log.Error($"[ModRegistry] Abonné en erreur pour {typeof(T).Name} : {ex}");
                }
            }
        }

        // ----- AppDomain.CurrentDomain.GetData(key) retourne object? : helper générique -----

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

        private static List<Delegate> GetOrAdd(this Dictionary<Type, List<Delegate>> dict, Type key)
        {
            if (!dict.TryGetValue(key, out List<Delegate> list))
            {
                list = new List<Delegate>();
                dict[key] = list;
            }
            return list;
        }
    }
}
