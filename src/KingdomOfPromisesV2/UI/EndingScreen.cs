/*
 * Picks one of two endings from GameState and shows its title, body text and background. Bind
 * first builds a default layout if the scene lacks one, then looks up the named objects and hooks
 * the confirm button to Bus.ConfirmEnding. Refresh chooses the ending and asks ApplyBackground for
 * art. ApplyBackground tries EndingArtProvider, then a Resources path, then a plain fallback
 * colour. The text, button and background objects are built by name, and those are the same names
 * Bind looks up.
 */
using UnityEngine;
using UnityEngine.UI;
using KingdomOfPromisesV2.Data;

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
            // Runs before the lookups so the named objects exist even in a scene that does not
            // contain them.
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

            // Any one condition is enough. For example, influence 0, CleanEndingPossible true and
            // no accepted laws gives the true-king ending, while a single accepted law gives the
            // other one. A null AcceptedLawIds counts as none, and a null state gives the
            // true-king ending.
            bool zmeeustEnding =
                state != null &&
                (
                    state.ZmeeustInfluence > 0 ||
                    !state.CleanEndingPossible ||
                    (state.AcceptedLawIds != null && state.AcceptedLawIds.Count > 0)
                );

            if (confirmButton != null)
            {
                // Passing true also finds the label on an inactive child. The caption is rewritten
                // on every Refresh.
                Text label = confirmButton.GetComponentInChildren<Text>(true);

                if (label != null)
                    label.text = "В ГЛАВНОЕ МЕНЮ";
            }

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
        /// Art from EndingArtProvider comes first, and the Resources path is loaded only when that
        /// returns null. A white tint leaves sprite colours unchanged. With no sprite, the image
        /// becomes a flat fill of fallbackColor. preserveAspect false stretches the sprite over the
        /// whole rect.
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
            backgroundImage.preserveAspect = false;
            backgroundImage.color = sprite != null
                ? Color.white
                : fallbackColor;
        }

        private void EnsureLayout(Transform root)
        {
            // Only the background is checked. If it exists, none of the other objects are created.
            if (FindDeep(root, "EndingBackgroundImage") != null)
                return;

            // Anchors 0..1 with zero offsets make the rect cover root exactly.
            GameObject backgroundGo = new GameObject("EndingBackgroundImage");
            backgroundGo.transform.SetParent(root, false);

            RectTransform backgroundRect = backgroundGo.AddComponent<RectTransform>();
            backgroundRect.anchorMin = Vector2.zero;
            backgroundRect.anchorMax = Vector2.one;
            backgroundRect.offsetMin = Vector2.zero;
            backgroundRect.offsetMax = Vector2.zero;

            Image backgroundImage = backgroundGo.AddComponent<Image>();
            backgroundImage.color = new Color(0.12f, 0.08f, 0.05f, 1f);

            // Created after the background, so it draws on top of it. Its alpha of 0.18 darkens
            // the art slightly without blocking clicks.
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

            // The anchors are fractions of root: 8%..92% of the width and 3%..30% of the height.
            // On a 1920x1080 root that is a 1612.8x291.6 strip along the bottom.
            GameObject panel = new GameObject("EndingTextPanel");
            panel.transform.SetParent(root, false);
            RectTransform panelRect = panel.AddComponent<RectTransform>();
            panelRect.anchorMin = new Vector2(0.08f, 0.03f);
            panelRect.anchorMax = new Vector2(0.92f, 0.30f);
            panelRect.offsetMin = Vector2.zero;
            panelRect.offsetMax = Vector2.zero;

            Image panelImage = panel.AddComponent<Image>();
            panelImage.color = new Color(0.03f, 0.025f, 0.02f, 0.94f);

            Outline panelOutline = panel.AddComponent<Outline>();
            panelOutline.effectColor = new Color(0.85f, 0.67f, 0.33f, 1f);
            panelOutline.effectDistance = new Vector2(2f, -2f);

            // Local to the panel centre: the title spans y 47..89, the body -52..60 and the button
            // -100..-52. On the 291.6-high panel above (±145.8) all three fit with no overlap.
            CreateText(panel.transform, "EndingTitleText", "КОНЦОВКА", 30, FontStyle.Bold, new Vector2(0f, 68f), new Vector2(760f, 42f), new Color(0.95f, 0.83f, 0.58f, 1f), TextAnchor.MiddleCenter);
            CreateText(panel.transform, "EndingBodyText", "Текст концовки", 20, FontStyle.Normal, new Vector2(0f, 4f), new Vector2(780f, 112f), new Color(0.95f, 0.92f, 0.84f, 1f), TextAnchor.UpperLeft);
            CreateButton(panel.transform, "EndingConfirmButton", "В ГЛАВНОЕ МЕНЮ", new Vector2(0f, -76f), new Vector2(320f, 48f));
        }

        /// <summary>
        /// Wraps text horizontally but lets it run past the bottom of its rect, so long body text
        /// is not cut off. The text does not take raycasts.
        /// </summary>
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
            text.verticalOverflow = VerticalWrapMode.Overflow;
            text.raycastTarget = false;
        }

        /// <summary>
        /// Button's colour tint multiplies the image colour. With every state colour set to white,
        /// the brown image looks the same when hovered, pressed or selected. The caption is a child
        /// text that fills the button, and Refresh finds it through GetComponentInChildren.
        /// </summary>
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
