/*
 * Keeps one shared audio component with two child AudioSources, one looping for music and one for
 * one-shot effects, and a master volume stored in PlayerPrefs. Ensure finds or builds the
 * instance, and Awake destroys any second copy. The static play methods do nothing until an
 * instance exists. Setting MasterVolume saves the value and pushes it to both sources. Each setup
 * path also adds a fallback AudioListener when the scene has no active one.
 */
using UnityEngine;
using KingdomOfPromisesV2.Art;

namespace KingdomOfPromisesV2.Core
{
    public class GameAudioService : MonoBehaviour
    {
        private const string MasterVolumeKey = "KOP_V2_MASTER_VOLUME";
        private const float DefaultMasterVolume = 0.5f;

        /// <summary>
        /// Set by Awake or Ensure; the static properties and play methods all go through it.
        /// </summary>
        private static GameAudioService instance;
        private AudioSource musicSource;
        private AudioSource sfxSource;
        private AudioListener fallbackListener;

        public static GameAudioService Instance => instance;

        public static float MasterVolume
        {
            // Clamping on read keeps an out-of-range stored value within 0..1; with no saved key
            // the result is 0.5.
            get => Mathf.Clamp01(PlayerPrefs.GetFloat(MasterVolumeKey, DefaultMasterVolume));
            set
            {
                float clamped = Mathf.Clamp01(value);
                PlayerPrefs.SetFloat(MasterVolumeKey, clamped);
                // Save writes preferences to disk at once instead of waiting for the application
                // to quit.
                PlayerPrefs.Save();

                // Without an instance the value only lands in PlayerPrefs; the next ApplyVolume
                // reads it from there.
                if (instance != null)
                    instance.ApplyVolume();
            }
        }

        public static GameAudioService Ensure(Transform parent)
        {
            // Once an instance exists, the parent argument is ignored.
            if (instance != null) return instance;

            // The true argument lets an inactive child component be found, whose Awake may not
            // have run, so the setup steps are repeated below.
            GameAudioService existing =
                parent != null ? parent.GetComponentInChildren<GameAudioService>(true) : null;

            if (existing != null)
            {
                instance = existing;
                instance.EnsureSources();
                instance.EnsureAudioListener();
                instance.ApplyVolume();
                return instance;
            }

            GameObject go = new GameObject("KopV2GameAudioService");
            if (parent != null)
                go.transform.SetParent(parent, false);

            instance = go.AddComponent<GameAudioService>();
            instance.EnsureSources();
            instance.EnsureAudioListener();
            instance.ApplyVolume();

            return instance;
        }

        public static void PlayAttackHit()
        {
            // Sounds requested before Ensure or Awake has set an instance are dropped silently.
            if (instance == null) return;
            instance.PlaySfx(BattleFxAudioProvider.AttackHitSound);
        }

        public static void PlayHeal()
        {
            if (instance == null) return;
            instance.PlaySfx(BattleFxAudioProvider.HealSound);
        }

        public void StartBackgroundMusic()
        {
            EnsureSources();
            EnsureAudioListener();

            AudioClip clip = BattleFxAudioProvider.BackgroundMusic;
            // A missing clip stops whatever music is playing rather than leaving it running.
            if (clip == null)
            {
                if (musicSource != null)
                    musicSource.Stop();
                return;
            }

            // Calling again while the same clip plays leaves playback untouched instead of
            // restarting it.
            if (musicSource.clip == clip && musicSource.isPlaying)
                return;

            musicSource.clip = clip;
            musicSource.loop = true;
            musicSource.playOnAwake = false;
            musicSource.volume = MasterVolume;
            musicSource.Play();
        }

        private void Awake()
        {
            if (instance != null && instance != this)
            {
                // Destroys the whole GameObject, including any other components on it, not only
                // this duplicate.
                Destroy(gameObject);
                return;
            }

            instance = this;
            EnsureSources();
            EnsureAudioListener();
            ApplyVolume();
        }

        private void EnsureSources()
        {
            if (musicSource == null)
            {
                GameObject go = new GameObject("MusicSource");
                go.transform.SetParent(transform, false);
                musicSource = go.AddComponent<AudioSource>();
                musicSource.loop = true;
                musicSource.playOnAwake = false;
                // A spatialBlend of 0 makes playback fully 2D, so the child's position has no
                // effect.
                musicSource.spatialBlend = 0f;
            }

            if (sfxSource == null)
            {
                GameObject go = new GameObject("SfxSource");
                go.transform.SetParent(transform, false);
                sfxSource = go.AddComponent<AudioSource>();
                sfxSource.loop = false;
                sfxSource.playOnAwake = false;
                sfxSource.spatialBlend = 0f;
            }
        }

        private void EnsureAudioListener()
        {
            // Any enabled listener on an active object counts, the fallback included, so repeated
            // calls add nothing.
            if (AnyAudioListenerExists()) return;

            if (fallbackListener == null)
            {
                GameObject go = new GameObject("FallbackAudioListener");
                go.transform.SetParent(transform, false);
                fallbackListener = go.AddComponent<AudioListener>();
            }

            // Re-enabled in case it was disabled after it was created.
            fallbackListener.enabled = true;
        }

        private bool AnyAudioListenerExists()
        {
            AudioListener[] listeners = FindObjectsByType<AudioListener>(FindObjectsSortMode.None);
            if (listeners == null || listeners.Length == 0)
                return false;

            for (int i = 0; i < listeners.Length; i++)
            {
                if (listeners[i] != null && listeners[i].enabled && listeners[i].gameObject.activeInHierarchy)
                    return true;
            }

            return false;
        }

        private void ApplyVolume()
        {
            // Sources are rebuilt first so both of them receive the same volume.
            EnsureSources();

            float volume = MasterVolume;
            if (musicSource != null)
                musicSource.volume = volume;

            if (sfxSource != null)
                sfxSource.volume = volume;
        }

        private void PlaySfx(AudioClip clip)
        {
            // A null clip is ignored.
            if (clip == null) return;

            EnsureSources();
            // PlayOneShot multiplies this scale by the source volume, which ApplyVolume sets to
            // MasterVolume, so sounds play at the master volume.
            sfxSource.PlayOneShot(clip, 1f);
        }
    }
}
