/*
 * Finds a player by network Index by walking PlayerRegistry, returning null when the registry has
 * no instance or no player matches.
 */
using System;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Le joueur par son index réseau.
    /// </summary>
    public static class PlayerLookup
    {
        public static bool Ready => PlayerRegistry.Instance != null;

        public static PlayerController ByIndex(int index)
        {
            PlayerController found = null;
            if (!Ready)
            {
                return null;
            }
            PlayerRegistry.ForEach(p =>
            {
                // `found == null` keeps the first match if two players share an index; ForEach
                // still visits every entry.
                if (found == null && p != null && p.Index == index)
                {
                    found = p;
                }
            });
            return found;
        }
    }
}
