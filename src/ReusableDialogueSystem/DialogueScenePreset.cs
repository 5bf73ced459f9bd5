/*
 * Asset holding one authored dialogue scene: ids linking it to a dialogue and a character, a
 * button title, and the sprites, colours and description text for its visual state.
 */
using UnityEngine;

namespace ReusableDialogueSystem
{
    // Reusable scene-data container for compact authored dialogue scenarios.
    [CreateAssetMenu(menuName = "Reusable Dialogue/Scene Preset", fileName = "DialogueScenePreset")]
    public sealed class DialogueScenePreset : ScriptableObject
    {
        [Header("Identity")]
        public string id;
        public string buttonTitle;
        public string dialogueId;
        public string characterId;

        [Header("Visual State")]
        public string actLabel;
        [TextArea(2, 4)]
        public string visualDescription;
        public Sprite backgroundSprite;
        public Sprite characterSprite;
        /// <summary>
        /// Opaque near-black default.
        /// </summary>
        public Color backgroundColor = new Color(0.08f,0.08f,0.08f,1f);
        public Color characterTint = Color.white;
    }
}
