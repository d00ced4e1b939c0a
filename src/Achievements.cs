using System;
using System.Collections;

namespace LycansMods.Shared
{
    /// <summary>
    /// Statistiques de succès, transmises au récepteur publié dans l'AppDomain.
    /// Les appels faits avant sa publication sont mis en file d'attente.
    /// </summary>
    public static class Achievements
    {
        /// <summary>
        /// These keys are shared through AppDomain data, so every mod loaded in the process reads
        /// the same receiver and queue; changing a string breaks that link.
        /// </summary>
        private const string ApplyKey = "lycans.achievements.apply";
        private const string PendingKey = "lycans.achievements.pending";

        public const string ReportAction = "achievements.report";

        private const string SoloKey = "lycans.victory.solo";

        public static void Increment(string key, long n = 1)
        {
            Apply("inc", key, null, n);
        }

        public static void SetMax(string key, long value)
        {
            Apply("max", key, null, value);
        }

        public static void AddToSet(string key, string value)
        {
            Apply("set", key, value, 1);
        }

        /// <summary>Fait progresser un succès à paliers (« n/max »).</summary>
        public static void AddProgress(string achievementId, long n = 1)
        {
            Apply("progress", achievementId, null, n);
        }

        public static void Unlock(string achievementId)
        {
            Apply("unlock", achievementId, null, 1);
        }

        /// <summary>
        /// Signale un fait pour un joueur donné : appliqué ici s'il s'agit du
        /// joueur local, sinon diffusé à tous.
        /// </summary>
        public static void ReportTo(PlayerController player, string op, string key, long n = 1)
        {
            if (player == null || string.IsNullOrEmpty(key)) return;
            // Only the local player's facts are applied directly; those of others go out over the
            // network.
            if (player == PlayerController.Local)
            {
                Apply(op, key, null, n);
                return;
            }
            // Sans récepteur publié, rien n'est diffusé.
            if (AppDomain.CurrentDomain.GetData(ApplyKey) == null) return;
            ActionRequests.Broadcast(ReportAction, player,
                ModProposals.Hash(op + "|" + key), new UnityEngine.Vector3(n, 0f, 0f));
        }

        private static void Apply(string op, string key, string value, long n)
        {
            if (string.IsNullOrEmpty(key)) return;
            Action<string, string, string, long> current =
                AppDomain.CurrentDomain.GetData(ApplyKey) as Action<string, string, string, long>;
            if (current != null) { current(op, key, value, n); return; }
            // Récepteur pas encore publié : on retient les appels (2000 au plus).
            ArrayList queue = AppDomain.CurrentDomain.GetData(PendingKey) as ArrayList;
            if (queue == null)
            {
                queue = new ArrayList();
                AppDomain.CurrentDomain.SetData(PendingKey, queue);
            }
            // Beyond 2000 queued calls, further ones are dropped silently.
            if (queue.Count < 2000) queue.Add(new object[] { op, key, value, n });
        }

        /// <summary>Index des joueurs gagnants en mode solo.</summary>
        public static void SetSoloWinners(int[] playerIndices)
        {
            AppDomain.CurrentDomain.SetData(SoloKey, playerIndices);
        }

        public static int[] SoloWinners
        {
            get { return AppDomain.CurrentDomain.GetData(SoloKey) as int[]; }
        }

        /// <summary>Publie le récepteur et lui rejoue la file d'attente.</summary>
        public static void Publish(Action<string, string, string, long> apply)
        {
            // The receiver is stored before the replay, so calls made during the replay go to it
            // directly instead of into a queue that is about to be cleared.
            AppDomain.CurrentDomain.SetData(ApplyKey, apply);
            ArrayList queue = AppDomain.CurrentDomain.GetData(PendingKey) as ArrayList;
            if (queue != null)
            {
                // The replay runs over a snapshot copy; a call that throws leaves the queue
                // uncleared.
                foreach (object[] call in queue.ToArray())
                    apply((string)call[0], (string)call[1], (string)call[2], (long)call[3]);
                queue.Clear();
            }
        }
    }
}
