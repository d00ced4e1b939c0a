/*
 * Builds Unity UI elements in code for mod panels, with a parchment-and-leather palette. Overlay
 * creates a hidden full-screen canvas. Every other builder creates its GameObject through Rect and
 * adds components on top: Panel and Text are the base pieces, and Button, Input and Scroll combine
 * them. Font and Round cache a font and a generated rounded-corner sprite in static fields, shared
 * by every element after first use. FillParent, Centered and Size are extension methods that
 * return their target, so calls can be chained.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LycansMods.Shared
{
    /// <summary>
    /// Boîte à outils d'interface partagée par les mods.
    /// </summary>
    public static class BookUi
    {
        // ── Palette : parchemin et cuir ──
        private static Color Hex(int rgb, float a = 1f) { return new Color(((rgb >> 16) & 0xff) / 255f, ((rgb >> 8) & 0xff) / 255f, (rgb & 0xff) / 255f, a); }
        /// <summary>
        /// Hex splits 0xRRGGBB into channels from 0 to 1; for example, Leather 0x4B2D1B gives
        /// 75/255, 45/255 and 27/255. Night is 86% opaque so the scene still shows through the
        /// backdrop.
        /// </summary>
        public static readonly Color Night = Hex(0x0B0E0B, 0.86f);
        public static readonly Color LeatherDark = Hex(0x26160F, 1f);
        public static readonly Color Leather = Hex(0x4B2D1B, 1f);
        public static readonly Color Page = Hex(0xD2BC8D, 1f);
        public static readonly Color PageRight = Hex(0xCAB384, 1f);
        public static readonly Color PaperLight = Hex(0xDCC596, 1f);
        public static readonly Color PaperDark = Hex(0x9B7E51, 1f);
        public static readonly Color Ink = Hex(0x2A1B12, 1f);
        public static readonly Color InkSoft = Hex(0x644E38, 1f);
        public static readonly Color Red = Hex(0x74312C, 1f);
        public static readonly Color Gold = Hex(0x9D7138, 1f);
        /// <summary>
        /// At 10% alpha this only lightly tints the rows it is used on.
        /// </summary>
        public static readonly Color Row = Hex(0x5A3C22, 0.10f);

        /// <summary>
        /// Cached only once a non-null font is found, so a failed lookup is repeated on the next
        /// access.
        /// </summary>
        private static TMP_FontAsset _font;
        /// <summary>
        /// Generated on the first call to Round and then shared by every rounded image.
        /// </summary>
        private static Sprite _rounded;

        /// <summary>
        /// Police du jeu ; à défaut, la police par défaut de TMP ou toute police TMP chargée.
        /// </summary>
        public static TMP_FontAsset Font
        {
            get
            {
                if (_font != null) return _font;
                // 1) La police déjà utilisée par le jeu.
                var existing = GameObject.FindObjectOfType<TextMeshProUGUI>();
                // Takes the font of the first TextMeshProUGUI found in the scene, or TMP's default
                // font asset if none is found.
                _font = existing != null ? existing.font : TMP_Settings.defaultFontAsset;
                // 2) Toute police TMP disponible, dans toute la mémoire.
                if (_font == null)
                {
                    // The assignment inside the condition keeps the first non-null asset. If none
                    // is found, _font stays null and callers skip setting the font.
                    foreach (var asset in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                        if ((_font = asset) != null) break;
                }
                return _font;
            }
        }

        /// <summary>Canvas plein écran triable, réactif (CanvasScaler) et doté d'un EventSystem.</summary>
        public static Canvas Overlay(string name, int order = 5100)
        {
            var go = new GameObject(name);
            // DontDestroyOnLoad keeps the canvas across scene loads.
            UnityEngine.Object.DontDestroyOnLoad(go);
            var canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Canvases with a higher sortingOrder draw on top, so the default of 5100 places the
            // panel above lower-ordered canvases.
            canvas.sortingOrder = order;
            var scaler = go.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            // 0.5 blends width-based and height-based scaling equally when the aspect ratio
            // differs from 1920×1080.
            scaler.matchWidthOrHeight = 0.5f;
            // Without a GraphicRaycaster, the canvas's buttons and fields would get no pointer
            // events.
            go.AddComponent<GraphicRaycaster>();
            // UI input needs an EventSystem, so one is created and kept across scenes only when
            // none exists yet.
            if (EventSystem.current == null && UnityEngine.Object.FindObjectOfType<EventSystem>() == null)
            {
                var es = new GameObject("LycansEventSystem");
                UnityEngine.Object.DontDestroyOnLoad(es);
                es.AddComponent<EventSystem>();
                es.AddComponent<StandaloneInputModule>();
            }
            // The canvas starts inactive; the caller must activate it to show it.
            go.SetActive(false);
            return canvas;
        }

        public static RectTransform Rect(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // Passing false keeps the new object's local values instead of preserving its world
            // position.
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        public static RectTransform FillParent(this RectTransform rt, float left = 0, float right = 0, float top = 0, float bottom = 0)
        {
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            // offsetMax is measured from the top-right corner, so right and top are negated: left
            // 14 and right 14 give offsetMin.x 14 and offsetMax.x -14.
            rt.offsetMin = new Vector2(left, bottom); rt.offsetMax = new Vector2(-right, -top);
            return rt;
        }

        public static RectTransform Centered(this RectTransform rt, float width, float height)
        {
            // With anchors and pivot all at the center, sizeDelta is the actual size and the rect
            // sits in the middle of its parent.
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(width, height);
            rt.anchoredPosition = Vector2.zero;
            return rt;
        }

        public static Image Panel(Transform parent, string name, Color color, float radius = 0f, bool raycast = false)
        {
            var image = Rect(parent, name).gameObject.AddComponent<Image>();
            image.color = color;
            // Off by default so decorative panels do not block clicks meant for elements behind
            // them.
            image.raycastTarget = raycast;
            if (radius > 0f) Round(image, radius);
            return image;
        }

        public static TextMeshProUGUI Text(Transform parent, string text, float size, Color color, FontStyles style = FontStyles.Normal, TextAlignmentOptions align = TextAlignmentOptions.TopLeft)
        {
            var t = Rect(parent, "Text").gameObject.AddComponent<TextMeshProUGUI>();
            // If no font was found, the component keeps TMP's own default.
            if (Font != null) t.font = Font;
            t.text = text;
            t.fontSize = size;
            t.color = color;
            t.fontStyle = style;
            t.alignment = align;
            t.enableWordWrapping = true;
            t.raycastTarget = false;
            return t;
        }

        /// <summary>Taille minimale/souhaitée pour les layouts (ajoute un LayoutElement).</summary>
        public static LayoutElement Size(this Component c, float height = -1f, float width = -1f, float flexibleWidth = -1f)
        {
            // Reuses an existing LayoutElement; a negative argument leaves that field unchanged.
            var le = c.gameObject.GetComponent<LayoutElement>() ?? c.gameObject.AddComponent<LayoutElement>();
            // Setting both min and preferred stops layout groups from shrinking the element below
            // this size.
            if (height >= 0f) le.preferredHeight = le.minHeight = height;
            if (width >= 0f) le.preferredWidth = le.minWidth = width;
            if (flexibleWidth >= 0f) le.flexibleWidth = flexibleWidth;
            return le;
        }

        public static VerticalLayoutGroup Vertical(GameObject go, float spacing, RectOffset padding = null)
        {
            var g = go.AddComponent<VerticalLayoutGroup>();
            g.spacing = spacing;
            g.padding = padding ?? new RectOffset();
            // Children are stretched to full width but keep their own preferred heights.
            g.childControlWidth = g.childControlHeight = true;
            g.childForceExpandWidth = true;
            g.childForceExpandHeight = false;
            return g;
        }

        public static HorizontalLayoutGroup Horizontal(GameObject go, float spacing, TextAnchor align = TextAnchor.MiddleCenter)
        {
            var g = go.AddComponent<HorizontalLayoutGroup>();
            g.spacing = spacing;
            g.childAlignment = align;
            g.childControlWidth = g.childControlHeight = true;
            // Children keep their preferred widths and heights and are placed according to align.
            g.childForceExpandWidth = g.childForceExpandHeight = false;
            return g;
        }

        public static Button Button(Transform parent, string label, Color background, Color textColor, float size, UnityEngine.Events.UnityAction onClick, float radius = 12f)
        {
            // raycast is true so the button's image receives clicks.
            var image = Panel(parent, "Button", background, radius, true);
            var button = image.gameObject.AddComponent<Button>();
            var colors = button.colors;
            // The tint multiplies the image colour: white shows the background unchanged, 1.12
            // brightens it on hover, 0.8 darkens it on press, and 0.4 alpha fades it when
            // disabled.
            colors.normalColor = Color.white;
            colors.highlightedColor = new Color(1.12f, 1.12f, 1.12f, 1f);
            colors.pressedColor = new Color(0.8f, 0.8f, 0.8f, 1f);
            colors.selectedColor = Color.white;
            colors.disabledColor = new Color(1, 1, 1, 0.4f);
            button.colors = colors;
            button.targetGraphic = image;
            if (onClick != null) button.onClick.AddListener(onClick);
            var caption = Text(image.transform, label, size, textColor, FontStyles.Normal, TextAlignmentOptions.Center);
            // The caption is inset by 8 px on each side and 2 px at top and bottom; below, long
            // labels are cut with an ellipsis instead of wrapping.
            caption.rectTransform.FillParent(8, 8, 2, 2);
            caption.enableWordWrapping = false;
            caption.overflowMode = TextOverflowModes.Ellipsis;
            return button;
        }

        /// <summary>Liste déroulante pleine hauteur avec masque (ScrollRect + RectMask2D).</summary>
        public static RectTransform Scroll(RectTransform area, float spacing)
        {
            // The area itself becomes the masked viewport. Content is pinned to its top and grows
            // downward as children are added.
            var scroll = area.gameObject.AddComponent<ScrollRect>();
            scroll.horizontal = false;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = 30f;
            var viewport = area.gameObject.AddComponent<Image>();
            // A nearly invisible Image gives the area a Graphic, so pointer and scroll events over
            // empty gaps still reach the ScrollRect.
            viewport.color = new Color(1, 1, 1, 0.004f);
            area.gameObject.AddComponent<RectMask2D>();
            var content = Rect(area, "Content");
            // Anchored across the top edge with a top pivot, so extra height extends downward.
            content.anchorMin = new Vector2(0, 1); content.anchorMax = new Vector2(1, 1); content.pivot = new Vector2(0.5f, 1f);
            content.offsetMin = content.offsetMax = Vector2.zero;
            // The padding leaves 10 px free on the right and 6 px at the bottom of the list.
            Vertical(content.gameObject, spacing, new RectOffset(0, 10, 0, 6));
            var fitter = content.gameObject.AddComponent<ContentSizeFitter>();
            // The content height follows its children, which gives the ScrollRect a range to
            // scroll.
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            scroll.content = content;
            scroll.viewport = area;
            return content;
        }

        /// <summary>Champ de saisie sur une ligne, avec texte d'aide.</summary>
        public static TMP_InputField Input(Transform parent, string placeholder, int maxLength, float size = 18f)
        {
            var image = Panel(parent, "Input", PaperLight, 12f, true);
            // The text area is inset by 14 px horizontally and 4 px vertically, and its mask clips
            // text that runs past the edges.
            var area = Rect(image.transform, "TextArea").FillParent(14, 14, 4, 4);
            area.gameObject.AddComponent<RectMask2D>();

            // The placeholder uses italic soft ink; the input field shows it only while the text
            // is empty.
            var ph = Text(area, placeholder, size, InkSoft, FontStyles.Italic, TextAlignmentOptions.MidlineLeft);
            ph.rectTransform.FillParent();
            ph.enableWordWrapping = false;

            var tx = Text(area, "", size, Ink, FontStyles.Normal, TextAlignmentOptions.MidlineLeft);
            tx.rectTransform.FillParent();
            tx.enableWordWrapping = false;

            // Added after both text objects exist so they can be wired to it right away.
            var input = image.gameObject.AddComponent<TMP_InputField>();
            input.textViewport = area; input.textComponent = tx; input.placeholder = ph;
            input.targetGraphic = image;
            // In TMP, a limit of 0 means no limit.
            input.characterLimit = maxLength;
            input.lineType = TMP_InputField.LineType.SingleLine;
            if (Font != null) input.fontAsset = Font;
            return input;
        }

        /// <summary>Source partagée d'un panneau aux coins arrondis propres (peu importe la taille).</summary>
        public static Image Round(Image image, float radius)
        {
            // A single 64×64 white texture with 16 px corners is built once. Different radii are
            // produced only by scaling how large that corner is drawn.
            if (_rounded == null)
            {
                const int S = 64;
                float r = 16f;
                var tex = new Texture2D(S, S, TextureFormat.RGBA32, false);
                tex.wrapMode = TextureWrapMode.Clamp;
                tex.filterMode = FilterMode.Bilinear;
                var px = new Color32[S * S];
                for (int y = 0; y < S; y++)
                    for (int x = 0; x < S; x++)
                    {
                        // Each pixel centre is clamped into the inner square from 16 to 48. dist
                        // is therefore 0 inside that square and, in the corners, the distance to
                        // the nearest corner-circle centre.
                        float cx = Mathf.Clamp(x + 0.5f, r, S - r), cy = Mathf.Clamp(y + 0.5f, r, S - r);
                        float dist = Mathf.Sqrt((x + 0.5f - cx) * (x + 0.5f - cx) + (y + 0.5f - cy) * (y + 0.5f - cy));
                        // This gives an antialiased edge: dist 15 gives full alpha, dist 16 gives
                        // 127, and dist 17 or more is transparent.
                        px[y * S + x] = new Color32(255, 255, 255, (byte)(Mathf.Clamp01(r - dist + 0.5f) * 255));
                    }
                tex.SetPixels32(px);
                tex.Apply();
                // A 16 px border on every side lets slicing keep the corners intact while the
                // centre stretches to any size.
                _rounded = Sprite.Create(tex, new Rect(0, 0, S, S), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect, new Vector4(r, r, r, r));
            }
            image.sprite = _rounded;
            // Sliced mode uses the border above. With radius 8 the multiplier is 2; any radius
            // below 1 uses 16.
            image.type = Image.Type.Sliced;
            // Le coin de 16 px de la texture s'affiche sur « radius » px.
            image.pixelsPerUnitMultiplier = 16f / Mathf.Max(1f, radius);
            return image;
        }
    }
}
