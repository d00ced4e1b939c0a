using TMPro;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Texte 3D (label de carte, décompte, barre de progression…) construit de A à Z : on n'emprunte
    /// jamais un TextMesh du jeu, qui est accroché à un sol/mur et se fait détruire en chargeant une
    /// zone. Le GameObject naît désactivé, se configure, puis s'active d'un coup : comme
    /// Awake() n'a lieu que là, le composant se trouve déjà configuré quand il s'initialise.
    /// </summary>
    public static class WorldText
    {
        private static TMP_FontAsset _font;

        /// <summary>Crée un texte enfant de <paramref name="parent"/>, ou null si impossible.</summary>
        public static TextMeshPro Create(Transform parent, Vector3 localPosition, float size, Color color, string text)
        {
            // Declared outside the try so the catch can destroy a half-built object instead of
            // leaving an orphan under the parent.
            GameObject go = null;
            try
            {
                TMP_FontAsset font = Font();
                if (font == null) return null; // pas prêt : l'appelant doit retenter plus tard
                go = new GameObject("WorldText");
                // Deactivated before any component is added so Awake of the text runs only once it
                // is fully configured.
                go.SetActive(false);
                // worldPositionStays false keeps localPosition relative to the parent rather than
                // preserving a world placement.
                go.transform.SetParent(parent, false);
                go.transform.localPosition = localPosition;
                TextMeshPro tmp = go.AddComponent<TextMeshPro>();
                tmp.font = font;
                tmp.fontSize = size;
                tmp.alignment = TextAlignmentOptions.Center;
                tmp.color = color;
                tmp.text = text;
                go.SetActive(true);
                return tmp;
            }
            catch (System.Exception e)
            {
                Log.Warning("[WorldText] Texte impossible : " + e.Message);
                if (go != null) Object.Destroy(go);
                return null;
            }
        }

        /// <summary>Police du jeu (FOT CocoGothic, celle des labels de l'EndScreen), avec repli.</summary>
        private static TMP_FontAsset Font()
        {
            // Only the game's font is cached; until it is found, every call looks for it again
            // and uses a fallback that is not kept.
            if (_font != null) return _font;
            GameUI ui = GameManager.Instance != null ? GameManager.Instance.gameUI : null;
            TextMeshProUGUI tip = ui != null && ui.actionShortcut != null
                ? ui.actionShortcut.GetComponent<TextMeshProUGUI>() : null;
            _font = tip != null ? tip.font : null;
            // Falls back to the TextMeshPro default asset when the game UI or its shortcut label
            // is not loaded yet.
            TMP_FontAsset font = _font != null ? _font : TMP_Settings.defaultFontAsset;
            if (font == null)
            {
                // Last resort: any loaded font asset, taking the first one returned.
                TMP_FontAsset[] all = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
                font = all.Length > 0 ? all[0] : null;
            }
            return font;
        }
    }
}
