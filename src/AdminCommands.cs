/*
 * Keeps one command list in AppDomain data, shared by every mod that registers or reads under the
 * same key. Each entry is an object array of category, label, run action and an optional
 * availability check that may be null.
 */
using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>
    /// Commandes d'administration, par catégorie, partagées entre mods via
    /// l'AppDomain.
    /// </summary>
    public static class AdminCommands
    {
        private const string Key = "lycans.mods.admin.commands";

        public static void Register(string category, string label, Action run,
            Func<bool> available = null)
        {
            List<object[]> cmds = All();
            // Register locks the shared list while adding.
            lock (cmds) cmds.Add(new object[] { category, label, run, available });
        }

        public static List<object[]> All()
        {
            List<object[]> cmds = AppDomain.CurrentDomain.GetData(Key) as List<object[]>;
            if (cmds != null) return cmds;
            cmds = new List<object[]>();
            AppDomain.CurrentDomain.SetData(Key, cmds);
            return cmds;
        }
    }
}
