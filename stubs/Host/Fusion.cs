// Stand-in for Photon Fusion (namespace Fusion), written for this project. One process plays every
// peer: the runner is the host, spawns from its prefab table, and its time is the engine's time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fusion
{
    public struct PlayerRef : IEquatable<PlayerRef>
    {
        public PlayerRef(int playerId) { PlayerId = playerId; }
        public int PlayerId { get; }
        public static PlayerRef None { get { return new PlayerRef(-1); } }
        public static explicit operator PlayerRef(int playerId) { return new PlayerRef(playerId); }
        public static bool operator ==(PlayerRef a, PlayerRef b) { return a.PlayerId == b.PlayerId; }
        public static bool operator !=(PlayerRef a, PlayerRef b) { return a.PlayerId != b.PlayerId; }
        public bool Equals(PlayerRef other) { return PlayerId == other.PlayerId; }
        public override bool Equals(object obj) { return obj is PlayerRef p && Equals(p); }
        public override int GetHashCode() { return PlayerId; }
        public override string ToString() { return "[Player:" + PlayerId + "]"; }
    }

    /// <summary>The object whose networked property changed.</summary>
    public struct Changed<T> where T : NetworkBehaviour
    {
        public Changed(T behaviour) { Behaviour = behaviour; }
        public T Behaviour { get; }
    }

    /// <summary>A deadline in the runner's time; the default one is not running.</summary>
    public struct TickTimer
    {
        private readonly float _end;
        private readonly bool _running;
        private TickTimer(float end) { _end = end; _running = true; }
        public bool IsRunning { get { return _running; } }
        public static TickTimer CreateFromSeconds(NetworkRunner runner, float delayInSeconds)
        {
            return new TickTimer(runner.SimulationTime + delayInSeconds);
        }
        public float? RemainingTime(NetworkRunner runner)
        {
            return _running ? Math.Max(0f, _end - runner.SimulationTime) : (float?)null;
        }
        public bool Expired(NetworkRunner runner) { return _running && runner.SimulationTime >= _end; }
    }

    public class SessionInfo
    {
        public bool IsOpen { get; set; } = true;
    }

    public struct NetworkObjectGuid
    {
        private readonly Guid _guid;
        public NetworkObjectGuid(string guid) { _guid = Guid.Parse(guid); }
        public override string ToString() { return _guid.ToString(); }
    }

    public struct NetworkPrefabId
    {
        public NetworkPrefabId(int rawValue) { RawValue = rawValue; }
        public int RawValue { get; }
    }

    public class NetworkPrefabSourceStatic
    {
        public NetworkObject PrefabReference;
    }

    public class NetworkPrefabTable
    {
        private readonly Dictionary<string, int> _byGuid = new Dictionary<string, int>();
        internal readonly List<NetworkPrefabSourceStatic> Sources = new List<NetworkPrefabSourceStatic>();

        /// <summary>Adds a prefab under its guid; false when the guid is already there.</summary>
        public bool TryAdd(NetworkObjectGuid guid, NetworkPrefabSourceStatic source, out NetworkPrefabId id)
        {
            if (_byGuid.ContainsKey(guid.ToString())) { id = default(NetworkPrefabId); return false; }
            id = new NetworkPrefabId(Sources.Count);
            _byGuid[guid.ToString()] = Sources.Count;
            Sources.Add(source);
            return true;
        }
    }

    public class NetworkProjectConfig
    {
        public static NetworkProjectConfig Global { get; private set; } = new NetworkProjectConfig();
        public NetworkPrefabTable PrefabTable { get; } = new NetworkPrefabTable();
        /// <summary>Stand-in only: an empty table, as at the start of a process.</summary>
        public static void Reset() { Global = new NetworkProjectConfig(); }
    }

    public class SimulationBehaviour : MonoBehaviour
    {
        public NetworkRunner Runner { get; internal set; }
    }

    public class NetworkBehaviour : SimulationBehaviour
    {
        public NetworkObject Object { get; internal set; }
        public bool HasInputAuthority { get { return Object != null && Runner != null && Object.InputAuthority == Runner.LocalPlayer; } }
        public bool HasStateAuthority { get { return Runner != null && Runner.IsServer; } }
        public virtual void Spawned() { }
    }

    public sealed class NetworkObject : Behaviour
    {
        public NetworkBehaviour[] NetworkedBehaviours;
        public NetworkObjectGuid NetworkGuid;
        public bool IsValid { get; internal set; }
        public NetworkRunner Runner { get; internal set; }
        public PlayerRef InputAuthority { get; internal set; } = PlayerRef.None;
    }

    /// <summary>The host's runner: it holds the session and spawns objects.</summary>
    public class NetworkRunner : MonoBehaviour
    {
        public bool IsServer { get; set; } = true;
        public bool IsForward { get; set; } = true;
        public SessionInfo SessionInfo { get; } = new SessionInfo();
        public PlayerRef LocalPlayer { get; set; }
        /// <summary>
        /// Follows Unity's frame time here, whereas in Fusion it advances by whole simulation
        /// ticks.
        /// </summary>
        public float SimulationTime { get { return Time.time; } }

        /// <summary>Clones the prefab of the table (its components, each woken), then spawns it.</summary>
        public NetworkObject Spawn(NetworkPrefabId prefabId, Vector3? position, Quaternion? rotation,
            PlayerRef? inputAuthority, Action<NetworkRunner, NetworkObject> onBeforeSpawned, object predictionKey,
            bool isHostSpawn)
        {
            NetworkObject prefab = NetworkProjectConfig.Global.PrefabTable.Sources[prefabId.RawValue].PrefabReference;
            var go = new GameObject(prefab.name + "(Clone)");
            // Only component types are copied here, not the prefab's field values or child
            // objects, whereas Fusion's Spawn instantiates a full copy of the prefab.
            foreach (Component c in prefab.gameObject.GetComponents<Component>())
                if (!(c is Transform)) go.AddComponent(c.GetType());
            go.transform.position = position ?? Vector3.zero;
            go.transform.rotation = rotation ?? Quaternion.identity;
            NetworkObject spawned = go.GetComponent<NetworkObject>();
            spawned.NetworkGuid = prefab.NetworkGuid;
            if (onBeforeSpawned != null) onBeforeSpawned(this, spawned);
            Attach(spawned, inputAuthority ?? PlayerRef.None);
            return spawned;
        }

        /// <summary>Stand-in only: spawns an object that the session built itself (the game's own ones).</summary>
        public void Attach(NetworkObject obj, PlayerRef inputAuthority)
        {
            obj.Runner = this;
            obj.InputAuthority = inputAuthority;
            obj.NetworkedBehaviours = obj.gameObject.GetComponents<NetworkBehaviour>();
            obj.IsValid = true;
            foreach (NetworkBehaviour b in obj.NetworkedBehaviours) { b.Runner = this; b.Object = obj; }
            foreach (NetworkBehaviour b in obj.NetworkedBehaviours) b.Spawned();
        }
    }
}
