/*
 * Keeps one reset action per role in a dictionary stored in an AppDomain slot, so any code in the
 * same AppDomain that reads that key shares it. Entries are keyed by the role's integer value.
 * Register stores or replaces an entry, and Reset looks one up and runs it on a player.
 */
using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>
    /// Chaque rôle déclare sa remise à zéro, utilisée par le mode debug.
    /// </summary>
    public static class RoleDebugRegistry
    {
        private const string Key = "lycans.mods.roles.debug.reset";

        public static void Register(ExtendedRole role, Action<PlayerController> reset)
        {
            Resets()[(int)role] = reset;
        }

        public static bool Reset(ExtendedRole role, PlayerController player)
        {
            Action<PlayerController> reset;
            // An unknown role or a stored null action returns false without calling anything. A
            // found action runs on the player as given, even a null one.
            if (!Resets().TryGetValue((int)role, out reset) || reset == null)
            {
                return false;
            }
            reset(player);
            return true;
        }

        private static Dictionary<int, Action<PlayerController>> Resets()
        {
            var resets = AppDomain.CurrentDomain.GetData(Key) as Dictionary<int, Action<PlayerController>>;
            if (resets != null)
            {
                return resets;
            }

            resets = new Dictionary<int, Action<PlayerController>>();
            AppDomain.CurrentDomain.SetData(Key, resets);
            return resets;
        }
    }
}
