// Stand-in for TextMeshPro's text components (TMP_Text, TextMeshProUGUI), for running the game headless on .NET:
// a visible text prints what it shows.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] string textValue = "";
        bool shown;

        public TMP_FontAsset font;
        public Material fontMaterial;
        public Material fontSharedMaterial;
        public float fontSize = 36f;

        public string text
        {
            get => textValue;
            set
            {
                if (value == textValue) return;
                textValue = value;
                if (shown) PrintText();
            }
        }

        protected void OnEnable()
        {
            shown = true;
            if (!string.IsNullOrEmpty(textValue)) PrintText();
        }

        protected void OnDisable() => shown = false;

        void PrintText() => Engine.Print("text", name + ": " + (textValue ?? "").Replace("\r\n", " / ").Replace("\n", " / ").Replace("\r", " / "));

        // Nothing is drawn: a simple measure so that layout code gets finite numbers
        // (each line is fontSize high, each character fontSize / 2 wide).
        public TMP_TextInfo textInfo => new TMP_TextInfo { lineCount = Lines(textValue).Length };
        public float preferredWidth => GetPreferredValues().x;
        public float preferredHeight => GetPreferredValues().y;
        public Vector2 GetPreferredValues() => GetPreferredValues(textValue);

        public Vector2 GetPreferredValues(string text)
        {
            var lines = Lines(text);
            int longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize);
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }

        static string[] Lines(string text) => string.IsNullOrEmpty(text) ? new string[0] : text.Replace("\r", "").Split('\n');
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_TextInfo
    {
        public int lineCount;
    }
}
