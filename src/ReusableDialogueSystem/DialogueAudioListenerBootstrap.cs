/*
 * Makes sure the scene has an AudioListener: when none is found, it enables one on the main
 * camera, adding the component if it is absent, or otherwise on this object itself.
 */
using UnityEngine;

namespace ReusableDialogueSystem
{
    // Ensures that at least one active AudioListener exists in the scene.
    public sealed class DialogueAudioListenerBootstrap : MonoBehaviour
    {
        void Awake() { EnsureListener(); }
        void OnEnable() { EnsureListener(); }

        private void EnsureListener()
        {
            var listeners = FindObjectsByType<AudioListener>(FindObjectsSortMode.None);
            // Any existing listener ends the check, so a scene that already has one is left
            // untouched.
            if (listeners.Length > 0) return;

            var main = Camera.main;
            if (main != null)
            {
                var listener = main.GetComponent<AudioListener>();
                if (listener == null) listener = main.gameObject.AddComponent<AudioListener>();
                listener.enabled = true;
                return;
            }

            var fallback = GetComponent<AudioListener>();
            if (fallback == null) fallback = gameObject.AddComponent<AudioListener>();
            fallback.enabled = true;
        }
    }
}
