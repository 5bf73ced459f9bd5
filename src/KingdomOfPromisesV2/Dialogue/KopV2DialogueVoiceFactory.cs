/*
 * Builds short synthesized sine-tone AudioClips used as dialogue voice blips. Clips are kept in a
 * static cache keyed by the rounded parameters, so repeated requests share one clip. The cache is
 * never cleared.
 */
using System.Collections.Generic;
using UnityEngine;

namespace KingdomOfPromisesV2.Dialogue
{
    public static class KopV2DialogueVoiceFactory
    {
        private static readonly Dictionary<string, AudioClip> cache = new Dictionary<string, AudioClip>();

        public static AudioClip GetClip(float frequency, float duration, float amplitude)
        {
            // The values are rounded in the key, so 440.04 Hz and 440.0 Hz both map to "440.0|…"
            // and share one clip. The number formatting follows the current culture.
            string key = frequency.ToString("F1") + "|" + duration.ToString("F3") + "|" + amplitude.ToString("F2");
            // The Unity null check makes a destroyed clip be rebuilt instead of returned.
            if (cache.TryGetValue(key, out AudioClip cached) && cached != null)
            {
                return cached;
            }

            cached = CreateBlip(key, frequency, duration, amplitude);
            cache[key] = cached;
            return cached;
        }

        private static AudioClip CreateBlip(string key, float frequency, float duration, float amplitude)
        {
            const int sampleRate = 22050;
            // Duration is floored at 0.01 s and the clip at 64 samples. For example, 0.1 s gives
            // 2205 samples and 0 s gives 220.
            int sampleCount = Mathf.Max(64, Mathf.RoundToInt(sampleRate * Mathf.Max(0.01f, duration)));
            float[] samples = new float[sampleCount];

            for (int i = 0; i < sampleCount; i++)
            {
                float t = i / (float)sampleRate;
                // Volume ramps up linearly over the first 10% of samples and fades out over the
                // last 24%. With 2205 samples it is at full volume from sample 221 until about
                // sample 1676.
                float attack = Mathf.Clamp01(i / (sampleCount * 0.1f));
                float release = Mathf.Clamp01((sampleCount - i) / (sampleCount * 0.24f));
                float envelope = attack * release;
                float tone = Mathf.Sin(2f * Mathf.PI * frequency * t);
                samples[i] = tone * amplitude * envelope;
            }

            // Creates a mono, non-streamed clip at 22050 Hz.
            AudioClip clip = AudioClip.Create("kop_voice_" + key, sampleCount, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}
