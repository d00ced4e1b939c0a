using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LycansMods.Shared
{
    /// <summary>
    /// Panneau d'options des mods, ouvert et fermé avec F1 : les mods de
    /// <see cref="ModConfigRegistry"/> groupés par chapitre, chacun avec son wiki, son interrupteur
    /// et un bouton par option booléenne. Installé une seule fois par AppDomain.
    /// </summary>
    public static class ModConfigPanel
    {
        private const string InstalledKey = "lycans.mods.config.panel.installed";

        public static void EnsureInstalled()
        {
            // The flag lives in the AppDomain, so several mods that copy this class install one
            // panel between them.
            if (AppDomain.CurrentDomain.GetData(InstalledKey) != null) return;
            AppDomain.CurrentDomain.SetData(InstalledKey, true);
            var go = new GameObject("LycansModConfigPanel");
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.hideFlags = HideFlags.HideAndDontSave;
            go.AddComponent<PanelToggle>();
        }

        private static Canvas Build()
        {
            Canvas canvas = BookUi.Overlay("LycansModConfig");
            BookUi.Panel(canvas.transform, "Backdrop", BookUi.Night, 0f, true).rectTransform.FillParent();
            Image book = BookUi.Panel(canvas.transform, "Book", BookUi.Page, 18f, true);
            book.rectTransform.Centered(1200f, 820f);
            BookUi.Text(book.transform, Translations.Text("Options des mods", "Mod options"), 34f, BookUi.Ink,
                FontStyles.Bold, TextAlignmentOptions.Top).rectTransform.FillParent(40, 40, 24, 740);
            RectTransform list = BookUi.Scroll(BookUi.Rect(book.transform, "List").FillParent(40, 40, 90, 40), 10f);

            // Chapters come in the order of their first mod; mods keep their registration order.
            var chapters = new List<string>();
            object[] mods = ModConfigRegistry.Mods().ToArray();
            foreach (Hashtable mod in mods)
                if (!chapters.Contains((string)mod["chapter"])) chapters.Add((string)mod["chapter"]);
            foreach (string chapter in chapters)
            {
                BookUi.Text(list, chapter, 28f, BookUi.Red, FontStyles.Bold).Size(38f);
                foreach (Hashtable mod in mods)
                    if ((string)mod["chapter"] == chapter) AddMod(list, mod);
            }
            return canvas;
        }

        private static void AddMod(RectTransform list, Hashtable mod)
        {
            RectTransform head = BookUi.Rect(list, "Mod");
            BookUi.Horizontal(head.gameObject, 12f, TextAnchor.MiddleLeft);
            head.Size(44f);
            BookUi.Text(head, (string)mod["name"], 24f, BookUi.Ink, FontStyles.Bold).Size(40f, -1f, 1f);
            Toggle(head, (Func<bool>)mod["get"], (Action<bool>)mod["set"]);
            BookUi.Text(list, (string)mod["summary"], 18f, BookUi.InkSoft, FontStyles.Italic);
            BookUi.Text(list, (string)mod["wiki"], 18f, BookUi.Ink);
            foreach (Hashtable field in ((ArrayList)mod["fields"]).ToArray())
            {
                // Only bool fields are registered so far; other types have no control here.
                if ((int)field["type"] != (int)ModConfigFieldType.Bool) continue;
                RectTransform row = BookUi.Rect(list, "Field");
                BookUi.Horizontal(row.gameObject, 12f, TextAnchor.MiddleLeft);
                row.Size(60f);
                BookUi.Text(row, (string)field["label"] + "\n<size=15>" + field["description"] + "</size>", 19f,
                    BookUi.Ink).Size(56f, -1f, 1f);
                Toggle(row, (Func<bool>)field["get"], (Action<bool>)field["set"]);
            }
        }

        /// <summary>Bouton oui/non : un clic inverse la valeur par le setter et affiche la nouvelle.</summary>
        private static void Toggle(Transform parent, Func<bool> get, Action<bool> set)
        {
            TextMeshProUGUI label = null;
            Button button = BookUi.Button(parent, OnOff(get()), BookUi.Leather, BookUi.PaperLight, 18f, () =>
            {
                set(!get());
                label.text = OnOff(get());
            });
            label = button.GetComponentInChildren<TextMeshProUGUI>();
            button.Size(40f, 170f);
        }

        private static string OnOff(bool value)
        {
            return value ? Translations.Text("Activé", "On") : Translations.Text("Désactivé", "Off");
        }

        private sealed class PanelToggle : MonoBehaviour
        {
            private Canvas _canvas;

            private void Update()
            {
                if (!Input.GetKeyDown(KeyCode.F1)) return;
                if (_canvas != null && _canvas.gameObject.activeSelf)
                {
                    _canvas.gameObject.SetActive(false);
                    CursorControl.Release();
                    return;
                }
                // Rebuilt on each opening, so mods registered since then and current values show.
                if (_canvas != null) Destroy(_canvas.gameObject);
                _canvas = Build();
                _canvas.gameObject.SetActive(true);
                CursorControl.Request();
            }
        }
    }
}
