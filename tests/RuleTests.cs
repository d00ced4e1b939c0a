/*
 * Unit tests for the hook pipeline and the rule helpers built on it. Each test registers steps
 * under a method key with priorities, builds that helper's data dictionary with NewData, often
 * resets it with Reset, and drives the RunBefore and RunAfter phases by hand. The asserts pin down
 * shared behaviour: error isolation, replacement versus clash on a priority, first-decision-wins,
 * cancellation, and per-call reset of the reused context. Scene objects are bare GameObjects with
 * components added, and GameSession.Start stands up a game where state or server checks are
 * needed.
 */
using System;
using System.Collections.Generic;
using LycansMods.Shared;
using UnityEngine;
using Xunit;
using S = GameState.EGameState;

namespace Tests
{
    public class RuleTests : Harness
    {
        /// <summary>
        /// Each call makes a fresh GameObject named after the component type, so every helper call
        /// yields a distinct instance.
        /// </summary>
        private static T Make<T>() where T : Component { return new GameObject(typeof(T).Name).AddComponent<T>(); }

        /// <summary>
        /// Two controllers built from the same id are different objects sharing one Ref; the vote
        /// test depends on that.
        /// </summary>
        private static PlayerController Player(int id)
        {
            var p = Make<PlayerController>();
            p.Ref = new Fusion.PlayerRef(id);
            return p;
        }

        // ---- What HookPipelineTests lacks ----

        [Fact]
        public void FailingStepIsLoggedAndLaterStepsStillRun()
        {
            var ran = new List<string>();
            // The throwing step at priority 1 must not stop priority 2 from running, and RunBefore
            // still returns false because nothing cancelled.
            HookPipeline.Register("M", 1, "bad", HookPhase.Before, d => { throw new InvalidOperationException("boom"); });
            HookPipeline.Register("M", 2, "b", HookPhase.Before, d => ran.Add("b"));
            HookPipeline.Register("M", 3, "worse", HookPhase.After, d => { throw new InvalidOperationException("bang"); });
            HookPipeline.Register("M", 4, "a", HookPhase.After, d => ran.Add("a"));
            var data = new Dictionary<string, object>();

            Assert.False(HookPipeline.RunBefore("M", data));
            HookPipeline.RunAfter("M", data);

            // Only the non-throwing steps appear, Before then After, so a failure in either phase
            // is contained to its own step.
            Assert.Equal(new[] { "b", "a" }, ran);
            // The logged line carries the method key, the step name in guillemets and its
            // priority, with the exception message logged as well.
            Assert.Contains("[Error] [HookPipeline] M / « bad » (priorité 1) en erreur", Logged);
            Assert.Contains("boom", Logged);
            Assert.Contains("« worse » (priorité 3)", Logged);
        }

        [Fact]
        public void ReRegisteringOwnPriorityReplacesItsStepAndDescribeMarksClashes()
        {
            var ran = new List<string>();
            HookPipeline.Register("M", 10, "a", HookPhase.Before, d => ran.Add("old"));
            HookPipeline.RunBefore("M", new Dictionary<string, object>());
            // Same priority and same name replace the old step. Had it been added alongside, the
            // second run would give "old", "old", "new".
            HookPipeline.Register("M", 10, "a", HookPhase.Before, d => ran.Add("new"));
            HookPipeline.RunBefore("M", new Dictionary<string, object>());
            Assert.Equal(new[] { "old", "new" }, ran);
            Assert.Empty(HookPipeline.ConflictMessages);

            // Two different names on priority 20 clash even across phases. Both are marked
            // disabled and Describe lists them in priority order as "priority · name · phase".
            HookPipeline.Register("M", 20, "b", HookPhase.Before, d => { });
            HookPipeline.Register("M", 20, "c", HookPhase.After, d => { });
            Assert.Equal(new[]
            {
                "10 · a · Before",
                "20 · b · Before · CONFLIT (désactivée)",
                "20 · c · After · CONFLIT (désactivée)",
            }, HookPipeline.Describe("M"));
            Assert.Empty(HookPipeline.Describe("Other"));
        }

        // ---- One test per rule context, then the rules they rest on ----

        [Fact]
        public void InteractRulesHandleTheActionOnTheTargetFrozenAtTheCall()
        {
            PlayerController me = Player(1), other = Player(2);
            var hand = new GameObject("hand");
            hand.transform.SetParent(other.transform);
            // The hand is a child of the other player, so the target player is resolved through
            // the object's parent.
            me._targetObject = hand;
            PlayerController seen = null;
            InteractRules.Before(10, "mod", ctx =>
            {
                // Clearing the target inside a Before step still lets the After step see the other
                // player, which shows the target was captured when NewData ran.
                me._targetObject = null;
                ctx.Handled = !ctx.IsPrimary && ctx.Player == me;
            });
            InteractRules.After(20, "mod", ctx => seen = ctx.TargetPlayer);

            var data = InteractRules.NewData(me, false);
            // Setting Handled makes RunBefore return true. With IsPrimary true the step leaves
            // Handled false, so the second run returns false.
            Assert.True(HookPipeline.RunBefore(InteractRules.Method, data));
            HookPipeline.RunAfter(InteractRules.Method, data);
            Assert.Same(other, seen);
            Assert.False(HookPipeline.RunBefore(InteractRules.Method, InteractRules.NewData(me, true)));
        }

        [Fact]
        public void PlayerTargetRulesOfferAPlayerInAWiderRange()
        {
            PlayerController me = Player(1), other = Player(2);
            PlayerTargetRules.AdjustRange(10, "mod", ctx => ctx.Range += 1f);
            PlayerTargetRules.Offer(20, "mod", ctx => ctx.InRange && ctx.Target != ctx.Player);

            var data = PlayerTargetRules.NewData();
            // Going by the asserts, the last Reset argument acts as the distance (2) and is
            // checked against the range, which becomes 1.5 + 1 = 2.5 here, so the offer succeeds.
            PlayerTargetRules.Reset(data, me, other, 2f);
            HookPipeline.RunBefore(PlayerTargetRules.Method, data);
            HookPipeline.RunAfter(PlayerTargetRules.Method, data);
            Assert.True((bool)data["offered"]);
        }

        [Fact]
        public void PlayerTargetFirstOfferWinsRangeIsStrictAndResetClearsAll()
        {
            var calls = new List<int>();
            PlayerTargetContext seen = null;
            // Offers run in the After phase and share one context object that is reused across
            // runs. That is why seen still reflects later runs.
            PlayerTargetRules.Offer(10, "a", c => { seen = c; calls.Add(1); return c.InRange; });
            PlayerTargetRules.Offer(20, "b", c => { calls.Add(2); return true; });
            var data = PlayerTargetRules.NewData();

            PlayerTargetRules.Reset(data, null, null, 1.5f);
            // At distance 1.5 against range 1.5 the strict check fails, so "a" declines and "b"
            // accepts. Calls are 1, 2 and Offered is true.
            HookPipeline.RunAfter(PlayerTargetRules.Method, data);
            Assert.Equal(new[] { 1, 2 }, calls);
            Assert.True(seen.Offered);

            seen.Range = 9f;
            data[HookPipeline.CancelKey] = HookPipeline.True;
            // Reset puts Range back to 1.5, discarding the 9, clears Offered and clears the cancel
            // flag set just above.
            PlayerTargetRules.Reset(data, null, null, 1f);
            Assert.Equal(1.5f, seen.Range);
            Assert.False(seen.Offered);
            Assert.False(HookPipeline.IsCancelled(data));
            HookPipeline.RunAfter(PlayerTargetRules.Method, data);
            // Distance 1 is inside 1.5, so "a" accepts and "b" is never called, giving 1, 2, 1.
            Assert.Equal(new[] { 1, 2, 1 }, calls);
        }

        [Fact]
        public void InteractRayRulesStretchTheRayDuringMeetings()
        {
            var session = GameSession.Start(new[] { "A", "B" }, 0);
            InteractRayRules.AdjustDistance(10, "mod", ctx => { if (ctx.IsMeeting) ctx.Distance *= 2f; });
            var data = InteractRayRules.NewData();

            InteractRayRules.Reset(data, session.Players[0], 3f);
            HookPipeline.RunBefore(InteractRayRules.Method, data);
            // The distance lives in data["values"][0] and stays 3 outside a meeting.
            Assert.Equal(3f, ((float[])data["values"])[0]);

            GameManager.State.Current = S.Meeting;
            // The stale cancel flag must be cleared by Reset, otherwise RunBefore would report
            // true. In the Meeting state the distance doubles to 6.
            data[HookPipeline.CancelKey] = HookPipeline.True;
            InteractRayRules.Reset(data, session.Players[0], 3f);
            Assert.False(HookPipeline.RunBefore(InteractRayRules.Method, data));
            Assert.Equal(6f, ((float[])data["values"])[0]);
        }

        [Fact]
        public void ObjectTargetRulesFirstAcceptanceWinsAndSeesEarlierRetarget()
        {
            var door = new GameObject("door");
            var late = false;
            // "a" retargets to the door but declines. "b" then sees the door at distance 1 < 2 and
            // accepts, which stops "c" from running.
            ObjectTargetRules.Offer(10, "a", c => { c.Target = door; return false; });
            ObjectTargetRules.Offer(20, "b", c => c.Target == door && c.Distance < 2f);
            ObjectTargetRules.Offer(30, "c", c => late = true);

            var data = ObjectTargetRules.NewData();
            ObjectTargetRules.Reset(data, Player(1), null, 1f);
            HookPipeline.RunBefore(ObjectTargetRules.Method, data);
            Assert.True((bool)data["offered"]);
            Assert.Same(door, data["target"]);
            Assert.False(late);
        }

        [Fact]
        public void CanMoveRulesNoOpinionLetsLaterRulesDecideAndTheFirstDecisionWins()
        {
            PlayerController frozen = Player(1), free = Player(2);
            // Run returns the first non-NoOpinion decision as an int, or 0 when every step
            // abstains, as with the null player.
            CanMoveRules.Decide(10, "a", p => p == frozen ? CanMoveDecision.Deny : CanMoveDecision.NoOpinion);
            CanMoveRules.Decide(20, "b", p => p == null ? CanMoveDecision.NoOpinion : CanMoveDecision.Allow);

            var data = CanMoveRules.NewData();
            Assert.Equal((int)CanMoveDecision.Deny, CanMoveRules.Run(data, frozen));
            Assert.Equal((int)CanMoveDecision.Allow, CanMoveRules.Run(data, free));
            Assert.Equal(0, CanMoveRules.Run(data, null));
        }

        [Fact]
        public void PlayerScaleRulesMultiplyFactorsAndAxes()
        {
            float shrink = 0.5f;
            PlayerScaleRules.Factor(10, "a", p => shrink, instantShrink: true);
            PlayerScaleRules.Factor(20, "b", p => 3f);
            PlayerScaleRules.Axes(30, "c", p => new Vector3(1f, 2f, 1f));
            PlayerScaleRules.Axes(40, "d", p => new Vector3(0.5f, 2f, 1f));
            var data = PlayerScaleRules.NewData();

            // Factors multiply, 0.5 × 3 = 1.5. Axes multiply per component, (1·0.5, 2·2, 1·1) =
            // (0.5, 4, 1).
            Assert.Equal(1.5f, PlayerScaleRules.Run(data, Player(1), out bool instant, out Vector3 axes));
            // Instant is reported because the instantShrink step returned 0.5. Once that step
            // returns 1, the overload without axes gives 3 and instant is false.
            Assert.True(instant);
            Assert.Equal(new Vector3(0.5f, 4f, 1f), axes);

            shrink = 1f;
            Assert.Equal(3f, PlayerScaleRules.Run(data, Player(1), out instant));
            Assert.False(instant);
        }

        [Fact]
        public void MovementRulesSlowThePlayerAndCancelOnTeleport()
        {
            var handler = Make<CharacterMovementHandler>();
            float after = -1f;
            MovementRules.Before(10, "mod", ctx =>
            {
                if (ctx.Teleported) ctx.Cancel = true;
                else ctx.Speed *= ctx.X > 0 ? 0.5f : 1f;
            });
            MovementRules.After(20, "mod", ctx => after = ctx.Speed);
            var data = MovementRules.NewData();

            // With X = 1 > 0, a speed of 4 is halved, so the After step reads 2.
            MovementRules.Reset(data, handler, Player(1), 1f, 0f, 4f, false);
            Assert.False(HookPipeline.RunBefore(MovementRules.Method, data));
            HookPipeline.RunAfter(MovementRules.Method, data);
            Assert.Equal(2f, after);

            MovementRules.Reset(data, handler, Player(1), 1f, 0f, 4f, true);
            // A teleport sets Cancel, which RunBefore reports as true. The following Reset must
            // clear it for the next call.
            Assert.True(HookPipeline.RunBefore(MovementRules.Method, data));
            MovementRules.Reset(data, handler, Player(1), 1f, 0f, 4f, false);
            Assert.False(HookPipeline.IsCancelled(data));
        }

        [Fact]
        public void LightingRulesForceFlatAmbientAtNightOnTheServerOnly()
        {
            GameSession.Start(new[] { "A", "B" }, 0);
            // GameSession.Start provides GameManager.LightingManager. The loose manager is a
            // separate component not wired to the game.
            LightingManager host = GameManager.LightingManager, loose = Make<LightingManager>();
            LightingRules.ForceFlatAmbient(10, "mod", c => c.IsServer && c.IsNightTime);
            var data = LightingRules.NewData();

            // Night covers 18 and 5.9 but not 6. The loose manager stays false even at 22, because
            // the rule also requires IsServer.
            foreach (var (manager, time, flat) in new[] { (host, 18f, true), (host, 5.9f, true), (host, 6f, false), (loose, 22f, false) })
            {
                manager._localTimeOfDay = time;
                LightingRules.Reset(data, manager);
                HookPipeline.RunAfter(LightingRules.AmbientMethod, data);
                Assert.Equal(flat, (bool)data["flat"]);
            }
        }

        [Fact]
        public void ItemSpawnRulesEditACopyOfThePoolAndClampQuantities()
        {
            var game = Make<GameManager>();
            game.spawnableItemPrefabs.Add(Make<Item>());
            ItemSpawnRules.Before(10, "mod", ctx =>
            {
                // Prefabs is a copy of the game's pool, so clearing it leaves spawnableItemPrefabs
                // with its one item.
                ctx.Prefabs.Clear();
                ctx.CustomItems["torch"] = (p, q) => { };
                ctx.BulletsAllowed = false;
                // A negative quantity is clamped to 0 while the bullet quantity of 3 passes
                // through unchanged.
                ctx.Quantity = -2f;
                ctx.BulletQuantity = 3f;
            });

            var data = ItemSpawnRules.NewData(game);
            HookPipeline.RunBefore(ItemSpawnRules.Method, data);
            Assert.Single(game.spawnableItemPrefabs);
            Assert.Empty((List<Item>)data["prefabs"]);
            Assert.Contains("torch", (Dictionary<string, Action<Vector3, Quaternion>>)data["custom"]);
            Assert.False((bool)data["bullets"]);
            Assert.Equal(0f, data["quantity"]);
            Assert.Equal(3f, data["bulletQuantity"]);
        }

        [Fact]
        public void LootRulesDoubleTheScoreOrCancelForTheDead()
        {
            var loot = Make<Loot>();
            loot.ScoreValue = 3;
            loot.HungerValue = 10;
            // Priority 5 runs first, so for a dead player the cancel stops the doubling step.
            LootRules.Before(5, "mod", ctx => ctx.Cancel = ctx.Player.IsDead);
            LootRules.Before(10, "mod", ctx => { ctx.Score *= 2; ctx.Hunger -= 4; });
            var seen = new List<Loot>();
            LootRules.After(20, "mod", ctx => seen.Add(ctx.Loot));

            var data = LootRules.NewData(Player(1), loot);
            Assert.False(HookPipeline.RunBefore(LootRules.Method, data));
            HookPipeline.RunAfter(LootRules.Method, data);
            // Score 3 doubles to 6 and hunger 10 − 4 gives 6. In the dead case the score stays 3
            // because the later step never ran.
            Assert.Equal(6, data["score"]);
            Assert.Equal(6, data["hunger"]);
            Assert.Equal(new[] { loot }, seen);

            var dead = Player(2);
            dead.IsDead = true;
            data = LootRules.NewData(dead, loot);
            Assert.True(HookPipeline.RunBefore(LootRules.Method, data));
            Assert.Equal(3, data["score"]);
        }

        [Fact]
        public void PotionRulesEditTheGamesOwnEffectList()
        {
            Effect first = Make<Effect>(), second = Make<Effect>(), extra = Make<Effect>();
            var native = new List<Effect> { first, second };
            // Unlike the item pool, NativeEffects is the caller's own list, so removing and adding
            // change native directly.
            PotionRules.Before(10, "a", ctx => ctx.NativeEffects.Remove(first));
            PotionRules.Before(20, "b", ctx => ctx.NativeEffects.Add(extra));

            Assert.False(HookPipeline.RunBefore(PotionRules.Method, PotionRules.NewData(native)));
            Assert.Equal(new[] { second, extra }, native);
        }

        [Fact]
        public void VoteRulesWeighVotesByPlayerIdAndReadTheEliminated()
        {
            var session = GameSession.Start(new[] { "A", "B", "C" }, 0);
            PlayerController a = session.Players[0], b = session.Players[1];
            var weights = new List<int>();
            PlayerController gone = a;
            VoteRules.Before(10, "mod", ctx => ctx.SetWeight(a, 2));
            VoteRules.Before(20, "mod", ctx =>
            {
                // A new controller with a's player id gets weight 2, so weights are keyed by
                // player id. The untouched b defaults to 1.
                weights.Add(ctx.GetWeight(Player(a.Ref.PlayerId)));
                weights.Add(ctx.GetWeight(b));
                gone = ctx.Eliminated;
            });
            VoteRules.After(30, "mod", ctx => weights.Add(ctx.Eliminated == b ? 1 : 0));

            var data = VoteRules.NewData();
            Assert.False(HookPipeline.RunBefore(VoteRules.Method, data));
            // Eliminated is null during Before and is read from data["eliminated"] once the caller
            // sets it for the After phase.
            Assert.Null(gone);
            data["eliminated"] = b;
            HookPipeline.RunAfter(VoteRules.Method, data);
            Assert.Equal(new[] { 2, 1, 1 }, weights);
        }

        [Fact]
        public void VictoryRulesNoOpinionLetsLaterRulesDecideAndTheFirstDecisionWins()
        {
            var session = GameSession.Start(new[] { "A", "B" }, 0);
            session.Game.Score = session.Game.MaxScore = 5;
            VictoryRules.Decide(10, "a", c => c.IsMeeting ? VictoryDecision.Continue : VictoryDecision.NoOpinion);
            VictoryRules.Decide(20, "b", c => c.FromScore && c.Score >= c.MaxScore ? VictoryDecision.Village : VictoryDecision.NoOpinion);
            VictoryRules.Decide(30, "c", c => c.WolvesAlive >= c.OthersAlive ? VictoryDecision.Wolves : VictoryDecision.NoOpinion);

            // The Run arguments map to FromScore, WolvesAlive and OthersAlive. (true, 2, 2)
            // reaches "b" with score 5 ≥ 5 → Village. (false, 2, 2) falls to "c" → Wolves. (false,
            // 1, 3) gets no decision → 0.
            Assert.Equal((int)VictoryDecision.Village, VictoryRules.Run(true, 2, 2));
            Assert.Equal((int)VictoryDecision.Wolves, VictoryRules.Run(false, 2, 2));
            Assert.Equal(0, VictoryRules.Run(false, 1, 3));
            GameManager.State.Current = S.Meeting;
            // In a meeting "a" decides Continue first, even though "b" would say Village.
            Assert.Equal((int)VictoryDecision.Continue, VictoryRules.Run(true, 2, 2));
        }

        [Fact]
        public void GameStateRulesCancelAnEntryAndRunRoundStartOnServerFromWaitingOnly()
        {
            // The NewData arguments are entered state, previous state, server flag and player
            // flag. The step cancels only when the player flag is false.
            GameStateRules.BeforeEnter(S.Meeting, 10, "mod", c => c.Cancel = c.Entered == S.Meeting && !c.IsPlayer);
            int rounds = 0;
            GameStateRules.OnRoundStartServer(10, "mod", () => rounds++);

            Assert.True(HookPipeline.RunBefore(GameStateRules.Method(S.Meeting), GameStateRules.NewData(S.Meeting, S.Vote, true, false)));
            Assert.False(HookPipeline.RunBefore(GameStateRules.Method(S.Meeting), GameStateRules.NewData(S.Meeting, S.Vote, true, true)));

            string round = GameStateRules.Method(S.RoundStart);
            // Only the first call counts. The second comes from Meeting rather than Waiting, and
            // the third is not on the server.
            HookPipeline.RunAfter(round, GameStateRules.NewData(S.RoundStart, S.Waiting, true, true));
            HookPipeline.RunAfter(round, GameStateRules.NewData(S.RoundStart, S.Meeting, true, true));
            HookPipeline.RunAfter(round, GameStateRules.NewData(S.RoundStart, S.Waiting, false, true));
            Assert.Equal(1, rounds);
        }
    }
}
