/*
 * Renders one dialogue choice button from two inputs, the raw label text and a highlighted flag,
 * and recomputes the sprite, background color, label text and text color whenever either input
 * changes. Pointer enter and UI selection both raise the hovered callback with this view. The view
 * never highlights itself: whoever listens decides by calling SetHighlighted.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ReusableDialogueSystem
{
    /// <summary>
    /// 선택지 버튼 시각부. 버튼 자체는 고정 placeholder를 사용하되 텍스트/색을 갱신합니다.
    /// 키보드/마우스 입력을 모두 허용하되 플레이어 선택을 강제 변경하지 않습니다.
    /// </summary>
    public sealed class DialogueChoiceButtonView : MonoBehaviour, IPointerEnterHandler, ISelectHandler, IDeselectHandler
    {
        public TextMeshProUGUI label;
        public Image background;
        public Sprite normalSprite;
        public Sprite highlightedSprite;

        [Header("Style")]
        public string selectedPrefix = "";
        public Color normalBackground = new Color(0.32f, 0.22f, 0.12f, 1f);
        public Color highlightedBackground = new Color(0.55f, 0.34f, 0.16f, 1f);
        public Color normalText = new Color(0.98f, 0.93f, 0.82f, 1f);
        public Color highlightedText = new Color(1f, 0.98f, 0.90f, 1f);

        /// <summary>
        /// Raised on both mouse hover and keyboard or controller selection, passing this view so
        /// one handler can serve several buttons.
        /// </summary>
        public Action<DialogueChoiceButtonView> hovered;

        string _rawLabel = string.Empty;
        bool _highlighted;

        void Reset()
        {
            label = GetComponentInChildren<TextMeshProUGUI>();
            background = GetComponent<Image>();
        }

        void Awake()
        {
            if (label == null) label = GetComponentInChildren<TextMeshProUGUI>();
            if (background == null) background = GetComponent<Image>();
            ApplyVisualState();
        }

        public void SetLabel(string text)
        {
            // A null label is stored as an empty string, so ApplyVisualState never concatenates
            // null.
            _rawLabel = text ?? string.Empty;
            ApplyVisualState();
        }

        public void SetHighlighted(bool value)
        {
            _highlighted = value;
            ApplyVisualState();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            hovered?.Invoke(this);
        }

        public void OnSelect(BaseEventData eventData)
        {
            hovered?.Invoke(this);
        }

        /// <summary>
        /// Deselection does nothing. The highlight stays until the owner calls
        /// SetHighlighted(false).
        /// </summary>
        public void OnDeselect(BaseEventData eventData)
        {
        }

        void ApplyVisualState()
        {
            if (background != null)
            {
                // When neither sprite is assigned, the Image keeps whatever sprite it already had,
                // and only its color changes.
                if (normalSprite != null || highlightedSprite != null)
                {
                    // If the button is highlighted but has no highlighted sprite, it falls back to
                    // the normal sprite.
                    background.sprite = (_highlighted && highlightedSprite != null) ? highlightedSprite : normalSprite;
                }
                background.color = _highlighted ? highlightedBackground : normalBackground;
            }

            if (label != null)
            {
                // Worked example: with the prefix "> " and the label "Yes", a highlighted button
                // shows "> Yes" and an unhighlighted one shows "Yes".
                label.text = string.IsNullOrEmpty(selectedPrefix) ? _rawLabel : (_highlighted ? selectedPrefix + _rawLabel : _rawLabel);
                label.color = _highlighted ? highlightedText : normalText;
            }
        }
    }
}
