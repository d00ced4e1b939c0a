/*
 * Lets one mod publish a predicate through the AppDomain telling whether a player is hidden, and
 * lets any mod query it. IsHidden returns false for a null player or when nothing has been
 * published.
 */
using System;

namespace LycansMods.Shared
{
    /// <summary>Canal par lequel un mod publie l'état de cache des joueurs.</summary>
    public static class HideHooks
    {
        private const string Key = "lycans.hide.ishidden";

        public static bool IsHidden(PlayerController player)
        {
            if (player != null && AppDomain.CurrentDomain.GetData(Key) is Func<PlayerController, bool> fn)
            {
                return fn(player);
            }

            return false;
        }

        public static void Publish(Func<PlayerController, bool> isHidden)
        {
            // A later Publish replaces the earlier predicate. Publishing null makes IsHidden fall
            // back to false.
            AppDomain.CurrentDomain.SetData(Key, isHidden);
        }
    }
}
