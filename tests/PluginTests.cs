/*
 * Loads the ResetVote plug-in with the core plug-in through the BepInEx chainloader, then drives a
 * three-player vote as Alice, the local player, to check the rules the plug-in adds. Each test
 * writes an optional config before loading, so bound settings read their values from the file. Act
 * sets Alice's aim and runs one frame with either the primary or the secondary action pressed, and
 * assertions read player vote ids, the game UI's counts and texts, the log and the config file.
 */
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using LycansMod.ResetVote;
using LycansMods.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The plug-in as the start runs it: loaded as BepInEx does, with the core stand-in, in the stand-in game.</summary>
    public class PluginTests : Harness
    {
        /// <summary>
        /// Set by Start; every helper below reads it, so Start must run first in each test.
        /// </summary>
        private GameSession _game;
        /// <summary>
        /// The config path is derived from the plug-in's Guid, the file that BepInEx binds settings
        /// into.
        /// </summary>
        private string ConfigFile { get { return Path.Combine(Paths.ConfigPath, Plugin.Guid + ".cfg"); } }

        private void Start(string config = null)
        {
            if (config != null)
            {
                Directory.CreateDirectory(Paths.ConfigPath);
                // Settings are written under the [Général] section before loading, so the plug-in
                // binds these values instead of the defaults.
                File.WriteAllText(ConfigFile, "[Général]\n" + config + "\n");
            }
            // The core plug-in is loaded alongside, as the mod registry and options panel need it.
            Chainloader.Load(typeof(Plugin).Assembly, typeof(LycansMods.Core.CorePlugin).Assembly);
            _game = GameSession.Start(new[] { "Alice", "Bob", "Carol" }, 0);
            // A 30 s vote is opened, so every test starts within a running vote.
            _game.OpenVote(30f);
        }

        private PlayerController P(string name) { return _game.Player(name); }
        private GameUI Ui { get { return _game.Game.gameUI; } }

        /// <summary>A frame of the local player aiming at the target (null: nobody) with that action pressed.</summary>
        private void Act(string target, bool secondary = true, float distance = 1f)
        {
            // Null aims at nobody; distance 1 is within reach, and the range test uses 1.5 to fall
            // outside it.
            _game.Aim(target == null ? null : P(target), distance);
            // Exactly one of the two actions is pressed in the frame: primary when secondary is
            // false.
            _game.Frame(!secondary, secondary);
        }

        /// <summary>
        /// TryGetValue leaves c at zero when the player has no entry, so a player without votes
        /// counts 0.
        /// </summary>
        private int Count(string name) { int c; Ui.VotesCount.TryGetValue(P(name).Ref.PlayerId, out c); return c; }

        [Fact]
        public void LoadBindsConfigRegistersAndLogs()
        {
            // With no config written, loading writes the defaults to the file, registers the mod's
            // id and its options chapter, and logs the version and active state.
            Start();
            string cfg = File.ReadAllText(ConfigFile);
            Assert.Contains("Active = true", cfg);
            Assert.Contains("InterdireVotePourSoi = true", cfg);
            Assert.True(ModRegistry.Has("vote:reset"));
            var mod = (System.Collections.Hashtable)ModConfigRegistry.Mods()[0];
            Assert.Equal(Plugin.Name, mod["name"]);
            Assert.Equal("rules", mod["chapter"]);
            Assert.Contains("Lycans Reset Vote 1.1.0 chargé (actif=True).", Logged);
        }

        [Fact]
        public void AimedLivingPlayerIsOfferedOnceVotedButNotOneselfNorTheDeadNorOutOfRange()
        {
            Start();
            // Alice first votes for Bob with the primary action, and only then is Carol offered
            // while aimed at.
            Act("Bob", secondary: false);
            Act("Carol", secondary: false);
            Assert.Equal("Vote for Carol", Ui.Interaction);
            Assert.Equal(P("Carol").gameObject, P("Alice")._targetObject);
            Act("Alice", secondary: false);
            Assert.Equal("", Ui.Interaction);
            // At distance 1.5 Carol is out of range and nothing is offered.
            Act("Carol", secondary: false, distance: 1.5f);
            Assert.Equal("", Ui.Interaction);
            P("Carol").IsDead = true;
            Act("Carol", secondary: false);
            Assert.Equal("", Ui.Interaction);
        }

        [Fact]
        public void SecondaryActionVotesAgainAndAgain()
        {
            Start();
            var seen = new System.Collections.Generic.List<int>();
            // The hook records the vote id each time a vote changes, so the list shows every
            // intermediate vote.
            On.PlayerController.OnVoteChanged += (orig, changed) => { seen.Add(changed.Behaviour.IdVoted); orig(changed); };
            Act("Bob");
            Assert.Equal(P("Bob").Ref.PlayerId, P("Alice").IdVoted);
            Act("Carol");
            // A press aimed at a player is that vote alone: no skip passes first.
            Assert.Equal(new[] { P("Bob").Ref.PlayerId, P("Carol").Ref.PlayerId }, seen);
            Assert.Equal(P("Carol").Ref.PlayerId, P("Alice").IdVoted);
            Assert.Equal("Carol", Ui.YourVote);
            Act("Bob");
            Assert.Equal(P("Bob").Ref.PlayerId, P("Alice").IdVoted);
            Assert.Equal("Bob", Ui.YourVote);
        }

        [Fact]
        public void SecondaryActionWithNoTargetSkipsOnce()
        {
            Start();
            Act("Bob");
            Act(null);
            // -2 is the skip id and -1 no vote, as the other tests use them.
            Assert.Equal(-2, P("Alice").IdVoted);
            Assert.Equal("Skip", Ui.YourVote);
            // The marker shows that a second skip while already skipping changes nothing in the
            // UI.
            Ui.YourVote = "unchanged";
            Act(null);
            Assert.Equal("unchanged", Ui.YourVote);
        }

        [Fact]
        public void VoteForOneselfIsDroppedWithALogLine()
        {
            Start();
            // The RPC is called directly with Bob's own reference; the vote stays at -1 and a log
            // line names him.
            P("Bob").Rpc_VoteForPlayer(P("Bob").Ref);
            Assert.Equal(-1, P("Bob").IdVoted);
            Assert.Contains("[ResetVote] Vote de Bob pour lui-même ignoré.", Logged);
        }

        [Fact]
        public void WithSelfVoteAllowedOneIsOfferedAndVotesForOneself()
        {
            // With the rule off, aiming at oneself offers the vote and the secondary action casts
            // it.
            Start("InterdireVotePourSoi = false");
            Act("Bob", secondary: false);
            Act("Alice");
            Assert.Equal("Vote for Alice", Ui.Interaction);
            Assert.Equal(P("Alice").Ref.PlayerId, P("Alice").IdVoted);
        }

        [Fact]
        public void CountsPoseAndSkipAreRebuiltOnEachChange()
        {
            Start();
            // Carol's vote is made by RPC, so Bob's count of 2 is hers plus Alice's.
            P("Carol").Rpc_VoteForPlayer(P("Bob").Ref);
            Act("Bob");
            Assert.Equal(2, Count("Bob"));
            Act("Carol");
            Assert.Equal(1, Count("Bob"));
            Assert.Equal(1, Count("Carol"));
            Assert.True(P("Alice").IsVoting);
            Vector3 toCarol = P("Carol").transform.position - P("Alice").transform.position;
            // Alice faces Carol after voting: forward is compared with the normalized direction to
            // her within 1e-3.
            Assert.True(Vector3.Distance(P("Alice").transform.forward, toCarol * (1f / toCarol.magnitude)) < 1e-3f);
            Assert.True(Ui.SkipVoteShown);
            Act(null);
            Assert.False(P("Alice").IsVoting);
            Assert.Equal(1, Ui.SkippedVotes);
            Assert.Equal(0, Count("Carol"));
            // Setting the id directly also rebuilds the counts and the voting pose.
            P("Carol").IdVoted = -1;
            Assert.False(P("Carol").IsVoting);
            Assert.Equal(0, Count("Bob"));
            P("Bob").IsDead = true;
            // A dead player's skip is not counted, so the skipped total stays at 1.
            P("Bob").Rpc_SkipVote();
            Assert.Equal(1, Ui.SkippedVotes);
        }

        [Fact]
        public void HostChecksTheEarlySkipOnlyWhileMoreThanFourSecondsRemain()
        {
            Start();
            // After 26.5 s of the 30 s vote, 3.5 s remain, at or below the four-second limit, so
            // all three skips leave the timer as it is.
            _game.Wait(26.5f);
            P("Bob").Rpc_SkipVote();
            P("Carol").Rpc_SkipVote();
            P("Alice").Rpc_SkipVote();
            Assert.Equal(3.5f, _game.Game.VoteTimer.RemainingTime(_game.Runner).Value, 3);
            // The vote is reopened with 30 s left; when everyone skips now, the timer drops to 3
            // s.
            _game.OpenVote(30f);
            P("Bob").Rpc_SkipVote();
            P("Carol").Rpc_SkipVote();
            P("Alice").Rpc_SkipVote();
            Assert.Equal(3f, _game.Game.VoteTimer.RemainingTime(_game.Runner).Value, 3);
        }

        [Fact]
        public void InactiveInConfigLeavesTheGameAsItIs()
        {
            Start("Active = false");
            // The primary action still votes for Bob through the game; with the mod inactive,
            // secondary presses change neither the vote nor the skip display.
            Act("Bob", secondary: false);
            Act("Carol");
            Act(null);
            Assert.Equal(P("Bob").Ref.PlayerId, P("Alice").IdVoted);
            Assert.False(Ui.SkipVoteShown);
            // Changing the vote directly does not rebuild the counts when inactive, so Bob still
            // counts 1.
            P("Alice").IdVoted = P("Carol").Ref.PlayerId;
            Assert.Equal(1, Count("Bob"));
        }

        [Fact]
        public void OptionsPanelListsTheModAndTogglesItsSettings()
        {
            Start();
            // F1 toggles the options panel, read on the next frame.
            StandIn.PressKey(KeyCode.F1);
            StandIn.RunFrame();
            Canvas panel = Object.FindObjectsOfType<Canvas>().Single(c => c.name == "LycansModConfig");
            string[] texts = panel.gameObject.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray();
            Assert.Contains("rules", texts);
            Assert.Contains(Plugin.Name, texts);
            Assert.Contains(texts, t => t.StartsWith("<b>Règle</b>"));
            Assert.Contains(texts, t => t.StartsWith("Interdire de voter pour soi"));
            Button[] buttons = panel.gameObject.GetComponentsInChildren<Button>();
            // Button 1 toggles the self-vote rule and button 0 the Active setting; each click is
            // written to the config file at once.
            buttons[1].onClick.Invoke();
            Assert.Contains("InterdireVotePourSoi = false", File.ReadAllText(ConfigFile));
            Assert.Equal("Off", buttons[1].GetComponentInChildren<TextMeshProUGUI>().text);
            buttons[0].onClick.Invoke();
            Assert.Contains("Active = false", File.ReadAllText(ConfigFile));
            StandIn.PressKey(KeyCode.F1);
            StandIn.RunFrame();
            Assert.False(panel.gameObject.activeSelf);
            // Closing the panel also releases the cursor, so no panel counts as open.
            Assert.False(CursorControl.AnyPanelOpen);
        }
    }
}
