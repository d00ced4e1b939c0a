using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>
    /// Contexte du hook « entrée d'état de partie » : état entré, état précédent, côté serveur/joueur,
    /// et annulation.
    /// </summary>
    public sealed class StateEnterContext
    {
        private readonly IDictionary<string, object> _data;
        internal StateEnterContext(IDictionary<string, object> data) { _data = data; }
        /// <summary>
        /// The keys "entered", "from", "server" and "player" must be filled by whoever builds the
        /// data; a missing key throws on read.
        /// </summary>
        public GameState.EGameState Entered { get { return (GameState.EGameState)_data["entered"]; } }
        public GameState.EGameState From { get { return (GameState.EGameState)_data["from"]; } }
        public bool IsServer { get { return (bool)_data["server"]; } }
        public bool IsPlayer { get { return (bool)_data["player"]; } }
        /// <summary>
        /// Written through HookPipeline.Box so that the value has the same form as the one
        /// IsCancelled reads.
        /// </summary>
        public bool Cancel { get { return HookPipeline.IsCancelled(_data); } set { _data["cancel"] = HookPipeline.Box(value); } }
    }
}
