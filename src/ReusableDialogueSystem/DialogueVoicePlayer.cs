/*
 * Plays short voice blips as dialogue characters are printed. Each call filters the character by
 * the speaker's skip settings, picks a clip from the matching pool, plays only every Nth eligible
 * character, and sets pitch and volume from the profile, the emotion and the caller's multipliers.
 * The count persists until ResetCounter clears it.
 */
using System;
using UnityEngine;

namespace ReusableDialogueSystem
{
    public sealed class DialogueVoicePlayer : MonoBehaviour
    {
        public AudioSource audioSource;
        private int _printedCharacterCounter;

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset, so a sibling
        /// AudioSource is picked up.
        /// </summary>
        private void Reset()
        {
            audioSource = GetComponent<AudioSource>();
        }

        public void ResetCounter()
        {
            _printedCharacterCounter = 0;
        }

        public void PlayCharacter(char character, CharacterProfile characterProfile, EmotionProfile emotion, float volumeMultiplier, float ratePitchMultiplier = 1f)
        {
            if (characterProfile == null || audioSource == null) return;
            if (characterProfile.skipSpaces && char.IsWhiteSpace(character)) return;
            // With skipPunctuation on, punctuation returns here, so the punctuation pool and the
            // 0.86 softener below apply only when it is off.
            if (characterProfile.skipPunctuation && char.IsPunctuation(character)) return;

            var clip = PickClip(character, characterProfile);
            if (clip == null) return;

            _printedCharacterCounter++;
            int every = Mathf.Max(1, characterProfile.playEveryNCharacters);
            // Only characters that passed the filters and have a clip are counted; with every = 2,
            // the 2nd, 4th and so on of these play.
            if (_printedCharacterCounter % every != 0) return;

            float pitchRandom = UnityEngine.Random.Range(-characterProfile.pitchRandom, characterProfile.pitchRandom);
            float punctSoftener = char.IsPunctuation(character) ? 0.86f : 1f;
            // Example: basePitch 1, random +0.03, emotion multiplier 1.1, a letter, and a rate of
            // 1.3 clamped to 1.14 give 1.03 × 1.1 × 1.14 ≈ 1.29.
            float pitch = (characterProfile.basePitch + pitchRandom) * (emotion != null ? emotion.voicePitchMultiplier : 1f) * punctSoftener * Mathf.Clamp(ratePitchMultiplier, 0.88f, 1.14f);
            float volume = characterProfile.volume * (emotion != null ? emotion.voiceVolumeMultiplier : 1f) * volumeMultiplier;

            audioSource.pitch = Mathf.Max(0.05f, pitch);
            audioSource.PlayOneShot(clip, Mathf.Clamp01(volume));
        }

        private static AudioClip PickClip(char character, CharacterProfile profile)
        {
            AudioClip[] pool = null;
            bool isPunct = char.IsPunctuation(character);
            bool isVowel = IsVowel(character);

            // Punctuation with no punctuation clips is not a vowel, so it falls to the consonant
            // pool, as do digits and symbols; letterSounds is the last resort.
            if (isPunct && profile.punctuationSounds != null && profile.punctuationSounds.Length > 0)
                pool = profile.punctuationSounds;
            else if (isVowel && profile.vowelSounds != null && profile.vowelSounds.Length > 0)
                pool = profile.vowelSounds;
            else if (!isVowel && profile.consonantSounds != null && profile.consonantSounds.Length > 0)
                pool = profile.consonantSounds;
            else if (profile.letterSounds != null && profile.letterSounds.Length > 0)
                pool = profile.letterSounds;

            if (pool == null || pool.Length == 0) return null;
            return pool[UnityEngine.Random.Range(0, pool.Length)];
        }

        private static bool IsVowel(char c)
        {
            c = char.ToLowerInvariant(c);
            return "aeiouyаеёиоуыэюя".IndexOf(c) >= 0;
        }
    }
}
