/*
 * Animates one HP fill image. SetTarget stores a clamped fraction and a colour, and Update slides
 * the shown fraction toward it by 1.65 of the full bar per second of unscaled time. A full drain
 * therefore takes about 0.6 s and keeps running while Time.timeScale is zero. The first call, or
 * one marked instant, snaps to the target instead.
 */
using UnityEngine;
using UnityEngine.UI;

namespace KingdomOfPromisesV2.UI
{
    public class BattleHpFillBar : MonoBehaviour
    {
        private Image image;
        private RectTransform rect;
        private float current;
        private float target;

        private Color color;
        private bool initialized;

        public void SetTarget(float value, Color targetColor, bool instant = false)
        {
            if (image == null)
                image = GetComponent<Image>();

            if (rect == null)
                rect = GetComponent<RectTransform>();

            target = Mathf.Clamp01(value);
            color = targetColor;

            if (!initialized || instant)
            {
                current = target;
                initialized = true;
            }

            Apply();
        }

        private void Update()
        {
            // Nothing moves before the first SetTarget.
            if (!initialized || rect == null)
                return;

            // Медленное, но заметное перетекание HP-поля.
            // Не мгновенно скачет, а выглядит как вода между сообщающимися сосудами.
            current = Mathf.MoveTowards(current, target, Time.unscaledDeltaTime * 1.65f);

            Apply();
        }

        private void Apply()
        {
            if (image == null)
                image = GetComponent<Image>();

            if (rect == null)
                rect = GetComponent<RectTransform>();

            if (image == null || rect == null)
                return;

            // Заливка строго снизу вверх.
            rect.anchorMin = Vector2.zero;
            // The top anchor at the fraction fills the parent from the bottom: 0.4 covers its
            // lower 40 percent.
            rect.anchorMax = new Vector2(1f, current);
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            // A fill at or below 0.001 turns fully transparent, so no sliver is left.
            image.color = current > 0.001f ? color : new Color(color.r, color.g, color.b, 0f);
        }
    }
}
