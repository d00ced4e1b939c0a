using BepInEx;
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using Fusion;
using Managers;
using UnityEngine;
using UnityEngine.Localization.Settings;
using LycansMods.Shared;

namespace LycansMod.ResetVote
{
    /// <summary>
    /// Tant que le vote est ouvert, on peut changer son vote autant de fois qu'on veut, ou repasser
    /// en « passer ».
    ///
    /// Portée sur deux couches : `PlayerController.CheckLocalInputs` (passer son vote) et
    /// `OnVoteChanged` (compte, bordure et barre, mis à jour en direct).
    ///
    /// Option : interdiction de voter pour soi.
    /// </summary>
    [BepInPlugin("lycans.reset-vote", "Lycans Reset Vote", Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "lycans.reset-vote";
        public const string Name = "Lycans Reset Vote";
        public const string Version = "1.1.0";
        public const string Status = "stable";

        private static ConfigEntry<bool> _enabled;
        private static ConfigEntry<bool> _noSelfVote;

        // Priorité de clic sur le joueur visé (voir `PlayerTargetRules`) : 0 ordinaire, plus haut passe
        // avant, plus bas après.
        private const int InteractPriority = 70;
        private const int TargetPriority = 70;

        /// <summary>
        /// Sentinel values of IdVoted: real votes are player ids, which are never negative.
        /// </summary>
        private const int NO_VOTE = -1;
        private const int SKIP_VOTE = -2;

        /// <summary>
        /// Keyed by PlayerId; holds each player's previous IdVoted so OnVoteChanged can detect a
        /// switch from a player to skip.
        /// </summary>
        private static readonly Dictionary<int, int> LastKnownVotes = new Dictionary<int, int>();

        private void Awake()
        {
            Log.Use(Logger);
            if (!DevMode.Guard(this, Name, Status)) return;

            _enabled = Config.Bind("Général", "Active", true,
                "Activé par défaut, comme dans l'ancien modpack.");
            _noSelfVote = Config.Bind("Général", "InterdireVotePourSoi", true,
                "On ne peut pas voter contre soi-même (même si le revote est désactivé).");

            ModRegistry.Register(Guid, new[] { "vote:reset" });
            ModConfigRegistry.RegisterMod(Name,
                    () => _enabled.Value,
                    v => _enabled.Value = v)
                .Chapter("rules",
                    "On peut changer son vote tant que le vote est ouvert.")
                .Wiki(
                    "<b>Règle</b> · <b>Difficulté :</b> facile\n" +
                    "Pendant un meeting, tu peux <b>changer ton vote</b> autant que tu veux tant que le " +
                    "vote est ouvert : vise un autre joueur pour voter pour lui, ou repasse en " +
                    "« passer ». Seul le dernier vote compte.\n" +
                    "On ne peut pas <b>voter contre soi-même</b> (option).")
                .AddBool("Interdire de voter pour soi", () => _noSelfVote.Value,
                    v => _noSelfVote.Value = v,
                    "Un vote contre soi-même est ignoré, même si le revote est désactivé.");
            ModConfigPanel.EnsureInstalled();

            InteractRules.Before(InteractPriority, Name, ctx =>
            {
                if (!_enabled.Value) return;
                if (GameManager.State.Current != GameState.EGameState.VOTING) return;
                // The primary action is left to the game's own voting; only the secondary
                // interaction is taken over here.
                if (ctx.IsPrimary) return;

                PlayerController target = ctx.TargetPlayer;
                if (target == null || target.IsDead || !GameManager.Instance.CanVote) return;

                // Returning without Handled lets a lower-priority rule or the default behaviour
                // process the click.
                if (_noSelfVote.Value && target == ctx.Player) return;

                // Reprend l'affichage d'un vote normal (nom dans la barre du jeu).
                GameUI ui = GameManager.Instance.gameUI;
                ui.UpdateYourVote(target.PlayerData.Username.ToString());

                ctx.Player.Rpc_VoteForPlayer(target.Ref);
                // Marks the click as consumed so later rules do not act on it too.
                ctx.Handled = true;
            });

            // Portée de visée : un joueur vivant devient visable pendant le vote. Le clic passe alors
            // par `InteractRules`.
            PlayerTargetRules.Offer(TargetPriority, Name, ctx =>
            {
                if (!_enabled.Value) return false;
                if (ctx.Target.IsDead || !GameManager.Instance.CanVote) return false;
                if (_noSelfVote.Value && ctx.Target == ctx.Player) return false;

                GameUI ui = GameManager.Instance.gameUI;
                ui.UpdateInteraction("UI_VOTE_FOR", Color.white,
                    InputActionName.ActionButton, ctx.Target.PlayerData.Username.ToString());
                return true;
            });

            On.PlayerController.CheckLocalInputs += OnCheckLocalInputs;
            // Filters at the RPC call itself, so self-votes are dropped whatever path sends them,
            // even when re-voting is disabled.
            On.PlayerController.Rpc_VoteForPlayer += (orig, self, voted) =>
            {
                if (_noSelfVote.Value && self != null && voted == self.Ref)
                {
                    Log.Info("[ResetVote] Vote de " + self.PlayerData.Username + " pour lui-même ignoré.");
                    return;
                }
                orig(self, voted);
            };
            On.PlayerController.OnVoteChanged += OnVoteChanged;

            Logger.LogInfo(Name + " " + Version + " chargé (actif=" + _enabled.Value + ").");
        }

        // ----------------------------------------------------------------------------------
        // Change de vote tant que le vote est ouvert

        private static void OnCheckLocalInputs(On.PlayerController.orig_CheckLocalInputs orig, PlayerController self)
        {
            // The game's input handling runs first; the extra skip below is added on top of it.
            orig(self);

            if (!_enabled.Value || self.IsDead) return;
            if (!self.HasInputAuthority || !InputManager.Instance.SecondaryActionJustPressed) return;
            if (GameManager.State.Current != GameState.EGameState.VOTING) return;
            if (!GameManager.Instance.CanVote) return;
            // Already skipped: re-sending would only repeat the same RPC.
            if (self.IdVoted == SKIP_VOTE) return;
            // A press aimed at a player the InteractRules step votes for is that vote, not a skip.
            PlayerController aimed = self._targetObject != null ? self._targetObject.GetComponentInParent<PlayerController>() : null;
            if (aimed != null && !aimed.IsDead && !(_noSelfVote.Value && aimed == self)) return;

            // Même retour visuel qu'un vote normal : la case se met à jour tout de suite.
            GameManager.Instance.gameUI.UpdateYourVote(
                LocalizationSettings.StringDatabase.GetLocalizedString("UI Text", "UI_VOTE_SKIP"));

            self.Rpc_SkipVote();
        }

        // ----------------------------------------------------------------------------------
        // Affichage : bordure, compte, barre de vote (`idVoted` devient ajouter/changer/supprimer)

        private static void OnVoteChanged(On.PlayerController.orig_OnVoteChanged orig, Changed<PlayerController> changed)
        {
            // When disabled the original handler runs unchanged.
            if (!_enabled.Value) { orig(changed); return; }

            PlayerController player = changed.Behaviour;
            if (player == null) return;

            GameUI ui = GameManager.Instance?.gameUI;

            if (player.HasInputAuthority && ui != null)
            {
                // Keeps the skip option visible for the local player even after a vote, since
                // skipping stays possible.
                ui.ShowSkipVote(true);
            }

            // Un joueur qui passe après avoir voté pour quelqu'un quitte la pose de vote.
            int playerId = player.Ref.PlayerId;
            int currentVote = player.IdVoted;
            // First change seen for a player has no history, so the current value stands in and no
            // pose change is triggered.
            int previous = LastKnownVotes.TryGetValue(playerId, out int seen) ? seen : currentVote;
            // Example: previous 3 then SKIP_VOTE (-2) means this player was posing toward player 3
            // and must leave that pose.
            if (previous >= 0 && currentVote == SKIP_VOTE)
            {
                player.UpdateVoting(false);
            }
            LastKnownVotes[playerId] = currentVote;

            if (currentVote >= 0)
            {
                player.UpdateVoting(true);

                // The vote value is a player id, cast back to a PlayerRef to find the target.
                PlayerController voted = PlayerRegistry.GetPlayer((PlayerRef)currentVote);
                if (voted != null)
                {
                    player.transform.rotation = Quaternion.LookRotation(
                        voted.transform.position - player.transform.position);
                }
            }
            else if (currentVote == NO_VOTE)
            {
                player.UpdateVoting(false);
            }

            // Counts are rebuilt from all players on each change rather than adjusted, so changed
            // or withdrawn votes never leave stale totals.
            RefreshCounts(ui);

            if (player.HasStateAuthority && GameManager.Instance != null)
            {
                float? remaining = GameManager.Instance.VoteTimer.RemainingTime(GameManager.Instance.Runner);
                // The early-skip check runs only when more than 4 seconds remain, or when the
                // timer has no value.
                if (!remaining.HasValue || remaining.Value > 4f)
                {
                    GameManager.Instance.CheckSkipVote();
                }
            }
        }

        /// <summary>
        /// Recalcule les comptes affichés (`UpdatePlayerVotesCount` et `UpdateSkippedVotesCount`)
        /// en comptant les votes de chaque joueur.
        /// </summary>
        private static void RefreshCounts(GameUI ui)
        {
            if (ui == null) return;

            int skipped = 0;
            PlayerRegistry.ForEach(target =>
            {
                // Dead players get no count shown and their skip is not counted.
                if (target == null || target.IsDead) return;

                int count = 0;
                PlayerRegistry.ForEach(v =>
                {
                    // Every voter is counted, including dead ones if their IdVoted still points
                    // here. Cost is quadratic in player count.
                    if (v != null && v.IdVoted == target.Ref.PlayerId) count++;
                });

                ui.UpdatePlayerVotesCount(target.Ref, count);

                if (target.IdVoted == SKIP_VOTE) skipped++;
            });

            ui.UpdateSkippedVotesCount(skipped);
        }
    }
}
