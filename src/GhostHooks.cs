using System;

namespace LycansMods.Shared
{
    /// <summary>
    /// Canal entre Ghosts et les autres mods.
    ///
    /// Les autres mods ne doivent pas connaître Ghosts : ils passent par ce
    /// canal, via l'AppDomain.
    /// </summary>
    public static class GhostHooks
    {
        private const string RevenantKey = "lycans.ghosts.revenant";
        private const string DriverKey = "lycans.ghosts.driver";

        public static bool IsRevenant(int playerIndex)
        {
            // The delegate lives in the AppDomain so mods built against separate copies of this
            // library still see the same published function.
            var fn = AppDomain.CurrentDomain.GetData(RevenantKey) as Func<int, bool>;
            // With nothing published, every player reads as not a revenant.
            return fn != null && fn(playerIndex);
        }

        public static bool IsDriving(int playerIndex)
        {
            var fn = AppDomain.CurrentDomain.GetData(DriverKey) as Func<int, bool>;
            return fn != null && fn(playerIndex);
        }

        /// <summary>
        /// A later publish replaces the earlier one; passing null turns the check off, making
        /// IsRevenant always false.
        /// </summary>
        public static void PublishRevenants(Func<int, bool> isRevenant)
        {
            AppDomain.CurrentDomain.SetData(RevenantKey, isRevenant);
        }

        public static void PublishDriver(Func<int, bool> isDriving)
        {
            AppDomain.CurrentDomain.SetData(DriverKey, isDriving);
        }
    }
}
