/*
 * Exercises the shared media helpers against the embedded test resources: AudioBank segmenting and
 * registering embedded sounds, ModAssets decoding icons, AbilityHud and WorldText building
 * TextMeshPro UI that uses the game font, BookUi assembling an overlay, and ModToast drawing
 * through immediate-mode GUI. Each test starts with the helpers' private static caches cleared, so
 * the order the tests run in cannot leak a loaded bank, a built HUD, a toast view or a chosen font
 * into another test.
 */
using System;
using System.Linq;
using System.Reflection;
using LycansMods.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>AudioBank, ModAssets, AbilityHud, BookUi, ModToast and WorldText. Data: tests/Data (4000 Hz PCM16 mono).</summary>
    public class MediaTests : Harness
    {
        /// <summary>
        /// The test assembly carries the embedded sounds and images that the helpers read, so tests
        /// pass it where a mod would pass its own assembly.
        /// </summary>
        private static readonly Assembly Mine = typeof(MediaTests).Assembly;

        /// <summary>
        /// Runs before every test and clears the static caches named here; without this, a bank or
        /// HUD built by an earlier test would be reused and the assertions on building and fallback
        /// would not exercise anything.
        /// </summary>
        public MediaTests()
        {
            Reset(typeof(AudioBank), "_assembly", "_loaded");
            Reset(typeof(AbilityHud), "_root");
            Reset(typeof(ModToast), "_view");
            Reset(typeof(WorldText), "_font");
        }

        /// <summary>
        /// Sets each named private static field to null by reflection; if a field is renamed,
        /// GetField returns null and the constructor throws, so the names must track the helper
        /// classes.
        /// </summary>
        private static void Reset(Type type, params string[] fields)
        {
            foreach (string f in fields) type.GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// A one-player session with Ann as the local player, enough to spawn the game and its UI
        /// and font.
        /// </summary>
        private static GameSession Start() { return GameSession.Start(new[] { "Ann" }, 0); }

        [Fact]
        public void AudioBankAddsEmbeddedSoundsToTheGameBankWhenTheGameSpawns()
        {
            // Loading happens before the session starts; the sounds only reach the game bank when
            // the game spawns, as the test name says.
            AudioBank.LoadEmbedded(Mine);
            Start();

            var bank = AudioManager.Instance.soundBank.dictionary;
            Assert.Equal(200, bank["HOWL"].samples);
            Assert.Equal("HOWL", bank["HOWL"].name);
            Assert.Equal(4000, bank["BELL_2"].frequency);
            Assert.Contains("BELL_1", bank.Keys);
        }

        [Fact]
        public void AudioBankCutsAtQuietRunsPadsPiecesAndSurvivesBadResources()
        {
            AudioBank.LoadEmbedded(Mine);
            AudioBank.LoadEmbedded(typeof(AudioBank).Assembly); // ignored: the first assembly stays
            GameSession s = Start();

            var bank = AudioManager.Instance.soundBank.dictionary;
            // Bell: 100 silent, 250 loud, 500 below 8% of the peak, 250 loud, 100 silent; 80 frames of padding.
            Assert.Equal(410, bank["BELL_1"].samples);
            Assert.Equal(430, bank["BELL_2"].samples);
            // Only two pieces come out of the bell, so no third key exists.
            Assert.DoesNotContain("BELL_3", bank.Keys);
            // A file with no loud run still gets an entry, and a log line reports that no segment
            // was found.
            Assert.Equal(40, bank["QUIET"].samples);
            Assert.Contains("« QUIET » : aucun segment", Logged);
            // A resource that cannot be read is logged and skipped, and the other sounds still
            // load.
            Assert.Contains("Lecture impossible de Broken.wav", Logged);

            // Clearing the bank and spawning again shows that the sounds are added only once per
            // load; a second Spawned call adds nothing.
            bank.Clear();
            s.Game.Spawned();
            Assert.Empty(bank);
        }

        [Fact]
        public void ModAssetsIconDecodesTheEmbeddedImage()
        {
            // The image is 2 by 3 pixels, and the sprite rect keeps the full texture height.
            Sprite icon = ModAssets.Icon(Mine, "icon.png");

            Assert.Equal(2, icon.texture.width);
            Assert.Equal(3, icon.texture.height);
            Assert.Equal(3f, icon.rect.height);
        }

        [Fact]
        public void ModAssetsIconIsNullForAMissingOrUnreadableResource()
        {
            // The lookup name is prefixed with the assembly's resource namespace, as the logged
            // name shows, and a missing resource yields null with a log line rather than an
            // exception.
            Assert.Null(ModAssets.Icon(Mine, "none.png"));
            Assert.Contains("Ressource absente de la DLL : LycansIcon.none.png", Logged);
            Assert.Null(ModAssets.Icon(Mine, "junk.png"));
            Assert.Contains("Icône illisible : junk.png", Logged);
        }

        [Fact]
        public void AbilityHudShowsUnderTheGameCanvasThenHidesWhenNoLongerShown()
        {
            GameSession s = Start();
            // The optional last argument is the badge text; it appears as the second text after
            // the icon.
            AbilityHud.Show("⚡", "Dash", "2 s", Color.white, 0.5f, "3");

            Transform ui = s.Game.gameUI.transform;
            GameObject root = ui.GetChild(ui.childCount - 1).gameObject;
            Assert.Equal("LycansAbilityHud", root.name);
            Assert.True(root.activeSelf);
            var texts = root.GetComponentsInChildren<TextMeshProUGUI>();
            // Child order fixes the text order: icon, badge, title, then detail.
            Assert.Equal(new[] { "⚡", "3", "Dash", "2 s" }, texts.Select(t => t.text));
            Assert.All(texts, t => Assert.Equal("GameFont", t.font.name));
            // The second Image is the ring whose fill shows the given progress.
            Assert.Equal(0.5f, root.GetComponentsInChildren<Image>()[1].fillAmount);

            // The HUD must be shown again each frame: 0.2 s after the last Show it is still
            // active, and by 0.3 s the next frame has hidden it.
            StandIn.AdvanceTime(0.2f);
            StandIn.RunFrame();
            Assert.True(root.activeSelf);
            StandIn.AdvanceTime(0.1f);
            StandIn.RunFrame();
            Assert.False(root.activeSelf);
        }

        [Fact]
        public void AbilityHudRetriesWithoutGameUiFallsBackOnIconClampsFillAndPlaces()
        {
            // Without a game canvas, Show builds nothing and leaves the root unset, so the next
            // call after the game starts builds it.
            AbilityHud.Show("x", "t", "d", Color.white, 1f); // no game UI yet: nothing built
            GameSession s = Start();
            s.Game.gameUI.hungerProgressMask.transform.localPosition = new Vector3(100f, 200f, 0f);

            // An empty icon falls back on the first letter of the title, upper-cased, and a fill
            // of 1.5 is clamped to 1.
            AbilityHud.Show("", "dash", "", Color.white, 1.5f);
            Transform ui = s.Game.gameUI.transform;
            var root = (RectTransform)ui.GetChild(ui.childCount - 1);
            var texts = root.gameObject.GetComponentsInChildren<TextMeshProUGUI>();
            Image ring = root.gameObject.GetComponentsInChildren<Image>()[1];
            // Index 0 is the icon text and index 1 the badge, which stays inactive when no badge
            // is given.
            Assert.Equal("D", texts[0].text);
            Assert.False(texts[1].gameObject.activeInHierarchy); // no badge
            Assert.Equal(1f, ring.fillAmount);
            // At full fill the ring and icon are fully opaque; a partial fill dims them, as the
            // later call shows.
            Assert.Equal(1f, ring.color.a);
            Assert.Equal(1f, texts[0].color.a);
            // Right of the stamina bar (a 100x100 box at 100,200) plus 16.
            Assert.Equal(new Vector3(166f, 200f, 0f), root.localPosition);
            Assert.Equal(0f, root.pivot.x);

            // Empty title and icon leave a question mark, and a fill of 0.5 gives ring alpha 0.85
            // and icon alpha 0.55.
            AbilityHud.Show("", "", "", Color.white, 0.5f, null, AbilityHud.Placement.ScreenCenter);
            Assert.Equal("?", texts[0].text);
            Assert.Equal(0.85f, ring.color.a);
            Assert.Equal(0.55f, texts[0].color.a);
            // Centered horizontally on a 1920 by 1080 layout at 58% of the height, so y is 626.4,
            // with the pivot centered on x.
            Assert.Equal(new Vector3(960f, 1080f * 0.58f, 0f), root.localPosition);
            Assert.Equal(0.5f, root.pivot.x);
        }

        [Fact]
        public void BookUiBuildsAnInactiveOverlayWithOneEventSystemAScrollListAndButtons()
        {
            // Two overlays are built to show that they share one event system rather than each
            // adding their own.
            Canvas canvas = BookUi.Overlay("Menu");
            BookUi.Overlay("Other");
            Assert.False(canvas.gameObject.activeSelf);
            Assert.Equal(RenderMode.ScreenSpaceOverlay, canvas.renderMode);
            // The sorting order puts the overlay above the game canvas, and it starts inactive
            // until opened.
            Assert.Equal(5100, canvas.sortingOrder);
            Assert.Single(Resources.FindObjectsOfTypeAll<EventSystem>());

            RectTransform area = BookUi.Rect(canvas.transform, "List");
            // Scroll returns a content rect parented to the area, and the area's ScrollRect points
            // at it, so rows go under the returned rect.
            RectTransform list = BookUi.Scroll(area, 4f);
            Assert.Same(area, list.parent);
            Assert.Same(list, area.GetComponent<ScrollRect>().content);

            int clicks = 0;
            // The button is parented to the list, its label is a TextMeshPro child, and the
            // callback runs on click.
            Button button = BookUi.Button(list, "Play", BookUi.Leather, BookUi.Page, 20f, () => clicks++);
            button.onClick.Invoke();
            Assert.Equal(1, clicks);
            Assert.Equal("Play", button.GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.Same(list, button.transform.parent);
        }

        [Fact]
        public void ModToastDrawsItsTextUntilItsTimeIsUp()
        {
            // The toast draws on the next frame, and GUI.Drawn holds one entry per label with its
            // drawn color.
            ModToast.Show("Hello", 2f);
            StandIn.RunFrame();
            Assert.Equal("Hello", Assert.Single(GUI.Drawn).Key);

            // 2.1 s is past the 2 s duration, so that frame draws nothing.
            StandIn.AdvanceTime(2.1f);
            StandIn.RunFrame();
            Assert.Empty(GUI.Drawn);
        }

        [Fact]
        public void ModToastKeepsOneViewForTheLatestTextAndFadesAtTheEnd()
        {
            // A second Show replaces the text and duration in the single view; "A" is never drawn.
            ModToast.Show("A", 1f);
            ModToast.Show("B", 3f);
            StandIn.AdvanceTime(2.75f);
            StandIn.RunFrame();

            var drawn = Assert.Single(GUI.Drawn);
            Assert.Equal("B", drawn.Key);
            // With 3 s total and 2.75 s elapsed, 0.25 s remain, and the drawn alpha is 0.5 in the
            // fade at the end.
            Assert.Equal(0.5f, drawn.Value.a, 3);
            // GUI.color is put back to opaque after the fade, so later GUI code is not drawn
            // faded.
            Assert.Equal(1f, GUI.color.a);
        }

        [Fact]
        public void WorldTextCreatesAnActiveTextWithTheGameFont()
        {
            Start();
            Transform sign = new GameObject("Sign").transform;
            // The text is a child of the given transform at the given local position, active, and
            // using the game font once a session is running.
            TextMeshPro text = WorldText.Create(sign, new Vector3(0f, 2f, 0f), 3f, Color.white, "Hi");

            Assert.True(text.gameObject.activeSelf);
            Assert.Same(sign, text.transform.parent);
            Assert.Equal(new Vector3(0f, 2f, 0f), text.transform.localPosition);
            Assert.Equal("GameFont", text.font.name);
            Assert.Equal("Hi", text.text);
        }

        [Fact]
        public void WorldTextIsNullWithoutFontThenRetriesPreferringGameThenDefaultThenAnyFont()
        {
            // Destroying every font leaves nothing to pick, so Create returns null and adds no
            // child object.
            foreach (TMP_FontAsset f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>()) Object.Destroy(f);
            Transform sign = new GameObject("Sign").transform;
            Assert.Null(WorldText.Create(sign, Vector3.zero, 1f, Color.white, "x"));
            Assert.Equal(0, sign.childCount);

            // Any loaded font is taken when there is neither a game font nor a default one.
            new TMP_FontAsset { name = "Loaded" };
            Assert.Equal("Loaded", WorldText.Create(sign, Vector3.zero, 1f, Color.white, "x").font.name);
            // The chosen font is cached in _font, so it is cleared before each step to make Create
            // look again; the default font then wins over any loaded one.
            Reset(typeof(WorldText), "_font");
            TMP_Settings.defaultFontAsset = new TMP_FontAsset { name = "Default" };
            Assert.Equal("Default", WorldText.Create(sign, Vector3.zero, 1f, Color.white, "x").font.name);
            Reset(typeof(WorldText), "_font");
            Start();
            // With the game running, its font wins over the default.
            Assert.Equal("GameFont", WorldText.Create(sign, Vector3.zero, 1f, Color.white, "x").font.name);
            // The default font is a global TMP setting, so it is unset here to keep it from
            // reaching other tests.
            TMP_Settings.defaultFontAsset = null;
        }
    }
}
