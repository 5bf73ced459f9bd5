/*
 * Holds the tuning values for one emotion, looked up by id: typing speed, pauses after
 * punctuation, voice pitch and volume multipliers, and bubble and letter motion. Min(1) only
 * limits inspector edits; values set in code are not clamped.
 */
using System;
using UnityEngine;

namespace ReusableDialogueSystem
{
    [Serializable]
    public sealed class EmotionProfile
    {
        public string id = "normal";

        [Header("Typewriter")]
        [Min(1f)] public float charactersPerSecond = 28f;
        public float commaPause = 0.12f;
        public float dotPause = 0.24f;
        public float questionPause = 0.25f;
        public float exclamationPause = 0.18f;
        public float ellipsisPause = 0.55f;

        [Header("Voice Modifiers")]
        public float voicePitchMultiplier = 1f;
        public float voiceVolumeMultiplier = 1f;

        [Header("Bubble Feel")]
        public float bubbleWobbleAmount = 1f;
        public float bubblePunchScale = 1.04f;

        [Header("Text Feel")]
        public float letterShakeAmount;
        public float bubbleShakeAmount;
    }
}
