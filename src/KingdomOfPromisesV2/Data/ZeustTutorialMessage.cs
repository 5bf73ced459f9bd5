/*
 * Serializable tutorial message with trigger, text, emotion, an optional highlight target and a
 * click wait; it is skippable and shown once by default.
 */
using UnityEngine;

namespace KingdomOfPromisesV2.Data
{
    [System.Serializable]
    public class ZeustTutorialMessage
    {
        public string MessageId;
        public ZeustTrigger Trigger;
        public string Text;
        public ZeustEmotion Emotion;

        public string HighlightTargetId;
        public bool WaitForTargetClick;
        public bool CanBeSkipped = true;
        public bool ShowOnlyOnce = true;
    }
}
