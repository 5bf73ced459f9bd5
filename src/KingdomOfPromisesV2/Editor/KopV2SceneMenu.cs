/*
 * Runs as one editor menu command that adds the UI hierarchy to the scene currently open. It opens
 * no new scene, so each run adds another copy. The helpers build on each other: Ui makes a
 * parented RectTransform object, Stretch or Place lays it out, AddText and AddCard build on Place,
 * and Screen<T> adds a full-size opaque screen with its component. Object names, including index
 * suffixes, must match what the screens look up. Siblings created later draw over earlier ones,
 * which is why panels and the advisor are created after what they cover.
 */
using KingdomOfPromisesV2.Core;
using KingdomOfPromisesV2.UI;
using UnityEditor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace KingdomOfPromisesV2.Editor
{
    /// <summary>
    /// Builds the M1 core scene in code: a 1280x720 overlay canvas with the GameLoopHost, an
    /// EventSystem, every screen under "Screens" with the named objects its Bind looks up, and the
    /// advisor overlay on top. What the screens make for themselves (art images, the dialogue
    /// view, the ending screen, the audio service) is left to them.
    /// </summary>
    public static class KopV2SceneMenu
    {
        /// <summary>
        /// Appears in the editor menu bar under Kingdom Of Promises, then V2.
        /// </summary>
        [MenuItem("Kingdom Of Promises/V2/Create M1 Core Scene")]
        public static void CreateM1CoreScene()
        {
            // Without an EventSystem no button would respond; the InputSystemUIInputModule feeds
            // it clicks from the Input System package.
            GameObject eventSystem = new GameObject("EventSystem");
            eventSystem.AddComponent<EventSystem>();
            eventSystem.AddComponent<InputSystemUIInputModule>();

            // The canvas has no parent, so it is the transform root under which every screen and
            // the overlay sit.
            GameObject canvas = Stretch(Ui("Canvas", null));
            canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.AddComponent<GraphicRaycaster>();
            // GameLoopHost sits on that root canvas.
            canvas.AddComponent<GameLoopHost>();
            Transform screens = Stretch(Ui("Screens", canvas.transform)).transform;

            Transform menu = Screen<MainMenuScreen>(screens, "main_menu_Screen");
            string[] menuButtons = { "StartButton", "ContinueButton", "ChronicleButton", "SettingsButton", "QuitButton" };
            // Buttons stack 70 px apart from y 120: 120, 50, -20, -90, -160. Their captions stay
            // empty for the screen to fill.
            for (int i = 0; i < menuButtons.Length; i++) AddButton(menu, menuButtons[i], "", 0f, 120f - 70f * i, 320f, 56f);

            AddButton(Screen<IntroScreen>(screens, "intro_Screen"), "IntroContinueButton", "", 0f, -280f, 320f, 56f);

            BuildMap(Screen<MapScreen>(screens, "map_Screen"));
            BuildRegion(Screen<RegionDialogueScreen>(screens, "region_dialogue_Screen"));
            BuildLawRewrite(Screen<LawRewriteScreen>(screens, "law_rewrite_Screen"));
            BuildArmy(Screen<ArmyScreen>(screens, "army_Screen"));
            BuildBattle(Screen<BattleScreen>(screens, "battle_Screen"));

            Transform result = Screen<BattleResultScreen>(screens, "battle_result_Screen");
            AddText(result, "ResultTitleText", 0f, 260f, 800f, 50f);
            AddText(result, "ResultBodyText", 0f, 20f, 800f, 380f);
            AddButton(result, "ConfirmBattleResultButton", "", 0f, -260f, 320f, 56f);

            Transform defeat = Screen<DefeatScreen>(screens, "defeat_Screen");
            AddText(defeat, "DefeatTitleText", 0f, 260f, 800f, 50f);
            AddText(defeat, "DefeatBodyText", 0f, 20f, 800f, 380f);
            AddButton(defeat, "DefeatToMenuButton", "В ГЛАВНОЕ МЕНЮ", 0f, -260f, 320f, 56f);

            Transform coronation = Screen<CoronationScreen>(screens, "coronation_Screen");
            AddText(coronation, "CoronationText", 0f, 230f, 800f, 160f);
            // Five promise cards sit at x -480, -240, 0, 240 and 480, each 220 wide, which leaves
            // 20 px gaps.
            for (int i = 0; i < 5; i++) AddCard(coronation, "PromiseChoiceButton_" + i, "PromiseChoiceText_" + i, -480f + 240f * i, 0f, 220f, 110f);
            AddButton(coronation, "CoronationConfirmButton", "", 0f, -260f, 320f, 56f);

            AddButton(Screen<ChronicleScreen>(screens, "chronicle_Screen"), "ChronicleConfirmButton", "НАЗАД", 0f, -300f, 320f, 56f);

            // Created last under the canvas, after Screens, so the advisor draws over every
            // screen.
            BuildAdvisor(Stretch(Ui("ZeustAdvisorOverlay", canvas.transform)).transform);
        }

        private static void BuildMap(Transform map)
        {
            AddText(map, "RunInfoText", -470f, 320f, 320f, 56f);
            AddText(map, "PointTitleText", 470f, 290f, 320f, 40f);
            AddText(map, "PointStateText", 470f, 255f, 320f, 30f);
            AddText(map, "PointDescriptionText", 470f, 170f, 320f, 130f);
            AddText(map, "IntelText", 470f, 0f, 320f, 200f);
            AddButton(map, "EnterButton", "ВОЙТИ", 470f, -140f, 240f, 50f);
            AddButton(map, "ArmyButton", "АРМИЯ", -300f, -320f, 180f, 50f);
            AddButton(map, "OrdersButton", "", -100f, -320f, 180f, 50f);
            AddButton(map, "MapTabButton", "КАРТА", 100f, -320f, 180f, 50f);
            AddButton(map, "CodexButton", "КОДЕКС", 300f, -320f, 180f, 50f);

            // Point buttons sit at the army marker's spots (MapScreen.MarkerPositionFor).
            string[] points = { "point_village", "point_mine", "point_monastery", "point_forest", "point_fortress", "point_capital" };
            float[,] spots = { { -360f, 96f }, { -105f, -18f }, { -355f, -226f }, { 145f, 96f }, { 150f, -226f }, { 215f, -100f } };
            // Each button's name joins the point id with _Button, and its child text is named
            // Text.
            for (int i = 0; i < points.Length; i++) AddCard(map, points[i] + "_Button", "Text", spots[i, 0], spots[i, 1], 170f, 64f);
            AddText(map, "ArmyMarkerText", -320f, -45f, 140f, 50f);
        }

        private static void BuildRegion(Transform region)
        {
            AddText(region, "RegionTitleText", 0f, 320f, 800f, 50f);
            AddText(region, "LeaderNameText", 0f, 270f, 400f, 30f);
            AddText(region, "DialogueText", 0f, 0f, 600f, 200f);
            AddButton(region, "DialogueContinueButton", "", 0f, -200f, 200f, 50f);
            AddButton(region, "LawRewriteButton", "", 0f, -230f, 320f, 56f);
            AddButton(region, "PromiseButton", "", -180f, -300f, 320f, 56f);
            AddButton(region, "RaidButton", "", 180f, -300f, 320f, 56f);

            // Created after the region buttons, so while it is shown it covers them, and its
            // nearly opaque image also takes the clicks beneath it.
            Transform order = Place(Ui("ZmeeustOrderPanel", region), 0f, 0f, 720f, 440f).transform;
            order.gameObject.AddComponent<Image>().color = new Color(0.05f, 0.04f, 0.03f, 0.96f);
            AddText(order, "OrderText", 0f, 30f, 660f, 260f);
            AddButton(order, "OrderAcceptButton", "", -180f, -170f, 320f, 56f);
            AddButton(order, "OrderDeclineButton", "", 180f, -170f, 320f, 56f);
        }

        private static void BuildLawRewrite(Transform law)
        {
            AddText(law, "LawRewriteIconText", 0f, 260f, 120f, 80f);
            AddText(law, "LawRewriteTitleText", 0f, 200f, 800f, 40f);
            AddText(law, "LawRewriteEffectText", 0f, 140f, 800f, 60f);
            AddText(law, "LawRewriteHintText", 0f, -150f, 800f, 30f);
            AddButton(law, "LawRewriteExitButton", "ВЫЙТИ", 520f, 310f, 180f, 50f);

            // Shadow slots in the middle, seals in a row at the bottom.
            for (int i = 0; i < 3; i++) AddCard(law, "LawSealSlotButton_" + i, "LawSealSlotText_" + i, -240f + 240f * i, 20f, 180f, 110f);
            // Seal x runs from -440 to 440 in steps of 220.
            for (int i = 0; i < 5; i++) AddCard(law, "LawSealButton_" + i, "LawSealText_" + i, -440f + 220f * i, -260f, 170f, 80f);

            // The same covering rule as the order panel: it is created after the slots and seals.
            Transform success = Place(Ui("LawRewriteSuccessPanel", law), 0f, 0f, 720f, 380f).transform;
            success.gameObject.AddComponent<Image>().color = new Color(0.05f, 0.04f, 0.03f, 0.96f);
            AddText(success, "LawRewriteSuccessText", 0f, 50f, 660f, 220f);
            AddButton(success, "LawRewriteSuccessContinueButton", "ПРОДОЛЖИТЬ", 0f, -130f, 320f, 56f);
        }

        private static void BuildArmy(Transform army)
        {
            AddText(army, "ArmySummaryText", -490f, 320f, 260f, 56f);
            AddText(army, "UnitTreeText", 95f, 110f, 390f, 30f);
            AddText(army, "ArmyInteractionHintText", 115f, -322f, 800f, 26f);
            Transform portrait = Place(Ui("SelectedPortraitPanel", army), 500f, 200f, 190f, 190f).transform;
            AddText(portrait, "SelectedPortraitText", 0f, 0f, 180f, 180f);
            AddText(army, "SelectedUnitTitleText", 500f, 80f, 270f, 30f);
            AddText(army, "SelectedUnitStatsText", 500f, -70f, 270f, 240f);
            AddText(army, "SelectedUnitRoleText", 500f, -260f, 270f, 130f);

            // Tree nodes 0 to 2 and the formation slots are placed by ArmyScreen itself.
            for (int i = 0; i < 4; i++) AddCard(army, "TreeNode_" + i, "Text", 95f, 182f, 92f, 124f);
            for (int i = 0; i < 12; i++)
            {
                // Roster cards form 4 columns 80 px apart and 3 rows 115 px apart: i = 5 sits at
                // column 1, row 1, which is x -530, y 125.
                AddCard(army, "RosterButton_" + i, "RosterText_" + i, -610f + 80f * (i % 4), 240f - 115f * (i / 4), 74f, 108f);
                AddCard(army, "FormationSlotButton_" + i, "FormationSlotText_" + i, 0f, 0f, 88f, 122f);
            }

            AddButton(army, "SaveFormationButton", "СОХРАНИТЬ СТРОЙ", -490f, -250f, 240f, 50f);
            AddButton(army, "BackToMapButton", "НА КАРТУ", -490f, -320f, 240f, 50f);
        }

        private static void BuildBattle(Transform battle)
        {
            AddText(battle, "BattleTitleText", 0f, 330f, 800f, 40f);
            AddText(battle, "BattlePhaseText", 0f, 300f, 800f, 30f);
            AddText(battle, "BattleHintText", 0f, -320f, 800f, 30f);
            Transform portrait = Place(Ui("BattleSelectedPortraitPanel", battle), 520f, 220f, 170f, 170f).transform;
            AddText(portrait, "BattleSelectedPortraitText", 0f, 0f, 160f, 160f);
            AddText(battle, "BattleSelectedTitleText", 520f, 110f, 250f, 30f);
            AddText(battle, "BattleSelectedStatsText", 520f, -50f, 250f, 260f);
            AddText(battle, "BattleSelectedRoleText", 520f, -210f, 250f, 60f);

            // BattleScreen lays the slots out itself.
            foreach (string side in new[] { "Player", "Enemy" })
            {
                for (int i = 0; i < 12; i++)
                {
                    // Each slot's children are added in drawing order: fill, status badge, then
                    // the dead overlay on top. All three ignore raycasts, so clicks reach the slot
                    // button.
                    Transform slot = AddCard(battle, side + "BattleSlotButton_" + i, side + "BattleSlotText_" + i, 0f, 0f, 72f, 104f).transform;
                    Stretch(Ui(side + "BattleSlotFill_" + i, slot)).AddComponent<Image>().raycastTarget = false;
                    // Centred at 24,40 from the slot centre, the 24 px badge spans x 12 to 36 and
                    // y 28 to 52, flush with the top-right corner of the 72x104 slot.
                    GameObject badge = Place(Ui(side + "BattleStatusBadge_" + i, slot), 24f, 40f, 24f, 24f);
                    badge.AddComponent<Image>().raycastTarget = false;
                    AddText(badge.transform, side + "BattleStatusIcon_" + i + "_Text", 0f, 0f, 24f, 24f);
                    Stretch(Ui(side + "BattleDeadOverlay_" + i, slot)).AddComponent<Image>().raycastTarget = false;
                }
            }

            foreach (string orb in new[] { "BattleOrbAttack", "BattleOrbHeal", "BattleOrbDebuff" })
            {
                // The orbs get a size and no position of their own here; each starts at the battle
                // screen's centre.
                Place(Ui(orb, battle), 0f, 0f, 40f, 40f).AddComponent<Image>().raycastTarget = false;
            }

            // The ghost matches a slot's 72x104 size.
            GameObject ghost = Place(Ui("BattleMoveGhost", battle), 0f, 0f, 72f, 104f);
            ghost.AddComponent<Image>().raycastTarget = false;
            AddText(ghost.transform, "BattleMoveGhostText", 0f, 0f, 72f, 104f);
        }

        /// <summary>
        /// The overlay root draws nothing, so it takes no clicks outside its panel.
        /// </summary>
        private static void BuildAdvisor(Transform overlay)
        {
            // Measured from the centre of a 1280x720 canvas, the 560x300 panel spans x -610 to -50
            // and y -340 to -40, which leaves 30 px to the left edge and 20 px to the bottom edge.
            Transform panel = Place(Ui("ZeustAdvisorPanel", overlay), -330f, -190f, 560f, 300f).transform;
            panel.gameObject.AddComponent<Image>().color = new Color(0.06f, 0.09f, 0.05f, 0.96f);
            AddText(panel, "ZeustPortraitText", -200f, 40f, 140f, 140f);
            AddText(panel, "ZeustNameText", 60f, 120f, 380f, 30f);
            AddText(panel, "ZeustSpeechText", 60f, 30f, 380f, 150f);
            AddText(panel, "ZeustResultText", 0f, -75f, 520f, 70f);
            AddButton(panel, "ZeustOkButton", "ДАЛЕЕ", 170f, -125f, 180f, 40f);
            // The frame ignores raycasts, so it never blocks what it highlights.
            Place(Ui("ZeustHighlightFrame", overlay), 0f, 0f, 100f, 100f).AddComponent<Image>().raycastTarget = false;
            // This root is the object the runtime finds with
            // GetComponentInChildren<ZeustAdvisorOverlay>.
            overlay.gameObject.AddComponent<ZeustAdvisorOverlay>();
        }

        private static Transform Screen<T>(Transform screens, string name) where T : ScreenBase
        {
            // A full-size opaque background: a shown screen hides everything behind it and takes
            // the clicks meant for it.
            GameObject screen = Stretch(Ui(name, screens));
            screen.AddComponent<Image>().color = new Color(0.04f, 0.03f, 0.02f, 1f);
            screen.AddComponent<T>();
            return screen.transform;
        }

        private static GameObject Ui(string name, Transform parent)
        {
            var go = new GameObject(name);
            // Adding RectTransform replaces the plain Transform, which makes this a UI object
            // before it is parented.
            go.AddComponent<RectTransform>();
            // Passing false keeps the local layout values as set, rather than adjusting them to
            // preserve a world position.
            go.transform.SetParent(parent, false);
            return go;
        }

        private static GameObject Stretch(GameObject go)
        {
            RectTransform rect = go.GetComponent<RectTransform>();
            // Anchors at both corners with zero offsets make the object fill its parent exactly.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            return go;
        }

        /// <summary>
        /// Centre anchors: a position from the parent's centre and a size in pixels.
        /// </summary>
        private static GameObject Place(GameObject go, float x, float y, float width, float height)
        {
            RectTransform rect = go.GetComponent<RectTransform>();
            // With the default centre anchors, sizeDelta is the size itself.
            rect.anchoredPosition = new Vector2(x, y);
            rect.sizeDelta = new Vector2(width, height);
            return go;
        }

        private static Text AddText(Transform parent, string name, float x, float y, float width, float height)
        {
            Text text = Place(Ui(name, parent), x, y, width, height).AddComponent<Text>();
            // LegacyRuntime.ttf is the font built into Unity for legacy Text.
            text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            text.fontSize = 20;
            text.color = new Color(0.95f, 0.92f, 0.84f, 1f);
            text.alignment = TextAnchor.MiddleCenter;
            // Text never takes clicks, so a caption cannot swallow its button's presses.
            text.raycastTarget = false;
            return text;
        }

        /// <summary>
        /// A button with its caption on a child Text.
        /// </summary>
        private static Button AddButton(Transform parent, string name, string caption, float x, float y, float width, float height)
        {
            return AddCard(parent, name, "Text", x, y, width, height, caption);
        }

        /// <summary>
        /// A button with an Image, an Outline the screens recolour, and a named child Text.
        /// </summary>
        private static Button AddCard(Transform parent, string name, string textName, float x, float y, float width, float height, string caption = "")
        {
            GameObject go = Place(Ui(name, parent), x, y, width, height);
            go.AddComponent<Image>().color = new Color(0.018f, 0.032f, 0.050f, 1f);
            Button button = go.AddComponent<Button>();
            go.AddComponent<Outline>();
            // The text is centred and has the card's own size, so it covers the whole card.
            Text text = AddText(go.transform, textName, 0f, 0f, width, height);
            text.text = caption;
            return button;
        }
    }
}
