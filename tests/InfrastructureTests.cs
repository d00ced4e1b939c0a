/*
 * Checks the shared infrastructure: capability registry and typed events, developer-mode gating
 * from a config file, throttled logging, translations and language choice, the network carrier,
 * raw networked words, action requests, achievements, game-phase control, the event lock and
 * cursor control. Several library statics cache state between calls, so the constructor and
 * `Dispose` reset them through reflection, along with locale, system language and the transition
 * counter. Many tests start a `GameSession`, whose spawn is what fills translation tables and the
 * carrier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using Fusion;
using LycansMods.Shared;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Xunit;

namespace Tests
{
    public class InfrastructureTests : Harness, IDisposable
    {
        private class DevPlugin : BaseUnityPlugin { }
        private class ModState : NetworkBehaviour { }

        public InfrastructureTests() { ResetStatics(); }
        /// <summary>
        /// Because the class lists `IDisposable` itself, this `new` method is what the interface
        /// maps to, so xUnit calls it. It resets the statics and then runs the base disposal.
        /// </summary>
        public new void Dispose() { ResetStatics(); base.Dispose(); }

        // Library statics the harness leaves alone.
        private static void ResetStatics()
        {
            // Clearing the cached flag makes the next `DevMode.Enabled` read the config file
            // again.
            SetStatic(typeof(DevMode), "_enabled", null);
            SetStatic(typeof(ModNetworkHub), "_nextLookup", 0f);
            ((IDictionary)typeof(Log).GetField("_lastThrottled", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            LocalizationSettings.SelectedLocale = new Locale("en");
            Application.systemLanguage = SystemLanguage.English;
            GameManager.TransitionsSent = 0;
        }

        private static void SetStatic(Type type, string field, object value)
        {
            // If a field is renamed, `GetField` returns null and this line throws, failing the
            // test early.
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        private static GameSession Session() { return GameSession.Start(new[] { "Ana", "Bob", "Cy" }, 0); }

        private static string UiText(string key)
        {
            // Returns null when the table has no entry for the key.
            return LocalizationSettings.StringDatabase.GetTable("UI Text").GetEntry(key)?.Value;
        }

        /// <summary>
        /// Counts the non-overlapping occurrences of `part` in `text`.
        /// </summary>
        private static int Count(string text, string part) { return text.Split(part).Length - 1; }

        [Fact]
        public void ModRegistryListsCapabilitiesAndDeliversEventsByExactType()
        {
            ModRegistry.Register("lycans.roles", "roles:swap", "roles:list");
            var got = new List<string>();
            Action<string> first = s => throw new InvalidOperationException("boom");
            Action<string> second = s => got.Add(s);
            ModRegistry.Subscribe(first);
            ModRegistry.Subscribe(second);
            // Events go only to subscribers of the exact published type, so the `object`
            // subscriber never receives the strings.
            ModRegistry.Subscribe<object>(o => got.Add("object"));

            ModRegistry.Publish("night");
            ModRegistry.Unsubscribe(second);
            // `second` was unsubscribed, so it records only "night". The throwing `first` is
            // logged on both publishes, giving two "boom"s.
            ModRegistry.Publish("day");

            Assert.True(ModRegistry.Has("roles:list"));
            Assert.False(ModRegistry.Has("vote:reset"));
            // The two capabilities come from the single `Register` call.
            Assert.Equal(2, ModRegistry.AllCapabilities().Count);
            Assert.Equal(new[] { "night" }, got);
            Assert.Equal(2, Count(Logged, "boom"));
        }

        private static bool DevModeFrom(string cfg)
        {
            Directory.CreateDirectory(Paths.ConfigPath);
            string path = Path.Combine(Paths.ConfigPath, "lycans.core.cfg");
            // A null `cfg` deletes the file, to test a missing config.
            if (cfg == null) File.Delete(path); else File.WriteAllText(path, cfg);
            SetStatic(typeof(DevMode), "_enabled", null);
            return DevMode.Enabled;
        }

        [Fact]
        public void DevModeGuardSkipsDevPluginsWhenOffAndLoadsThemWhenOn()
        {
            DevModeFrom("[General]\nModeDev = false\n");
            DevPlugin plugin = new GameObject("dev").AddComponent<DevPlugin>();
            // With dev mode off, a plugin in category "dev" is refused: disabled, hidden with
            // `HideAndDontSave`, and listed in `Skipped`.
            Assert.False(DevMode.Guard(plugin, "Secret", "dev"));
            Assert.False(plugin.enabled);
            Assert.Contains("Secret", DevMode.Skipped);
            Assert.Equal(HideFlags.HideAndDontSave, plugin.gameObject.hideFlags);
            // A "release" plugin loads even with dev mode off.
            Assert.True(DevMode.Guard(new GameObject("pub").AddComponent<DevPlugin>(), "Public", "release"));

            DevModeFrom("ModeDev = true\n");
            DevPlugin other = new GameObject("dev2").AddComponent<DevPlugin>();
            // With dev mode on, a "private" plugin stays enabled and is recorded as a loaded dev
            // mod.
            Assert.True(DevMode.Guard(other, "Hidden", "private"));
            Assert.True(other.enabled);
            Assert.True(DevMode.IsLoadedDevMod("Hidden"));
            Assert.DoesNotContain("Hidden", DevMode.Skipped);
        }

        [Fact]
        public void DevModeReadsTheLastPlainModeDevLineOnce()
        {
            // The key and value are matched case-insensitively, with or without spaces.
            Assert.True(DevModeFrom("ModeDev=TRUE"));
            // When the line repeats, the last one wins.
            Assert.False(DevModeFrom("ModeDev = true\nModeDev = false"));
            // A value that is not exactly a bool, such as "true=1", counts as off.
            Assert.False(DevModeFrom("ModeDev = true=1"));
            Assert.False(DevModeFrom(null));
            File.WriteAllText(Path.Combine(Paths.ConfigPath, "lycans.core.cfg"), "ModeDev = true");
            // The file now says true, but the value was cached by the previous read, so it stays
            // false.
            Assert.False(DevMode.Enabled);
        }

        [Fact]
        public void LogThrottledLogsOncePerIntervalAndKey()
        {
            foreach (float step in new[] { 0f, 3f, 2f })
            {
                // The steps put the calls at times 0, 3 and 5. Time 3 falls inside the 5-second
                // interval and is suppressed, while time 5 logs again.
                StandIn.AdvanceTime(step);
                Log.Throttled("a", 5f, "tick-a");
                Log.Throttled("b", 5f, "tick-b");
            }
            Assert.Equal(2, Count(Logged, "tick-a"));
            // Each key is throttled on its own, so "b" is not held back by "a".
            Assert.Equal(2, Count(Logged, "tick-b"));
        }

        [Fact]
        public void TranslationsFillTheUiTableOnAddLocaleChangeAndGameManagerSpawn()
        {
            Translations.Add("MOD_HELLO", "Bonjour", "Hello");
            // Spawning the game manager fills the UI table in the current locale, English.
            GameSession.Start(new[] { "Ana" }, 0);
            Assert.Equal("Hello", UiText("MOD_HELLO"));

            LocalizationSettings.SelectedLocale = new Locale("fr");
            // Changing the locale refills the table with the French text.
            Assert.Equal("Bonjour", UiText("MOD_HELLO"));

            Translations.Add("UI_VOTE_SKIP", "Passer", "Pass");
            // Adding a key while the game runs writes it into the table at once, here in French.
            Assert.Equal("Passer", UiText("UI_VOTE_SKIP"));
            Assert.Equal("Passer", Translations.Get("UI_VOTE_SKIP"));
        }

        [Fact]
        public void TranslationsLanguageFallsBackFromChoiceToGameLocaleToSystemLanguage()
        {
            Assert.Equal("en", Translations.Language);
            Application.systemLanguage = SystemLanguage.German;
            // With the locale still "en", a German system language yields "de".
            Assert.Equal("de", Translations.Language);
            Assert.Equal("Hallo", Translations.Text("Salut", "Hello", "Hallo"));
            // An empty German text falls back to English, and a null English text falls back to
            // French.
            Assert.Equal("Hello", Translations.Text("Salut", "Hello", ""));
            Assert.Equal("Salut", Translations.Text("Salut", null));
            LocalizationSettings.SelectedLocale = new Locale("fr-CA");
            // A regional locale keeps only its language part.
            Assert.Equal("fr", Translations.Language);
            Translations.SetLanguage("it");
            Assert.Equal("it", Translations.Language);
            Translations.SetLanguage("pt");
            // "pt" is not taken as a choice, so the language falls back to the French locale.
            Assert.Equal("fr", Translations.Language);
            // An unknown key is returned unchanged.
            Assert.Equal("NO_SUCH_KEY", Translations.Get("NO_SUCH_KEY"));
        }

        [Fact]
        public void TranslationsSetLanguageSavesThroughThePublishedSaver()
        {
            var saved = new List<string>();
            Translations.Add("MOD_HELLO", "Bonjour", "Hello", "Hallo");
            GameSession.Start(new[] { "Ana" }, 0);
            // The saved choice "de" is applied at once but not written back, so `saved` stays
            // empty.
            Translations.PublishLanguageSetting("de", saved.Add);
            Assert.Equal("Hallo", UiText("MOD_HELLO"));
            Assert.Empty(saved);

            Translations.SetLanguage("fr");
            Translations.SetLanguage("");
            // An empty choice is saved as "auto", and the language then follows the locale again,
            // giving "Hello".
            Assert.Equal(new[] { "fr", "auto" }, saved);
            Assert.Equal("Hello", UiText("MOD_HELLO"));
        }

        [Fact]
        public void ModNetworkHubSpawnsOneCarrierWithTheModComponents()
        {
            ModNetworkHub.Register<ModState>();
            // Registering the same type twice keeps one entry and one component.
            ModNetworkHub.Register<ModState>();
            Session();

            // With the shared carrier slot cleared, `Carrier` still finds the spawned carrier.
            // `_nextLookup` was reset to 0 in the constructor.
            AppDomain.CurrentDomain.SetData("lycans.mods.network.carrier", null);
            NetworkObject carrier = ModNetworkHub.Carrier;
            Assert.NotNull(carrier);
            Assert.Single(carrier.GetComponents<ModState>());
            Assert.NotNull(carrier.GetComponent<ModState>().Runner);
            Assert.Single(ModNetworkHub.RegisteredTypeNames);
        }

        [Fact]
        public void ModNetworkHubSpawnsNothingInAClosedSessionAndRegistersLateAtSpawn()
        {
            GameSession session = Session();
            ModNetworkHub.Register<ModState>();
            // A type registered after the session starts is picked up at the next spawn, but a
            // closed session spawns no carrier.
            session.Runner.SessionInfo.IsOpen = false;
            session.Game.Spawned();
            Assert.Null(ModNetworkHub.Carrier);

            session.Runner.SessionInfo.IsOpen = true;
            session.Game.Spawned();
            Assert.NotNull(ModNetworkHub.Carrier.GetComponent<ModState>());
            Assert.DoesNotContain("[Error", Logged);
        }

        [Fact]
        public unsafe void NetworkedWeavingReadsAndWritesWordsAndRefusesANullPointer()
        {
            int* words = stackalloc int[3];
            words[0] = 0;
            NetworkedWeaving.SetInt(words, 1, 42);
            // A bool is stored as a whole word, so true writes 1 to word 0.
            NetworkedWeaving.SetBool(words, 0, true);
            NetworkedWeaving.SetFloat(words, 2, 1.5f);

            Assert.Equal(1, words[0]);
            Assert.True(NetworkedWeaving.GetBool(words, 0));
            Assert.Equal(42, NetworkedWeaving.GetInt(words, 1));
            // A float is stored as its raw bit pattern, not converted to an int.
            Assert.Equal(BitConverter.SingleToInt32Bits(1.5f), words[2]);
            Assert.Equal(1.5f, NetworkedWeaving.GetFloat(words, 2));
            // A null word pointer throws `InvalidOperationException`.
            Assert.Throws<InvalidOperationException>(() => NetworkedWeaving.GetInt(null, 0));
        }

        [Fact]
        public void ActionRequestsReachTheSenderAndDispatchToTheHandlerWithItsActor()
        {
            GameSession session = Session();
            var sent = new List<object[]>();
            // The sender gets the broadcast flag, the name hash, the actor index, the value and
            // the position.
            ActionRequests.PublishSender((all, hash, actor, value, pos) => sent.Add(new object[] { all, hash, actor, value, pos }));
            PlayerController got = null;
            int gotValue = 0;
            ActionRequests.Register("roles.swap", (actor, value, pos) => { got = actor; gotValue = value; });

            Assert.True(ActionRequests.Request("roles.swap", session.Players[2], 7, Vector3.one));
            // A broadcast with no actor sends index -1 and a zero position.
            Assert.True(ActionRequests.Broadcast("roles.swap", null, 1));
            Assert.Equal(new object[] { false, ModProposals.Hash("roles.swap"), 2, 7, Vector3.one }, sent[0]);
            Assert.Equal(new object[] { true, ModProposals.Hash("roles.swap"), -1, 1, Vector3.zero }, sent[1]);

            // Dispatching by hash finds the handler and resolves actor index 2 back to the
            // session's player.
            ActionRequests.Dispatch((int)sent[0][1], 2, 7, Vector3.one);
            Assert.Same(session.Players[2], got);
            Assert.Equal(7, gotValue);
        }

        [Fact]
        public void ActionRequestsWarnWithoutSenderOrHandlerAndLogFailingHandlers()
        {
            // Without a sender, `Request` fails and logs a warning that names the action.
            Assert.False(ActionRequests.Request("roles.swap", null, 1));
            Assert.Contains("[Warning] [ActionRequests] « roles.swap »", Logged);

            Session();
            ActionRequests.Dispatch(ModProposals.Hash("nobody"), 0, 0, Vector3.zero);
            // An unknown hash is logged by its number, since the name cannot be recovered.
            Assert.Contains("(" + ModProposals.Hash("nobody") + ")", Logged);

            PlayerController got = null;
            ActionRequests.Register("a", (actor, v, p) => { got = actor; throw new Exception("handler-fault"); });
            ActionRequests.Dispatch(ModProposals.Hash("a"), 9, 0, Vector3.zero);
            // Index 9 matches no player, so the handler receives a null actor. Its exception is
            // caught and logged.
            Assert.Null(got);
            Assert.Contains("handler-fault", Logged);
        }

        [Fact]
        public void AchievementsQueueUntilPublishedAndReportToLocalOrBroadcast()
        {
            GameSession session = Session();
            var applied = new List<string>();
            var sent = new List<object[]>();
            ActionRequests.PublishSender((all, hash, actor, value, pos) => sent.Add(new object[] { all, hash, actor, value, pos }));
            Achievements.Increment("kills", 2);
            Achievements.Unlock("first-blood");
            Achievements.ReportTo(session.Players[1], "inc", "saves");
            // The calls queued before `Publish` are replayed in order: increment by 2, unlock
            // counted as 1, then the set addition made after publishing.
            Achievements.Publish((op, key, value, n) => applied.Add(op + " " + key + " " + n));
            Achievements.AddToSet("roles", "wolf");
            Assert.Equal(new[] { "inc kills 2", "unlock first-blood 1", "set roles 1" }, applied);

            // A report for the local player is applied directly.
            Achievements.ReportTo(session.Local, "max", "streak", 5);
            Achievements.ReportTo(session.Players[1], "inc", "saves", 3);
            Assert.Equal("max streak 5", applied[3]);
            // A remote report is broadcast as the report action. The op and key travel as the hash
            // of "inc|saves", and the amount 3 travels in the position's x.
            Assert.Equal(new object[] { true, ModProposals.Hash(Achievements.ReportAction), 1,
                ModProposals.Hash("inc|saves"), new Vector3(3, 0, 0) }, Assert.Single(sent));
        }

        [Fact]
        public void AchievementsQueueAtMostTwoThousandCalls()
        {
            // 2001 calls are made, but the queue keeps at most 2000.
            for (int i = 0; i < 2001; i++) Achievements.Increment("k" + i);
            int count = 0;
            Achievements.Publish((op, key, value, n) => count++);
            // The first `Publish` drains the queue, so the second one replays nothing and the
            // total stays 2000.
            Achievements.Publish((op, key, value, n) => count++);
            Assert.Equal(2000, count);
        }

        [Fact]
        public void GamePhasesEndTheVoteThroughItsTimerAndTransitionOnce()
        {
            GameSession session = Session();
            session.OpenVote(60f);
            Assert.True(GamePhases.CanEndVote);
            // Ending the vote works through the vote timer, so the state only becomes `Start`
            // after a short wait.
            GamePhases.EndVote();
            session.Wait(0.2f);
            Assert.Equal(GameState.EGameState.Start, GameManager.State.Current);

            Assert.True(GamePhases.CanStartNight);
            GamePhases.StartNight();
            // `StartNight` followed by `Transition` still sends only one transition.
            GamePhases.Transition();
            Assert.Equal(1, GameManager.TransitionsSent);
            Assert.True(GameManager.LightingManager.IsTransition);
        }

        [Fact]
        public void GamePhasesRefuseOutsidePlayOrWhenNotServer()
        {
            GameSession session = Session();
            GameManager.State.Current = GameState.EGameState.Meeting;
            Assert.False(GamePhases.CanEndVote);
            // Outside play, here during a meeting, ending the vote is refused and the timer is not
            // started.
            GamePhases.EndVote();
            Assert.False(session.Game.VoteTimer.IsRunning);
            GamePhases.Transition();

            GameManager.State.Current = GameState.EGameState.Start;
            GameManager.LightingManager.IsNight = true;
            Assert.False(GamePhases.CanStartNight);
            // At night, starting night is refused but starting dawn is allowed.
            Assert.True(GamePhases.CanStartDawn);
            GamePhases.StartNight();
            session.Game.IsFinished = true;
            // A finished game refuses the transition, and so does a client once `IsServer` is
            // false.
            GamePhases.Transition();
            session.Game.IsFinished = false;
            session.Runner.IsServer = false;
            GamePhases.Transition();
            session.OpenVote(10f);
            Assert.False(GamePhases.CanEndVote);
            // None of the refused calls sent a transition.
            Assert.Equal(0, GameManager.TransitionsSent);
        }

        private static void Enter(GameState.EGameState state, GameState.EGameState from)
        {
            // Runs only the after-steps registered for entering `state` from `from`, as a real
            // state change would.
            HookPipeline.RunAfter(GameStateRules.Method(state), GameStateRules.NewData(state, from, true, true));
        }

        [Fact]
        public void EventLockSeesOtherActiveEventsAndHoldsTheCycleUntilTheVote()
        {
            bool huntOn = true;
            EventLock.Publish(EventLock.WildHunt, () => huntOn);
            EventLock.Publish("storm", () => false);
            // `OtherActive` returns the display name of another active event and never reports the
            // event that asks.
            Assert.Equal("the Wild Hunt", EventLock.OtherActive("storm"));
            Assert.Null(EventLock.OtherActive(EventLock.WildHunt));
            huntOn = false;
            Assert.Null(EventLock.OtherActive("storm"));

            EventLock.MarkStarted("storm");
            // An event started this cycle is reported to other events, but not to itself.
            Assert.Equal("storm", EventLock.UsedThisCycle(EventLock.WildHunt));
            Assert.Null(EventLock.UsedThisCycle("storm"));
            // Entering the vote frees the cycle.
            Enter(GameState.EGameState.Vote, GameState.EGameState.Start);
            Assert.Null(EventLock.UsedThisCycle(EventLock.WildHunt));
        }

        [Fact]
        public void EventLockFreesTheCycleOnStartOnlyFromLoadingAndIgnoresFaultyPredicates()
        {
            EventLock.Publish("bad", () => throw new Exception());
            // A predicate that throws is treated as inactive.
            Assert.Null(EventLock.OtherActive("storm"));
            EventLock.MarkStarted("storm");
            // Entering `Start` from the vote keeps the lock, while entering it from `Loading`
            // frees it, and so does entering `Loading`.
            Enter(GameState.EGameState.Start, GameState.EGameState.Vote);
            Assert.Equal("storm", EventLock.UsedThisCycle("x"));
            Enter(GameState.EGameState.Start, GameState.EGameState.Loading);
            Assert.Null(EventLock.UsedThisCycle("x"));
            EventLock.MarkStarted("storm");
            Enter(GameState.EGameState.Loading, GameState.EGameState.Start);
            Assert.Null(EventLock.UsedThisCycle("x"));
        }

        [Fact]
        public void CursorControlFreesTheCursorForNestedPanelsAndRestoresItAtTheLastRelease()
        {
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
            // The requests are counted, so nested panels each take one.
            CursorControl.Request();
            CursorControl.Request();
            Assert.True(Cursor.visible);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);

            // One release leaves a panel open, so the cursor stays free.
            CursorControl.Release();
            Assert.True(CursorControl.AnyPanelOpen);
            Assert.True(Cursor.visible);
            CursorControl.Release();
            Assert.False(CursorControl.AnyPanelOpen);
            Assert.False(Cursor.visible);
            // The last release restores the hidden, locked cursor saved at the first request.
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            // A release with no open panel does not push the count below zero, so the next request
            // opens a panel again.
            CursorControl.Release();
            CursorControl.Request();
            Assert.True(CursorControl.AnyPanelOpen);
            Assert.True(Cursor.visible);
        }
    }
}
