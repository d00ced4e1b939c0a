/*
 * Lets a role mod publish delegates under fixed AppDomain keys, and lets other code query them
 * without referring to that mod. Each query reads its slot and casts it to the expected delegate
 * type. If nothing of that type is there, it falls back to a neutral value: false, 30 damage,
 * factor 1, portal -1, Vector3.zero, or no repair. The Publish methods overwrite their slots, so
 * the last publisher wins, and publishing null brings the fallbacks back.
 */
using System;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Les crochets des rôles convertis (Saboteur, Menuisier, portails) : le
    /// rôle publie ses fonctions, les autres les interrogent.
    /// </summary>
    public static class RoleHooks
    {
        private const string SaboteurKey = "lycans.roles.saboteur.silent";
        private const string SaboteurDamageKey = "lycans.roles.saboteur.damage";
        private const string CarpenterSpeedKey = "lycans.roles.carpenter.speed";
        private const string CarpenterHpKey = "lycans.roles.carpenter.hp";
        private const string PortalNearKey = "lycans.roles.saboteur.portalNear";
        private const string PortalPosKey = "lycans.roles.saboteur.portalPos";
        private const string PortalRepairKey = "lycans.roles.saboteur.repair";

        public static bool IsSilentSaboteur(PlayerController player)
        {
            // A null player returns false before the slot is read, so the published function never
            // receives null.
            if (player != null)
            {
                var silent = AppDomain.CurrentDomain.GetData(SaboteurKey) as Func<PlayerController, bool>;
                if (silent != null)
                {
                    return silent(player);
                }
            }
            return false;
        }

        /// <summary>Les dégâts que donne un coup du Saboteur (30 de base).</summary>
        public static int SaboteurDamage
        {
            get
            {
                var f = AppDomain.CurrentDomain.GetData(SaboteurDamageKey) as Func<int>;
                // The published damage is returned as is, with no clamp; 30 applies only when no
                // Func<int> is stored.
                return f != null ? f() : 30;
            }
        }

        /// <summary>
        /// Rapidité de construction d’un Menuisier (1 de base, >1 = plus
        /// rapide, jamais sous 0,1).
        /// </summary>
        public static float BuildSpeed(PlayerController player)
        {
            if (player == null)
            {
                return 1f;
            }
            var f = AppDomain.CurrentDomain.GetData(CarpenterSpeedKey) as Func<PlayerController, float>;
            // The published result has a floor. For example, 0.05 or -2 becomes 0.1, while 2.5
            // passes through unchanged, so the speed never reaches zero or goes negative.
            return f == null ? 1f : Math.Max(0.1f, f(player));
        }

        /// <summary>
        /// Facteur appliqué aux HP d’une palissade construite par ce
        /// Menuisier (1 par défaut, jamais sous 0,1).
        /// </summary>
        public static float BarricadeHpFactor(PlayerController player)
        {
            if (player == null)
            {
                return 1f;
            }
            var f = AppDomain.CurrentDomain.GetData(CarpenterHpKey) as Func<PlayerController, float>;
            // This uses the same floor as BuildSpeed: a published factor of 0 comes out as 0.1.
            return f == null ? 1f : Math.Max(0.1f, f(player));
        }

        /// <summary>L’index du portail endommagé proche de ce joueur, ou -1.</summary>
        public static int DamagedPortalNear(PlayerController player)
        {
            if (player == null)
            {
                return -1;
            }
            var f = AppDomain.CurrentDomain.GetData(PortalNearKey) as Func<PlayerController, int>;
            // The published index is returned unchecked, so values other than -1 are trusted to be
            // valid portal indexes.
            return f == null ? -1 : f(player);
        }

        public static Vector3 PortalPosition(int index)
        {
            var f = AppDomain.CurrentDomain.GetData(PortalPosKey) as Func<int, Vector3>;
            // Vector3.zero is also a real position, so this fallback cannot be told apart from a
            // portal standing at the origin.
            return f != null ? f(index) : Vector3.zero;
        }

        public static void RepairPortal(int index)
        {
            var repair = AppDomain.CurrentDomain.GetData(PortalRepairKey) as Action<int>;
            if (repair != null)
            {
                repair(index);
            }
        }

        public static void PublishPortals(Func<PlayerController, int> damagedNear, Func<int, Vector3> position, Action<int> repair)
        {
            // All three portal slots are written together. Passing null for one of them clears
            // only that slot, and its query then falls back.
            AppDomain.CurrentDomain.SetData(PortalNearKey, damagedNear);
            AppDomain.CurrentDomain.SetData(PortalPosKey, position);
            AppDomain.CurrentDomain.SetData(PortalRepairKey, repair);
        }

        public static void PublishSaboteur(Func<PlayerController, bool> silent, Func<int> damage)
        {
            AppDomain.CurrentDomain.SetData(SaboteurKey, silent);
            AppDomain.CurrentDomain.SetData(SaboteurDamageKey, damage);
        }

        public static void PublishCarpenter(Func<PlayerController, float> speed, Func<PlayerController, float> hp)
        {
            AppDomain.CurrentDomain.SetData(CarpenterSpeedKey, speed);
            AppDomain.CurrentDomain.SetData(CarpenterHpKey, hp);
        }
    }
}
