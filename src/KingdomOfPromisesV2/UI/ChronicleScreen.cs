/*
 * Shows two ending cards on the chronicle screen, one for each of two save-system achievements.
 * Bind turns off the older text chronicle objects, finds or builds an image and a label for each
 * card, and hooks the confirm button to Bus.ConfirmChronicle. Refresh reads both achievement flags
 * and passes each to ApplyEndingCard. An unlocked card shows its ending art and title; a locked
 * one shows a black box and "---". Refresh works on the fields Bind fills, and ApplyEndingCard
 * skips any of them that are null.
 */
using UnityEngine;
using UnityEngine.UI;

namespace KingdomOfPromisesV2.UI
{
    public class ChronicleScreen : ScreenBase
    {
        /// <summary>
        /// Set once in Bind. Any of these can be null when an existing object of the right name
        /// lacks the expected component.
        /// </summary>
        private Image trueKingImage;
        private Image zmeeustImage;
        private Text trueKingLabel;
        private Text zmeeustLabel;
        private Button confirmButton;

        /// <summary>
        /// Outline colour for card frames that this class creates itself; frames found in the scene
        /// keep their own look.
        /// </summary>
        private static readonly Color Gold = new Color(0.88f, 0.62f, 0.25f, 1f);
        private static readonly Color TextColor = new Color(0.95f, 0.92f, 0.84f, 1f);

        protected override void Bind(Transform root)
        {
            // Turns off the older text chronicle objects, where present, so only the card layout
            // is visible.
            HideOldTextChronicle(root);

            // Positions are local to root. The two 500-wide cards centred at x = -300 and 300 span
            // -550..-50 and 50..550, leaving a 100-unit gap between them.
            trueKingImage = FindOrCreateEndingImage(root, "ChronicleTrueKingImage", new Vector2(-300f, 45f), new Vector2(500f, 300f));
            zmeeustImage = FindOrCreateEndingImage(root, "ChronicleZmeeustImage", new Vector2(300f, 45f), new Vector2(500f, 300f));

            // Each image is 300 high and centred at y = 45, so it spans -105..195. A 40-high label
            // at y = -130 spans -150..-110, which sits 5 units below its card.
            trueKingLabel = FindOrCreateEndingLabel(root, "ChronicleTrueKingLabel", new Vector2(-300f, -130f), new Vector2(500f, 40f));
            zmeeustLabel = FindOrCreateEndingLabel(root, "ChronicleZmeeustLabel", new Vector2(300f, -130f), new Vector2(500f, 40f));

            confirmButton = Required<Button>(root, "ChronicleConfirmButton");

            // The listener is added only when the button was found.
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
        /// Picks the sprite from EndingArtProvider only for an unlocked card. The tint is white
        /// only when a sprite actually came back, so a locked card and an unlocked card without art
        /// both show as black. The label is checked separately, so an unlocked card with no art
        /// still shows its title.
        /// </summary>
        private void ApplyEndingCard(Image image, Text label, KingdomOfPromisesV2.Art.EndingArtKind kind, bool unlocked, string unlockedTitle)
        {
            if (image != null)
            {
                image.sprite = unlocked
                    ? KingdomOfPromisesV2.Art.EndingArtProvider.GetBackground(kind)
                    : null;

                image.color = unlocked && image.sprite != null
                    ? Color.white
                    : Color.black;

                image.preserveAspect = true;
                // Activated on every call, so the card shows even if the object found in the scene
                // was inactive.
                image.gameObject.SetActive(true);
            }

            if (label != null)
                label.text = unlocked ? unlockedTitle : "---";
        }

        /// <summary>
        /// An object found by name is returned as it is, and pos and size are ignored for it. Its
        /// Image may be null. A new object is parented with worldPositionStays false, so pos and
        /// size apply in root's local space.
        /// </summary>
        private Image FindOrCreateEndingImage(Transform root, string name, Vector2 pos, Vector2 size)
        {
            Transform existing = FindDeep(root, name);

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
            // Not a raycast target, so the card never takes clicks meant for the button.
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
            // Tries one built-in font and falls back to the other if the first lookup returns
            // null.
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

        /// <summary>
        /// Does nothing when no object of that name is found.
        /// </summary>
        private void HideObject(Transform root, string name)
        {
            Transform obj = FindDeep(root, name);

            if (obj != null)
                obj.gameObject.SetActive(false);
        }
    }
}
