/*
 * Drives a dialogue UI through two coroutines, ShowLine and ShowChoices, that a caller yields on
 * in turn. Update never advances the dialogue itself; it sets flags and indexes
 * (_continueRequested, _selectedChoice, _highlightedChoice) that the running coroutine polls each
 * frame. A line is cleaned, optionally cut into chunks, and each chunk is revealed by the
 * typewriter (or set at once when none is bound), then waits for an advance press. Choices become
 * buttons under choiceRoot that are highlighted by keyboard or hover, and the coroutine ends when
 * a click or confirm key sets the selection, which is reported through a callback. An optional
 * skin asset restyles images, fonts, split limits and typewriter settings, and Hide fades the
 * group out and clears the choices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using KingdomOfPromisesV2.Art;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Keyboard = UnityEngine.InputSystem.Keyboard;
using Mouse = UnityEngine.InputSystem.Mouse;

namespace ReusableDialogueSystem
{
    /// <summary>
    /// SORA-style visual dialogue UI.
    /// Keep the model/service/checkpoint scripts intact and put this MonoBehaviour
    /// on the dialogue UI prefab root. Swap skins by assigning a different
    /// DialogueUISkin asset; the visual references below do not change.
    /// </summary>
    public sealed class DialogueView : MonoBehaviour, IDialogueView
    {
        [Header("Skin")]
        public DialogueUISkin skin;
        public bool applySkinOnAwake = true;

        [Header("Root")]
        public CanvasGroup root;
        public RectTransform bubble;

        [Header("Images")]
        public Image bubbleImage;
        public Image bubbleTailImage;
        public Image nameTagImage;
        public Image speakerPortraitImage;
        public Image continueHintImage;

        [Header("Text")]
        public TextMeshProUGUI speakerNameText;
        public TextMeshProUGUI bodyText;
        public TextMeshProUGUI inputHintText;
        public TypewriterTextRenderer typewriter;

        [Header("Continue Hint")]
        [Tooltip("Optional small pulsing hint shown only after the current line has finished typing.")]
        public GameObject continueHintRoot;

        [Header("Choices")]
        public RectTransform choiceRoot;
        public Button choiceButtonPrefab;

        [Header("Auto Text Split")]
        [Tooltip("Splits long node text into readable bubble-sized chunks before typewriter starts.")]
        public bool autoSplitLongText = true;
        [Tooltip("Target maximum visible lines per bubble chunk.")]
        [Min(1)] public int maxAutoSplitLines = 3;
        [Tooltip("Target maximum visible characters per bubble chunk. TMP pagination remains as a safety net.")]
        [Min(20)] public int maxAutoSplitVisibleCharacters = 76;

        [Header("Input")]
        [Tooltip("Space / Enter / Left Mouse advance or skip the current line. Works with both old Input Manager and the new Input System.")]
        public bool allowKeyboardAndMouseAdvance = true;

        /// <summary>
        /// -1 means nothing chosen yet; ShowChoices polls until a button click or the confirm key
        /// makes it non-negative.
        /// </summary>
        private int _selectedChoice = -1;
        /// <summary>
        /// -1 before any choice is highlighted; HighlightChoice clamps any new value into the range
        /// of existing buttons.
        /// </summary>
        private int _highlightedChoice = -1;
        /// <summary>
        /// Set by Update only when an advance press arrives after typing has finished; ShowLine
        /// clears it before each chunk and waits for it.
        /// </summary>
        private bool _continueRequested;
        /// <summary>
        /// Routes Update's input to choice navigation instead of line advance while ShowChoices is
        /// waiting.
        /// </summary>
        private bool _isShowingChoices;
        /// <summary>
        /// Indexed by choice position. CreateChoiceButton always attaches a
        /// DialogueChoiceButtonView, so _choiceViews lines up one-to-one with _choiceButtons.
        /// </summary>
        private readonly List<Button> _choiceButtons = new List<Button>();
        private readonly List<DialogueChoiceButtonView> _choiceViews = new List<DialogueChoiceButtonView>();

        private void Awake()
        {
            // Binding runs before ApplySkin so the skin also reaches images and the typewriter
            // that were found through GetComponent.
            AutoBindMissingReferences();
            if (applySkinOnAwake) ApplySkin();
            SetContinueHintVisible(false);

            // Starts invisible and non-interactive; ShowRoot reveals the group when the first line
            // or choice list is shown.
            if (root != null)
            {
                root.alpha = 0f;
                root.blocksRaycasts = false;
                root.interactable = false;
            }
        }

        /// <summary>
        /// Fills only references that are still null, from components on the related objects;
        /// references assigned in the inspector are never replaced.
        /// </summary>
        private void AutoBindMissingReferences()
        {
            if (bubbleImage == null && bubble != null) bubbleImage = bubble.GetComponent<Image>();
            if (typewriter == null && bodyText != null) typewriter = bodyText.GetComponent<TypewriterTextRenderer>();
            if (continueHintImage == null && continueHintRoot != null) continueHintImage = continueHintRoot.GetComponent<Image>();
        }

        /// <summary>
        /// Writes skin values onto each bound UI part and skips any part whose reference is null.
        /// Sprites and fonts are replaced only when the skin supplies one, but colors and font
        /// sizes are always written.
        /// </summary>
        public void ApplySkin()
        {
            if (skin == null) return;
            AutoBindMissingReferences();

            if (bubbleImage != null)
            {
                if (skin.bubbleSprite != null) bubbleImage.sprite = skin.bubbleSprite;
                bubbleImage.color = skin.bubbleColor;
                bubbleImage.type = Image.Type.Sliced;
            }

            if (bubbleTailImage != null)
            {
                // The tail and the input hint objects are switched on or off by the skin's flags,
                // not just restyled.
                bubbleTailImage.gameObject.SetActive(skin.useBubbleTail);
                if (skin.bubbleTailSprite != null) bubbleTailImage.sprite = skin.bubbleTailSprite;
                bubbleTailImage.color = skin.tailColor;
                bubbleTailImage.type = Image.Type.Sliced;
            }

            if (nameTagImage != null)
            {
                if (skin.nameTagSprite != null) nameTagImage.sprite = skin.nameTagSprite;
                nameTagImage.color = skin.nameTagColor;
                nameTagImage.type = Image.Type.Sliced;
            }

            if (continueHintImage != null)
            {
                if (skin.continueHintSprite != null) continueHintImage.sprite = skin.continueHintSprite;
                continueHintImage.type = Image.Type.Sliced;
            }

            if (bodyText != null)
            {
                if (skin.bodyFont != null) bodyText.font = skin.bodyFont;
                bodyText.fontSize = skin.bodyFontSize;
                bodyText.color = skin.bodyTextColor;
            }

            if (speakerNameText != null)
            {
                if (skin.speakerNameFont != null) speakerNameText.font = skin.speakerNameFont;
                speakerNameText.fontSize = skin.speakerNameFontSize;
            }

            if (inputHintText != null)
            {
                inputHintText.gameObject.SetActive(skin.useInputHint);
                if (skin.inputHintFont != null) inputHintText.font = skin.inputHintFont;
                inputHintText.fontSize = skin.inputHintFontSize;
                inputHintText.color = skin.inputHintColor;
            }

            // Prefer the runtime skin when present so prefab inspector values do not silently override authored skin values.
            autoSplitLongText = skin.autoSplitLongText;
            maxAutoSplitLines = Mathf.Max(1, skin.maxAutoSplitLines);
            maxAutoSplitVisibleCharacters = Mathf.Max(20, skin.maxAutoSplitVisibleCharacters);

            if (typewriter != null)
            {
                typewriter.useMaxVisibleCharacters = skin.useMaxVisibleCharacters;
                typewriter.autoPaginate = skin.autoPaginate;
                // The reveal rate is kept between 1 and 4 characters per frame; a skin value of 10
                // becomes 4 and 0 becomes 1.
                typewriter.maxCharactersPerFrame = Mathf.Clamp(skin.maxCharactersPerFrame, 1, 4);
                typewriter.revealSpacesInstantly = skin.revealSpacesInstantly;
                typewriter.enableLetterPop = skin.enableLetterPop;
                // Only fills the typewriter's page hint when it has none, so a hint assigned on
                // the typewriter itself is kept.
                if (typewriter.pageContinueHintRoot == null) typewriter.pageContinueHintRoot = continueHintRoot;
            }
        }

        /// <summary>
        /// While choices are showing, only choice keys are read. Otherwise the first advance press
        /// skips an ongoing reveal, and only a press after typing has finished requests the next
        /// chunk.
        /// </summary>
        private void Update()
        {
            if (!allowKeyboardAndMouseAdvance) return;

            if (_isShowingChoices)
            {
                HandleChoiceKeyboardInput();
                return;
            }

            if (!WasAdvancePressed()) return;

            if (typewriter != null && typewriter.IsPlaying)
            {
                // First input completes the current line/page immediately.
                typewriter.RequestSkip();
                return;
            }

            _continueRequested = true;
        }

        private void HandleChoiceKeyboardInput()
        {
            if (_choiceButtons.Count == 0) return;

            if (WasChoiceUpPressed())
            {
                // Moving up from -1 (no highlight) gives max(0, -2) = 0, and at index 0 it stays
                // 0, so navigation stops at the ends rather than wrapping.
                HighlightChoice(Mathf.Max(0, _highlightedChoice - 1), true);
                return;
            }

            if (WasChoiceDownPressed())
            {
                // With 3 buttons, moving down from index 2 gives min(2, 3) = 2.
                HighlightChoice(Mathf.Min(_choiceButtons.Count - 1, _highlightedChoice + 1), true);
                return;
            }

            if (WasChoiceConfirmPressed())
            {
                // Clamping turns a -1 highlight into 0, so confirming always picks an existing
                // button.
                _selectedChoice = Mathf.Clamp(_highlightedChoice, 0, _choiceButtons.Count - 1);
            }
        }

        /// <summary>
        /// Reads devices from the new Input System; when no keyboard or mouse is present, that
        /// device counts as not pressed.
        /// </summary>
        private static bool WasAdvancePressed()
        {
            var keyboard = Keyboard.current;
            if (keyboard != null && (keyboard.spaceKey.wasPressedThisFrame || keyboard.enterKey.wasPressedThisFrame || keyboard.numpadEnterKey.wasPressedThisFrame))
                return true;

            var mouse = Mouse.current;
            if (mouse != null && mouse.leftButton.wasPressedThisFrame) return true;

            return false;
        }

        /// <summary>
        /// The mouse is not read here; clicks on choices arrive through each button's onClick
        /// listener instead.
        /// </summary>
        private static bool WasChoiceConfirmPressed()
        {
            var keyboard = Keyboard.current;
            return keyboard != null && (keyboard.spaceKey.wasPressedThisFrame || keyboard.enterKey.wasPressedThisFrame || keyboard.numpadEnterKey.wasPressedThisFrame);
        }

        private static bool WasChoiceUpPressed()
        {
            var keyboard = Keyboard.current;
            return keyboard != null && (keyboard.upArrowKey.wasPressedThisFrame || keyboard.wKey.wasPressedThisFrame);
        }

        private static bool WasChoiceDownPressed()
        {
            var keyboard = Keyboard.current;
            return keyboard != null && (keyboard.downArrowKey.wasPressedThisFrame || keyboard.sKey.wasPressedThisFrame);
        }

        /// <summary>
        /// Shows one node: resets choice state, sets the speaker, then reveals each chunk and waits
        /// for an advance press after it. It returns once the last chunk is acknowledged and leaves
        /// the UI visible for the next call.
        /// </summary>
        public IEnumerator ShowLine(DialogueNode node, CharacterProfile speaker, EmotionProfile emotion)
        {
            ShowRoot();
            ClearChoices();
            _isShowingChoices = false;
            _continueRequested = false;

            // The portrait state comes from the node's emotionId, or "normal" when the node is
            // null; the emotion argument only reaches the typewriter.
            ApplySpeaker(speaker, node != null ? node.emotionId : "normal");
            // A null node or null text becomes an empty string, which still goes through the chunk
            // loop.
            string safeText = DialogueTextCleaner.Clean(node?.text ?? string.Empty);
            // With splitting off, the whole text is a single chunk, so the loop below runs once.
            var chunks = autoSplitLongText
                ? DialogueTextAutoSplitter.Split(safeText, maxAutoSplitVisibleCharacters, maxAutoSplitLines)
                : new List<string> { safeText };

            for (int i = 0; i < chunks.Count; i++)
            {
                SetContinueHintVisible(false);
                // Cleared so a press recorded before this chunk cannot advance past it.
                _continueRequested = false;

                if (typewriter == null)
                {
                    // Without a typewriter, markup is converted here and every character is shown
                    // at once.
                    if (bodyText != null)
                    {
                        bodyText.text = DialogueMarkupParser.ToRichText(chunks[i]);
                        bodyText.maxVisibleCharacters = int.MaxValue;
                    }
                }
                else
                {
                    // Waits until the typewriter's Play coroutine completes, which Update can
                    // shorten through RequestSkip.
                    yield return typewriter.Play(chunks[i], speaker, emotion);
                }

                SetContinueHintVisible(true);

                // Avoid the same Space/click both skipping and advancing on the
                // same frame.
                yield return null;
                while (!_continueRequested) yield return null;
            }

            // Leaves the hint hidden and the flag cleared so the next ShowLine or ShowChoices
            // starts from a clean state.
            SetContinueHintVisible(false);
            _continueRequested = false;
        }

        /// <summary>
        /// A null speaker gets the name "Unknown" and the skin's fallback name color, or white when
        /// there is no skin.
        /// </summary>
        private void ApplySpeaker(CharacterProfile speaker, string portraitStateId)
        {
            if (speakerNameText != null)
            {
                speakerNameText.text = speaker != null ? speaker.displayName : "Unknown";
                speakerNameText.color = speaker != null
                    ? speaker.nameColor
                    : (skin != null ? skin.speakerNameColorFallback : Color.white);
            }

            if (speakerPortraitImage != null)
            {
                // Without a skin, portraits are shown by default.
                bool usePortrait = skin == null || skin.usePortrait;
                var portrait = speaker != null ? speaker.GetPortraitSprite(portraitStateId) : null;

                if (portrait != null)
                {
                    speakerPortraitImage.sprite = portrait;
                    speakerPortraitImage.color = speaker.GetPortraitTint(portraitStateId);
                    speakerPortraitImage.enabled = usePortrait;
                    ApplyKopPortraitLayout(speaker);
                }
                else
                {
                    speakerPortraitImage.sprite = null;
                    // With no sprite for this state the image stays enabled but empty, unless the
                    // speaker is null or asks to hide missing portraits.
                    speakerPortraitImage.enabled = usePortrait && speaker != null && !speaker.hidePortraitWhenMissing;
                    // Layout is still applied here so an override left by the previous speaker is
                    // undone.
                    ApplyKopPortraitLayout(speaker);
                }
            }
        }

        /// <summary>
        /// Snapshot of the portrait rect's prefab layout, taken once, so per-speaker overrides can
        /// be reverted for later speakers.
        /// </summary>
        private Vector2 _portraitDefaultAnchorMin;
        private Vector2 _portraitDefaultAnchorMax;
        private Vector2 _portraitDefaultOffsetMin;
        private Vector2 _portraitDefaultOffsetMax;
        private Vector2 _portraitDefaultSizeDelta;
        private Vector2 _portraitDefaultAnchoredPosition;
        private bool _portraitDefaultCaptured;

        /// <summary>
        /// With a size override positive on both axes, the portrait is centred on its parent with
        /// that size and offset. Otherwise the captured default is restored and any entry offset is
        /// added to it; default (100, 0) plus offset (0, 20) gives (100, 20).
        /// </summary>
        private void ApplyKopPortraitLayout(CharacterProfile speaker)
        {
            if (speakerPortraitImage == null) return;

            var rect = speakerPortraitImage.rectTransform;
            if (rect == null) return;

            CapturePortraitDefault(rect);

            var entry = speaker != null ? DialogueArtProvider.GetPortraitEntry(speaker.id) : null;
            if (entry != null && entry.PortraitSizeOverride.x > 0f && entry.PortraitSizeOverride.y > 0f)
            {
                rect.anchorMin = new Vector2(0.5f, 0.5f);
                rect.anchorMax = new Vector2(0.5f, 0.5f);
                rect.sizeDelta = entry.PortraitSizeOverride;
                rect.anchoredPosition = entry.PortraitOffset;
                return;
            }

            // All six values come from one snapshot of the same rect, so writing them back
            // reproduces the prefab layout before the offset is added.
            rect.anchorMin = _portraitDefaultAnchorMin;
            rect.anchorMax = _portraitDefaultAnchorMax;
            rect.offsetMin = _portraitDefaultOffsetMin;
            rect.offsetMax = _portraitDefaultOffsetMax;
            rect.sizeDelta = _portraitDefaultSizeDelta;
            rect.anchoredPosition = _portraitDefaultAnchoredPosition
                + (entry != null ? entry.PortraitOffset : Vector2.zero);
        }

        private void CapturePortraitDefault(RectTransform rect)
        {
            // Only the first call records values; ApplyKopPortraitLayout calls this before
            // changing anything, so the snapshot is always taken before any override.
            if (_portraitDefaultCaptured || rect == null) return;

            _portraitDefaultCaptured = true;
            _portraitDefaultAnchorMin = rect.anchorMin;
            _portraitDefaultAnchorMax = rect.anchorMax;
            _portraitDefaultOffsetMin = rect.offsetMin;
            _portraitDefaultOffsetMax = rect.offsetMax;
            _portraitDefaultSizeDelta = rect.sizeDelta;
            _portraitDefaultAnchoredPosition = rect.anchoredPosition;
        }

        /// <summary>
        /// Builds one button per choice, highlights the first, and polls each frame until a click
        /// or confirm key sets _selectedChoice. It then reports the index through onSelected and
        /// destroys the buttons.
        /// </summary>
        public IEnumerator ShowChoices(IReadOnlyList<DialogueChoice> choices, Action<int> onSelected)
        {
            ShowRoot();
            ClearChoices();
            SetContinueHintVisible(false);
            _continueRequested = false;
            _selectedChoice = -1;
            _highlightedChoice = -1;
            _isShowingChoices = true;

            for (int i = 0; i < choices.Count; i++)
            {
                // A per-iteration copy, because a for loop's variable is shared, and the lambdas
                // below would otherwise all see its final value.
                int index = i;
                var button = CreateChoiceButton(choiceRoot, choices[i].text);
                _choiceButtons.Add(button);

                var view = button.GetComponent<DialogueChoiceButtonView>();
                if (view != null)
                {
                    // Hover moves the highlight without changing the EventSystem selection.
                    view.hovered += _ => HighlightChoice(index, false);
                    _choiceViews.Add(view);
                }

                button.onClick.AddListener(() => _selectedChoice = index);
            }

            // Starts keyboard navigation on the first choice and selects it in the EventSystem.
            if (_choiceButtons.Count > 0) HighlightChoice(0, true);

            while (_selectedChoice < 0)
            {
                yield return null;
            }

            // The clamp keeps the reported index inside the choice list.
            int selected = Mathf.Clamp(_selectedChoice, 0, choices.Count - 1);
            // Cleared before the callback so Update stops reading choice keys even if the callback
            // starts the next line.
            _isShowingChoices = false;
            onSelected?.Invoke(selected);
            ClearChoices();
        }

        /// <summary>
        /// Restores the hidden state set in Awake; it stops no coroutine itself.
        /// </summary>
        public void Hide()
        {
            _isShowingChoices = false;
            ClearChoices();
            SetContinueHintVisible(false);
            if (root != null)
            {
                root.alpha = 0f;
                root.blocksRaycasts = false;
                root.interactable = false;
            }
        }

        private void ShowRoot()
        {
            if (root == null) return;
            root.alpha = 1f;
            root.blocksRaycasts = true;
            root.interactable = true;
        }

        private void SetContinueHintVisible(bool visible)
        {
            if (continueHintRoot != null) continueHintRoot.SetActive(visible);
        }

        /// <summary>
        /// Uses the prefab when one is assigned, or otherwise builds a plain button with a
        /// stretched, centred label. Either way it then enforces a minimum height, ensures a
        /// DialogueChoiceButtonView with a label and background, applies skin styling, and sets the
        /// text unhighlighted.
        /// </summary>
        private Button CreateChoiceButton(RectTransform parent, string label)
        {
            Button button;
            if (choiceButtonPrefab != null)
            {
                button = Instantiate(choiceButtonPrefab, parent);
            }
            else
            {
                var go = new GameObject("Choice Button", typeof(RectTransform), typeof(Image), typeof(Button), typeof(LayoutElement), typeof(DialogueChoiceButtonView));
                go.transform.SetParent(parent, false);
                button = go.GetComponent<Button>();

                var buttonRect = go.GetComponent<RectTransform>();
                buttonRect.sizeDelta = new Vector2(0, 58f);

                var layout = go.GetComponent<LayoutElement>();
                layout.minHeight = 54f;
                layout.preferredHeight = 58f;
                layout.flexibleHeight = 0f;

                var image = go.GetComponent<Image>();
                image.type = Image.Type.Simple;
                image.color = Color.white;

                // Every tint state is white, so the Button's own color transition never changes
                // the image tint.
                var colors = button.colors;
                colors.normalColor = Color.white;
                colors.highlightedColor = Color.white;
                colors.pressedColor = Color.white;
                colors.selectedColor = Color.white;
                colors.fadeDuration = 0.06f;
                button.colors = colors;

                var labelGo = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
                labelGo.transform.SetParent(go.transform, false);
                var labelRect = labelGo.GetComponent<RectTransform>();
                labelRect.anchorMin = Vector2.zero;
                labelRect.anchorMax = Vector2.one;
                // Insets the label 22 units from each side and 5 from the top and bottom.
                labelRect.offsetMin = new Vector2(22f, 5f);
                labelRect.offsetMax = new Vector2(-22f, -5f);

                var text = labelGo.GetComponent<TextMeshProUGUI>();
                text.fontSize = skin != null ? skin.choiceFontSize : 25f;
                text.alignment = TextAlignmentOptions.Center;
                text.color = skin != null ? skin.choiceNormalTextColor : new Color(0.98f, 0.93f, 0.82f);
                if (skin != null && skin.choiceFont != null) text.font = skin.choiceFont;
                // The label ignores raycasts so clicks land on the button's image.
                text.raycastTarget = false;
                text.textWrappingMode = TextWrappingModes.Normal;

                var view = go.GetComponent<DialogueChoiceButtonView>();
                view.label = text;
                view.background = image;
            }

            button.gameObject.name = "Choice - " + label;

            var layoutElement = button.GetComponent<LayoutElement>();
            if (layoutElement == null) layoutElement = button.gameObject.AddComponent<LayoutElement>();
            // Max keeps taller prefab settings: a preferred height of 70 stays 70, while 40
            // becomes 58.
            layoutElement.minHeight = Mathf.Max(layoutElement.minHeight, 54f);
            layoutElement.preferredHeight = Mathf.Max(layoutElement.preferredHeight, 58f);
            layoutElement.flexibleHeight = 0f;

            var choiceView = button.GetComponent<DialogueChoiceButtonView>();
            if (choiceView == null) choiceView = button.gameObject.AddComponent<DialogueChoiceButtonView>();
            if (choiceView.label == null) choiceView.label = button.GetComponentInChildren<TextMeshProUGUI>();
            if (choiceView.background == null) choiceView.background = button.GetComponent<Image>();

            if (skin != null)
            {
                // Sprites are replaced only when the skin has them, but both text colors are
                // always taken from the skin.
                choiceView.normalSprite = skin.choiceNormalSprite != null ? skin.choiceNormalSprite : choiceView.normalSprite;
                choiceView.highlightedSprite = skin.choiceHighlightedSprite != null ? skin.choiceHighlightedSprite : choiceView.highlightedSprite;
                choiceView.normalText = skin.choiceNormalTextColor;
                choiceView.highlightedText = skin.choiceHighlightedTextColor;

                if (choiceView.label != null)
                {
                    if (skin.choiceFont != null) choiceView.label.font = skin.choiceFont;
                    choiceView.label.fontSize = skin.choiceFontSize;
                }
            }

            choiceView.SetLabel(label);
            choiceView.SetHighlighted(false);

            // This applies to the first TextMeshProUGUI found under the button, which need not be
            // the label the view uses.
            var labelText = button.GetComponentInChildren<TextMeshProUGUI>();
            if (labelText != null)
            {
                labelText.raycastTarget = false;
                labelText.textWrappingMode = TextWrappingModes.Normal;
            }

            return button;
        }

        /// <summary>
        /// Clamps the index and updates every view's highlight. EventSystem selection moves only
        /// when asked (keyboard and initial highlight), not on mouse hover.
        /// </summary>
        private void HighlightChoice(int index, bool setEventSystemSelection)
        {
            if (_choiceButtons.Count == 0) return;

            _highlightedChoice = Mathf.Clamp(index, 0, _choiceButtons.Count - 1);
            for (int i = 0; i < _choiceViews.Count; i++)
                _choiceViews[i].SetHighlighted(i == _highlightedChoice);

            if (!setEventSystemSelection) return;

            var eventSystem = EventSystem.current;
            if (eventSystem == null) return;

            var selected = _choiceButtons[_highlightedChoice];
            if (selected == null) return;

            var go = selected.gameObject;
            // Selection is set only when it differs from the current one.
            if (eventSystem.currentSelectedGameObject != go)
                eventSystem.SetSelectedGameObject(go);
        }

        /// <summary>
        /// Destroys every child of choiceRoot, including objects not created here; Destroy takes
        /// effect at the end of the frame, while the lists are emptied at once.
        /// </summary>
        private void ClearChoices()
        {
            if (choiceRoot != null)
            {
                for (int i = choiceRoot.childCount - 1; i >= 0; i--)
                    Destroy(choiceRoot.GetChild(i).gameObject);
            }

            _choiceButtons.Clear();
            _choiceViews.Clear();
            // Resetting here means a stale click cannot count as a selection in the next
            // ShowChoices.
            _selectedChoice = -1;
            _highlightedChoice = -1;
        }
    }
}
