/*
 * Lets the player pick which of their taken promises to keep, up to half of them rounded up. Bind
 * wires five fixed slot buttons to TogglePromise and the confirm button to Bus.ConfirmCoronation.
 * Refresh rebuilds the list of map points without the capital and trims the selection to the
 * limit. It then rewrites the header count and shows a slot only where that point's promise was
 * taken. TogglePromise rebuilds the same filtered list, so a slot index maps to the same point,
 * changes state.PromisesSelectedForFulfillment and calls Refresh. The selection lives in the
 * shared GameState, not in this screen.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using KingdomOfPromisesV2.Data;

namespace KingdomOfPromisesV2.UI
{
    public class CoronationScreen : ScreenBase
    {
        private Text coronationText;
        private Button confirmButton;

        private static readonly Color PromiseFulfillColor =
            new Color(0.06f, 0.16f, 0.075f, 1f);

        private static readonly Color PromiseBreakColor =
            new Color(0.018f, 0.032f, 0.05f, 1f);

        private static readonly Color Gold =
            new Color(0.88f, 0.62f, 0.25f, 1f);

        private static readonly Color GoldDark =
            new Color(0.42f, 0.28f, 0.1f, 1f);

        private static readonly Color TextNormal =
            new Color(0.86f, 0.79f, 0.66f, 1f);

        /// <summary>
        /// Five slots in a fixed order. Points past the fifth entry in the filtered list never get
        /// a slot.
        /// </summary>
        private readonly Button[] promiseButtons = new Button[5];
        private readonly Text[] promiseTexts = new Text[5];

        protected override void Bind(Transform root)
        {
            coronationText = Required<Text>(root, "CoronationText");
            confirmButton = Required<Button>(root, "CoronationConfirmButton");

            confirmButton.onClick.AddListener(() => Bus.ConfirmCoronation());
            SetButtonText(confirmButton, "УТВЕРДИТЬ");

            for (int i = 0; i < 5; i++)
            {
                // Copies the loop variable so each listener captures its own slot number rather
                // than the final value of i.
                int index = i;
                promiseButtons[i] = Required<Button>(root, "PromiseChoiceButton_" + i);
                promiseTexts[i] = Required<Text>(root, "PromiseChoiceText_" + i);
                promiseButtons[i].onClick.AddListener(() => TogglePromise(index));
            }
        }

        public override void Refresh()
        {
            GameState state = StateProvider();

            // This filter must match the one in TogglePromise, or slot indices would point at
            // different map points.
            var points = ContentProvider()
                .Points
                .Where(p => p.PointId != "point_capital")
                .ToList();

            int promiseCount = state.PromisesTaken.Count;
            int limit = FulfillmentLimit(promiseCount);

            // Trimming happens before counting. For example, 3 taken promises give a limit of 2,
            // so a stored selection of 3 loses its last entry and the header shows 2 / 2.
            TrimSelectedPromises(state, limit);
            int selectedCount = state.PromisesSelectedForFulfillment.Count;

            coronationText.text =
                "Старый король свергнут.\n\n" +
                "Выбери, какие обещания выполнить.\n" +
                "Остальные станут долгами новой короны.\n\n" +
                "Выбрано: " + selectedCount + " / " + limit;

            for (int i = 0; i < 5; i++)
            {
                var point = i < points.Count ? points[i] : null;

                // A slot is hidden when no point maps to it, the point has no promise, or the
                // promise was not taken.
                if (point == null || string.IsNullOrEmpty(point.PromiseId) || !state.PromisesTaken.Contains(point.PromiseId))
                {
                    promiseButtons[i].gameObject.SetActive(false);
                    continue;
                }

                promiseButtons[i].gameObject.SetActive(true);

                bool fulfilled =
                    state.PromisesSelectedForFulfillment.Contains(point.PromiseId);

                promiseButtons[i].interactable = true;

                promiseTexts[i].text =
                    point.Title + "\n" +
                    (fulfilled ? "✓ ВЫПОЛНИТЬ ОБЕЩАНИЕ" : "— НЕ ВЫПОЛНЯТЬ");

                Color targetColor = fulfilled
                    ? PromiseFulfillColor
                    : PromiseBreakColor;

                Image promiseImage =
                    promiseButtons[i].GetComponent<Image>();

                if (promiseImage != null)
                    promiseImage.color = targetColor;

                promiseTexts[i].color =
                    fulfilled ? Gold : TextNormal;

                Outline promiseOutline =
                    promiseButtons[i].GetComponent<Outline>();

                if (promiseOutline != null)
                {
                    promiseOutline.effectColor =
                        fulfilled ? Gold : GoldDark;

                    promiseOutline.effectDistance =
                        fulfilled
                            ? new Vector2(2f, -2f)
                            : new Vector2(1f, -1f);
                }

                // Hands the state colour to ClearSelectionOnClick so its repaints use it instead
                // of the colour the image had at Awake.
                ClearSelectionOnClick clear =
                    promiseButtons[i].GetComponent<ClearSelectionOnClick>();

                if (clear != null)
                    clear.RememberNormalColor(targetColor);
            }
        }

        private void TogglePromise(int index)
        {
            GameState state = StateProvider();

            var points = ContentProvider()
                .Points
                .Where(p => p.PointId != "point_capital")
                .ToList();

            // Guards against slots with no matching point.
            if (index < 0 || index >= points.Count)
                return;

            MapPointDefinition point = points[index];

            if (string.IsNullOrEmpty(point.PromiseId) || !state.PromisesTaken.Contains(point.PromiseId))
                return;

            int limit = FulfillmentLimit(state.PromisesTaken.Count);

            // A selected promise is always removed. An unselected one is added only while under
            // the limit, so at the limit a click only calls Refresh.
            if (state.PromisesSelectedForFulfillment.Contains(point.PromiseId))
            {
                state.PromisesSelectedForFulfillment.Remove(point.PromiseId);
            }
            else if (state.PromisesSelectedForFulfillment.Count < limit)
            {
                state.PromisesSelectedForFulfillment.Add(point.PromiseId);
            }

            Refresh();
        }

        private void SetButtonText(Button button, string value)
        {
            if (button == null)
                return;

            Text text = button.GetComponentInChildren<Text>(true);

            if (text != null)
                text.text = value;
        }

        /// <summary>
        /// Half the promise count, rounded up: 1 gives 1, 4 gives 2, 5 gives 3. Zero or a negative
        /// count gives 0.
        /// </summary>
        private int FulfillmentLimit(int promiseCount)
        {
            if (promiseCount <= 0)
                return 0;

            return Mathf.CeilToInt(promiseCount / 2f);
        }

        /// <summary>
        /// Removes entries from the end of the list until the count fits the limit.
        /// </summary>
        private void TrimSelectedPromises(GameState state, int limit)
        {
            while (state.PromisesSelectedForFulfillment.Count > limit)
                state.PromisesSelectedForFulfillment.RemoveAt(state.PromisesSelectedForFulfillment.Count - 1);
        }
    }
}
