/*
 * Builds one shared networked carrier object that holds every mod NetworkBehaviour passed to
 * Register<T>. Register adds the type to a list and installs hooks on GameManager.Awake and
 * GameManager.Spawned, at most once per AppDomain. Awake builds a template GameObject with a
 * NetworkObject plus each registered component and adds it to Fusion's global prefab table.
 * Spawned, on the server of an open session, spawns that prefab and caches the instance, and
 * Carrier returns the cached instance or searches the scene for it by name. The list, hook flag,
 * prefab id and carrier sit in AppDomain data slots, so every loaded copy of the library sees one
 * state, and types registered after the prefab is built are not added to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Fusion;
using LycansMods.Shared;
using UnityEngine;

namespace LycansMods.Shared
{
    public static class ModNetworkHub
    {
        // Shared by every loaded copy of the library, like the state it guards.
        private static readonly object Lock = AppDomain.CurrentDomain;

        /// <summary>
        /// AppDomain slot names; all loaded copies meet on these exact strings, so renaming one
        /// splits its state from copies that keep the old key.
        /// </summary>
        private const string RegisteredTypesKey = "lycans.mods.network.types";
        private const string HookInstalledKey = "lycans.mods.network.hookinstalled";
        private const string CarrierKey = "lycans.mods.network.carrier";
        private const string PrefabIdKey = "lycans.mods.network.prefabid";

        /// <summary>
        /// Unscaled time before which Carrier will not scan the scene again; unlike the keys above
        /// it is an ordinary static, held per loaded copy.
        /// </summary>
        private static float _nextLookup;
        private const string CarrierObjectName = "LycansModNetworkCarrier";

        /// <summary>
        /// Enregistre un composant réseau de mod, à appeler avant le premier GameManager.
        /// </summary>
        public static void Register<T>()
            where T : NetworkBehaviour
        {
            lock (Lock)
            {
                // Each type is added only once, so a repeated Register<T> adds no second component
                // of that type to the prefab.
                List<Type> types = GetOrCreate<List<Type>>(RegisteredTypesKey);
                if (!types.Contains(typeof(T)))
                {
                    types.Add(typeof(T));
                }

                // Runs inside the lock, so two threads registering at once cannot both pass the
                // installed-flag check and hook GameManager twice.
                InstallSpawnHookOnce();
            }
        }

        /// <summary>Noms des composants mod enregistrés — pour le diagnostic.</summary>
        public static System.Collections.Generic.IReadOnlyList<string> RegisteredTypeNames
        {
            get
            {
                lock (Lock)
                {
                    // Returns a sorted copy of full names, ordered ordinally, so callers get the
                    // same order on every call and cannot change the shared list.
                    return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderBy(
                        System.Linq.Enumerable.Select(
                            GetOrCreate<System.Collections.Generic.List<Type>>(RegisteredTypesKey),
                            t => t.FullName),
                        n => n,
                        System.StringComparer.Ordinal));
                }
            }
        }

        /// <summary>Référence au NetworkObject Carrier Spawné, si disponible.</summary>
        public static NetworkObject Carrier
        {
            get
            {
                // `as` gives null for an empty slot; the Unity `!=` below is also false for a
                // destroyed object, which then falls through to the rescan.
                var cached = AppDomain.CurrentDomain.GetData(CarrierKey) as NetworkObject;
                if (cached != null && cached.IsValid)
                {
                    return cached;
                }
                // ReferenceEquals tests the raw reference, so a destroyed or no longer valid entry
                // is cleared instead of being kept.
                if (!ReferenceEquals(cached, null))
                {
                    AppDomain.CurrentDomain.SetData(CarrierKey, null);
                }
                // Throttles scans: after a scan at t=10.0 the next one is allowed at 10.5, and a
                // call at 10.2 returns null without searching.
                if (Time.unscaledTime < _nextLookup)
                {
                    return null;
                }
                _nextLookup = Time.unscaledTime + 0.5f;
                foreach (NetworkObject networkObject in UnityEngine.Object.FindObjectsOfType<NetworkObject>())
                {
                    // StartsWith rather than equality, so an instance whose name has a suffix
                    // after the template name still matches.
                    if (networkObject != null && networkObject.IsValid &&
                        networkObject.name.StartsWith(CarrierObjectName, StringComparison.Ordinal))
                    {
                        AppDomain.CurrentDomain.SetData(CarrierKey, networkObject);
                        return networkObject;
                    }
                }
                return null;
            }
        }

        private static void InstallSpawnHookOnce()
        {
            // A missing slot or a non-bool value counts as not installed.
            var installed = AppDomain.CurrentDomain.GetData(HookInstalledKey) is bool flag && flag;
            if (installed)
            {
                return;
            }
            // The flag is set in the AppDomain before the hooks are added, so another copy of the
            // library calling Register finds it and adds none.
            AppDomain.CurrentDomain.SetData(HookInstalledKey, true);

            // L'enregistrement au prefab table se fait à l'Awake() du GameManager, qui intervient
            // bien plus tôt que Spawned() : Fusion résout le préfab lors du Spawn().
            On.GameManager.Awake += (orig, self) =>
            {
                try
                {
                    EnsureRegisteredInPrefabTable();
                }
                catch (Exception ex)
                {
                    Log.Error("[ModNetworkHub] Échec de l'enregistrement du préfab du carrier : " + ex);
                }
                orig(self);
            };

            // orig runs first, so Runner and its session exist before the carrier is spawned.
            On.GameManager.Spawned += (orig, self) =>
            {
                orig(self);
                try
                {
                    OnGameManagerSpawned(self);
                }
                catch (Exception ex)
                {
                    Log.Error("[ModNetworkHub] Échec de la mise en place du carrier réseau : " + ex);
                }
            };
        }

        private static void OnGameManagerSpawned(GameManager self)
        {
            // Peers that are not the server spawn nothing; they reach the instance through
            // Carrier's scene search.
            if (!self.Runner.SessionInfo.IsOpen)
            {
                return;
            }
            if (self.Runner.IsServer)
            {
                // Idempotent, and it either stores the prefab id or throws, so the cast below
                // reads a value that was set.
                EnsureRegisteredInPrefabTable();
                var prefabId = (NetworkPrefabId)AppDomain.CurrentDomain.GetData(PrefabIdKey);
                var carrier = self.Runner.Spawn(
                    prefabId,
                    Vector3.zero,
                    Quaternion.identity,
                    null,
                    null,
                    null,
                    true);
                // Caching here lets Carrier on the host return the instance without a scene scan.
                AppDomain.CurrentDomain.SetData(CarrierKey, carrier);
                Log.Info("[ModNetworkHub] Carrier réseau spawn côté hôte avec " +
                    GetOrCreate<List<Type>>(RegisteredTypesKey).Count + " composant(s) de mod.");
            }
        }

        private static void EnsureRegisteredInPrefabTable()
        {
            // Once an id is stored the prefab is final, so types registered later never get onto
            // it.
            if (AppDomain.CurrentDomain.GetData(PrefabIdKey) != null)
            {
                return;
            }

            // The template lives in the scene, and DontDestroyOnLoad keeps it across scene loads
            // because the prefab table keeps referring to it.
            var prefab = new GameObject(CarrierObjectName);
            prefab.AddComponent<NetworkObject>();
            foreach (Type componentType in GetOrCreate<List<Type>>(RegisteredTypesKey))
            {
                prefab.AddComponent(componentType);
            }
            UnityEngine.Object.DontDestroyOnLoad(prefab);

            NetworkObject networkObject = prefab.GetComponent<NetworkObject>();
            // Lists every NetworkBehaviour on the object, the registered mod components included,
            // on the NetworkObject.
            networkObject.NetworkedBehaviours = prefab.GetComponents<NetworkBehaviour>();
            // The GUID is hashed from a fixed name, so every peer derives the same value and
            // resolves the same table entry.
            networkObject.NetworkGuid = new NetworkObjectGuid(ToGuid(CarrierObjectName).ToString());

            var source = new NetworkPrefabSourceStatic
            {
                PrefabReference = networkObject
            };
            // TryAdd fails when the GUID is already in the table; the exception is caught and
            // logged by the hook that called this.
            if (!NetworkProjectConfig.Global.PrefabTable.TryAdd(networkObject.NetworkGuid, source, out NetworkPrefabId prefabId))
            {
                throw new InvalidOperationException("[ModNetworkHub] Carrier déjà présent dans la table de préfabs Fusion.");
            }
            AppDomain.CurrentDomain.SetData(PrefabIdKey, prefabId);
        }

        private static Guid ToGuid(string value)
        {
            // MD5 yields 16 bytes, the length the Guid(byte[]) constructor needs.
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(value)));
            }
        }

        private static T GetOrCreate<T>(string key) where T : class, new()
        {
            // `as` gives null for an empty slot or a value of another type, and either case is
            // replaced by a new T.
            var value = AppDomain.CurrentDomain.GetData(key) as T;
            if (value != null)
            {
                return value;
            }
            value = new T();
            AppDomain.CurrentDomain.SetData(key, value);
            return value;
        }
    }
}
