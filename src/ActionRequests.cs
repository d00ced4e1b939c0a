using System;
using System.Collections.Generic;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Gestes d'un mod, identifiés par le hash de leur nom, transmis par
    /// l'émetteur publié dans l'AppDomain puis rejoués par leur gestionnaire.
    /// </summary>
    public static class ActionRequests
    {
        private const string HandlersKey = "lycans.mods.actions.handlers";
        private const string SendKey = "lycans.mods.actions.send";

        /// <summary>Associe un gestionnaire à une action, par le hash de son nom.</summary>
        public static void Register(string action, Action<PlayerController, int, Vector3> handler)
        {
            // Registering the same name again replaces the previous handler; two names with equal
            // hashes also overwrite each other.
            Handlers()[ModProposals.Hash(action)] = handler;
        }

        /// <summary>
        /// Demande d'un geste au nom d'<paramref name="actor"/> (peut être null).
        /// </summary>
        public static bool Request(string action, PlayerController actor, int value, Vector3 position = default(Vector3))
        {
            return Send(false, action, actor, value, position);
        }

        /// <summary>Diffuse un geste à tout le monde.</summary>
        public static bool Broadcast(string action, PlayerController actor, int value, Vector3 position = default(Vector3))
        {
            return Send(true, action, actor, value, position);
        }

        /// <summary>
        /// Vrai si ce poste a l'autorité d'entrée sur <paramref name="actor"/>
        /// et que la simulation avance (pas de resimulation).
        /// </summary>
        public static bool ShouldSendFrom(PlayerController actor)
        {
            // IsForward excludes resimulated ticks, so one gesture is not sent again at each
            // resimulation.
            return actor != null && actor.HasInputAuthority
                && actor.Runner != null && actor.Runner.IsForward;
        }

        /// <summary>Publie l'émetteur des gestes.</summary>
        public static void PublishSender(Action<bool, int, int, int, Vector3> send)
        {
            AppDomain.CurrentDomain.SetData(SendKey, send);
        }

        /// <summary>Rejoue un geste reçu avec son gestionnaire.</summary>
        public static void Dispatch(int hash, int actorIndex, int value, Vector3 position)
        {
            Action<PlayerController, int, Vector3> handler;
            if (!Handlers().TryGetValue(hash, out handler))
            {
                // Unknown hashes are only logged, since a player without the mod cannot handle the
                // gesture.
                Log.Warning("[ActionRequests] Action inconnue (" + hash + ") : mod absent chez ce joueur ?");
                return;
            }
            PlayerController actor = null;
            // The actor stays null when no player has that index, including -1 for a request sent
            // with no actor.
            PlayerRegistry.ForEach(delegate(PlayerController p)
            {
                if (actor == null && p != null && p.Index == actorIndex) actor = p;
            });
            // Handler exceptions are logged, not rethrown, so one faulty mod cannot stop the
            // dispatch.
            try { handler(actor, value, position); }
            catch (Exception ex) { Log.Error("[ActionRequests] Action en erreur : " + ex); }
        }

        private static bool Send(bool broadcast, string action, PlayerController actor, int value, Vector3 position)
        {
            Action<bool, int, int, int, Vector3> send = AppDomain.CurrentDomain.GetData(SendKey)
                as Action<bool, int, int, int, Vector3>;
            if (send == null)
            {
                Log.Warning("[ActionRequests] « " + action + " » ignorée : mod_core absent.");
                // Returns false when no sender has been published yet; the gesture is not queued.
                return false;
            }
            send(broadcast, ModProposals.Hash(action), actor != null ? actor.Index : -1, value, position);
            return true;
        }

        private static Dictionary<int, Action<PlayerController, int, Vector3>> Handlers()
        {
            Dictionary<int, Action<PlayerController, int, Vector3>> dict =
                AppDomain.CurrentDomain.GetData(HandlersKey) as Dictionary<int, Action<PlayerController, int, Vector3>>;
            if (dict != null) return dict;
            dict = new Dictionary<int, Action<PlayerController, int, Vector3>>();
            AppDomain.CurrentDomain.SetData(HandlersKey, dict);
            return dict;
        }
    }
}
