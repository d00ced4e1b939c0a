/*
 * Turns game-state entry rules into HookPipeline steps. Each state gets its own method name, so
 * each state has a separate pipeline. BeforeEnter and AfterEnter wrap the caller's step so it
 * reads the raw data dictionary through a StateEnterContext. OnRoundStartServer adds a filter on
 * top of AfterEnter. NewData builds the dictionary that goes through the pipeline when a state is
 * entered, with the cancel flag starting false.
 */
using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>Enregistre une règle sur l'entrée d'un GameState.</summary>
    public static class GameStateRules
    {
        public static string Method(GameState.EGameState state)
        {
            // Example: entering RoundStart gives "GameState.Enter.RoundStart". The pipeline must
            // be run with that same string, or steps registered here never fire.
            return "GameState.Enter." + state;
        }

        public static void BeforeEnter(GameState.EGameState state, int priority, string owner,
            Action<StateEnterContext> step)
        {
            HookPipeline.Register(Method(state), priority, owner, HookPhase.Before,
                data => step(new StateEnterContext(data)));
        }

        public static void AfterEnter(GameState.EGameState state, int priority, string owner,
            Action<StateEnterContext> step)
        {
            HookPipeline.Register(Method(state), priority, owner, HookPhase.After,
                data => step(new StateEnterContext(data)));
        }

        /// <summary>L'état de tour démarre. Côté serveur uniquement, sur le
        /// passage d'attente à partie lancée.</summary>
        public static void OnRoundStartServer(int priority, string owner, Action step)
        {
            AfterEnter(GameState.EGameState.RoundStart, priority, owner, ctx =>
            {
                // Only the server's move from Waiting to RoundStart calls the step. Entering
                // RoundStart from any other state, or on a client, does nothing.
                if (ctx.IsServer && ctx.From == GameState.EGameState.Waiting)
                {
                    step();
                }
            });
        }

        public static IDictionary<string, object> NewData(GameState.EGameState entered,
            GameState.EGameState from, bool isServer, bool isPlayer)
        {
            return new Dictionary<string, object>
            {
                { "entered", entered },
                { "from", from },
                { "server", HookPipeline.Box(isServer) },
                { "player", HookPipeline.Box(isPlayer) },
                { HookPipeline.CancelKey, HookPipeline.False }
            };
        }
    }
}
