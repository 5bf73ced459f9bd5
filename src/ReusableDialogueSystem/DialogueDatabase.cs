/*
 * Serializable data for the dialogue system: character profiles with portrait variants and
 * voice-blip settings, and a ScriptableObject database holding characters, emotions, dialogue
 * graphs and a default skin. The database lookups return the first entry whose id matches exactly,
 * or null for a blank id or no match. Portrait lookups on a profile fall back in steps: the
 * requested state, then the "normal" state, then the profile's own portrait fields.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ReusableDialogueSystem
{
    /// <summary>
    /// One portrait variant of a character; CharacterProfile.GetPortraitState matches its id
    /// case-insensitively.
    /// </summary>
    [System.Serializable]
    public sealed class CharacterPortraitState
    {
        public Sprite sprite;
        public string id = "normal";
        public Color tint = Color.white;
    }

    [System.Serializable]
    public sealed class CharacterProfile
    {
        public string id;
        public string displayName;
        public Color nameColor = Color.white;
        [Header("Portrait")]
        [Tooltip("Optional portrait used by generic DialogueView. Demo can also use a custom scene icon instead.")]
        public Sprite portraitSprite;
        public Color portraitTint = Color.white;
        public bool hidePortraitWhenMissing = false;

        [Tooltip("Optional portrait variants. DialogueView selects them by DialogueNode.emotionId. Example ids: normal, angry, battlecry, greedy, act2.")]
        public System.Collections.Generic.List<CharacterPortraitState> portraitStates = new System.Collections.Generic.List<CharacterPortraitState>();

        /// <summary>
        /// Fallback order: a state with the given id that has a sprite, then the "normal" state
        /// with a sprite, then portraitSprite, which may itself be null. For example, asking for
        /// "angry" when that state has no sprite yields the "normal" sprite.
        /// </summary>
        public Sprite GetPortraitSprite(string stateId)
        {
            CharacterPortraitState state = GetPortraitState(stateId);
            if (state != null && state.sprite != null) return state.sprite;
            state = GetPortraitState("normal");
            if (state != null && state.sprite != null) return state.sprite;
            return portraitSprite;
        }

        /// <summary>
        /// Follows GetPortraitSprite's order, and a state's tint only counts when that state has a
        /// sprite, so the tint belongs to the same source as the sprite GetPortraitSprite returns
        /// for that id.
        /// </summary>
        public Color GetPortraitTint(string stateId)
        {
            CharacterPortraitState state = GetPortraitState(stateId);
            if (state != null && state.sprite != null) return state.tint;
            state = GetPortraitState("normal");
            if (state != null && state.sprite != null) return state.tint;
            return portraitTint;
        }

        /// <summary>
        /// Blank ids mean "normal", null entries are skipped, and the first case-insensitive match
        /// wins, so "Angry" finds a state with id "angry".
        /// </summary>
        private CharacterPortraitState GetPortraitState(string stateId)
        {
            if (portraitStates == null || portraitStates.Count == 0) return null;
            if (string.IsNullOrWhiteSpace(stateId)) stateId = "normal";
            for (int i = 0; i < portraitStates.Count; i++)
            {
                CharacterPortraitState candidate = portraitStates[i];
                if (candidate == null) continue;
                if (string.Equals(candidate.id, stateId, System.StringComparison.OrdinalIgnoreCase)) return candidate;
            }
            return null;
        }
        [Header("Voice")]
        [Tooltip("Fallback blips. Used when vowel/consonant sets are empty.")]
        public AudioClip[] letterSounds;
        [Tooltip("Optional: softer/clearer blips for vowels.")]
        public AudioClip[] vowelSounds;
        [Tooltip("Optional: shorter blips for consonants.")]
        public AudioClip[] consonantSounds;
        [Tooltip("Optional: tiny ticks for punctuation. Usually empty for AC-like feel.")]
        public AudioClip[] punctuationSounds;
        public float basePitch = 1f;
        public float pitchRandom = 0.05f;
        [Range(0f, 1f)] public float volume = 0.5f;
        /// <summary>
        /// A blip plays on every Nth character that has a clip; DialogueVoicePlayer also floors
        /// this value at 1.
        /// </summary>
        [Min(1)] public int playEveryNCharacters = 1;
        public bool skipSpaces = true;
        public bool skipPunctuation = true;
    }

    [CreateAssetMenu(menuName = "Reusable Dialogue/Dialogue Database", fileName = "DialogueDatabase")]
    public sealed class DialogueDatabase : ScriptableObject
    {
        [Header("Dialogue Data")]
        public System.Collections.Generic.List<CharacterProfile> characters = new System.Collections.Generic.List<CharacterProfile>();
        public System.Collections.Generic.List<EmotionProfile> emotions = new System.Collections.Generic.List<EmotionProfile>();
        public System.Collections.Generic.List<DialogueGraph> dialogues = new System.Collections.Generic.List<DialogueGraph>();

        [Header("Default Presentation")]
        public DialogueUISkin defaultSkin;

        /// <summary>
        /// Unlike portrait states, these ids are compared case-sensitively with ==.
        /// </summary>
        public CharacterProfile GetCharacter(string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return null;
            return characters.Find(c => c != null && c.id == id);
        }

        public EmotionProfile GetEmotion(string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return null;
            return emotions.Find(e => e != null && e.id == id);
        }

        public DialogueGraph GetDialogue(string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return null;
            return dialogues.Find(d => d != null && d.id == id);
        }
    }
}
