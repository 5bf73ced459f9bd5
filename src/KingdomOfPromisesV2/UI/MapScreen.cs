/*
 * Runs the campaign map screen. Bind looks up named UI elements under a root transform once and
 * wires their clicks to Bus requests. Refresh then rebuilds everything from the current game state
 * and content database: it picks a default selected point and updates the run header and the
 * orders button. It restyles each point button by whether it is completed or available, and shows
 * baked point art where a sprite exists. Last, it moves the army marker and fills the detail
 * panel, intel text and enter button for the selected point. Bind must run before Refresh, because
 * Refresh reads only the fields and dictionaries that Bind fills.
 */
using System.Collections.Generic;
using KingdomOfPromisesV2.Art;
using KingdomOfPromisesV2.Core;
using KingdomOfPromisesV2.Data;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace KingdomOfPromisesV2.UI
{
    public class MapScreen : ScreenBase
    {
        /// <summary>
        /// Base colors for button images; SetPointButtonVisual and RefreshOrdersButton pick one,
        /// and each choice is also passed to ClearSelectionOnClick through RememberNormalColor.
        /// </summary>
        private static readonly Color ButtonDark = new Color(0.018f, 0.032f, 0.050f, 1f);
        private static readonly Color ButtonSelected = new Color(0.055f, 0.065f, 0.050f, 1f);
        private static readonly Color ButtonLocked = new Color(0.030f, 0.030f, 0.030f, 1f);
        /// <summary>
        /// Outline colors: Gold marks the selected point button and GoldDark every other point
        /// button.
        /// </summary>
        private static readonly Color Gold = new Color(0.88f, 0.62f, 0.25f, 1f);
        private static readonly Color GoldDark = new Color(0.42f, 0.28f, 0.10f, 1f);

        /// <summary>
        /// Keyed by PointId and filled only in Bind; Refresh skips any content point that has no
        /// entry here.
        /// </summary>
        private Dictionary<string, Button> pointButtons = new Dictionary<string, Button>();
        /// <summary>
        /// Per-point art image inside each button; an entry can be null when an existing art child
        /// has no Image, so ApplyPointButtonArt checks for that.
        /// </summary>
        private Dictionary<string, Image> pointArtImages = new Dictionary<string, Image>();
        /// <summary>
        /// Can be null when an existing PointPreviewImage object lacks an Image component;
        /// ApplySelectedPointPreview returns early in that case.
        /// </summary>
        private Image pointPreviewImage;
        private Text pointTitle;
        private Text pointState;
        private Text pointDescription;
        private Text intelText;
        private Text runInfoText;
        private RectTransform armyMarkerRect;
        private Text armyMarkerText;
        private Button enterButton;
        private Button armyButton;
        private Button ordersButton;
        private Button mapTabButton;
        private Button codexButton;
        private Text ordersButtonText;

        protected override void Bind(Transform root)
        {
            pointTitle = Required<Text>(root, "PointTitleText");
            pointState = Required<Text>(root, "PointStateText");
            pointDescription = Required<Text>(root, "PointDescriptionText");
            intelText = Required<Text>(root, "IntelText");
            runInfoText = Required<Text>(root, "RunInfoText");
            armyMarkerText = Required<Text>(root, "ArmyMarkerText");
            // The marker is moved by setting the anchoredPosition of this RectTransform in
            // RefreshArmyMarker.
            armyMarkerRect = armyMarkerText.GetComponent<RectTransform>();
            enterButton = Required<Button>(root, "EnterButton");
            armyButton = Required<Button>(root, "ArmyButton");
            armyButton.onClick.AddListener(() => Bus.RequestArmy());
            ordersButton = Required<Button>(root, "OrdersButton");
            // Label rewritten by RefreshOrdersButton, which checks it for null because the button
            // may have no child Text.
            ordersButtonText = ordersButton.GetComponentInChildren<Text>();
            // The law to rewrite is looked up again at click time, so the click follows the state
            // as it is then, not as it was at Bind.
            ordersButton.onClick.AddListener(OpenFirstActiveLawRewrite);
            mapTabButton = Required<Button>(root, "MapTabButton");
            mapTabButton.onClick.AddListener(() => Bus.RequestMap());
            codexButton = Required<Button>(root, "CodexButton");
            // The codex button is disabled here and gets no click handler.
            codexButton.interactable = false;
            // The placeholders are hidden, but PointPreviewPlaceholder is left alone because
            // FindOrCreatePointPreviewImage copies its layout.
            HideIfExists(root, "MapArtPlaceholder");
            pointPreviewImage = FindOrCreatePointPreviewImage(root);
            HideIfExists(root, "PreviewText");
            HideAllTopOrnaments(root);

            // Each content point needs a button named PointId plus "_Button"; for example,
            // point_village needs "point_village_Button".
            foreach (MapPointDefinition point in ContentProvider().Points)
            {
                Button button = Required<Button>(root, point.PointId + "_Button");
                // The lambda captures this id string rather than the point object, so each button
                // selects its own point.
                string captured = point.PointId;
                button.onClick.AddListener(() => Bus.SelectPoint(captured));
                pointButtons[captured] = button;
                pointArtImages[captured] = FindOrCreatePointButtonImage(button);
            }
        }

        public override void Refresh()
        {
            GameState state = StateProvider();
            KopV2ContentDatabase content = ContentProvider();
            // An empty selection defaults to the first content point, which requires content to
            // hold at least one point.
            if (string.IsNullOrEmpty(state.SelectedPointId))
            {
                state.SelectedPointId = content.Points[0].PointId;
            }

            // Any phase other than Act1 shows the second-campaign label.
            runInfoText.text = "АКТ: "
                + (state.Phase == RunPhase.Act1 ? "ВОССТАНИЕ" : "ВТОРОЙ ПОХОД")
                + "\nОпыт армии: "
                + state.ArmyXp;
            RefreshOrdersButton(state, content);

            foreach (MapPointDefinition point in content.Points)
            {
                if (!pointButtons.TryGetValue(point.PointId, out Button button))
                {
                    continue;
                }

                Text text = button.GetComponentInChildren<Text>();
                bool completed = state.IsPointCompleted(point.PointId);
                bool available = IsPointAvailable(point, state, content);
                bool isSelected = point.PointId == state.SelectedPointId;
                // The button is clickable when the point is available or completed; in practice
                // only the capital is locked, until every other point is completed.
                button.interactable = available || completed;
                SetPointButtonVisual(button, isSelected, available, completed);
                // When baked art is shown, the label is blanked so text does not overlay the art;
                // otherwise a completed point shows its title followed by the completed marker.
                bool usesBakedArt = ApplyPointButtonArt(point, state, available || completed);
                text.text = usesBakedArt
                    ? ""
                    : point.Title
                        + (completed ? "\n✓ завершено" : (available ? "\nдоступно" : "\nзакрыто"));
            }

            // This runs after the selection default above, so the marker normally sits on the
            // selected point.
            RefreshArmyMarker(state, content);

            // GetPoint can return null for an unknown id; the detail panel and enter button then
            // keep their previous contents.
            MapPointDefinition selected = content.GetPoint(state.SelectedPointId);
            if (selected == null)
            {
                return;
            }

            // Entry needs the point to be available and not yet completed; for example, the
            // capital is not enterable before all other points are done, and a finished village is
            // not enterable again.
            bool canEnter = IsPointAvailable(selected, state, content) && !state.IsPointCompleted(selected.PointId);
            pointTitle.text = selected.Title;
            pointState.text = RuntimeStateText(state.GetPointRuntimeState(selected.PointId));
            pointDescription.text = BuildPointDescription(selected, state.GetPointRuntimeState(selected.PointId));
            ApplySelectedPointPreview(selected, state);
            intelText.text = BuildIntel(selected.Intel, state);
            enterButton.interactable = canEnter;
            // Old listeners are removed first, so each Refresh leaves exactly one enter handler;
            // without this, repeated refreshes would stack handlers and one click would send
            // several enter requests.
            enterButton.onClick.RemoveAllListeners();
            enterButton.onClick.AddListener(() => Bus.RequestEnterPoint(selected.PointId));
        }

        /// <summary>
        /// Reuses an existing PointPreviewImage so repeated binding does not duplicate it.
        /// Otherwise it creates one as the next sibling of PointPreviewPlaceholder, copying its
        /// anchors, pivot, size and position so the image draws over the placeholder. Without a
        /// placeholder, it falls back to a 285 by 82 rect at (452, 205) under root.
        /// </summary>
        private Image FindOrCreatePointPreviewImage(Transform root)
        {
            Transform existing = FindDeep(root, "PointPreviewImage");
            if (existing != null)
            {
                return existing.GetComponent<Image>();
            }

            Transform placeholder = FindDeep(root, "PointPreviewPlaceholder");
            Transform parent = placeholder != null ? placeholder.parent : root;
            GameObject imageObject = new GameObject("PointPreviewImage");
            imageObject.transform.SetParent(parent, false);
            RectTransform rect = imageObject.AddComponent<RectTransform>();
            if (placeholder != null)
            {
                RectTransform placeholderRect = placeholder.GetComponent<RectTransform>();
                if (placeholderRect != null)
                {
                    rect.anchorMin = placeholderRect.anchorMin;
                    rect.anchorMax = placeholderRect.anchorMax;
                    rect.pivot = placeholderRect.pivot;
                    rect.sizeDelta = placeholderRect.sizeDelta;
                    rect.anchoredPosition = placeholderRect.anchoredPosition;
                }

                imageObject.transform.SetSiblingIndex(placeholder.GetSiblingIndex() + 1);
            }
            else
            {
                rect.sizeDelta = new Vector2(285f, 82f);
                rect.anchoredPosition = new Vector2(452f, 205f);
            }

            // The image starts hidden and clear, and ignores raycasts so it never blocks clicks;
            // ApplySelectedPointPreview shows it once a sprite is found.
            Image image = imageObject.AddComponent<Image>();
            image.preserveAspect = true;
            image.raycastTarget = false;
            image.color = Color.clear;
            image.gameObject.SetActive(false);
            return image;
        }

        /// <summary>
        /// Reuses or creates an art image that stretches across the button with a 3-unit inset on
        /// every edge. It is placed as the first child so the label and other children render above
        /// it.
        /// </summary>
        private Image FindOrCreatePointButtonImage(Button button)
        {
            if (button == null)
            {
                return null;
            }

            Transform existing = FindDeep(button.transform, "MapPointArtImage");
            if (existing != null)
            {
                return existing.GetComponent<Image>();
            }

            GameObject imageObject = new GameObject("MapPointArtImage");
            imageObject.transform.SetParent(button.transform, false);
            RectTransform rect = imageObject.AddComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = new Vector2(3f, 3f);
            rect.offsetMax = new Vector2(-3f, -3f);

            Image image = imageObject.AddComponent<Image>();
            image.preserveAspect = true;
            image.raycastTarget = false;
            image.color = Color.clear;
            image.gameObject.SetActive(false);
            imageObject.transform.SetAsFirstSibling();
            return image;
        }

        /// <summary>
        /// Returns true only when the art is both allowed to show and a sprite exists; Refresh uses
        /// this result to blank the button label. A missing sprite hides the image and clears its
        /// color.
        /// </summary>
        private bool ApplyPointButtonArt(MapPointDefinition point, GameState state, bool visible)
        {
            if (point == null || state == null)
            {
                return false;
            }

            if (!pointArtImages.TryGetValue(point.PointId, out Image image) || image == null)
            {
                return false;
            }

            // The burned or normal variant is chosen by ShouldUseBurnedPointArt for this point.
            Sprite sprite = MapPointArtProvider.GetSprite(point.PointId, ShouldUseBurnedPointArt(point, state));
            image.sprite = sprite;
            image.color = sprite != null ? Color.white : Color.clear;
            image.gameObject.SetActive(visible && sprite != null);
            return visible && sprite != null;
        }

        private void ApplySelectedPointPreview(MapPointDefinition point, GameState state)
        {
            if (pointPreviewImage == null)
            {
                return;
            }

            // Null point or state yields no sprite, which hides the preview.
            Sprite sprite = point != null && state != null
                ? MapPointArtProvider.GetSprite(point.PointId, ShouldUseBurnedPointArt(point, state))
                : null;
            pointPreviewImage.sprite = sprite;
            pointPreviewImage.color = sprite != null ? Color.white : Color.clear;
            pointPreviewImage.gameObject.SetActive(sprite != null);
        }

        /// <summary>
        /// The capital never uses burned art. Another point uses it if its progress records a raid
        /// in act 1 or if its current runtime state is RaidedState.
        /// </summary>
        private bool ShouldUseBurnedPointArt(MapPointDefinition point, GameState state)
        {
            if (point == null || state == null || point.PointId == "point_capital")
            {
                return false;
            }

            MapPointProgress progress = state.GetProgress(point.PointId);
            if (progress != null && progress.RaidedAct1)
            {
                return true;
            }

            return state.GetPointRuntimeState(point.PointId) == PointRuntimeState.RaidedState;
        }

        /// <summary>
        /// The orders button always stays active; when no law qualifies it is only made
        /// non-interactable, greyed with ButtonLocked, and relabelled.
        /// </summary>
        private void RefreshOrdersButton(GameState state, KopV2ContentDatabase content)
        {
            if (ordersButton == null)
            {
                return;
            }

            bool hasLaw = !string.IsNullOrEmpty(FindFirstActiveLawId(state, content));
            ordersButton.interactable = hasLaw;
            ordersButton.gameObject.SetActive(true);
            if (ordersButtonText != null)
            {
                ordersButtonText.text = hasLaw ? "УКАЗЫ\nпереписать" : "УКАЗЫ\nнет активных";
            }

            Image image = ordersButton.GetComponent<Image>();
            if (image != null)
            {
                image.color = hasLaw ? ButtonDark : ButtonLocked;
            }

            // The final color is passed on after it is set, so ClearSelectionOnClick receives the
            // color that matches the current law state.
            ClearSelectionOnClick clear = ordersButton.GetComponent<ClearSelectionOnClick>();
            if (clear != null && image != null)
            {
                clear.RememberNormalColor(image.color);
            }
        }

        private void OpenFirstActiveLawRewrite()
        {
            GameState state = StateProvider();
            KopV2ContentDatabase content = ContentProvider();
            string lawId = FindFirstActiveLawId(state, content);
            if (!string.IsNullOrEmpty(lawId))
            {
                Bus.RequestLawRewrite(lawId);
            }
        }

        /// <summary>
        /// Scans AcceptedLawIds in list order and returns the first id that is non-empty, is not
        /// "order_none", and has an active buff. It returns "" when nothing qualifies or when
        /// state, content or the list is null.
        /// </summary>
        private string FindFirstActiveLawId(GameState state, KopV2ContentDatabase content)
        {
            if (state == null || content == null || state.AcceptedLawIds == null)
            {
                return "";
            }

            for (int i = 0; i < state.AcceptedLawIds.Count; i++)
            {
                string lawId = state.AcceptedLawIds[i];
                if (string.IsNullOrEmpty(lawId) || lawId == "order_none" || !state.IsLawBuffActive(lawId))
                {
                    continue;
                }

                return lawId;
            }

            return "";
        }

        /// <summary>
        /// Nothing happens when there is no marker or no points, which also keeps the Clamp range
        /// below valid.
        /// </summary>
        private void RefreshArmyMarker(GameState state, KopV2ContentDatabase content)
        {
            if (armyMarkerRect == null || content.Points.Count == 0)
            {
                return;
            }

            // Without a selection, the point is taken from CurrentPointIndex clamped into range;
            // for example, index 9 with 6 points uses index 5, and -1 uses index 0.
            string pointId = string.IsNullOrEmpty(state.SelectedPointId)
                ? content.Points[Mathf.Clamp(state.CurrentPointIndex, 0, content.Points.Count - 1)].PointId
                : state.SelectedPointId;
            armyMarkerRect.anchoredPosition = MarkerPositionFor(pointId);
            if (armyMarkerText != null)
            {
                armyMarkerText.text = "♟\nПоложение отряда";
            }
        }

        private void HideAllTopOrnaments(Transform root)
        {
            if (root == null)
            {
                return;
            }

            // The search includes inactive objects and the root itself, so every object whose name
            // ends with TopOrnament is hidden, whether or not it is currently active.
            Transform[] children = root.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < children.Length; i++)
            {
                Transform child = children[i];
                if (child != null && child.name.EndsWith("TopOrnament"))
                {
                    child.gameObject.SetActive(false);
                }
            }
        }

        private void HideIfExists(Transform root, string name)
        {
            Transform target = FindDeep(root, name);
            if (target != null)
            {
                target.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// A completed point and any point other than the capital count as available; the capital
        /// only counts once every other point is completed.
        /// </summary>
        private bool IsPointAvailable(MapPointDefinition point, GameState state, KopV2ContentDatabase content)
        {
            if (point == null || state == null || content == null)
            {
                return false;
            }

            if (state.IsPointCompleted(point.PointId))
            {
                return true;
            }

            if (point.PointId != "point_capital")
            {
                return true;
            }

            return AreAllNonCapitalPointsCompleted(state, content);
        }

        /// <summary>
        /// With no points except the capital, or with no points at all, the loop finds nothing
        /// unfinished and the method returns true.
        /// </summary>
        private bool AreAllNonCapitalPointsCompleted(GameState state, KopV2ContentDatabase content)
        {
            if (state == null || content == null)
            {
                return false;
            }

            foreach (MapPointDefinition point in content.Points)
            {
                if (point.PointId == "point_capital")
                {
                    continue;
                }

                if (!state.IsPointCompleted(point.PointId))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Fixed marker positions in the marker's parent space, one per known point id; any other
        /// id falls to the default position.
        /// </summary>
        private Vector2 MarkerPositionFor(string pointId)
        {
            switch (pointId)
            {
                case "point_village": return new Vector2(-360f, 96f);
                case "point_mine": return new Vector2(-105f, -18f);
                case "point_monastery": return new Vector2(-355f, -226f);
                case "point_forest": return new Vector2(145f, 96f);
                case "point_fortress": return new Vector2(150f, -226f);
                case "point_capital": return new Vector2(215f, -100f);
                default: return new Vector2(-320f, -45f);
            }
        }

        private void SetPointButtonVisual(Button button, bool selected, bool available, bool completed)
        {
            // Disabling the transition stops Selectable tinting from overriding the colors set
            // below, and disabling navigation stops keyboard or gamepad focus from moving between
            // point buttons.
            button.transition = Selectable.Transition.None;
            Navigation navigation = button.navigation;
            navigation.mode = Navigation.Mode.None;
            button.navigation = navigation;

            Image image = button.GetComponent<Image>();
            if (image == null)
            {
                return;
            }

            // Selection outranks availability, so a selected locked point still shows
            // ButtonSelected.
            Color color = selected ? ButtonSelected : (available ? ButtonDark : ButtonLocked);
            image.color = color;

            ClearSelectionOnClick clear = button.GetComponent<ClearSelectionOnClick>();
            if (clear != null)
            {
                clear.RememberNormalColor(color);
            }

            Outline outline = button.GetComponent<Outline>();
            if (outline != null)
            {
                outline.effectColor = selected ? Gold : GoldDark;
            }
        }

        /// <summary>
        /// Starts from the point's stored intel and, in Act2, overrides it for non-capital points
        /// whose runtime state is fulfilled, broken or raided. Other states keep the stored values.
        /// It reads the runtime state of the selected point, which matches the intel because
        /// Refresh passes selected.Intel.
        /// </summary>
        private string BuildIntel(PointIntelData intel, GameState state)
        {
            MapPointDefinition selectedPoint = ContentProvider().GetPoint(state.SelectedPointId);
            PointRuntimeState runtimeState = selectedPoint != null ? state.GetPointRuntimeState(selectedPoint.PointId) : default(PointRuntimeState);
            string enemy = intel.EnemySummary;
            string reserve = intel.ReserveSummary;
            string feature = intel.SpecialFeature;
            // Danger is replaced only for raided points; the other Act2 overrides keep the stored
            // danger.
            string danger = intel.DangerRu();
            if (state.Phase == RunPhase.Act2 && selectedPoint != null && selectedPoint.PointId != "point_capital")
            {
                if (runtimeState == PointRuntimeState.PromiseFulfilledState)
                {
                    enemy = "стандартные юниты региона";
                    reserve = "народ может подняться";
                    feature = "Обещание выполнено: регион охраняет обычный коронный отряд.";
                }
                else if (runtimeState == PointRuntimeState.PromiseBrokenState)
                {
                    enemy = "обиженные союзники, местное ополчение";
                    reserve = "часть людей можно вернуть";
                    feature = "Обещание нарушено: регион не верит короне.";
                }
                else if (runtimeState == PointRuntimeState.RaidedState)
                {
                    enemy = "стандартные юниты разграбленной точки";
                    reserve = "неизвестно";
                    feature = "Регион стал логовом разбойников. Мирного найма нет.";
                    danger = "Высокая";
                }
            }

            // In Act2, accepted laws are listed in order, each marked canceled or active. Unknown
            // ids and "order_none" are skipped. For example, laws A active and B canceled prefix
            // the feature with the law header, then "[активен] A, [отменён] B. ". When no law is
            // listed, the feature is unchanged.
            if (state.Phase == RunPhase.Act2 && state.AcceptedLawIds != null && state.AcceptedLawIds.Count > 0)
            {
                List<string> parts = new List<string>();
                foreach (string lawId in state.AcceptedLawIds)
                {
                    OrderDefinition order = ContentProvider().GetOrder(lawId);
                    if (order == null || order.OrderId == "order_none")
                    {
                        continue;
                    }
                    parts.Add((state.IsLawCanceled(order.OrderId) ? "[отменён] " : "[активен] ") + order.Title);
                }

                if (parts.Count > 0)
                {
                    feature = "Законы Змееуста: " + string.Join(", ", parts) + ". " + feature;
                }
            }

            return "РАЗВЕДДАННЫЕ\n"
                + "Враг: " + enemy + "\n"
                + "Резерв: " + reserve + "\n"
                + "Опасность: " + danger + "\n"
                + "Особенность: " + feature + "\n"
                + "Совет Змееуста: \"" + intel.ZmeeustAdvice + "\"";
        }

        /// <summary>
        /// Fulfilled, raided and broken states append a note to the base description; CapitalRegime
        /// replaces it entirely, and every other state shows the base description alone.
        /// </summary>
        private string BuildPointDescription(MapPointDefinition point, PointRuntimeState state)
        {
            switch (state)
            {
                case PointRuntimeState.PromiseFulfilledState:
                    return point.BaseDescription
                        + "\n\nОбещание выполнено. "
                        + point.GuardTitle
                        + " охраняет новый порядок, но народ можно поднять против него.";
                case PointRuntimeState.RaidedState:
                    return point.BaseDescription
                        + "\n\nПосле прошлого грабежа точка стала логовом разбойников. Мирного найма здесь больше нет.";
                case PointRuntimeState.PromiseBrokenState:
                    return point.BaseDescription
                        + "\n\nОбещание нарушено. Местные обижены, но их злость можно направить против короны.";
                case PointRuntimeState.CapitalRegime:
                    return "Столица прошлого героя. Здесь сидит режим, который вырос из твоих обещаний, грабежей и указов Змееуста.";
                default:
                    return point.BaseDescription;
            }
        }

        /// <summary>
        /// BaseState and CapitalDefault produce an empty label; any value not listed falls to the
        /// unknown-state text.
        /// </summary>
        private string RuntimeStateText(PointRuntimeState state)
        {
            switch (state)
            {
                case PointRuntimeState.BaseState: return "";
                case PointRuntimeState.PromiseFulfilledState: return "Состояние: обещание выполнено";
                case PointRuntimeState.RaidedState: return "Состояние: логово разбойников";
                case PointRuntimeState.PromiseBrokenState: return "Состояние: обещание нарушено";
                case PointRuntimeState.CapitalDefault: return "";
                case PointRuntimeState.CapitalRegime: return "Состояние: режим прошлого героя";
                case PointRuntimeState.CapitalCollapse: return "Состояние: падение режима";
                default: return "Состояние: неизвестно";
            }
        }
    }
}
