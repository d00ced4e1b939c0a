using System.Collections.Generic;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Vue typée du contexte de <c>PlayerController.UpdateRayCast</c> — le point par lequel
    /// le jeu décide si le regard du joueur «touche» un objet. Une capacité qui se branche
    /// renvoie true pour marquer la cible comme offerte.
    /// </summary>
    public sealed class ObjectTargetContext
    {
        private readonly System.Collections.Generic.IDictionary<string, object> _data;

        internal ObjectTargetContext(System.Collections.Generic.IDictionary<string, object>
            data)
        {
            _data = data;
        }

        public PlayerController Player => (PlayerController)_data["player"];

        public UnityEngine.GameObject Target
        {
            get => (UnityEngine.GameObject)_data["target"];
            set => _data["target"] = value;
        }

        public float Distance => (float)_data["distance"];
        public bool Offered => (bool)_data["offered"];
    }

    /// <summary>
    /// L'offre de cible — le pendant de <see cref="PlayerScaleRules"/> pour le regard.
    /// La première portée qui accepte l'emporte.
    /// </summary>
    public static class ObjectTargetRules
    {
        public const string Method = "PlayerController.UpdateRayCast";

        public static void Offer(int priority, string owner, System.Func<ObjectTargetContext, bool>
            offer)
        {
            HookPipeline.Register(Method, priority, owner, HookPhase.Before,
                data =>
                {
                    // Once one step has accepted, lower-priority steps are skipped, so the first
                    // acceptance wins.
                    if ((bool)data["offered"])
                    {
                        return;
                    }
                    if (offer(new ObjectTargetContext(data)))
                    {
                        data["offered"] = HookPipeline.True;
                    }
                });
        }

        public static System.Collections.Generic.IDictionary<string, object> NewData()
        {
            return new System.Collections.Generic.Dictionary<string, object>();
        }

        public static void Reset(System.Collections.Generic.IDictionary<string, object> data,
            PlayerController player, UnityEngine.GameObject target, float distance)
        {
            data["player"] = player;
            data["target"] = target;
            // Distance is boxed on every Reset, so it allocates each call.
            data["distance"] = distance;
            data["offered"] = HookPipeline.False;
            data["cancel"] = HookPipeline.False;
        }
    }
}
