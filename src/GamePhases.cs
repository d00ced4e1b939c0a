using Fusion;

namespace LycansMods.Shared
{
    /// <summary>
    /// Levier de PHASES de jour/nuit : côté serveur, force la transition jour/nuit ou la fin du vote
    /// sans attendre la durée naturelle.
    /// </summary>
    public static class GamePhases
    {
        /// <summary>Le NetworkRunner de la partie (null hors session).</summary>
        private static NetworkRunner Runner
        {
            // The null-conditional returns null when there is no GameManager.Instance.
            get { return GameManager.Instance?.Runner; }
        }

        /// <summary>En partie, serveur, hors transition en cours et partie non finie.</summary>
        private static bool InPlay
        {
            get
            {
                // Order matters: Runner and State are checked for null before being dereferenced.
                return Runner != null && Runner.IsServer && GameManager.State != null
                    && GameManager.State.Current == GameState.EGameState.Start
                    && GameManager.LightingManager != null && !GameManager.LightingManager.IsTransition
                    && !GameManager.Instance.IsFinished;
            }
        }

        /// <summary>Passer la tombée de la nuit maintenant (en journée).</summary>
        public static bool CanStartNight
        {
            get { return InPlay && !GameManager.LightingManager.IsNight; }
        }

        /// <summary>Passer l'aube maintenant (en pleine nuit).</summary>
        public static bool CanStartDawn
        {
            get { return InPlay && GameManager.LightingManager.IsNight; }
        }

        /// <summary>Clore le vote maintenant (serveur, en phase de vote).</summary>
        public static bool CanEndVote
        {
            get
            {
                return Runner != null && Runner.IsServer && GameManager.State != null
                    && GameManager.State.Current == GameState.EGameState.Vote;
            }
        }

        /// <summary>Déclenche la transition (RPC du jeu) puis marque le fondu en cours.</summary>
        public static void Transition()
        {
            if (!InPlay) return;
            // IsTransition is set right after the RPC, so that a second call in the same frame
            // fails InPlay and does not send a second transition.
            GameManager.Rpc_Transition(Runner);
            GameManager.LightingManager.IsTransition = true;
            // IsNight is read after the RPC; the label assumes it has not yet flipped.
            Log.Info("[GamePhases] Transition forcée (" + (GameManager.LightingManager.IsNight ? "aube" : "tombée de la nuit") + ").");
        }

        public static void StartNight()
        {
            // Only night is exposed; dawn goes through Transition, since CanStartDawn already
            // implies InPlay.
            if (CanStartNight) Transition();
        }

        public static void EndVote()
        {
            if (!CanEndVote) return;
            // Instead of cutting the vote directly, the timer is set to expire in 0.1 s, so the
            // game closes it through its usual path.
            GameManager.Instance.VoteTimer = TickTimer.CreateFromSeconds(Runner, 0.1f);
            Log.Info("[GamePhases] Fin du vote forcée.");
        }
    }
}
