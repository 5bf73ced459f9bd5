/*
 * Builds one button per Entry under buttonRoot at runtime. Clicking a button shows that entry's
 * background, portrait, character name, act label and description, then asks the runner to play
 * its dialogue. At Start, the first entry's visuals are shown without playing anything. The
 * character's display name, name color and fallback portrait come from the database, looked up by
 * characterId.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ReusableDialogueSystem
{
    /// <summary>
    /// Простое меню диалоговых примеров.
    /// </summary>
    public sealed class DialogueDemoMenu : MonoBehaviour
    {
        /// <summary>
        /// When buttonText is blank, the button shows dialogueId instead.
        /// </summary>
        [Serializable]
        public sealed class Entry
        {
            public string buttonText;
            public string dialogueId;
            public string characterId;
            public string actLabel;
            [TextArea(2, 4)] public string visualDescription;
            public Sprite portraitSprite;
            public Color backgroundColor = new Color(0.08f, 0.08f, 0.08f, 1f);
            public Color portraitTint = Color.white;
        }

        public DialogueRunner runner;
        public DialogueDatabase database;

        [Header("UI")]
        public RectTransform buttonRoot;
        public TextMeshProUGUI currentCharacterText;
        public TextMeshProUGUI currentActText;
        public TextMeshProUGUI visualDescriptionText;
        public Image backgroundImage;
        public Image portraitPreviewImage;

        public List<Entry> entries = new List<Entry>();

        private readonly List<Button> _buttons = new List<Button>();

        private void Start()
        {
            BuildButtons();
            if (entries.Count > 0)
                ApplyEntry(entries[0], false);
        }

        /// <summary>
        /// Rebuilds from scratch. Every child of buttonRoot is destroyed, not only the buttons
        /// created here. Destroy is deferred to the end of the frame, so old children remain
        /// briefly beside the new ones.
        /// </summary>
        public void BuildButtons()
        {
            ClearButtons();
            if (buttonRoot == null)
                return;

            for (int i = 0; i < entries.Count; i++)
            {
                // A fresh local is needed for each pass. Capturing i directly would make every
                // listener read its final value, entries.Count, and PlayEntry would then reject
                // it.
                int index = i;
                Entry entry = entries[i];
                Button button = CreateButton(buttonRoot, string.IsNullOrWhiteSpace(entry.buttonText) ? entry.dialogueId : entry.buttonText);
                button.onClick.AddListener(() => PlayEntry(index));
                _buttons.Add(button);
            }
        }

        /// <summary>
        /// Out-of-range indices are ignored. If entries changes after BuildButtons, a button's
        /// index can point at a different entry.
        /// </summary>
        public void PlayEntry(int index)
        {
            if (index < 0 || index >= entries.Count)
                return;

            Entry entry = entries[index];
            ApplyEntry(entry, true);
        }

        private void ApplyEntry(Entry entry, bool play)
        {
            if (entry == null)
                return;

            if (backgroundImage != null)
                backgroundImage.color = entry.backgroundColor;

            // The entry's own sprite wins; otherwise the character profile's sprite is used. The
            // image is hidden when neither exists, but the tint is applied either way.
            if (portraitPreviewImage != null)
            {
                Sprite sprite = entry.portraitSprite;
                if (sprite == null && database != null)
                {
                    CharacterProfile character = database.GetCharacter(entry.characterId);
                    if (character != null)
                        sprite = character.portraitSprite;
                }

                portraitPreviewImage.sprite = sprite;
                portraitPreviewImage.color = entry.portraitTint;
                portraitPreviewImage.enabled = sprite != null;
            }

            // Without a matching profile, the raw characterId is shown in white.
            CharacterProfile profile = database != null ? database.GetCharacter(entry.characterId) : null;
            if (currentCharacterText != null)
            {
                currentCharacterText.text = profile != null ? profile.displayName : entry.characterId;
                currentCharacterText.color = profile != null ? profile.nameColor : Color.white;
            }

            if (currentActText != null)
                currentActText.text = entry.actLabel ?? string.Empty;

            if (visualDescriptionText != null)
                visualDescriptionText.text = entry.visualDescription ?? string.Empty;

            // The dialogue plays only on a button press, and only when the entry names a non-blank
            // dialogueId.
            if (play && runner != null && !string.IsNullOrWhiteSpace(entry.dialogueId))
                runner.Play(entry.dialogueId);
        }

        private Button CreateButton(RectTransform parent, string label)
        {
            GameObject go = new GameObject("Demo Button - " + label, typeof(RectTransform), typeof(Image), typeof(Button), typeof(LayoutElement));
            go.transform.SetParent(parent, false);
            RectTransform rect = go.GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(0f, 38f);

            // A preferred height of 38 with flexible height 0 stops a layout group from stretching
            // buttons vertically. Minimum height 34 is the floor when space runs short.
            LayoutElement layout = go.GetComponent<LayoutElement>();
            layout.minHeight = 34f;
            layout.preferredHeight = 38f;
            layout.flexibleHeight = 0f;

            Image image = go.GetComponent<Image>();
            image.color = new Color(0.10f, 0.08f, 0.06f, 0.82f);

            Button button = go.GetComponent<Button>();
            ColorBlock colors = button.colors;
            colors.normalColor = Color.white;
            // Button tint colors multiply the Image color, so components above 1 brighten it. For
            // example, red 0.10 × 1.18 gives 0.118.
            colors.highlightedColor = new Color(1.18f, 1.08f, 0.92f, 1f);
            colors.pressedColor = new Color(0.82f, 0.72f, 0.62f, 1f);
            colors.selectedColor = colors.highlightedColor;
            colors.fadeDuration = 0.05f;
            button.colors = colors;

            GameObject textObject = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
            textObject.transform.SetParent(go.transform, false);
            // The label stretches over the whole button, inset 10 units horizontally and 1 unit
            // vertically.
            RectTransform textRect = textObject.GetComponent<RectTransform>();
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            textRect.offsetMin = new Vector2(10f, 1f);
            textRect.offsetMax = new Vector2(-10f, -1f);

            TextMeshProUGUI text = textObject.GetComponent<TextMeshProUGUI>();
            text.text = label;
            text.fontSize = 18f;
            text.fontStyle = FontStyles.Bold;
            text.alignment = TextAlignmentOptions.MidlineLeft;
            text.color = new Color(1f, 0.91f, 0.72f, 1f);
            // Turned off so clicks go through the label to the button's Image.
            text.raycastTarget = false;
            text.textWrappingMode = TextWrappingModes.NoWrap;

            return button;
        }

        private void ClearButtons()
        {
            if (buttonRoot != null)
            {
                // Children are walked from the last index down, so the indices still to be visited
                // stay valid.
                for (int i = buttonRoot.childCount - 1; i >= 0; i--)
                    Destroy(buttonRoot.GetChild(i).gameObject);
            }

            _buttons.Clear();
        }
    }
}
