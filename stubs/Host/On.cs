// Stand-in for the generated hook events (namespace On): each event composes around the game's own
// body, the last hook added running outermost; the body is the orig_X that the hooks receive.
using System;
using System.Collections;
using System.Collections.Generic;
using Fusion;

namespace On
{
    /// <summary>Stand-in only: every hook list, so that a test can start again with none.</summary>
    public static class HookEndpoints
    {
        internal static readonly List<IList> All = new List<IList>();
        internal static List<T> New<T>() { var list = new List<T>(); All.Add(list); return list; }
        public static void Clear() { foreach (IList list in All) list.Clear(); }

        /// <summary>Wraps the body in each hook, in the order they were added.</summary>
        internal static TOrig Compose<TOrig, THook>(TOrig body, List<THook> hooks, Func<THook, TOrig, TOrig> wrap)
        {
            foreach (THook hook in hooks.ToArray()) body = wrap(hook, body);
            return body;
        }
    }

    public static class GameManager
    {
        public delegate void orig_Awake(global::GameManager self);
        public delegate void hook_Awake(orig_Awake orig, global::GameManager self);
        public delegate void orig_Spawned(global::GameManager self);
        public delegate void hook_Spawned(orig_Spawned orig, global::GameManager self);

        private static readonly List<hook_Awake> AwakeHooks = HookEndpoints.New<hook_Awake>();
        private static readonly List<hook_Spawned> SpawnedHooks = HookEndpoints.New<hook_Spawned>();
        public static event hook_Awake Awake { add { AwakeHooks.Add(value); } remove { AwakeHooks.Remove(value); } }
        public static event hook_Spawned Spawned { add { SpawnedHooks.Add(value); } remove { SpawnedHooks.Remove(value); } }

        internal static void CallAwake(global::GameManager self, orig_Awake body)
        {
            HookEndpoints.Compose(body, AwakeHooks, (h, inner) => s => h(inner, s))(self);
        }

        internal static void CallSpawned(global::GameManager self, orig_Spawned body)
        {
            HookEndpoints.Compose(body, SpawnedHooks, (h, inner) => s => h(inner, s))(self);
        }
    }

    public static class PlayerController
    {
        public delegate void orig_CheckLocalInputs(global::PlayerController self);
        public delegate void hook_CheckLocalInputs(orig_CheckLocalInputs orig, global::PlayerController self);
        public delegate void orig_Rpc_VoteForPlayer(global::PlayerController self, PlayerRef voted);
        public delegate void hook_Rpc_VoteForPlayer(orig_Rpc_VoteForPlayer orig, global::PlayerController self, PlayerRef voted);
        public delegate void orig_OnVoteChanged(Changed<global::PlayerController> changed);
        public delegate void hook_OnVoteChanged(orig_OnVoteChanged orig, Changed<global::PlayerController> changed);
        public delegate void orig_Interact(global::PlayerController self, bool isPrimary);
        public delegate void hook_Interact(orig_Interact orig, global::PlayerController self, bool isPrimary);
        public delegate bool orig_CheckPlayerRayCast(global::PlayerController self, global::PlayerController target, float distance);
        public delegate bool hook_CheckPlayerRayCast(orig_CheckPlayerRayCast orig, global::PlayerController self,
            global::PlayerController target, float distance);

        private static readonly List<hook_CheckLocalInputs> InputHooks = HookEndpoints.New<hook_CheckLocalInputs>();
        private static readonly List<hook_Rpc_VoteForPlayer> VoteHooks = HookEndpoints.New<hook_Rpc_VoteForPlayer>();
        private static readonly List<hook_OnVoteChanged> ChangedHooks = HookEndpoints.New<hook_OnVoteChanged>();
        private static readonly List<hook_Interact> InteractHooks = HookEndpoints.New<hook_Interact>();
        private static readonly List<hook_CheckPlayerRayCast> RayHooks = HookEndpoints.New<hook_CheckPlayerRayCast>();

        public static event hook_CheckLocalInputs CheckLocalInputs { add { InputHooks.Add(value); } remove { InputHooks.Remove(value); } }
        public static event hook_Rpc_VoteForPlayer Rpc_VoteForPlayer { add { VoteHooks.Add(value); } remove { VoteHooks.Remove(value); } }
        public static event hook_OnVoteChanged OnVoteChanged { add { ChangedHooks.Add(value); } remove { ChangedHooks.Remove(value); } }
        public static event hook_Interact Interact { add { InteractHooks.Add(value); } remove { InteractHooks.Remove(value); } }
        public static event hook_CheckPlayerRayCast CheckPlayerRayCast { add { RayHooks.Add(value); } remove { RayHooks.Remove(value); } }

        internal static void CallCheckLocalInputs(global::PlayerController self, orig_CheckLocalInputs body)
        {
            HookEndpoints.Compose(body, InputHooks, (h, inner) => s => h(inner, s))(self);
        }

        internal static void CallRpc_VoteForPlayer(global::PlayerController self, PlayerRef voted, orig_Rpc_VoteForPlayer body)
        {
            HookEndpoints.Compose(body, VoteHooks, (h, inner) => (s, v) => h(inner, s, v))(self, voted);
        }

        internal static void CallOnVoteChanged(Changed<global::PlayerController> changed, orig_OnVoteChanged body)
        {
            HookEndpoints.Compose(body, ChangedHooks, (h, inner) => c => h(inner, c))(changed);
        }

        internal static void CallInteract(global::PlayerController self, bool isPrimary, orig_Interact body)
        {
            HookEndpoints.Compose(body, InteractHooks, (h, inner) => (s, p) => h(inner, s, p))(self, isPrimary);
        }

        internal static bool CallCheckPlayerRayCast(global::PlayerController self, global::PlayerController target, float distance,
            orig_CheckPlayerRayCast body)
        {
            return HookEndpoints.Compose(body, RayHooks, (h, inner) => (s, t, d) => h(inner, s, t, d))(self, target, distance);
        }
    }
}
