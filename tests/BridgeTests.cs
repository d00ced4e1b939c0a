/*
 * Checks the bridges that let separately loaded mods share behaviour through string-keyed slots in
 * the current AppDomain. Each test first pins what a hook returns before anything is published (a
 * neutral default, a dropped call or a logged warning), then publishes delegates or tables and
 * checks that calls reach them. The tests also read or overwrite the raw slots with `Key` and
 * `SetData`, acting as another copy of the library. Because the slots are process-wide, every
 * assertion about an unpublished default relies on the slots being empty when the test begins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LycansMods.Shared;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BridgeTests : Harness
    {
        private class Axe : Item { }

        /// <summary>
        /// Builds a bare `PlayerController` on a new GameObject with only `Index` set, which is all
        /// the published lambdas below read.
        /// </summary>
        private static PlayerController P(int index)
        {
            var p = new GameObject("p").AddComponent<PlayerController>();
            p.Index = index;
            return p;
        }

        /// <summary>
        /// Reads a slot straight from the AppDomain, where a copy of the library loaded from
        /// another assembly would look for the same object.
        /// </summary>
        private static object Key(string key) { return AppDomain.CurrentDomain.GetData(key); }

        [Fact]
        public void AdminCommandsReachOtherMods()
        {
            Assert.Empty(AdminCommands.All());
            int ran = 0;
            // The command is stored as an `object[]` of category, name, action and availability
            // predicate, so a mod without this library's types can still run it by index.
            AdminCommands.Register("Game", "Skip", () => ran++, () => true);
            var c = Assert.Single((List<object[]>)Key("lycans.mods.admin.commands"));
            ((Action)c[2])();
            // Running `c[2]` once bumps `ran` to 1, and `c[3]` still returns the predicate's true.
            Assert.Equal(new object[] { "Game", "Skip", 1, true }, new[] { c[0], c[1], ran, ((Func<bool>)c[3])() });
        }

        [Fact]
        public void AfterlifeCurrencyPagesAndSectionsReachOtherMods()
        {
            var p = P(2);
            // Before publishing, spending fails, points read 0 and no player is selected. The
            // `Award(p, 1)` that follows is dropped, which is why `awarded` later holds only one
            // entry.
            Assert.False(AfterlifeHooks.TrySpend(p, 1) || AfterlifeHooks.Points(p) != 0 || AfterlifeHooks.Selected != null);
            AfterlifeHooks.Award(p, 1);
            var awarded = new List<int>();
            // Points are `Index * 10`, so P(2) has 20, and spending succeeds only for a cost of 20
            // or less.
            AfterlifeHooks.Publish(x => x.Index * 10, (x, cost) => cost <= 20, (x, n) => awarded.Add(x.Index + n), () => p);
            // `Points(null)` gives 0 without calling the delegate, which would otherwise
            // dereference `x.Index`.
            Assert.Equal(new[] { 20, 0 }, new[] { AfterlifeHooks.Points(p), AfterlifeHooks.Points(null) });
            Assert.True(AfterlifeHooks.TrySpend(p, 20));
            Assert.False(AfterlifeHooks.TrySpend(p, 21));
            AfterlifeHooks.Award(p, 5);
            // The award delegate adds the index to the amount: 2 + 5 = 7.
            Assert.Equal(new[] { 7 }, awarded);
            Assert.Same(p, AfterlifeHooks.Selected);

            AfterlifeHooks.AddPage("shop", "Boutique", "Shop", t => { });
            AfterlifeHooks.AddSection("top", "Haut", "Top", t => { }, order: 7);
            // Pages and sections are `Hashtable` entries in an `ArrayList`, so other copies can
            // read them without sharing types. A section keeps its `order` argument.
            Assert.Equal("shop", ((Hashtable)Assert.Single((ArrayList)Key("lycans.afterlife.pages")))["id"]);
            Assert.Equal(7, ((Hashtable)Assert.Single((ArrayList)Key("lycans.afterlife.sections")))["order"]);
        }

        [Fact]
        public void AppearanceSkinsColorsAndPreviewReachThePublisher()
        {
            // With nothing published, every appearance flag is false and `CurrentSkin` is null.
            Assert.False(AppearanceHooks.SkinsAvailable || AppearanceHooks.ColorsAvailable || AppearanceHooks.PreviewWolf);
            Assert.Null(AppearanceHooks.CurrentSkin(true));
            var got = new List<string>();
            // The chooser receives the bool and the key, so `ChooseSkin(false, "fox")` records
            // `"Falsefox"` from `bool.ToString()`.
            AppearanceHooks.PublishSkins(w => w ? "wolf" : "man", (w, k) => got.Add(w + k));
            AppearanceHooks.PublishColorRequest(c => got.Add("color" + c));
            Assert.True(AppearanceHooks.SkinsAvailable && AppearanceHooks.ColorsAvailable);
            Assert.Equal("wolf", AppearanceHooks.CurrentSkin(true));
            AppearanceHooks.ChooseSkin(false, "fox");
            AppearanceHooks.RequestColor(3);
            Assert.Equal(new[] { "Falsefox", "color3" }, got);
            AppearanceHooks.PreviewWolf = true;
            // The wolf preview flag lives in the first cell of a shared `bool[]`, so every reader
            // sees the same mutable value.
            Assert.True(((bool[])Key("lycans.appearance.preview.wolf"))[0]);
        }

        [Fact]
        public void CandleLightComesFromThePublisher()
        {
            var at = new Vector3(1, 2, 3);
            // Without a publisher, no point is lit and `Nearest` is null rather than a default
            // vector.
            Assert.False(CandleHooks.InLight(at));
            Assert.Null(CandleHooks.Nearest(at));
            CandleHooks.Publish(v => v.x == 1, v => v + new Vector3(0, 1, 0));
            Assert.True(CandleHooks.InLight(at));
            Assert.False(CandleHooks.InLight(Vector3.zero));
            // The published `Nearest` shifts the point up by one: (1,2,3) becomes (1,3,3).
            Assert.Equal(new Vector3(1, 3, 3), CandleHooks.Nearest(at));
        }

        [Fact]
        public void ChestApiComesFromThePublishedTable()
        {
            Assert.Equal(Vector3.zero, ChestHooks.Position(1));
            // Without a table, every chest query gives a zero, null or false default.
            Assert.False(ChestHooks.Count != 0 || ChestHooks.Root(1) != null || ChestHooks.IsOpen(1) || ChestHooks.PutRareLoot(1, 2));
            Transform root = new GameObject("chest").transform, lid = new GameObject("lid").transform;
            // The chest API is a `Hashtable` of delegates keyed by name, and each accessor looks
            // up its own key.
            ChestHooks.Publish(new Hashtable {
                { "count", (Func<int>)(() => 3) }, { "position", (Func<int, Vector3>)(i => new Vector3(i, 0, 0)) },
                { "root", (Func<int, Transform>)(i => root) }, { "lid", (Func<int, Transform>)(i => lid) },
                { "isOpen", (Func<int, bool>)(i => i == 1) }, { "putRare", (Func<int, int, bool>)((c, s) => s == 2) } });
            Assert.Equal(3, ChestHooks.Count);
            Assert.Equal(new Vector3(1, 0, 0), ChestHooks.Position(1));
            Assert.Equal(new[] { root, lid }, new[] { ChestHooks.Root(1), ChestHooks.Lid(1) });
            Assert.True(ChestHooks.IsOpen(1) && ChestHooks.PutRareLoot(1, 2));
            // Chest 0 is closed because only index 1 is open, and slot 3 fails because `putRare`
            // accepts only slot 2.
            Assert.False(ChestHooks.IsOpen(0) || ChestHooks.PutRareLoot(1, 3));
        }

        [Fact]
        public void ChestSubscribersSurviveAFaultAndTheFirstBlockingStepStopsTheOpening()
        {
            var seen = new List<string>();
            // With no subscribers, `RaiseBeforeOpen` returns false, so nothing blocks the opening.
            Assert.False(ChestHooks.RaiseBeforeOpen(null, 1));
            // The throwing refill subscriber must not stop the one after it, and the fault is
            // logged with "remplissage en erreur".
            ChestHooks.OnRefill(n => throw new InvalidOperationException());
            ChestHooks.OnRefill(n => seen.Add("refill" + n));
            ChestHooks.BeforeOpen((p, c) => throw new InvalidOperationException());
            // For chest 2 this step returns true, which stops the chain, so the third step never
            // sees chest 2 and no "open2" is recorded.
            ChestHooks.BeforeOpen((p, c) => c == 2);
            ChestHooks.BeforeOpen((p, c) => { seen.Add("open" + c); return false; });
            ChestHooks.RaiseRefill(true);
            Assert.True(ChestHooks.RaiseBeforeOpen(null, 2));
            // For chest 1 the throwing step is logged, the second step passes, and the third
            // records "open1" but returns false, so nothing blocks.
            Assert.False(ChestHooks.RaiseBeforeOpen(null, 1));
            Assert.Equal(new[] { "refillTrue", "open1" }, seen);
            Assert.Contains("remplissage en erreur", Logged);
            Assert.Contains("ouverture en erreur", Logged);
        }

        [Fact]
        public void CustomAnimationsPlayThroughThePublisherAndRejectMissingClips()
        {
            var p = P(1);
            // Before publishing, nobody is playing, and the `Play` call just below reaches no one.
            Assert.False(CustomAnimations.IsPlaying(p));
            CustomAnimations.Play(p, "wave");
            var got = new List<string>();
            CustomAnimations.PublishImplementation((x, id) => got.Add(x.Index + id), x => got.Add("stop" + x.Index), x => x.Index == 1);
            CustomAnimations.Play(p, "wave");
            // A null player is not forwarded, so `got` holds only the call for player 1.
            CustomAnimations.Play(null, "wave");
            CustomAnimations.Stop(p);
            Assert.Equal(new[] { "1wave", "stop1" }, got);
            Assert.True(CustomAnimations.IsPlaying(p));
            Assert.False(CustomAnimations.IsPlaying(null));

            var clip = new AnimationClip();
            // A clip list with a null entry rejects the whole definition. Only "wave" is kept, and
            // "bad" is logged as ignored.
            CustomAnimations.Define("wave", new[] { clip }, 0);
            CustomAnimations.Define("bad", new[] { clip, null });
            Assert.Equal(new[] { "wave" }, CustomAnimations.Ids);
            Assert.Contains("« bad » ignorée", Logged);
        }

        [Fact]
        public void CustomEffectsApplyThroughThePublisher()
        {
            var p = P(4);
            // Applied before publishing, the effect is dropped.
            CustomEffects.Apply("fire", p, 2f);
            string got = null;
            CustomEffects.PublishApply((k, x, d) => got = k + x.Index + "/" + d);
            // A null target is not forwarded, so `got` stays null.
            CustomEffects.Apply("fire", null, 1f);
            Assert.Null(got);
            CustomEffects.Apply("fire", p, 2f);
            // The forwarded string is key, index, then duration: "fire" + 4 + "/" + 2.
            Assert.Equal("fire4/2", got);
            CustomEffects.Define("fire", typeof(Effect), () => true, () => 3f);
            // A definition is an `object[]`, and its third cell holds the duration delegate, here
            // returning 3.
            Assert.Equal(3f, ((Func<float>)CustomEffects.Definitions()["fire"][2])());
        }

        [Fact]
        public void CustomItemsSpawnNameAndKeyOfTheirType()
        {
            // Spawning with no publisher gives null.
            Assert.Null(CustomItems.Spawn("axe", Vector3.zero, Quaternion.identity));
            var axe = new GameObject("axe").AddComponent<Axe>();
            Assert.Null(CustomItems.KeyOf(axe));
            CustomItems.Define("axe", typeof(Axe), null, 1f, () => true);
            CustomItems.PublishSpawn((k, at, r) => k == "axe" && at.x == 2 ? axe : null);
            // `KeyOf` finds the key from the spawned item's type, `Axe`, which `Define` tied to
            // "axe".
            Assert.Equal("axe", CustomItems.KeyOf(CustomItems.Spawn("axe", new Vector3(2, 0, 0), Quaternion.identity)));
            // A plain `Item` does not match the `Axe` definition, so the lookup is by exact type,
            // not by base class.
            Assert.Null(CustomItems.KeyOf(new GameObject("i").AddComponent<Item>()));

            var icon = Sprite.Create(null, default(Rect), default(Vector2));
            // Before `DefineInfo`, the display name falls back to the key itself.
            Assert.Equal("axe", CustomItems.NameOf("axe"));
            CustomItems.DefineInfo("axe", () => icon, "Hache", "Axe");
            Translations.SetLanguage("en");
            // With English chosen, `NameOf` returns the second label, "Axe". The icon comes from
            // the factory, and an unknown key has none.
            Assert.Equal("Axe", CustomItems.NameOf("axe"));
            Assert.Same(icon, CustomItems.IconOf("axe"));
            Assert.Null(CustomItems.IconOf("bow"));
        }

        [Fact]
        public void DeadVoiceAndHudComeFromThePublisher()
        {
            Assert.False(DeadHooks.HasVoice || DeadHooks.HearLiving || DeadHooks.AfterlifeOwnsHud);
            Assert.Equal("", DeadHooks.VoiceKey);
            // Toggling before publishing has no effect: `hear` is still false when the delegates
            // arrive.
            DeadHooks.ToggleVoice();
            bool hear = false;
            DeadHooks.PublishVoice(() => hear, () => hear = !hear, () => "V");
            DeadHooks.PublishHud(() => true);
            // This toggle reaches the published delegate and flips `hear` to true, which
            // `HearLiving` then reports.
            DeadHooks.ToggleVoice();
            Assert.True(DeadHooks.HasVoice && DeadHooks.HearLiving && DeadHooks.AfterlifeOwnsHud);
            Assert.Equal("V", DeadHooks.VoiceKey);
        }

        [Fact]
        public void DiseaseInfectsCuresAndStagesThroughThePublisher()
        {
            var p = P(3);
            // Infecting before publishing is dropped, so the stage stays 0.
            Disease.Infect(p);
            Assert.False(Disease.IsEnabled);
            Assert.Equal(0, Disease.Stage(p));
            var stages = new Dictionary<int, int>();
            Disease.PublishImplementation(() => true, x => stages[x.Index] = 2, x => stages.Remove(x.Index),
                x => stages.TryGetValue(x.Index, out int s) ? s : 0);
            // The published infect sets stage 2 for index 3, and cure removes the entry so the
            // stage reads 0 again.
            Disease.Infect(p);
            Assert.True(Disease.IsEnabled);
            Assert.Equal(2, Disease.Stage(p));
            Disease.Cure(p);
            Assert.Equal(0, Disease.Stage(p));
        }

        [Fact]
        public void TriggerableEventsReachOtherMods()
        {
            Assert.Empty(EventHooks.All());
            EventHooks.Register("eclipse", "Éclipse", "Eclipse", () => true, () => false);
            // A triggerable event is a `Hashtable` with id, labels and two predicates, stored in a
            // shared `ArrayList`.
            var e = (Hashtable)Assert.Single((ArrayList)Key("lycans.events.triggerable"));
            Assert.Equal(new object[] { "eclipse", true, false }, new[] { e["id"], ((Func<bool>)e["allowed"])(), ((Func<bool>)e["trigger"])() });
        }

        [Fact]
        public void ExtendedRolesWolfTeamAndSecondaryRoles()
        {
            PlayerController p = P(1), wolf = P(0);
            wolf.Role = PlayerController.PlayerRole.Wolf;
            // A vanilla wolf counts as wolf team even with no extended role publisher.
            Assert.True(ExtendedRoles.IsWolfTeam(wolf));
            Assert.Equal(ExtendedRole.Villager, ExtendedRoles.GetSecondary(p));
            // The publisher gives every index `Alpha`, and the last argument is the slot count.
            ExtendedRoles.PublishImplementation(i => ExtendedRole.Alpha, (i, r) => { }, 1);
            // Having `Alpha` is not enough until the display registration marks it as wolf team
            // through its final `true`.
            Assert.False(ExtendedRoles.IsWolfTeam(p));
            ExtendedRoles.RegisterDisplay(ExtendedRole.Alpha, "ROLE_ALPHA", Color.white, true);
            Assert.True(ExtendedRoles.IsWolfTeam(p));

            var secondary = new Dictionary<int, int>();
            // Secondary roles cross as ints, so the dictionary stores `Rat` as its number and
            // `GetSecondary` casts it back.
            ExtendedRoles.PublishSecondary(i => secondary.TryGetValue(i, out int r) ? r : 0, (i, r) => secondary[i] = r);
            ExtendedRoles.SetSecondary(1, ExtendedRole.Rat);
            Assert.Equal(ExtendedRole.Rat, ExtendedRoles.GetSecondary(p));
            // `Has` checks both the primary role (`Alpha`, from the first publisher) and the
            // secondary (`Rat`).
            Assert.True(ExtendedRoles.Has(p, ExtendedRole.Rat) && ExtendedRoles.Has(p, ExtendedRole.Alpha));
            Assert.False(ExtendedRoles.Has(p, ExtendedRole.Chef));
        }

        [Fact]
        public void ExtendedRolesGoThroughThePublisherAsIntsAnyCopyCanCall()
        {
            Assert.False(ExtendedRoles.IsAvailable);
            Assert.Equal(ExtendedRole.None, ExtendedRoles.Get(P(6)));
            Assert.Equal(0, ExtendedRoles.SlotCount);
            // Setting a role without a publisher only logs that the roles mod is not loaded.
            ExtendedRoles.Set(1, ExtendedRole.Hunter);
            Assert.Contains("mod_roles non chargé", Logged);
            var set = new List<ExtendedRole>();
            // The getter maps index i to role value i + 10, so P(4) gets 14, which the assert
            // names `Judge`.
            ExtendedRoles.PublishImplementation(i => (ExtendedRole)(i + 10), (i, r) => set.Add(r), 2);
            ExtendedRoles.Set(1, ExtendedRole.Hunter);
            // The slot count is also mirrored as a plain int under its own key.
            Assert.Equal(new object[] { ExtendedRole.Judge, 2, 2 }, new object[] { ExtendedRoles.Get(P(4)), ExtendedRoles.SlotCount, Key("lycans.mods.roles.slotcount") });
            // Another copy of the library calls and publishes int delegates.
            Assert.Equal(16, ((Func<int, int>)Key("lycans.mods.roles.get"))(6));
            ((Action<int, int>)Key("lycans.mods.roles.set"))(1, 17);
            // `set` holds the enum `Hunter` from `ExtendedRoles.Set` and value 17 from the raw int
            // delegate, which the assert names `Carpenter`.
            Assert.Equal(new[] { ExtendedRole.Hunter, ExtendedRole.Carpenter }, set);

            // Replacing the raw slot changes `Get` at once: index 1 gives 20, which the assert
            // names `Beast`. So the delegate is read from the slot on each call, not cached.
            AppDomain.CurrentDomain.SetData("lycans.mods.roles.get", new Func<int, int>(i => 19 + i));
            Assert.Equal(ExtendedRole.Beast, ExtendedRoles.Get(P(1)));
        }

        [Fact]
        public void GhostRevenantsAndDriversComeFromThePublisher()
        {
            // With nothing published, nobody is a revenant or driving.
            Assert.False(GhostHooks.IsRevenant(1) || GhostHooks.IsDriving(2));
            GhostHooks.PublishRevenants(i => i == 1);
            GhostHooks.PublishDriver(i => i == 2);
            Assert.True(GhostHooks.IsRevenant(1) && GhostHooks.IsDriving(2));
            Assert.False(GhostHooks.IsRevenant(2) || GhostHooks.IsDriving(1));
        }

        [Fact]
        public void GrimoireEditModeIsOneSharedFlag()
        {
            Assert.False(GrimoireEditMode.Enabled);
            GrimoireEditMode.Enabled = true;
            Assert.True(GrimoireEditMode.Enabled);
            // The flag is stored as a boxed bool in the AppDomain, so every copy shares one value.
            Assert.Equal(true, Key("lycans.grimoire.in-game-editing"));
        }

        [Fact]
        public void HiddenPlayersComeFromThePublisher()
        {
            var p = P(1);
            Assert.False(HideHooks.IsHidden(p));
            HideHooks.Publish(x => x.Index == 1);
            Assert.True(HideHooks.IsHidden(p));
            // Index 0 fails the predicate, and a null player is reported as not hidden.
            Assert.False(HideHooks.IsHidden(P(0)) || HideHooks.IsHidden(null));
        }

        [Fact]
        public void ChestRefillGoesToThePublisher()
        {
            // With no chest publisher, nothing is refilled, so the count is 0.
            Assert.Equal(0, LootHooks.RefillChestsNear(Vector3.zero, 5f, 50));
            LootHooks.PublishChests((c, r, chance) => (int)(c.x + r + chance));
            // The published delegate gets the centre, radius and chance: (int)(1 + 5 + 50) = 56.
            Assert.Equal(56, LootHooks.RefillChestsNear(new Vector3(1, 0, 0), 5f, 50));
        }

        [Fact]
        public void MoonPhaseAndDarknessComeFromThePublisher()
        {
            // An unknown phase is -1 and darkness defaults to 0.
            Assert.Equal(-1, MoonHooks.Phase);
            Assert.Equal(0f, MoonHooks.Darkness);
            MoonHooks.Publish(() => 4, () => 0.25f);
            Assert.Equal(4, MoonHooks.Phase);
            Assert.Equal(0.25f, MoonHooks.Darkness);
            // Phase 0 gives no illumination, phase 4 gives full, and the unknown phase -1 is also
            // treated as full, all to 4 decimals.
            Assert.Equal(0f, MoonHooks.Illumination(0), 4);
            Assert.Equal(1f, MoonHooks.Illumination(4), 4);
            Assert.Equal(1f, MoonHooks.Illumination(-1), 4);
        }

        [Fact]
        public void PlayerColorsFallBackFromShownToPublishedToIndex()
        {
            var p = P(5);
            Assert.False(PlayerColors.IsAvailable);
            // With nothing published, both the colour and the shown colour fall back to the player
            // index, 5, and the count is 0.
            Assert.Equal(new[] { 5, 5, 0 }, new[] { PlayerColors.Get(p), PlayerColors.GetShown(p), PlayerColors.Count });
            // This `Set` before publishing is dropped, so the dictionary is still empty
            // afterwards.
            PlayerColors.Set(p, 1);
            var colors = new Dictionary<int, int>();
            PlayerColors.PublishImplementation(i => colors.TryGetValue(i, out int c) ? c : 0, (i, c) => colors[i] = c, () => 12);
            PlayerColors.Set(p, 7);
            // The shown colour equals the stored one while no disguise is published. `Get(null)`
            // returns 0.
            Assert.Equal(new[] { 7, 7, 12, 0 }, new[] { PlayerColors.Get(p), PlayerColors.GetShown(p), PlayerColors.Count, PlayerColors.Get(null) });
            PlayerColors.PublishDisguise(i => colors[i] + 100, (i, c) => colors[i] = c);
            PlayerColors.SetDisguise(p, 3);
            // `SetDisguise` writes 3 through the disguise setter, and the shown colour comes from
            // the disguise getter: 3 + 100 = 103.
            Assert.Equal(103, PlayerColors.GetShown(p));
        }

        [Fact]
        public void PlayerLookupFindsThePlayerByIndex()
        {
            // Before any game session, the lookup is not ready and finds no one.
            Assert.False(PlayerLookup.Ready);
            Assert.Null(PlayerLookup.ByIndex(0));
            var session = GameSession.Start(new[] { "A", "B" }, 0);
            // Players are indexed in start order, so index 1 is "B" and index 2 does not exist.
            Assert.Same(session.Player("B"), PlayerLookup.ByIndex(1));
            Assert.Null(PlayerLookup.ByIndex(2));
        }

        [Fact]
        public void PlayerSkinsChoiceColorsAndAnimatorReachOtherMods()
        {
            Assert.Null(PlayerSkins.GetChosen(1, true));
            // Without a chooser, `SetChosen` reports false, and no skin has colours.
            Assert.False(PlayerSkins.SetChosen(1, true, "fox") || PlayerSkins.HasColors("fox"));
            var chosen = new Dictionary<string, string>();
            // Choices are keyed by index and wolf flag together, such as "1True".
            PlayerSkins.PublishChosen((i, w) => chosen[i + "" + w], (i, w, k) => chosen[i + "" + w] = k);
            Assert.True(PlayerSkins.SetChosen(1, true, "fox"));
            Assert.Equal("fox", PlayerSkins.GetChosen(1, true));

            var anim = new GameObject("a").AddComponent<Animator>();
            // The last argument looks up an animator by player index. Registering it also adds an
            // entry named "skin." plus the key to `CustomAnimations.Animators()`.
            PlayerSkins.Register("fox", "Renard", true, null, null, null, i => i == 2 ? anim : null);
            PlayerSkins.RegisterColors("fox", () => true);
            PlayerSkins.RegisterColors("bad", () => throw new InvalidOperationException());
            Assert.True(PlayerSkins.HasColors("fox"));
            // A colours predicate that throws counts as no colours, and a null key has none
            // either.
            Assert.False(PlayerSkins.HasColors("bad") || PlayerSkins.HasColors(null));
            var extra = CustomAnimations.Animators()["skin.fox"];
            Assert.Same(anim, extra(P(2)));
            Assert.Null(extra(null));
        }

        [Fact]
        public void ProposalsReachTheCouncilHashedAndComeBackAsSlots()
        {
            // Without the council publisher, proposals are unavailable, the list is empty, and
            // `Submit` only logs.
            Assert.False(ModProposals.IsAvailable);
            Assert.Empty(ModProposals.List());
            ModProposals.Submit("Mod", "Field", 1f, 2f);
            Assert.Contains("mod_council non chargé", Logged);
            var got = new List<string>();
            var slot = new ProposalSlot(0, ProposalStatus.Voting, "Mod", "Field", 1f, 2f, 7, 3, 1);
            ModProposals.PublishImplementation(
                (m, f, o, n) => got.Add((m == ModProposals.Hash("Mod")) + "" + (f == ModProposals.Hash("Field")) + o + n),
                (i, v) => got.Add("v" + i + v), (i, a) => got.Add("d" + i + a), i => got.Add("c" + i), () => new[] { slot });
            ModProposals.Submit("Mod", "Field", 1f, 2f);
            ModProposals.Vote(0, true);
            ModProposals.HostDecide(1, false);
            ModProposals.HostCloseVote(2);
            // Vote, decide and close each pass their arguments straight through: index and bool,
            // index and bool, then index.
            Assert.Equal(new[] { "TrueTrue12", "v0True", "d1False", "c2" }, got);
            Assert.Equal(slot, Assert.Single(ModProposals.List()));
            // FNV-1a 32 bits of "a": the council mod hashes its labels the same way.
            Assert.Equal(unchecked((int)0xE40C292C), ModProposals.Hash("a"));
        }

        [Fact]
        public void ProposalRowsCrossCopiesOfTheLibraryBothWays()
        {
            // Only the list delegate is published, which is enough for the list slot.
            ModProposals.PublishImplementation(null, null, null, null,
                () => new[] { new ProposalSlot(1, ProposalStatus.Rejected, "M", "F", 1f, 4f, 7, 5, 2) });
            var row = Assert.Single(((Func<object[][]>)Key("lycans.mods.proposals.list"))());
            // A slot crosses as an `object[]` row with its status as an int. The assert pins
            // `Rejected` to 4.
            Assert.Equal(new object[] { 1, 4, "M", "F", 1f, 4f, 7, 5, 2 }, row);

            AppDomain.CurrentDomain.SetData("lycans.mods.proposals.list",
                new Func<object[][]>(() => new[] { new object[] { 2, 3, "N", "G", 0f, 9f, 6, 4, 1 } }));
            // Rows written by another copy are turned back into slots, with status 3 read as
            // `Accepted`.
            Assert.Equal(new ProposalSlot(2, ProposalStatus.Accepted, "N", "G", 0f, 9f, 6, 4, 1), Assert.Single(ModProposals.List()));
        }

        [Fact]
        public void ReplayRecordsThroughThePublisher()
        {
            // Recording before publishing is dropped, so the log starts with "kill1".
            Replay.Record("kill");
            var log = new List<string>();
            Replay.PublishImplementation((a, d) => log.Add(a + (d == null ? "" : d["by"])));
            Replay.Record("kill", new Dictionary<string, object> { { "by", 1 } });
            // Without data, the delegate gets null, so only the action name is logged.
            Replay.Record("vote");
            Assert.Equal(new[] { "kill1", "vote" }, log);
        }

        [Fact]
        public void RoleDebugResetRunsTheRegisteredReset()
        {
            var p = P(1);
            // With no reset registered for the role, `Reset` returns false.
            Assert.False(RoleDebugRegistry.Reset(ExtendedRole.Hunter, p));
            PlayerController reset = null;
            RoleDebugRegistry.Register(ExtendedRole.Hunter, x => reset = x);
            Assert.True(RoleDebugRegistry.Reset(ExtendedRole.Hunter, p));
            Assert.Same(p, reset);
            // A reset registered for `Hunter` does not answer for `Knight`.
            Assert.False(RoleDebugRegistry.Reset(ExtendedRole.Knight, p));
        }

        [Fact]
        public void RoleHooksComeFromThePublishers()
        {
            var p = P(1);
            Assert.False(RoleHooks.IsSilentSaboteur(p));
            // The defaults with nothing published: saboteur damage 30, speed and HP factors 1, and
            // no damaged portal (-1).
            Assert.Equal(new[] { 30f, 1f, 1f, -1f }, new[] { RoleHooks.SaboteurDamage, RoleHooks.BuildSpeed(p),
                RoleHooks.BarricadeHpFactor(p), RoleHooks.DamagedPortalNear(p) });
            Assert.Equal(Vector3.zero, RoleHooks.PortalPosition(3));
            // Repairing before publishing reaches nobody, so `repaired` ends as 3 from the later
            // call.
            RoleHooks.RepairPortal(3);
            int repaired = -1;
            RoleHooks.PublishSaboteur(x => x.Index == 1, () => 45);
            RoleHooks.PublishCarpenter(x => 2f, x => 1.5f);
            RoleHooks.PublishPortals(x => x.Index + 2, i => new Vector3(i, 0, 0), i => repaired = i);
            RoleHooks.RepairPortal(3);
            Assert.True(RoleHooks.IsSilentSaboteur(p) && !RoleHooks.IsSilentSaboteur(null));
            // The int damage 45 comes back as a float. The portal near P(1) is 1 + 2 = 3.
            Assert.Equal(new[] { 45f, 2f, 1.5f, 3f, 3f }, new[] { RoleHooks.SaboteurDamage, RoleHooks.BuildSpeed(p),
                RoleHooks.BarricadeHpFactor(p), RoleHooks.DamagedPortalNear(p), repaired });
            Assert.Equal(new Vector3(3, 0, 0), RoleHooks.PortalPosition(3));
        }

        [Fact]
        public void SeasonValuesComeFromThePublisher()
        {
            Assert.Equal(-1, SeasonHooks.Current);
            // An unknown season is -1, with an empty label, a weather weight of 1, no temperature
            // offset, clear grass and white light.
            Assert.Equal("", SeasonHooks.Label(-1));
            Assert.Equal(new[] { 1f, 0f }, new[] { SeasonHooks.WeatherWeight(2), SeasonHooks.TemperatureOffset });
            Assert.Equal(new[] { Color.clear, Color.white }, new[] { SeasonHooks.Grass, SeasonHooks.LightTint });
            Color grass = new Color(0f, 1f, 0f), light = new Color(1f, 0.5f, 0f);
            SeasonHooks.Publish(() => SeasonHooks.Winter, w => w * 0.25f, () => -5f, () => grass, () => light);
            // The label for winter is the French "Hiver".
            Assert.Equal("Hiver", SeasonHooks.Label(SeasonHooks.Current));
            // The weight delegate scales its input: 2 × 0.25 = 0.5.
            Assert.Equal(new[] { 0.5f, -5f }, new[] { SeasonHooks.WeatherWeight(2), SeasonHooks.TemperatureOffset });
            Assert.Equal(new[] { grass, light }, new[] { SeasonHooks.Grass, SeasonHooks.LightTint });
        }

        [Fact]
        public void SeasonOverrideWinsOnlyWhileItsSeasonIsZeroOrMore()
        {
            int season = -1;
            SeasonHooks.Publish(() => 2, w => 1f, () => 0f, () => Color.clear, () => Color.white);
            SeasonHooks.PublishOverride(() => season, w => 3f, () => 9f, () => Color.white, () => Color.clear);
            // While the override's season is -1, every value comes from the base publisher.
            Assert.Equal(new[] { 2f, 1f, 0f }, new[] { SeasonHooks.Current, SeasonHooks.WeatherWeight(0), SeasonHooks.TemperatureOffset });
            Assert.Equal(Color.clear, SeasonHooks.Grass);
            season = 0;
            // Season 0 counts as active, so the override supplies the season, weight, temperature
            // and colours.
            Assert.Equal(new[] { 0f, 3f, 9f }, new[] { SeasonHooks.Current, SeasonHooks.WeatherWeight(0), SeasonHooks.TemperatureOffset });
            Assert.Equal(new[] { Color.white, Color.clear }, new[] { SeasonHooks.Grass, SeasonHooks.LightTint });
        }

        [Fact]
        public void PublishedValuesAreClampedToTheirRanges()
        {
            var p = P(0);
            float dark = 1.5f;
            MoonHooks.Publish(() => 0, () => dark);
            // The delegate is read on each access and clamped to 0..1: 1.5 gives 1 and -0.5 gives
            // 0.
            Assert.Equal(1f, MoonHooks.Darkness);
            dark = -0.5f;
            Assert.Equal(0f, MoonHooks.Darkness);
            RoleHooks.PublishCarpenter(x => 0.05f, x => -1f);
            // Build speed and barricade factor never go below 0.1, so 0.05 and -1 both give 0.1.
            Assert.Equal(new[] { 0.1f, 0.1f }, new[] { RoleHooks.BuildSpeed(p), RoleHooks.BarricadeHpFactor(p) });
            SeasonHooks.Publish(() => 0, w => -2f, null, null, null);
            // A negative weather weight is clamped to 0 from both the base and the override
            // publisher, while null delegates are accepted for the other values.
            Assert.Equal(0f, SeasonHooks.WeatherWeight(1));
            SeasonHooks.PublishOverride(() => 1, w => -2f, null, null, null);
            Assert.Equal(0f, SeasonHooks.WeatherWeight(1));
        }

        [Fact]
        public void NoisesAreHeardNearestFirstUntilTheyExpire()
        {
            Vector3 far = new Vector3(5, 0, 0), near = new Vector3(-3, 0, 0), src;
            // With no noises, nothing is heard, the out source is still assigned, and nothing is
            // silent.
            Assert.False(SoundFieldHooks.IsNoiseNear(Vector3.zero, 0f, out src) || SoundFieldHooks.IsSilent(far));
            SoundFieldHooks.EmitNoise(near, 4f, 20f);
            SoundFieldHooks.EmitNoise(far, 5f, 10f);
            // Both noises reach the origin (3 within radius 4, 5 within radius 5), and the nearest
            // source, at distance 3, wins.
            Assert.True(SoundFieldHooks.IsNoiseNear(Vector3.zero, 10f, out src));
            Assert.Equal(near, src);
            // At the edge of the radius and at the expiry time, still heard.
            Assert.True(SoundFieldHooks.IsNoiseNear(new Vector3(10, 0, 0), 10f, out src));
            Assert.Equal(far, src);
            // At 10.5 the far noise has expired and the near one is 13 away, out of its radius 4.
            Assert.False(SoundFieldHooks.IsNoiseNear(new Vector3(10, 0, 0), 10.5f, out src));
            // The expired far noise is dropped from the shared list, leaving only the near one.
            Assert.Single((IList)Key("lycans.sound.noises"));
            SoundFieldHooks.PublishSilence(v => v.x > 0);
            // Silence comes only from the published predicate, which is true for positive x.
            Assert.True(SoundFieldHooks.IsSilent(far));
            Assert.False(SoundFieldHooks.IsSilent(near));
        }

        [Fact]
        public void NoisesReachOtherMods()
        {
            // Another copy of the library puts its noise list under the key before this copy emits.
            var shared = new List<(Vector3, float, float)> { (new Vector3(3, 0, 0), 2f, 20f) };
            // The list is stored as `(position, radius, expiry)` tuples, a layout both copies must
            // agree on.
            AppDomain.CurrentDomain.SetData("lycans.sound.noises", shared);
            SoundFieldHooks.EmitNoise(Vector3.zero, 5f, 10f);
            Vector3 src;
            // From 2.5, both noises are heard: the shared one 0.5 away within radius 2, and the
            // new one 2.5 away within radius 5. The nearer, at (3,0,0), is returned.
            Assert.True(SoundFieldHooks.IsNoiseNear(new Vector3(2.5f, 0, 0), 5f, out src));
            Assert.Equal(new Vector3(3, 0, 0), src);
            // The emitted noise is appended to the existing list instance instead of replacing it.
            Assert.Equal(2, shared.Count);
            Assert.Same(shared, Key("lycans.sound.noises"));
        }

        [Fact]
        public void WeatherCurrentForceTemperaturesAndRegistryReachOtherMods()
        {
            Assert.Equal(-1, WeatherHooks.Current);
            // Without publishers, the current weather is -1 and both temperatures are NaN.
            Assert.True(float.IsNaN(WeatherHooks.TemperatureOverride) && float.IsNaN(WeatherHooks.Temperature));
            var forced = new List<int>();
            // Forced weather is recorded as is, while forcing the next weather is recorded
            // negated, so the two paths can be told apart.
            WeatherHooks.Publish(() => 3, forced.Add, i => forced.Add(-i));
            WeatherHooks.OverrideTemperature(() => -12f);
            WeatherHooks.Force(5);
            WeatherHooks.ForceNext(6);
            Assert.Equal(new[] { 5, -6 }, forced);
            Assert.Equal(new[] { 3f, -12f }, new[] { WeatherHooks.Current, WeatherHooks.TemperatureOverride });
            // The weather mod of another copy publishes the temperature as a boxed float.
            AppDomain.CurrentDomain.SetData("lycans.weather.temperature", 18.5f);
            // `Temperature` unboxes the float straight from the shared slot.
            Assert.Equal(18.5f, WeatherHooks.Temperature);

            WeatherHooks.Register(42, "fog", "Brouillard", 1, true, () => 7, new Dictionary<string, float>());
            var e = (Hashtable)Assert.Single((ArrayList)Key("lycans.weather.extra"));
            // An extra weather is a `Hashtable` with id, name, base, night flag and weight
            // delegate, stored in a shared `ArrayList`.
            Assert.Equal(new object[] { 42, "fog", 1, true, 7 }, new[] { e["id"], e["name"], e["base"], e["nightOnly"], ((Func<int>)e["weight"])() });
        }

        [Fact]
        public void DefinitionsAreSortedAndRegisteredRolesGoByIdWithoutSnake()
        {
            foreach (string k in new[] { "b", "B", "a" })
            {
                CustomEffects.Define(k, typeof(Effect), null, null);
                CustomItems.Define(k, typeof(Item), null, 1f, null);
                PlayerSkins.Register(k, k, false, null, null, null, null);
            }
            // The keys are sorted ordinally, so uppercase "B" comes before "a" and "b".
            var ordinal = new[] { "B", "a", "b" };
            Assert.Equal(ordinal, CustomEffects.Definitions().Keys);
            Assert.Equal(ordinal, CustomItems.Definitions().Keys);
            Assert.Equal(ordinal, PlayerSkins.Definitions().Keys);
            foreach (string k in new[] { "c", "a", "b" }) CustomAnimations.Define(k, new[] { new AnimationClip() });
            Assert.Equal(new[] { "a", "b", "c" }, CustomAnimations.Ids);

            foreach (var r in new[] { ExtendedRole.Snake, ExtendedRole.Beast, ExtendedRole.Knight, ExtendedRole.Alchemist })
            {
                ExtendedRoles.RegisterDisplay(r, "R", Color.white, false);
                ExtendedRoles.RegisterSecondary(r, ExtendedRoles.SecondaryCamp.All, null);
            }
            // `Snake` is left out of `RegisteredRoles` even though its display was registered, as
            // `TryGetDisplay` shows.
            Assert.Equal(new[] { ExtendedRole.Alchemist, ExtendedRole.Knight, ExtendedRole.Beast }, ExtendedRoles.RegisteredRoles());
            Assert.True(ExtendedRoles.TryGetDisplay(ExtendedRole.Snake, out _, out _, out _, out _, out _));
            // `Snake` does appear among the secondary roles, between `Knight` and `Beast`.
            Assert.Equal(new[] { ExtendedRole.Alchemist, ExtendedRole.Knight, ExtendedRole.Snake, ExtendedRole.Beast },
                ExtendedRoles.RegisteredSecondaryRoles());
        }

        [Fact]
        public void RepublishingReplacesForEveryCaller()
        {
            var p = P(1);
            AfterlifeHooks.Publish(x => 5, (x, c) => true, null, () => p);
            // Publishing nulls replaces the earlier delegates, so every afterlife query is back to
            // its default.
            AfterlifeHooks.Publish(null, null, null, null);
            Assert.False(AfterlifeHooks.TrySpend(p, 1) || AfterlifeHooks.Points(p) != 0 || AfterlifeHooks.Selected != null);
            CustomItems.Define("axe", typeof(Axe), null, 1f, null);
            // Defining the same key again replaces the entry, so the key now maps to `Item`, and
            // `Axe` no longer resolves.
            CustomItems.Define("axe", typeof(Item), null, 2f, null);
            Assert.Single(CustomItems.Definitions());
            Assert.Equal("axe", CustomItems.KeyOf(new GameObject("i").AddComponent<Item>()));
            Assert.Null(CustomItems.KeyOf(new GameObject("a").AddComponent<Axe>()));
        }
    }
}
