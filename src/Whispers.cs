using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace OdinsStoneWhispers
{
    // A single short line that glides up the upper part of the screen and fades out.
    internal class FloatingWhisper : MonoBehaviour
    {
        /// <summary>
        /// Both anchors sit on the same point, so StartY and EndY are fractions of the canvas
        /// height.
        /// </summary>
        private const float StartY = 0.58f; // screen fraction: where the line appears
        private const float EndY = 0.94f;   // screen fraction: where it fades out, near the top
        private const float FadeOutFraction = 0.3f; // fading out takes the last 30% of the time

        private float _elapsed = -1f; // -1 means nothing is playing
        private TMP_Text _text;
        private RectTransform _rect;

        private static readonly Color Tint = new Color(0.86f, 0.91f, 1f);

        public bool Playing { get { return _elapsed >= 0f; } }

        // Restarting while a line is still showing just swaps the line in (and restarts the fade), so back-to-back whispers can't stack up, and always at Plugin.TextSize.
        public void Show(string line)
        {
            if (!EnsureText())
            {
                return;
            }
            _text.text = line;
            _text.fontSize = Plugin.TextSize.Value;
            _elapsed = 0f;
            Apply(0f, StartY);
            _text.gameObject.SetActive(true);
        }

        private void Update()
        {
            if (_elapsed < 0f || _text == null)
            {
                return;
            }
            _elapsed += Time.deltaTime;
            // Never shorter than 4 seconds, matching the config's lower bound, so a value outside
            // that range still leaves time for both fades.
            float total = Mathf.Max(4f, Plugin.DurationSeconds.Value);
            if (_elapsed >= total)
            {
                _elapsed = -1f;
                _text.gameObject.SetActive(false);
                return;
            }
            float t = _elapsed / total;
            float y = Mathf.Lerp(StartY, EndY, t);
            // The fade-in is capped at half the total, so it always ends before the fade-out
            // starts. With 6 s total, a 5 s setting fades in over 3 s, well before 4.2 s.
            float fadeIn = Mathf.Min(Plugin.FadeInSeconds.Value, total * 0.5f);
            // A zero fade-in shows the line at full strength at once instead of dividing by zero.
            float alpha = fadeIn > 0f ? Mathf.Clamp01(_elapsed / fadeIn) : 1f;
            const float fadeOutStart = 1f - FadeOutFraction;
            // Example with 6 s total: fading out starts at 4.2 s, and at t = 0.85 the cap is 1 -
            // 0.15 / 0.3 = 0.5. The smaller of the two fades wins.
            if (t > fadeOutStart)
            {
                alpha = Mathf.Min(alpha, 1f - (t - fadeOutStart) / FadeOutFraction);
            }
            // A hidden HUD only zeroes the alpha. The clock keeps running, so the line still ends
            // on time and picks up mid-flight if the HUD comes back.
            if (!HudVisible())
            {
                alpha = 0f;
            }
            // SmoothStep eases the linear alpha so both fades start and end softly.
            Apply(Mathf.SmoothStep(0f, 1f, alpha), y);
        }

        private void Apply(float alpha, float y)
        {
            // The zero offset puts the pivot exactly on the anchor, so y alone decides the height.
            _rect.anchorMin = new Vector2(0.5f, y);
            _rect.anchorMax = new Vector2(0.5f, y);
            _rect.anchoredPosition = Vector2.zero;
            Color c = Tint;
            c.a = alpha;
            _text.color = c;
        }

        private bool EnsureText()
        {
            if (_text != null)
            {
                return true;
            }
            // Create returns null until the game's message HUD exists. Nothing is cached then, so
            // the next Show tries again.
            _text = HudText.Create("OdinsStoneWhispers_Line", transform);
            if (_text == null)
            {
                return false;
            }
            _rect = (RectTransform)_text.transform;
            // The box is in reference pixels. With wrapping on, long lines break within its 1400
            // width.
            _rect.sizeDelta = new Vector2(1400f, 120f);
            _text.fontStyle = FontStyles.Italic;
            return true;
        }

        private static bool HudVisible()
        {
            return Hud.instance != null && !Hud.IsUserHidden() && Hud.instance.IsVisible();
        }

        private void OnDestroy()
        {
            // The text hangs off the shared canvas, not off this object, so it has to be removed
            // here.
            if (_text != null)
            {
                Destroy(_text.gameObject);
            }
        }
    }

    // The small static line that stays while Odin's gaze is active, showing the distance to the nearest Mysterious Rock.
    internal class GazeIndicator : MonoBehaviour
    {
        private static readonly Color Tint = new Color(1f, 0.86f, 0.55f);
        private const float Y = 0.82f; // screen fraction: high on screen

        private TMP_Text _text;

        // SetActive(true) marks this layer's whole canvas dirty, so show it once and leave it up while the text changes.
        public void Show(string line)
        {
            if (!EnsureText())
            {
                return;
            }
            _text.text = line;
            if (!_text.gameObject.activeSelf)
            {
                _text.gameObject.SetActive(true);
            }
        }

        public void Hide()
        {
            // activeSelf is checked first for the same reason as in Show: only a real change
            // touches the canvas.
            if (_text != null && _text.gameObject.activeSelf)
            {
                _text.gameObject.SetActive(false);
            }
        }

        private bool EnsureText()
        {
            if (_text != null)
            {
                return true;
            }
            _text = HudText.Create("OdinsStoneWhispers_Gaze", transform);
            if (_text == null)
            {
                return false;
            }
            RectTransform rect = (RectTransform)_text.transform;
            Vector2 anchor = new Vector2(0.5f, Y);
            rect.anchorMax = anchor;
            rect.anchorMin = anchor;
            rect.sizeDelta = new Vector2(1200f, 60f);
            // This is a fixed size; this line does not follow Plugin.TextSize.
            _text.fontSize = 18f;
            _text.color = Tint;
            // This is logged once, when the text is first built.
            Plugin.Log.LogInfo("Odin's gaze distance line shown.");
            return true;
        }

        private void OnDestroy()
        {
            if (_text != null)
            {
                Destroy(_text.gameObject);
            }
        }
    }

    // The on-screen text layer the mod draws its lines with: one screen-space overlay canvas, with text styled after MessageHud's centre text.
    internal static class HudText
    {
        private static Canvas _canvas;

        // A centred TextMeshPro child of the shared overlay canvas, styled like the game's own message text; null until MessageHud's centre text is available.
        public static TMP_Text Create(string name, Transform owner)
        {
            TMP_Text prototype = MessageHud.instance != null ? MessageHud.instance.m_messageCenterText : null;
            // Nothing is built, not even the canvas, until MessageHud's centre text and its font
            // exist.
            if (prototype == null || prototype.font == null || !EnsureCanvas(owner))
            {
                return null;
            }
            GameObject go = new GameObject(name, typeof(RectTransform));
            // false keeps the new object's local layout instead of preserving a world position.
            go.transform.SetParent(_canvas.transform, false);

            TextMeshProUGUI text = go.AddComponent<TextMeshProUGUI>();
            text.font = prototype.font;
            text.fontSharedMaterial = prototype.fontSharedMaterial;
            text.alignment = TextAlignmentOptions.Center;
            text.textWrappingMode = TextWrappingModes.Normal;
            // The text is not a raycast target, so it never takes clicks meant for the game's UI.
            text.raycastTarget = false;
            text.outlineWidth = 0.15f;
            text.outlineColor = new Color32(0, 0, 0, 200);
            RectTransform rect = (RectTransform)go.transform;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = Vector2.zero;
            return text;
        }

        // One overlay canvas for the whole mod; its scale factor is kept by Scale so it follows the screen size and the game's GUI scale like the game's own HUD.
        private static bool EnsureCanvas(Transform owner)
        {
            if (_canvas != null)
            {
                return true;
            }
            GameObject canvasGo = new GameObject("OdinsStoneWhispers_Canvas");
            // The canvas lives under the first caller's object. If that object is destroyed,
            // Unity's null check on _canvas turns true and the next call builds a new canvas.
            canvasGo.transform.SetParent(owner, false);
            _canvas = canvasGo.AddComponent<Canvas>();
            _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Sorting order 5000 draws this overlay above overlay canvases with a lower order.
            _canvas.sortingOrder = 5000;
            CanvasScaler scaler = canvasGo.AddComponent<CanvasScaler>();
            // Constant pixel size, with the factor set by hand in Scale below.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
            canvasGo.AddComponent<Scale>().Scaler = scaler;
            Plugin.Log.LogInfo("On-screen text layer created.");
            return true;
        }

        // Keeps the canvas scale at the smaller of the screen's ratios to 1920x1080, times the game's GUI scale.
        private sealed class Scale : MonoBehaviour
        {
            private const float ReferenceWidth = 1920f;
            private const float ReferenceHeight = 1080f;

            internal CanvasScaler Scaler;

            private float _loggedFactor = -1f;

            private void Update()
            {
                if (Scaler == null)
                {
                    return;
                }
                float gui = GameGuiScale != null ? GameGuiScale() : 1f;
                if (gui <= 0f)
                {
                    gui = 1f; // a zero or negative value would hide the text
                }
                // Example: 2560x1440 gives min(1.333, 1.333) = 1.333. A 3440x1440 screen is held
                // to the height ratio, 1.333, and a GUI scale of 1.2 makes that 1.6.
                float factor = Mathf.Min(Screen.width / ReferenceWidth, Screen.height / ReferenceHeight) * gui;
                // The scaler is written only on a real change, so unchanged frames leave it alone.
                if (Mathf.Abs(Scaler.scaleFactor - factor) > 0.0001f)
                {
                    Scaler.scaleFactor = factor;
                }
                // Only the first frame's factor is logged; later resizes are applied without a log
                // line.
                if (_loggedFactor < 0f)
                {
                    _loggedFactor = factor;
                    Plugin.Log.LogInfo($"Text scale {factor:0.###}: screen {Screen.width}x{Screen.height}, game GUI scale {gui:0.##}.");
                }
            }

            // The game's static GUI scale field. Missing it just means the text follows the screen size only.
            private static AccessTools.FieldRef<float> TryFindGuiScale()
            {
                System.Reflection.FieldInfo field = AccessTools.Field(typeof(GuiScaler), "m_largeGuiScale");
                // The type and static checks guard StaticFieldRefAccess<float>, which needs a
                // static float field.
                if (field == null || field.FieldType != typeof(float) || !field.IsStatic)
                {
                    Plugin.Log.LogWarning("Couldn't find the game's GUI scale; text follows the screen size only.");
                    return null;
                }
                return AccessTools.StaticFieldRefAccess<float>(field);
            }

            /// <summary>
            /// This is looked up once, when Scale is first used. Null means the GUI scale counts as
            /// 1.
            /// </summary>
            private static readonly AccessTools.FieldRef<float> GameGuiScale = TryFindGuiScale();
        }
    }
}
