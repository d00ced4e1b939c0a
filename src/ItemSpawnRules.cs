/*
 * Lets Before steps reshape GameManager.SpawnRandomItems: which prefabs can be drawn, extra mod
 * items keyed by name, whether bullets are allowed, quantities, and weight functions. NewData
 * builds a fresh dictionary for each call. It holds a copy of the spawnable prefab list, no custom
 * items, bullets allowed, both quantities at 1 and no weight functions. ItemSpawnContext reads and
 * writes those entries by key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Accès typé à GameManager.SpawnRandomItems : prefabs tirés, objets
    /// personnalisés, quantités et poids de tirage.
    /// </summary>
    public sealed class ItemSpawnContext
    {
        private readonly IDictionary<string, object> _data;

        internal ItemSpawnContext(IDictionary<string, object> data)
        {
            _data = data;
        }

        public GameManager Game { get { return (GameManager)_data["game"]; } }
        /// <summary>
        /// Returns the list itself, so steps add or remove prefabs in place. It is a copy, so
        /// game.spawnableItemPrefabs stays untouched.
        /// </summary>
        public List<Item> Prefabs { get { return (List<Item>)_data["prefabs"]; } }
        /// <summary>Objets personnalisés d'un mod, par clé.</summary>
        public Dictionary<string, Action<Vector3, Quaternion>> CustomItems { get { return (Dictionary<string, Action<Vector3, Quaternion>>)_data["custom"]; } }
        public bool BulletsAllowed { get { return (bool)_data["bullets"]; } set { _data["bullets"] = HookPipeline.Box(value); } }
        /// <summary>
        /// Negative values are clamped. Setting -2 stores 0, and 1.5 stays 1.5. The value is stored
        /// as a boxed float to match the getter's cast.
        /// </summary>
        public float Quantity { get { return (float)_data["quantity"]; } set { _data["quantity"] = Mathf.Max(0f, value); } }
        public float BulletQuantity { get { return (float)_data["bulletQuantity"]; } set { _data["bulletQuantity"] = Mathf.Max(0f, value); } }
        /// <summary>Poids de tirage d'un prefab.</summary>
        public Func<Item, float> PrefabWeight { get { return _data["prefabWeight"] as Func<Item, float>; } set { _data["prefabWeight"] = value; } }
        /// <summary>
        /// Null until a step sets it. The `as` cast also gives null if something other than this
        /// delegate type was stored.
        /// </summary>
        public Func<string, float> CustomWeight { get { return _data["customWeight"] as Func<string, float>; } set { _data["customWeight"] = value; } }
    }

    public static class ItemSpawnRules
    {
        public const string Method = "GameManager.SpawnRandomItems";

        public static void Before(int priority, string owner, Action<ItemSpawnContext> step)
        {
            HookPipeline.Register(Method, priority, owner, HookPhase.Before,
                data => step(new ItemSpawnContext(data)));
        }

        public static IDictionary<string, object> NewData(GameManager game)
        {
            // The quantities must be float literals. The getters unbox them as float, so an int
            // stored here would make the cast throw.
            return new Dictionary<string, object>
            {
                { "game", game },
                { "prefabs", new List<Item>(game.spawnableItemPrefabs) },
                { "custom", new Dictionary<string, Action<Vector3, Quaternion>>() },
                { "bullets", HookPipeline.True },
                { "quantity", 1.0f },
                { "bulletQuantity", 1.0f },
                { "prefabWeight", null },
                { "customWeight", null },
                { HookPipeline.CancelKey, HookPipeline.False }
            };
        }
    }
}
