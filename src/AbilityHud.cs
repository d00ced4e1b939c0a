/*
 * Draws one cooldown widget on the game's root canvas: a dark disc with a radial ring, an icon
 * character, an optional badge, and title and detail lines to its right. Build creates all the
 * objects once, lazily, on the first Show that finds a game UI anchor and canvas. Later Show calls
 * only restyle and reposition the widget. Show stamps _shownAt, and the Watcher on the root hides
 * the widget once a quarter second of unscaled time passes without another Show, so callers must
 * keep calling Show while it should stay visible. All state is static, so every caller shares this
 * one widget.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LycansMods.Shared
{
    /// <summary>Cooldown d'une capacité : un anneau radial (Image Filled) autour
    /// d'une icône, avec titre, détail et pastille, placé près du HUD du jeu.
    /// Masqué dès que Show n'est plus appelé. Aucun prefab embarqué.</summary>
    public static class AbilityHud
    {
        /// <summary>
        /// BelowAction and ScreenCenter use fixed screen fractions; StaminaRight follows a game UI
        /// rect and falls back to ScreenCenter's point when that rect is missing.
        /// </summary>
        public enum Placement
        {
            BelowAction = 0,
            StaminaRight = 1,
            ScreenCenter = 2
        }

        /// <summary>
        /// Null until Build succeeds; a non-null root is what marks the widget as built.
        /// </summary>
        private static RectTransform _root;
        private static Image _ring;
        private static TextMeshProUGUI _icon, _title, _detail, _badge;
        private static GameObject _badgeGo;
        /// <summary>
        /// Unscaled time of the last Show, which Watcher reads to decide when to hide.
        /// </summary>
        private static float _shownAt;
        /// <summary>
        /// Cached white disc sprite, shared by every Circle image.
        /// </summary>
        private static Sprite _circle;

        public static void Show(
            string icon, string title, string detail, Color color, float fill, string badge = null,
            Placement placement = Placement.StaminaRight)
        {
            // Nothing is shown until the game UI exists; Build keeps returning false and is
            // retried on each call until then.
            if (!Build()) return;
            _shownAt = Time.unscaledTime;
            _root.gameObject.SetActive(true);
            // Moves the widget to the end of its parent's children so it draws over sibling UI.
            _root.SetAsLastSibling();
            // Position is recomputed on every call, so it follows the anchor and screen size
            // changes.
            Place(placement);
            // The icon is used only when the font has its first character, searching fallbacks and
            // adding nothing; with no font it is used as is.
            bool showIcon = !string.IsNullOrEmpty(icon)
                && (_icon.font == null || _icon.font.HasCharacter(icon[0], true, false));
            // Fallback to the title's first letter in upper case, or "?" without a title: a
            // missing glyph with title "dash" shows "D".
            _icon.text = showIcon ? icon
                : (string.IsNullOrEmpty(title) ? "?" : title.Substring(0, 1).ToUpperInvariant());
            _title.text = title;
            _title.color = color;
            _detail.text = detail;
            // A fill at or above 0.999 gives an opaque ring and a white icon; anything lower gives
            // a ring at 0.85 alpha and an icon at 0.55 alpha. The test uses the raw fill, so
            // values above 1 also count as full.
            _ring.color = new Color(color.r, color.g, color.b, fill >= 0.999f ? 1f : 0.85f);
            // Clamped, so fills of -0.2 or 1.3 draw as an empty or complete ring.
            _ring.fillAmount = Mathf.Clamp01(fill);
            _icon.color = fill >= 0.999f ? Color.white : new Color(1, 1, 1, 0.55f);
            // A null or empty badge hides the whole badge disc.
            _badgeGo.SetActive(!string.IsNullOrEmpty(badge));
            if (_badgeGo.activeSelf) _badge.text = badge;
        }

        private static bool Build()
        {
            // Built once; later calls return at once.
            if (_root != null) return true;
            GameUI gameUi = GameManager.Instance != null ? GameManager.Instance.gameUI : null;
            // The action shortcut is preferred here, and Anchor adds the hunger progress mask as a
            // fallback. The anchor only serves to find a canvas.
            RectTransform anchor = ActionAnchor(gameUi) ?? Anchor(gameUi);
            // The widget goes on the root canvas, not the nearest nested canvas.
            Canvas src = anchor != null ? anchor.GetComponentInParent<Canvas>() : null;
            RectTransform canvas = src != null && src.rootCanvas != null
                ? src.rootCanvas.GetComponent<RectTransform>() : null;
            // Returning here leaves _root null, so the next Show tries again. A non-null anchor
            // implies gameUi is not null, which the font lookup below relies on.
            if (anchor == null || canvas == null) return false;
            // Reuses the action shortcut's TextMeshPro font so the labels match it; null leaves
            // each label on the TextMeshPro default.
            TMP_FontAsset font = gameUi.actionShortcut != null
                && gameUi.actionShortcut.GetComponent<TextMeshProUGUI>() != null
                    ? gameUi.actionShortcut.GetComponent<TextMeshProUGUI>().font : null;
            _root = new GameObject("LycansAbilityHud", typeof(RectTransform))
                .GetComponent<RectTransform>();
            _root.SetParent(canvas, false);
            _root.gameObject.AddComponent<Watcher>();
            // 330 x 64 units: a 60-unit disc at the left, then text from x 70 for 260 units,
            // ending at 330.
            _root.sizeDelta = new Vector2(330f, 64f);
            _root.anchorMin = _root.anchorMax = new Vector2(0.5f, 0.5f);
            // Place overwrites this pivot and the position on every Show.
            _root.pivot = new Vector2(0f, 0.5f);
            // Circle anchors _root's children on its left edge, so x 30 puts the 60-unit disc
            // flush with the root's left side.
            Image back = Circle(_root, "Back", new Color(0f, 0f, 0f, 0.55f), 60f, new Vector2(30f, 0f));
            // Same size as Back and drawn over it; only the part Core leaves uncovered shows, as a
            // ring.
            _ring = Circle(back.rectTransform, "Ring", Color.white, 60f, Vector2.zero);
            _ring.type = Image.Type.Filled;
            _ring.fillMethod = Image.FillMethod.Radial360;
            // Fill starts at the top and grows clockwise, so fillAmount 0.25 covers the top-right
            // quarter.
            _ring.fillOrigin = (int)Image.Origin360.Top;
            _ring.fillClockwise = true;
            // A 48-unit core inside the 60-unit ring leaves a 6-unit band of ring on each side.
            Image core = Circle(back.rectTransform, "Core",
                new Color(0.08f, 0.06f, 0.05f, 0.92f), 48f, Vector2.zero);
            _icon = Label(core.rectTransform, font, 24f, TextAlignmentOptions.Center, FontStyles.Bold);
            _icon.rectTransform.sizeDelta = new Vector2(48f, 48f);
            // Centred 22 units right of and above the disc centre, so the 24-unit badge overlaps
            // the disc's upper right edge.
            Image badge = Circle(back.rectTransform, "Badge",
                new Color(0.12f, 0.09f, 0.07f, 0.95f), 24f, new Vector2(22f, 22f));
            _badgeGo = badge.gameObject;
            _badge = Label(badge.rectTransform, font, 13f, TextAlignmentOptions.Center, FontStyles.Bold);
            _badge.rectTransform.sizeDelta = new Vector2(24f, 24f);
            // Title and detail both anchor at the root's left middle: the title's bottom sits 2
            // units above the midline and the detail's top 2 units below.
            _title = Label(_root, font, 18f, TextAlignmentOptions.BottomLeft, FontStyles.Bold);
            _title.rectTransform.anchorMin = _title.rectTransform.anchorMax = new Vector2(0f, 0.5f);
            _title.rectTransform.pivot = new Vector2(0f, 0f);
            _title.rectTransform.anchoredPosition = new Vector2(70f, 2f);
            _title.rectTransform.sizeDelta = new Vector2(260f, 24f);
            _detail = Label(_root, font, 15f, TextAlignmentOptions.TopLeft, FontStyles.Normal);
            _detail.color = new Color(1f, 1f, 1f, 0.88f);
            _detail.rectTransform.anchorMin = _detail.rectTransform.anchorMax = new Vector2(0f, 0.5f);
            _detail.rectTransform.pivot = new Vector2(0f, 1f);
            _detail.rectTransform.anchoredPosition = new Vector2(70f, -2f);
            _detail.rectTransform.sizeDelta = new Vector2(260f, 24f);
            // Starts hidden; only Show activates it.
            _root.gameObject.SetActive(false);
            return true;
        }

        /// <summary>L'icône de touche du jeu.</summary>
        private static RectTransform ActionAnchor(GameUI ui)
        {
            return ui != null && ui.actionShortcut != null
                ? ui.actionShortcut.GetComponent<RectTransform>() : null;
        }

        /// <summary>
        /// Prefers the hunger progress mask and falls back to the action shortcut; Place uses this
        /// rect as the StaminaRight target.
        /// </summary>
        private static RectTransform Anchor(GameUI ui)
        {
            if (ui == null) return null;
            if (ui.hungerProgressMask != null) return ui.hungerProgressMask.rectTransform;
            return ui.actionShortcut != null ? ui.actionShortcut.GetComponent<RectTransform>() : null;
        }

        private static void Place(Placement placement)
        {
            // Looked up anew on each call rather than cached.
            RectTransform anchor = (GameManager.Instance != null && GameManager.Instance.gameUI != null)
                ? Anchor(GameManager.Instance.gameUI) : null;
            RectTransform target = placement == Placement.StaminaRight ? anchor : null;
            RectTransform parent = _root.parent as RectTransform;
            if (parent == null) return;
            Canvas canvas = parent.GetComponentInParent<Canvas>();
            // Screen Space Overlay canvases need a null camera for the RectTransformUtility
            // conversions; other modes use the canvas camera.
            Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay
                ? canvas.worldCamera : null;
            // Turns the 16-unit gap into screen pixels, e.g. 32 pixels at a scale factor of 2.
            float scale = canvas != null ? canvas.scaleFactor : 1f;
            Vector2 screen; Vector2 pivot;
            if (placement == Placement.BelowAction)
            {
                // Screen y grows upward, so 0.43 is just below the middle: (960, 464.4) on 1920 x
                // 1080.
                screen = new Vector2(Screen.width * 0.5f, Screen.height * 0.43f);
                pivot = new Vector2(0.5f, 0.5f);
            }
            else if (placement == Placement.ScreenCenter || target == null)
            {
                // Also used when StaminaRight has no target; 0.58 is above the middle, (960,
                // 626.4) on 1920 x 1080.
                screen = new Vector2(Screen.width / 2f, Screen.height * 0.58f);
                pivot = new Vector2(0.5f, 0.5f);
            }
            else
            {
                // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 2
                // gives the right edge and the mean of 0 and 2 gives the vertical middle.
                Vector3[] corners = new Vector3[4];
                target.GetWorldCorners(corners);
                float right = corners[2].x;
                float mid = (corners[0].y + corners[2].y) / 2f;
                screen = RectTransformUtility.WorldToScreenPoint(cam,
                    new Vector3(right, mid, corners[0].z)) + new Vector2(16f * scale, 0f);
                // A left-middle pivot makes the widget start at that point and extend rightward,
                // level with the target.
                pivot = new Vector2(0f, 0.5f);
            }
            Vector2 local;
            // If the point cannot be mapped into the parent, the widget keeps its previous pivot
            // and position.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screen, cam, out local))
            {
                _root.pivot = pivot;
                _root.localPosition = new Vector3(local.x, local.y, 0f);
            }
        }

        private static Image Circle(RectTransform parent, string name, Color color,
            float size, Vector2 position)
        {
            RectTransform rt = new GameObject(name, typeof(RectTransform))
                .GetComponent<RectTransform>();
            rt.SetParent(parent, false);
            // Children of _root anchor at its left middle and all others at their parent's centre;
            // Build's positions assume this.
            rt.anchorMin = rt.anchorMax = new Vector2(parent == _root ? 0f : 0.5f, 0.5f);
            rt.sizeDelta = new Vector2(size, size);
            rt.anchoredPosition = position;
            Image img = rt.gameObject.AddComponent<Image>();
            // The sprite is white, so the Image colour alone sets each circle's tint.
            img.sprite = CircleSprite();
            img.color = color;
            // Raycasts are off on every circle and label so the widget does not take clicks from
            // UI below it.
            img.raycastTarget = false;
            return img;
        }

        private static TextMeshProUGUI Label(RectTransform parent, TMP_FontAsset font,
            float size, TextAlignmentOptions align, FontStyles style)
        {
            RectTransform rt = new GameObject("Text", typeof(RectTransform))
                .GetComponent<RectTransform>();
            rt.SetParent(parent, false);
            TextMeshProUGUI t = rt.gameObject.AddComponent<TextMeshProUGUI>();
            if (font != null) t.font = font;
            t.fontSize = size;
            t.alignment = align;
            t.fontStyle = style;
            // No wrapping, so each label stays on one line.
            t.enableWordWrapping = false;
            t.raycastTarget = false;
            t.color = Color.white;
            return t;
        }

        private static Sprite CircleSprite()
        {
            if (_circle != null) return _circle;
            Texture2D tex = new Texture2D(128, 128, TextureFormat.RGBA32, false)
                { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            Color32[] px = new Color32[128 * 128];
            // Radius 63 keeps a one-pixel margin inside the 128-pixel texture.
            float r = 64f - 1f;
            for (int y = 0; y < 128; y++)
            {
                for (int x = 0; x < 128; x++)
                {
                    // Distance from the pixel centre, hence the +0.5, to the texture centre at
                    // 64,64.
                    float d = Mathf.Sqrt((x + 0.5f - 64f) * (x + 0.5f - 64f)
                        + (y + 0.5f - 64f) * (y + 0.5f - 64f));
                    // Alpha ramps over one pixel for a smooth edge: d up to 62.5 is opaque, d = 63
                    // gives 127, and d from 63.5 on is transparent.
                    px[y * 128 + x] = new Color32(255, 255, 255,
                        (byte)(Mathf.Clamp01(r - d + 0.5f) * 255f));
                }
            }
            tex.SetPixels32(px);
            tex.Apply();
            _circle = Sprite.Create(tex, new Rect(0f, 0f, 128f, 128f), new Vector2(0.5f, 0.5f), 100f);
            return _circle;
        }

        private sealed class Watcher : MonoBehaviour
        {
            /// <summary>
            /// LateUpdate runs only while the root is active, so once hidden this stops until Show
            /// reactivates it. Unscaled time keeps the timeout working at a time scale of 0.
            /// </summary>
            private void LateUpdate()
            {
                if (_root != null && _root.gameObject.activeSelf
                    && Time.unscaledTime - _shownAt > 0.25f)
                    _root.gameObject.SetActive(false);
            }
        }
    }
}
