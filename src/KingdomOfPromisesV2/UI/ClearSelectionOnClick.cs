/*
 * Stops a button from staying selected or tinted after it is pressed. Awake turns off its
 * navigation and colour transition, records the image's resting colour, and clears the selection
 * on every click. Pointer down, up and exit each start a coroutine that clears the selection again
 * on each of the next four frames. Each clear repaints the image with the resting colour, which an
 * owner such as CoronationScreen can replace through RememberNormalColor.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace KingdomOfPromisesV2.UI
{
    [RequireComponent(typeof(Button))]
    public class ClearSelectionOnClick : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        private Button button;
        private Image image;
        /// <summary>
        /// Resting colour used for repaints. It starts as the image colour at Awake and is replaced
        /// by RememberNormalColor.
        /// </summary>
        private Color normalColor;

        private void Awake()
        {
            button = GetComponent<Button>();
            image = GetComponent<Image>();

            if (image != null)
                normalColor = image.color;

            if (button != null)
            {
                var nav = button.navigation;
                // With navigation set to None, keyboard and gamepad navigation cannot move the
                // selection onto this button.
                nav.mode = Navigation.Mode.None;
                button.navigation = nav;

                // With no transition, the Button no longer tints the image itself, so
                // RepaintNormal sets the only colour the image gets.
                button.transition = Selectable.Transition.None;
                button.onClick.AddListener(ClearSelectionNow);
            }
        }

        public void RememberNormalColor(Color color)
        {
            normalColor = color;

            if (image != null)
                image.color = normalColor;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Every event starts a separate coroutine. Overlapping coroutines simply clear the
            // selection again.
            StartCoroutine(ClearSelectionForSeveralFrames());
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            StartCoroutine(ClearSelectionForSeveralFrames());
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            StartCoroutine(ClearSelectionForSeveralFrames());
        }

        private void ClearSelectionNow()
        {
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);

            RepaintNormal();
        }

        private System.Collections.IEnumerator ClearSelectionForSeveralFrames()
        {
            // The yield comes before each clear, so the four clears happen on the four frames
            // after the event, not in the event's own frame.
            for (int i = 0; i < 4; i++)
            {
                yield return null;
                ClearSelectionNow();
            }
        }

        private void RepaintNormal()
        {
            if (button == null || image == null)
                return;

            // The ColorTint branch only runs if something sets the transition back after Awake.
            // Otherwise the stored resting colour is used.
            if (button.transition == Selectable.Transition.ColorTint)
                image.color = button.colors.normalColor;
            else
                image.color = normalColor;
        }
    }
}
