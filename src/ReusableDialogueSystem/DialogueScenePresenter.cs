/*
 * Copies a scene preset's background, character art, name, act label and description into UGUI
 * targets, and can then start the preset's dialogue. Every target is optional and skipped when
 * unassigned, and a null preset does nothing. PlayPreset applies the visuals first, then hands the
 * preset's dialogueId to the runner.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ReusableDialogueSystem
{
    /// <summary>
    /// DialogueScenePreset을 실제 UGUI에 적용하고 지정 dialogueId를 실행합니다.
    /// 선택지 플로우 자체는 DialogueRunner가 그대로 처리합니다.
    /// </summary>
    public sealed class DialogueScenePresenter : MonoBehaviour
    {
        [Header("Runtime")]
        public DialogueRunner runner;
        public DialogueDatabase database;

        [Header("Visual Targets")]
        public Image backgroundImage;
        public Image characterImage;
        public TextMeshProUGUI characterNameText;
        public TextMeshProUGUI actText;
        public TextMeshProUGUI visualDescriptionText;

        public void ApplyPreset(DialogueScenePreset preset)
        {
            if (preset == null)
            {
                return;
            }

            if (backgroundImage != null)
            {
                backgroundImage.color = preset.backgroundColor;
                backgroundImage.sprite = preset.backgroundSprite;
                // A sprite is drawn sliced so it can stretch. Without one, the Image is set to
                // Simple, which shows only its color.
                backgroundImage.type = preset.backgroundSprite != null ? Image.Type.Sliced : Image.Type.Simple;
            }

            if (characterImage != null)
            {
                characterImage.sprite = preset.characterSprite;
                characterImage.color = preset.characterTint;
                // The character image is hidden when the preset has no sprite, rather than showing
                // a tinted blank rectangle.
                characterImage.enabled = preset.characterSprite != null;
            }

            // If there is no database or no matching profile, the name falls back to the raw
            // characterId shown in white.
            CharacterProfile profile = database != null ? database.GetCharacter(preset.characterId) : null;
            if (characterNameText != null)
            {
                characterNameText.text = profile != null ? profile.displayName : preset.characterId;
                characterNameText.color = profile != null ? profile.nameColor : Color.white;
            }

            if (actText != null)
            {
                actText.text = preset.actLabel ?? string.Empty;
            }

            if (visualDescriptionText != null)
            {
                visualDescriptionText.text = preset.visualDescription ?? string.Empty;
            }
        }

        public void PlayPreset(DialogueScenePreset preset)
        {
            ApplyPreset(preset);
            // With no runner, or a blank or whitespace dialogueId, only the visuals are applied.
            if (runner != null && preset != null && !string.IsNullOrWhiteSpace(preset.dialogueId))
            {
                runner.Play(preset.dialogueId);
            }
        }
    }
}
