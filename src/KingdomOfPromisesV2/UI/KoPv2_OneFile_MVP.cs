using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using KingdomOfPromisesV2.Core;
using KingdomOfPromisesV2.Data;
using KingdomOfPromisesV2.UI;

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

        /// <summary>
        /// The value is clamped to 0..1. Pass instant to jump without animation.
        /// </summary>
        public void SetTarget(float value, Color targetColor, bool instant = false)
        {
            if (image == null)
                image = GetComponent<Image>();

            if (rect == null)
                rect = GetComponent<RectTransform>();

            target = Mathf.Clamp01(value);
            color = targetColor;

            // The first call snaps to the value, so the bar does not animate up from empty when
            // first shown.
            if (!initialized || instant)
            {
                current = target;
                initialized = true;
            }

            Apply();
        }

        /// <summary>
        /// Eases toward the target at 1.65 of full height per second, so empty to full takes about
        /// 0.6 s. It uses unscaled time, so it still moves while Time.timeScale is 0.
        /// </summary>
        private void Update()
        {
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
            // The top anchor follows the fill fraction and offsets are zeroed. So current 0.4
            // covers exactly the bottom 40% of the parent.
            rect.anchorMax = new Vector2(1f, current);
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            // Near zero the bar goes fully transparent, so no sliver of color is left visible.
            image.color = current > 0.001f ? color : new Color(color.r, color.g, color.b, 0f);
        }
    }
}

namespace KingdomOfPromisesV2.UI
{
    /// <summary>
    /// A gallery of the two endings, each revealed only once its achievement is unlocked.
    /// </summary>
    public class ChronicleScreen : ScreenBase
    {
        private Image trueKingImage;
        private Image zmeeustImage;
        private Text trueKingLabel;
        private Text zmeeustLabel;
        private Button confirmButton;

        private static readonly Color Gold = new Color(0.88f, 0.62f, 0.25f, 1f);
        private static readonly Color TextColor = new Color(0.95f, 0.92f, 0.84f, 1f);

        protected override void Bind(Transform root)
        {
            // Older text-based chronicle objects are hidden so they do not overlap the ending
            // cards.
            HideOldTextChronicle(root);

            // Reuses scene objects by name and creates them only when absent. The two cards sit
            // mirrored at ±300 from center.
            trueKingImage = FindOrCreateEndingImage(root, "ChronicleTrueKingImage", new Vector2(-300f, 45f), new Vector2(500f, 300f));
            zmeeustImage = FindOrCreateEndingImage(root, "ChronicleZmeeustImage", new Vector2(300f, 45f), new Vector2(500f, 300f));

            trueKingLabel = FindOrCreateEndingLabel(root, "ChronicleTrueKingLabel", new Vector2(-300f, -130f), new Vector2(500f, 40f));
            zmeeustLabel = FindOrCreateEndingLabel(root, "ChronicleZmeeustLabel", new Vector2(300f, -130f), new Vector2(500f, 40f));

            confirmButton = Required<Button>(root, "ChronicleConfirmButton");

            if (confirmButton != null)
                confirmButton.onClick.AddListener(() => Bus.ConfirmChronicle());
        }

        public override void Refresh()
        {
            bool trueKing =
                KingdomOfPromisesV2.Core.KopV2SaveSystem.IsAchievementUnlocked("achievement_true_king");

            bool zmeeust =
                KingdomOfPromisesV2.Core.KopV2SaveSystem.IsAchievementUnlocked("achievement_dont_trust_close");

            ApplyEndingCard(
                trueKingImage,
                trueKingLabel,
                KingdomOfPromisesV2.Art.EndingArtKind.TrueKing,
                trueKing,
                "ИСТИННЫЙ КОРОЛЬ");

            ApplyEndingCard(
                zmeeustImage,
                zmeeustLabel,
                KingdomOfPromisesV2.Art.EndingArtKind.ZmeeustWins,
                zmeeust,
                "НЕ ДОВЕРЯЙ БЛИЖНЕМУ СВОЕМУ");
        }

        /// <summary>
        /// A locked card shows a black image with no sprite and "---". The image is re-activated
        /// every refresh.
        /// </summary>
        private void ApplyEndingCard(Image image, Text label, KingdomOfPromisesV2.Art.EndingArtKind kind, bool unlocked, string unlockedTitle)
        {
            if (image != null)
            {
                image.sprite = unlocked
                    ? KingdomOfPromisesV2.Art.EndingArtProvider.GetBackground(kind)
                    : null;

                // An unlocked ending whose art returns null still stays black.
                image.color = unlocked && image.sprite != null
                    ? Color.white
                    : Color.black;

                image.preserveAspect = true;
                image.gameObject.SetActive(true);
            }

            if (label != null)
                label.text = unlocked ? unlockedTitle : "---";
        }

        private Image FindOrCreateEndingImage(Transform root, string name, Vector2 pos, Vector2 size)
        {
            Transform existing = FindDeep(root, name);

            // An existing object without an Image yields null, which ApplyEndingCard tolerates.
            if (existing != null)
                return existing.GetComponent<Image>();

            var go = new GameObject(name);
            go.transform.SetParent(root, false);

            var rect = go.AddComponent<RectTransform>();
            rect.sizeDelta = size;
            rect.anchoredPosition = pos;

            var image = go.AddComponent<Image>();
            image.color = Color.black;
            image.preserveAspect = true;
            image.raycastTarget = false;

            var outline = go.AddComponent<Outline>();
            outline.effectColor = Gold;
            outline.effectDistance = new Vector2(2f, -2f);

            return image;
        }

        private Text FindOrCreateEndingLabel(Transform root, string name, Vector2 pos, Vector2 size)
        {
            Transform existing = FindDeep(root, name);

            if (existing != null)
                return existing.GetComponent<Text>();

            var go = new GameObject(name);
            go.transform.SetParent(root, false);

            var rect = go.AddComponent<RectTransform>();
            rect.sizeDelta = size;
            rect.anchoredPosition = pos;

            var text = go.AddComponent<Text>();
            text.text = "---";
            // Falls back to Arial.ttf when the first built-in font is not available.
            text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");

            if (text.font == null)
                text.font = Resources.GetBuiltinResource<Font>("Arial.ttf");

            text.fontSize = 22;
            text.fontStyle = FontStyle.Bold;
            text.alignment = TextAnchor.MiddleCenter;
            text.color = TextColor;
            text.raycastTarget = false;

            return text;
        }

        private void HideOldTextChronicle(Transform root)
        {
            HideObject(root, "ChronicleHeaderText");
            HideObject(root, "ChroniclePanel");
            HideObject(root, "ChronicleText");
        }

        private void HideObject(Transform root, string name)
        {
            Transform obj = FindDeep(root, name);

            if (obj != null)
                obj.gameObject.SetActive(false);
        }
    }
}

namespace KingdomOfPromisesV2.UI
{
    /// <summary>
    /// Keeps the button from staying highlighted or selected after a click. Navigation and
    /// transitions are turned off, and the selection is cleared.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class ClearSelectionOnClick : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        private Button button;
        private Image image;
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
                // Keyboard or gamepad navigation can no longer move the selection onto this
                // button.
                nav.mode = Navigation.Mode.None;
                button.navigation = nav;

                // With no transition, the image color changes only through code, and RepaintNormal
                // uses the stored normal color.
                button.transition = Selectable.Transition.None;
                button.onClick.AddListener(ClearSelectionNow);
            }
        }

        /// <summary>
        /// Screens that recolor the button call this so later repaints keep that color.
        /// </summary>
        public void RememberNormalColor(Color color)
        {
            normalColor = color;

            if (image != null)
                image.color = normalColor;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Clearing repeats over the next four frames, so a selection set later in the same
            // click is cleared too. A click starts several overlapping runs, which is harmless
            // because clearing twice does nothing more.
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

            // Awake sets the transition to None, so this branch applies only if the transition is
            // changed back afterwards.
            if (button.transition == Selectable.Transition.ColorTint)
                image.color = button.colors.normalColor;
            else
                image.color = normalColor;
        }
    }
}

namespace KingdomOfPromisesV2.UI
{
    /// <summary>
    /// Lets the player mark up to half of the taken promises, rounded up, for fulfillment. The
    /// others stay unfulfilled.
    /// </summary>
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
        /// There are exactly five slots, so points past the fifth non-capital one are never shown.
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
                int index = i;
                promiseButtons[i] = Required<Button>(root, "PromiseChoiceButton_" + i);
                promiseTexts[i] = Required<Text>(root, "PromiseChoiceText_" + i);
                promiseButtons[i].onClick.AddListener(() => TogglePromise(index));
            }
        }

        public override void Refresh()
        {
            GameState state = StateProvider();

            // The capital is filtered out, so slot i maps to the i-th remaining point.
            // TogglePromise applies the same filter and order, and the two must stay in step or a
            // click toggles the wrong promise.
            var points = ContentProvider()
                .Points
                .Where(p => p.PointId != "point_capital")
                .ToList();

            int promiseCount = state.PromisesTaken.Count;
            int limit = FulfillmentLimit(promiseCount);

            // Trimming happens before the count is read and drawn. If fewer promises are now
            // taken, extra selections drop from the end of the list, newest first.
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

                // A slot is hidden when it has no point, the point has no promise, or the promise
                // was not taken.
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

                // Hands the new state color to the helper. Its post-click repaint then restores
                // this color instead of the one read in Awake.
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

            if (index < 0 || index >= points.Count)
                return;

            MapPointDefinition point = points[index];

            if (string.IsNullOrEmpty(point.PromiseId) || !state.PromisesTaken.Contains(point.PromiseId))
                return;

            int limit = FulfillmentLimit(state.PromisesTaken.Count);

            // Deselecting is always allowed. Selecting past the limit is silently ignored, and the
            // screen still redraws.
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
        /// Returns half of the taken promises, rounded up: 5 gives 3, 4 gives 2, 1 gives 1, and 0
        /// or fewer gives 0.
        /// </summary>
        private int FulfillmentLimit(int promiseCount)
        {
            if (promiseCount <= 0)
                return 0;

            return Mathf.CeilToInt(promiseCount / 2f);
        }

        private void TrimSelectedPromises(GameState state, int limit)
        {
            while (state.PromisesSelectedForFulfillment.Count > limit)
                state.PromisesSelectedForFulfillment.RemoveAt(state.PromisesSelectedForFulfillment.Count - 1);
        }
    }
}

namespace KingdomOfPromisesV2.UI
{
    public class DefeatScreen : ScreenBase
    {
        private Text titleText;
        private Text bodyText;

        protected override void Bind(Transform root)
        {
            titleText = Required<Text>(root, "DefeatTitleText");
            bodyText = Required<Text>(root, "DefeatBodyText");

            var button = Required<Button>(root, "DefeatToMenuButton");
            button.onClick.AddListener(() => Bus.ConfirmDefeat());
        }

        public override void Refresh()
        {
            GameState state = StateProvider();
            var result = state.LastBattleResult;

            if (titleText != null)
                titleText.text = "ВЫ ПРОИГРАЛИ";

            // The battle summary line appears only when a last result exists.
            bodyText.text =
                "Поход завершён поражением.\n\n" +
                (result != null ? result.ShortSummary + "\n\n" : "") +
                "Принц пал, армия рассыпалась,\n" +
                "а корона удержала власть.\n\n" +
                "Вернись в главное меню и начни новый поход.";
        }
    }
}

namespace KingdomOfPromisesV2.UI
{
    public class EndingScreen : ScreenBase
    {
        private Image backgroundImage;
        private Text titleText;
        private Text bodyText;
        private Button confirmButton;

        protected override void Bind(Transform root)
        {
            // Must run before the Required lookups so generated objects can be found when the
            // scene lacks them.
            EnsureLayout(root);

            backgroundImage = Required<Image>(root, "EndingBackgroundImage");
            titleText = Required<Text>(root, "EndingTitleText");
            bodyText = Required<Text>(root, "EndingBodyText");
            confirmButton = Required<Button>(root, "EndingConfirmButton");

            if (confirmButton != null)
                confirmButton.onClick.AddListener(() => Bus.ConfirmEnding());
        }

        public override void Refresh()
        {
            GameState state = StateProvider();

            // The dark ending wins if the adviser gained any influence, a clean ending was ruled
            // out, or even one law was accepted. Only when all three fail does the true king
            // ending show. A null state also gives the true king ending.
            bool zmeeustEnding =
                state != null &&
                (
                    state.ZmeeustInfluence > 0 ||
                    !state.CleanEndingPossible ||
                    (state.AcceptedLawIds != null && state.AcceptedLawIds.Count > 0)
                );

            if (confirmButton != null)
            {
                Text label = confirmButton.GetComponentInChildren<Text>(true);

                if (label != null)
                    label.text = "В ГЛАВНОЕ МЕНЮ";
            }

            // Both branches set the text and the background, so switching endings leaves nothing
            // from the previous one.
            if (zmeeustEnding)
            {
                if (titleText != null)
                    titleText.text = "НЕ ВЕРЬ БЛИЖНЕМУ";

                if (bodyText != null)
                    bodyText.text =
                        "Пока ты воевал против короля, Змееуст использовал указы и набрал влияние в королевстве.\n\n" +
                        "Теперь он сбросил маску, убил принца и сам взял корону.";

                ApplyBackground(
    KingdomOfPromisesV2.Art.EndingArtKind.ZmeeustWins,
    "KopV2/Endings/ending_zmeeust",
    new Color(0.18f, 0.05f, 0.05f, 1f));
            }
            else
            {
                if (titleText != null)
                    titleText.text = "ИСТИННЫЙ КОРОЛЬ";

                if (bodyText != null)
                    bodyText.text =
                        "Принц прошёл путь без указов Змееуста, сверг старую власть и сохранил корону в своих руках.\n\n" +
                        "Теперь на троне сидит истинный король.";

                ApplyBackground(
    KingdomOfPromisesV2.Art.EndingArtKind.TrueKing,
    "KopV2/Endings/ending_true_king",
    new Color(0.14f, 0.1f, 0.04f, 1f));
            }
        }

        /// <summary>
        /// Tries the art provider, then the Resources path, then a flat fallback color with no
        /// sprite.
        /// </summary>
        private void ApplyBackground(
    KingdomOfPromisesV2.Art.EndingArtKind artKind,
    string resourcePath,
    Color fallbackColor)
        {
            if (backgroundImage == null)
                return;

            Sprite sprite = KingdomOfPromisesV2.Art.EndingArtProvider.GetBackground(artKind);

            if (sprite == null)
                sprite = Resources.Load<Sprite>(resourcePath);

            backgroundImage.sprite = sprite;
            // Aspect is not preserved, so the art stretches to fill the whole screen.
            backgroundImage.preserveAspect = false;
            backgroundImage.color = sprite != null
                ? Color.white
                : fallbackColor;
        }

        private void EnsureLayout(Transform root)
        {
            // Only the background's presence is checked. If it exists, nothing is built, so the
            // title, body and button must then already exist under the root.
            if (FindDeep(root, "EndingBackgroundImage") != null)
                return;

            GameObject backgroundGo = new GameObject("EndingBackgroundImage");
            backgroundGo.transform.SetParent(root, false);

            RectTransform backgroundRect = backgroundGo.AddComponent<RectTransform>();
            backgroundRect.anchorMin = Vector2.zero;
            backgroundRect.anchorMax = Vector2.one;
            backgroundRect.offsetMin = Vector2.zero;
            backgroundRect.offsetMax = Vector2.zero;

            Image backgroundImage = backgroundGo.AddComponent<Image>();
            backgroundImage.color = new Color(0.12f, 0.08f, 0.05f, 1f);

            // Creation order is draw order: background, then the 18% black shade, then the text
            // panel on top.
            GameObject shade = new GameObject("EndingShade");
            shade.transform.SetParent(root, false);
            RectTransform shadeRect = shade.AddComponent<RectTransform>();
            shadeRect.anchorMin = Vector2.zero;
            shadeRect.anchorMax = Vector2.one;
            shadeRect.offsetMin = Vector2.zero;
            shadeRect.offsetMax = Vector2.zero;

            Image shadeImage = shade.AddComponent<Image>();
            shadeImage.color = new Color(0f, 0f, 0f, 0.18f);
            shadeImage.raycastTarget = false;

            GameObject panel = new GameObject("EndingTextPanel");
            panel.transform.SetParent(root, false);
            RectTransform panelRect = panel.AddComponent<RectTransform>();
            // The panel spans 8–92% of the width and the bottom 3–30% of the height.
            panelRect.anchorMin = new Vector2(0.08f, 0.03f);
            panelRect.anchorMax = new Vector2(0.92f, 0.30f);
            panelRect.offsetMin = Vector2.zero;
            panelRect.offsetMax = Vector2.zero;

            Image panelImage = panel.AddComponent<Image>();
            panelImage.color = new Color(0.03f, 0.025f, 0.02f, 0.94f);

            Outline panelOutline = panel.AddComponent<Outline>();
            panelOutline.effectColor = new Color(0.85f, 0.67f, 0.33f, 1f);
            panelOutline.effectDistance = new Vector2(2f, -2f);

            CreateText(panel.transform, "EndingTitleText", "КОНЦОВКА", 30, FontStyle.Bold, new Vector2(0f, 68f), new Vector2(760f, 42f), new Color(0.95f, 0.83f, 0.58f, 1f), TextAnchor.MiddleCenter);
            CreateText(panel.transform, "EndingBodyText", "Текст концовки", 20, FontStyle.Normal, new Vector2(0f, 4f), new Vector2(780f, 112f), new Color(0.95f, 0.92f, 0.84f, 1f), TextAnchor.UpperLeft);
            CreateButton(panel.transform, "EndingConfirmButton", "В ГЛАВНОЕ МЕНЮ", new Vector2(0f, -76f), new Vector2(320f, 48f));
        }

        private void CreateText(Transform parent, string name, string textValue, int fontSize, FontStyle style, Vector2 pos, Vector2 size, Color color, TextAnchor anchor)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);

            RectTransform rect = go.AddComponent<RectTransform>();
            rect.sizeDelta = size;
            rect.anchoredPosition = pos;

            Text text = go.AddComponent<Text>();
            text.text = textValue;
            text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            if (text.font == null)
                text.font = Resources.GetBuiltinResource<Font>("Arial.ttf");

            text.fontSize = fontSize;
            text.fontStyle = style;
            text.color = color;
            text.alignment = anchor;
            text.horizontalOverflow = HorizontalWrapMode.Wrap;
            // Body text that is too long spills below its box instead of being cut off.
            text.verticalOverflow = VerticalWrapMode.Overflow;
            text.raycastTarget = false;
        }

        private void CreateButton(Transform parent, string name, string caption, Vector2 pos, Vector2 size)
        {
            GameObject buttonGo = new GameObject(name);
            buttonGo.transform.SetParent(parent, false);

            RectTransform buttonRect = buttonGo.AddComponent<RectTransform>();
            buttonRect.sizeDelta = size;
            buttonRect.anchoredPosition = pos;

            Image buttonImage = buttonGo.AddComponent<Image>();
            buttonImage.color = new Color(0.26f, 0.17f, 0.1f, 1f);

            Button button = buttonGo.AddComponent<Button>();
            // Every tint state is white, so the button keeps its own image color when hovered,
            // pressed or selected.
            ColorBlock colors = button.colors;
            colors.normalColor = Color.white;
            colors.highlightedColor = Color.white;
            colors.pressedColor = Color.white;
            colors.selectedColor = Color.white;
            button.colors = colors;

            Outline outline = buttonGo.AddComponent<Outline>();
            outline.effectColor = new Color(0.85f, 0.67f, 0.33f, 1f);
            outline.effectDistance = new Vector2(1f, -1f);

            CreateText(buttonGo.transform, name + "Label", caption, 18, FontStyle.Bold, Vector2.zero, size, new Color(0.95f, 0.91f, 0.82f, 1f), TextAnchor.MiddleCenter);
        }
    }
}
