/*
 * ScriptableObject holding the dialogue UI's presentation settings: sprites, TextMeshPro fonts and
 * font sizes, colours, visibility toggles, auto-split limits and typewriter defaults. It only
 * stores values, and DialogueDatabase.defaultSkin can point to one.
 */
using TMPro;
using UnityEngine;

namespace ReusableDialogueSystem
{
    /// <summary>
    /// Визуальный скин диалога.
    /// Позволяет задавать спрайты, шрифты, размеры шрифта и цвета без правки кода.
    /// </summary>
    [CreateAssetMenu(menuName = "Reusable Dialogue/UI Skin", fileName = "DialogueUISkin")]
    public sealed class DialogueUISkin : ScriptableObject
    {
        [Header("Sprites")]
        public Sprite bubbleSprite;
        public Sprite bubbleTailSprite;
        public Sprite nameTagSprite;
        public Sprite choiceNormalSprite;
        public Sprite choiceHighlightedSprite;
        public Sprite continueHintSprite;

        [Header("Fonts")]
        public TMP_FontAsset bodyFont;
        public TMP_FontAsset speakerNameFont;
        public TMP_FontAsset choiceFont;
        public TMP_FontAsset inputHintFont;
        public bool enableLetterPop;

        [Header("Visibility")]
        public bool useBubbleTail = true;
        public bool usePortrait = true;
        public bool useInputHint = true;

        [Header("Colors")]
        public Color bubbleColor = Color.white;
        public Color tailColor = Color.white;
        public Color nameTagColor = Color.white;
        /// <summary>
        /// The defaults form a warm brown palette; the hint colour is about half transparent.
        /// </summary>
        public Color bodyTextColor = new Color(0.35f, 0.27f, 0.17f, 1f);
        public Color speakerNameColorFallback = new Color(0.34f, 0.16f, 0.06f, 1f);
        public Color inputHintColor = new Color(0.50f, 0.38f, 0.24f, 0.52f);
        public Color choiceNormalTextColor = new Color(0.30f, 0.20f, 0.12f, 1f);
        public Color choiceHighlightedTextColor = new Color(0.20f, 0.11f, 0.05f, 1f);

        [Header("Font Sizes")]
        [Min(1)] public float bodyFontSize = 46f;
        [Min(1)] public float speakerNameFontSize = 34f;
        [Min(1)] public float choiceFontSize = 28f;
        [Min(1)] public float inputHintFontSize = 21f;

        [Header("Auto Text Split")]
        public bool autoSplitLongText = true;
        /// <summary>
        /// These Min attributes match the floors DialogueTextAutoSplitter.Split applies to its own
        /// arguments (1 line, 20 characters). With the defaults of 3 and 76, that splitter
        /// estimates 25 characters per line.
        /// </summary>
        [Min(1)] public int maxAutoSplitLines = 3;
        [Min(20)] public int maxAutoSplitVisibleCharacters = 76;

        [Header("Typewriter Defaults")]
        public bool autoPaginate = true;
        public bool useMaxVisibleCharacters = true;
        /// <summary>
        /// Range only limits Inspector input; code can still assign values outside 1 to 4.
        /// </summary>
        [Range(1, 4)] public int maxCharactersPerFrame = 1;
        public bool revealSpacesInstantly = true;
    }
}
