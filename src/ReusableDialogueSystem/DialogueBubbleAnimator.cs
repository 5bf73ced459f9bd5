/*
 * Gives a dialogue bubble a slow, sine-based idle motion each frame: the whole target breathes in
 * scale, two blob pieces stretch and tilt on their own phases, the name tag hovers and the next
 * hint pulses. Base scales, rotations and the anchored position are captured in Awake and OnEnable
 * and written back in OnDisable, and every animated value multiplies those bases, so the motion
 * never accumulates from frame to frame. An optional emotion profile scales the wobble and
 * supplies the shake and punch sizes. Punch runs a coroutine that takes over the target's scale,
 * and Update leaves that scale alone until the coroutine clears its handle.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace ReusableDialogueSystem
{
    /// <summary>
    /// AC 타입 둥근 사각형 말풍선. 패널 위치는 고정하고 배경만 연출합니다. 타이핑 텍스트는 이 스크립트가 만들지 않습니다.
    /// </summary>
    public sealed class DialogueBubbleAnimator : MonoBehaviour
    {
        /// <summary>
        /// The whole bubble. Its scale is pulsed and punched, and its anchoredPosition is the only
        /// position this component writes. Reset and Awake fall back to this object's own
        /// RectTransform.
        /// </summary>
        [Header("Targets")]
        public RectTransform target;

        /// <summary>
        /// Optional pieces. Each one is null-checked everywhere it is used, so any of them can be
        /// left unassigned.
        /// </summary>
        public RectTransform topBlob;
        public RectTransform bottomBlob;
        public RectTransform nameTag;
        public RectTransform nextHint;

        /// <summary>
        /// When this is false, Update writes the captured base anchoredPosition every frame, so any
        /// other code that moves the target is overridden while this component is enabled.
        /// </summary>
        [Tooltip("OFF by default. Translation shake is not used for normal Animal Crossing-like text.")]
        public bool allowTranslationShake = false;

        /// <summary>
        /// Rest pose of each piece. Scale and rotation for a missing piece keep their identity
        /// defaults and are never applied.
        /// </summary>
        Vector3 _targetBaseScale = Vector3.one;
        Vector2 _targetBaseAnchoredPosition;
        Vector3 _topBaseScale = Vector3.one;
        Vector3 _bottomBaseScale = Vector3.one;
        Vector3 _nameBaseScale = Vector3.one;
        Vector3 _hintBaseScale = Vector3.one;

        Quaternion _topBaseRotation = Quaternion.identity;
        Quaternion _bottomBaseRotation = Quaternion.identity;
        Quaternion _nameBaseRotation = Quaternion.identity;

        [Header("AC-like Bubble Motion")]
        [Tooltip("Soft idle breathing speed. Keep slow.")]
        public float idleWobbleSpeed = 1.25f;
        /// <summary>
        /// Worked example: with 0.00055 and an emotion amount of 1, the target's scale swings
        /// between 0.99945 and 1.00055 times its base.
        /// </summary>
        [Tooltip("Scale amplitude for the whole bubble. 0.002 = 0.2% scale.")]
        public float idleWobbleScale = 0.00055f;
        [Tooltip("Extra independent scale wobble for blob pieces.")]
        public float blobWobbleScale = 0.0026f;
        [Tooltip("Tiny rotation for blob pieces. This must be subtle.")]
        public float blobRotationDegrees = 0.11f;
        [Tooltip("Small scale pop when a new line starts.")]
        public float punchDuration = 0.12f;
        [Tooltip("Maximum translation shake in UI pixels when allowTranslationShake is enabled.")]
        public float maxTranslationShakePixels = 0.35f;

        /// <summary>
        /// Non-null while a punch is running. Update uses it to decide whether it or the coroutine
        /// owns target.localScale.
        /// </summary>
        Coroutine _punchRoutine;
        EmotionProfile _emotion;
        bool _manualShake;

        void Reset()
        {
            target = transform as RectTransform;
        }

        void Awake()
        {
            if (target == null) target = transform as RectTransform;
            CaptureBaseTransform();
        }

        void OnEnable()
        {
            // Awake and OnEnable both capture, so the rest pose is refreshed on every enable, and
            // any changes made to the pieces while disabled become the new base.
            CaptureBaseTransform();
        }

        void OnDisable()
        {
            // Clearing the handle lets Update take back the target's scale once the component runs
            // again. The restore puts every piece back in its captured pose.
            _punchRoutine = null;
            RestoreBaseTransform();
        }

        void CaptureBaseTransform()
        {
            if (target == null) return;

            _targetBaseScale = target.localScale;
            _targetBaseAnchoredPosition = target.anchoredPosition;

            if (topBlob != null)
            {
                _topBaseScale = topBlob.localScale;
                _topBaseRotation = topBlob.localRotation;
            }

            if (bottomBlob != null)
            {
                _bottomBaseScale = bottomBlob.localScale;
                _bottomBaseRotation = bottomBlob.localRotation;
            }

            if (nameTag != null)
            {
                _nameBaseScale = nameTag.localScale;
                _nameBaseRotation = nameTag.localRotation;
            }

            if (nextHint != null)
            {
                _hintBaseScale = nextHint.localScale;
            }
        }

        void RestoreBaseTransform()
        {
            if (target != null)
            {
                target.localScale = _targetBaseScale;
                target.anchoredPosition = _targetBaseAnchoredPosition;
            }

            if (topBlob != null)
            {
                topBlob.localScale = _topBaseScale;
                topBlob.localRotation = _topBaseRotation;
            }

            if (bottomBlob != null)
            {
                bottomBlob.localScale = _bottomBaseScale;
                bottomBlob.localRotation = _bottomBaseRotation;
            }

            if (nameTag != null)
            {
                nameTag.localScale = _nameBaseScale;
                nameTag.localRotation = _nameBaseRotation;
            }

            if (nextHint != null)
            {
                nextHint.localScale = _hintBaseScale;
            }
        }

        void Update()
        {
            if (target == null) return;

            // A negative wobble amount is clamped to 0, which freezes all wobble. With no emotion
            // set, the full amount of 1 is used.
            float amount = Mathf.Max(0f, _emotion?.bubbleWobbleAmount ?? 1f);
            // Unscaled time keeps the bubble moving while Time.timeScale is 0, such as during a
            // pause.
            float t = Time.unscaledTime;

            // Main bubble: not frame-by-frame, not a bad "infinity" swing.
            // It uses low frequency sine only.
            float mainPulse = 1f + Mathf.Sin(t * idleWobbleSpeed) * idleWobbleScale * amount;

            // While a punch runs, the coroutine sets the scale, and writing it here would cancel
            // the pop.
            if (_punchRoutine == null)
            {
                target.localScale = _targetBaseScale * mainPulse;
            }

            // Top blob: AC-like soft drift, mostly vertical deformation + subtle opposite tilt.
            if (topBlob != null)
            {
                float p1 = Mathf.Sin(t * idleWobbleSpeed + 0.25f) * blobWobbleScale * amount;
                // Each axis uses its own speed and phase, so the blob never scales uniformly. Y
                // gets 75% of blobWobbleScale, for example ±0.00195 at the default 0.0026.
                float p2 = Mathf.Sin(t * (idleWobbleSpeed * 0.82f) + 1.1f) * blobWobbleScale * 0.75f * amount;
                float rot = Mathf.Sin(t * (idleWobbleSpeed * 0.55f) + 0.2f) * blobRotationDegrees * amount;

                // Vector3.Scale multiplies per axis against the stored base rather than the
                // current scale, which keeps the pose from drifting over time.
                topBlob.localScale = Vector3.Scale(_topBaseScale, new Vector3(1f + p1, 1f + p2, 1f));
                topBlob.localRotation = _topBaseRotation * Quaternion.Euler(0f, 0f, rot);
            }

            // Bottom blob: same philosophy, slightly different phase.
            if (bottomBlob != null)
            {
                float p1 = Mathf.Sin(t * (idleWobbleSpeed * 0.93f) + 2.0f) * blobWobbleScale * 0.72f * amount;
                float p2 = Mathf.Sin(t * (idleWobbleSpeed * 1.18f) + 0.65f) * blobWobbleScale * amount;
                // The negated amplitude makes the bottom blob tilt against the top blob, at 75% of
                // its angle.
                float rot = Mathf.Sin(t * (idleWobbleSpeed * 0.47f) + 1.4f) * -blobRotationDegrees * 0.75f * amount;

                bottomBlob.localScale = Vector3.Scale(_bottomBaseScale, new Vector3(1f + p1, 1f + p2, 1f));
                bottomBlob.localRotation = _bottomBaseRotation * Quaternion.Euler(0f, 0f, rot);
            }

            // Name tag and hint: almost still. Only tiny hover so text layout does not jump around.
            if (nameTag != null)
            {
                // These constants ignore the emotion amount and the inspector settings, so the
                // name tag only ever stretches ±0.4% on Y and tilts ±0.12 degrees.
                float y = 1f + Mathf.Sin(t * 1.7f + 0.5f) * 0.004f;
                nameTag.localScale = Vector3.Scale(_nameBaseScale, new Vector3(1f, y, 1f));
                nameTag.localRotation = _nameBaseRotation * Quaternion.Euler(0f, 0f, Mathf.Sin(t * 1.1f) * 0.12f);
            }

            if (nextHint != null)
            {
                // The hint pulses uniformly by ±4.5% at a fixed speed, also unaffected by the
                // emotion amount.
                float s = 1f + Mathf.Sin(t * 4.2f) * 0.045f;
                nextHint.localScale = _hintBaseScale * s;
            }

            if (allowTranslationShake)
            {
                // Worked example: with an emotion shake of 0 and manual shake on, the value
                // becomes 0.12. With an emotion shake of 0.5, it is capped at the default maximum
                // of 0.35 pixels.
                float shake = Mathf.Max(0f, _emotion?.bubbleShakeAmount ?? 0f);
                if (_manualShake) shake = Mathf.Max(shake, 0.12f);
                shake = Mathf.Min(shake, maxTranslationShakePixels);

                // Values at or below 0.001 snap the bubble back to its base position instead of
                // applying a shake too small to see.
                if (shake > 0.001f)
                {
                    // Two unrelated high frequencies make the jitter look irregular, and the
                    // vertical swing is 45% of the horizontal one.
                    Vector2 offset = new Vector2(
                        Mathf.Sin(t * 38f) * shake,
                        Mathf.Sin(t * 51f + 0.7f) * shake * 0.45f);
                    target.anchoredPosition = _targetBaseAnchoredPosition + offset;
                }
                else
                {
                    target.anchoredPosition = _targetBaseAnchoredPosition;
                }
            }
            else
            {
                target.anchoredPosition = _targetBaseAnchoredPosition;
            }
        }

        public void SetEmotion(EmotionProfile emotion)
        {
            _emotion = emotion;
        }

        public void SetManualShake(bool value)
        {
            _manualShake = value;
        }

        /// <summary>
        /// Calling this again during a punch stops the running coroutine and restarts the pop from
        /// zero, without stacking.
        /// </summary>
        public void Punch()
        {
            if (target == null) return;

            if (_punchRoutine != null)
            {
                StopCoroutine(_punchRoutine);
            }

            _punchRoutine = StartCoroutine(PunchRoutine());
        }

        IEnumerator PunchRoutine()
        {
            float t = 0f;
            // The punch size is clamped to between 1.000 and 1.006. Without an emotion it is
            // 1.002, and an emotion value of 1.01 becomes 1.006.
            float scale = Mathf.Clamp(_emotion?.bubblePunchScale ?? 1.002f, 1.000f, 1.006f);

            while (t < punchDuration)
            {
                t += Time.unscaledDeltaTime;
                float normalized = Mathf.Clamp01(t / punchDuration);
                // sin(normalized·π) goes 0 → 1 → 0. The scale peaks halfway through and, at the
                // final step where normalized is 1, lands back on the base scale.
                float wave = Mathf.Sin(normalized * Mathf.PI);
                target.localScale = _targetBaseScale * Mathf.Lerp(1f, scale, wave);
                yield return null;
            }

            // Handing the scale back to Update's idle pulse, which starts again from the next
            // frame.
            _punchRoutine = null;
        }
    }
}
