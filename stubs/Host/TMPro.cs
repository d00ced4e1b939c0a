// Stand-in for TextMeshPro (TMPro), written for this project: text components hold their text and
// settings; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }
    public enum TextAlignmentOptions { TopLeft, Top, Left, Center, MidlineLeft, BottomLeft }
    public enum TextOverflowModes { Overflow, Ellipsis, Truncate }

    /// <summary>A font asset; the stand-in's fonts hold every character.</summary>
    public class TMP_FontAsset : Object
    {
        /// <summary>
        /// Returns true for every character and ignores both flags. In TextMeshPro, a character
        /// missing from the font, and from its fallbacks when they are searched, gives false.
        /// </summary>
        public bool HasCharacter(char character, bool searchFallbacks, bool tryAddCharacter) { return true; }
    }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset { get; set; }
    }

    public abstract class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public bool enableWordWrapping { get; set; }
        public TextOverflowModes overflowMode { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public RectTransform textViewport { get; set; }
        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public LineType lineType { get; set; }
        public TMP_FontAsset fontAsset { get; set; }
    }
}
