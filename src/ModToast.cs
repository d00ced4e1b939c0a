/*
 * Shows one short on-screen message through IMGUI. The first Show creates a hidden GameObject that
 * survives scene loads and carries a ToastView; every later Show overwrites its text and expiry,
 * so only the latest message is shown.
 */
using System;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Notification locale brève affichée à l'écran.
    /// </summary>
    public static class ModToast
    {
        private static ToastView _view;

        public static void Show(string text, float seconds = 5f)
        {
            // Unity's null check also covers a destroyed view, which is then rebuilt.
            if (_view == null)
            {
                var go = new GameObject("LycansModToast");
                UnityEngine.Object.DontDestroyOnLoad(go);
                go.hideFlags = HideFlags.HideAndDontSave;
                _view = go.AddComponent<ToastView>();
            }
            _view.Text = text;
            // Uses unscaled time, so the toast lasts its full duration while the game is paused or
            // slowed.
            _view.Until = Time.unscaledTime + seconds;
        }

        private sealed class ToastView : MonoBehaviour
        {
            public string Text;
            public float Until;

            private GUIStyle _style;

            private void OnGUI()
            {
                // Nothing is drawn once the expiry has passed or the text is empty.
                if (string.IsNullOrEmpty(Text) || Time.unscaledTime > Until)
                {
                    return;
                }
                if (_style == null)
                {
                    // Built lazily because GUI.skin can only be read inside OnGUI; at 1080 pixels
                    // high the font size is 27.
                    _style = new GUIStyle(GUI.skin.box)
                    {
                        fontSize = Mathf.RoundToInt(Screen.height / 40f),
                        alignment = TextAnchor.MiddleCenter,
                        wordWrap = true,
                        richText = true
                    };
                }
                float remaining = Until - Time.unscaledTime;
                // Fades out over the last half second: 0.25 s left gives alpha 0.5, and anything
                // over 0.5 s gives 1.
                float alpha = Mathf.Clamp01(remaining / 0.5f);
                Color previous = GUI.color;
                GUI.color = new Color(1f, 1f, 1f, alpha);
                float width = Screen.width * 0.45f;
                float height = _style.CalcHeight(new GUIContent(Text), width) + 16f;
                // Centred horizontally at 45% of screen width, with its top at 12% of screen
                // height.
                GUI.Box(new Rect((Screen.width - width) / 2f, Screen.height * 0.12f, width, height), Text, _style);
                GUI.color = previous;
            }
        }
    }
}
