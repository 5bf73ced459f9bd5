/*
 * Drives the army management screen: a roster list, a twelve-slot battle formation, a detail panel
 * for the chosen unit and a four-card upgrade tree. Each action reads live data through
 * StateProvider and ContentProvider and changes the GameState objects in place. It then calls
 * Bus.NotifyGameStateChanged and redraws through Refresh. The selection is kept only as an
 * instance id, and each redraw looks it up again in the current roster. Bind must run first,
 * because it fills the fixed button, text and image arrays that every refresh method indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KingdomOfPromisesV2.Art;
using KingdomOfPromisesV2.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace KingdomOfPromisesV2.UI
{
    public class ArmyScreen : ScreenBase
    {
        /// <summary>
        /// The roster and formation arrays are indexed 0 to 11, which matches the "/ 12" limit
        /// shown in the summary. The formation index is the same number stored in
        /// ArmyUnitInstance.FormationSlot.
        /// </summary>
        private readonly Button[] rosterButtons = new Button[12];
        private readonly Button[] slotButtons = new Button[12];
        private readonly Text[] rosterTexts = new Text[12];
        private readonly Text[] slotTexts = new Text[12];
        private readonly Image[] rosterCardImages = new Image[12];
        private readonly Image[] slotCardImages = new Image[12];

        /// <summary>
        /// Tree card 0 always shows the selected unit itself. Cards 1 to 3 show upgrade options 0
        /// to 2 from GetUpgradeOptions.
        /// </summary>
        private readonly Button[] treeButtons = new Button[4];
        private readonly Text[] treeLabels = new Text[4];
        private readonly Image[] treeCardImages = new Image[4];

        private Text summaryText;
        private Text selectedTitleText;
        private Text selectedStatsText;
        private Text selectedRoleText;
        private Text selectedPortraitText;
        private Image selectedPortraitImage;
        private Text treeText;
        private Text hintText;
        /// <summary>
        /// The selection is held as an id, not an object reference, so it still resolves after
        /// StateProvider returns a fresh state. GetSelectedUnit turns it back into a unit, or into
        /// null once that unit has left the roster.
        /// </summary>
        private string selectedInstanceId;

        /// <summary>
        /// SetButtonVisual uses these colours as card backgrounds and outline colours. EmptyCard
        /// also marks upgrade cards the player cannot yet afford.
        /// </summary>
        private static readonly Color NormalCard = new Color(0.018f, 0.032f, 0.050f, 1f);
        private static readonly Color EmptyCard = new Color(0.010f, 0.014f, 0.018f, 1f);
        private static readonly Color SelectedCard = new Color(0.320f, 0.100f, 0.055f, 1f);
        private static readonly Color Gold = new Color(0.88f, 0.62f, 0.25f, 1f);
        private static readonly Color GoldDark = new Color(0.42f, 0.28f, 0.10f, 1f);

        protected override void Bind(Transform root)
        {
            summaryText = Required<Text>(root, "ArmySummaryText");
            selectedTitleText = Required<Text>(root, "SelectedUnitTitleText");
            selectedStatsText = Required<Text>(root, "SelectedUnitStatsText");
            selectedRoleText = Required<Text>(root, "SelectedUnitRoleText");
            selectedPortraitText = Required<Text>(root, "SelectedPortraitText");
            // The large portrait image is created next to the portrait text, which is then moved
            // to the top of the draw order. This keeps the text visible above the art.
            selectedPortraitImage = EnsureLargeCardImage(selectedPortraitText.transform, "SelectedUnitCardImage");
            treeText = Required<Text>(root, "UnitTreeText");
            hintText = Required<Text>(root, "ArmyInteractionHintText");

            for (int i = 0; i < treeButtons.Length; i++)
            {
                // Maps the tree card index to an upgrade option index: card 0 becomes -1 (the
                // current unit), and cards 1, 2 and 3 become options 0, 1 and 2. It is captured
                // per iteration so that each lambda keeps its own value.
                int optionIndex = i - 1;
                treeButtons[i] = Required<Button>(root, "TreeNode_" + i);
                treeLabels[i] = treeButtons[i] != null ? treeButtons[i].GetComponentInChildren<Text>() : null;
                treeCardImages[i] = EnsureButtonCardImage(treeButtons[i], "TreeCardImage");
                PrepareVerticalCardButton(treeButtons[i], treeLabels[i], treeCardImages[i], new Vector2(90f, 124f));
                LayoutTreeNode(treeButtons[i], i);
                AddTreeHover(treeButtons[i], optionIndex);
                // Only option cards get a click handler. Card 0 responds to hover alone, and
                // UpgradeSelected also rejects a negative index.
                if (i >= 1)
                    treeButtons[i].onClick.AddListener(() => UpgradeSelected(optionIndex));
            }

            // Roster button i and formation slot i are wired in the same pass, but they are
            // separate things. Roster i is the i-th unit in ArmyRoster order, while slot i is
            // whichever unit has FormationSlot == i.
            for (int i = 0; i < 12; i++)
            {
                int rosterIndex = i;
                rosterButtons[i] = Required<Button>(root, "RosterButton_" + i);
                rosterTexts[i] = Required<Text>(root, "RosterText_" + i);
                rosterCardImages[i] = EnsureButtonCardImage(rosterButtons[i], "RosterCardImage");
                PrepareVerticalCardButton(rosterButtons[i], rosterTexts[i], rosterCardImages[i], new Vector2(74f, 108f));
                rosterButtons[i].onClick.AddListener(() => SelectRoster(rosterIndex));

                int slotIndex = i;
                slotButtons[i] = Required<Button>(root, "FormationSlotButton_" + i);
                slotTexts[i] = Required<Text>(root, "FormationSlotText_" + i);
                slotCardImages[i] = EnsureButtonCardImage(slotButtons[i], "FormationCardImage");
                PrepareVerticalCardButton(slotButtons[i], slotTexts[i], slotCardImages[i], new Vector2(88f, 122f));
                LayoutFormationSlot(slotButtons[i], i);
                slotButtons[i].onClick.AddListener(() => ClickFormationSlot(slotIndex));
            }

            // Formation changes are already written into the state by ClickFormationSlot. This
            // button only sends one more change notification before going back to the map.
            Required<Button>(root, "SaveFormationButton").onClick.AddListener(() => { Bus.NotifyGameStateChanged(); Bus.RequestMap(); });
            Required<Button>(root, "BackToMapButton").onClick.AddListener(() => Bus.RequestMap());

            // Runs after all the per-button layout, so these panel and label rectangles are set
            // last.
            NormalizeArmyLayout(root);
        }

        // The source mockup uses a compact editable canvas. Keep its coordinates in Unity too,
        // so the front/rear lines cannot drift outside the panel after scene edits.
        private void NormalizeArmyLayout(Transform root)
        {
            SetRect(root, "UnitTreePanel", new Vector2(95f, 168f), new Vector2(650f, 270f));
            SetRect(root, "UnitTreeTitle", new Vector2(95f, 292f), new Vector2(540f, 30f));
            SetRect(root, "TreeArrowText", new Vector2(95f, 128f), new Vector2(390f, 34f));

            SetRect(root, "FormationPanel", new Vector2(115f, -165f), new Vector2(850f, 330f));
            SetRect(root, "FormationTitle", new Vector2(115f, -25f), new Vector2(600f, 30f));
            SetRect(root, "FrontLabel", new Vector2(115f, -62f), new Vector2(420f, 24f));
            SetRect(root, "BackLabel", new Vector2(115f, -192f), new Vector2(220f, 22f));
            SetRect(root, "ReserveLabelLeft", new Vector2(-255f, -192f), new Vector2(110f, 22f));
            SetRect(root, "ReserveLabelRight", new Vector2(485f, -192f), new Vector2(110f, 22f));
            SetRect(root, "ArmyInteractionHintText", new Vector2(115f, -322f), new Vector2(800f, 26f));
        }

        /// <summary>
        /// Names that are missing, or objects with no RectTransform, are skipped without error, so
        /// layout can run against a partial hierarchy.
        /// </summary>
        private void SetRect(Transform root, string name, Vector2 position, Vector2 size)
        {
            Transform t = FindDeep(root, name);
            if (t == null) return;
            RectTransform r = t.GetComponent<RectTransform>();
            if (r == null) return;
            r.anchoredPosition = position;
            r.sizeDelta = size;
        }

        /// <summary>
        /// Deactivates the first descendant found with that name. If no object has the name,
        /// nothing happens.
        /// </summary>
        private void HideIfExists(Transform root, string name)
        {
            Transform t = FindDeep(root, name);
            if (t != null) t.gameObject.SetActive(false);
        }

        /// <summary>
        /// Drops a selection whose unit no longer exists before drawing, so no roster, slot or
        /// detail view highlights a unit that is gone. RefreshSelected runs last and sets the hint
        /// text, replacing any hint left by an earlier action.
        /// </summary>
        public override void Refresh()
        {
            GameState state = StateProvider.Invoke();
            if (GetSelectedUnit(state) == null)
                selectedInstanceId = null;
            summaryText.text = "Опыт армии: " + state.ArmyXp + "\nАрмия: " + state.ArmyRoster.Count + " / 12";
            RefreshRoster();
            RefreshSlots();
            RefreshSelected();
        }

        private void SelectRoster(int index)
        {
            GameState state = StateProvider.Invoke();
            // Indexes past the end of the roster act like a click on empty space and clear the
            // selection.
            ArmyUnitInstance unit = index < state.ArmyRoster.Count ? state.ArmyRoster[index] : null;
            ToggleSelection(unit);
        }

        /// <summary>
        /// A slot click has three outcomes. With nothing selected, it selects the unit in that
        /// slot, or just redraws if the slot is empty. Clicking the selected unit's own slot
        /// deselects it. Otherwise the selected unit moves into the slot and swaps with any unit
        /// already there.
        /// </summary>
        private void ClickFormationSlot(int slotIndex)
        {
            GameState state = StateProvider.Invoke();
            // If more than one unit claims the same slot, the first one in roster order is treated
            // as the occupant. RefreshSlots uses the same rule.
            ArmyUnitInstance target = state.ArmyRoster.FirstOrDefault(u => u.FormationSlot == slotIndex);
            ArmyUnitInstance selected = GetSelectedUnit(state);

            if (selected == null)
            {
                if (target != null) selectedInstanceId = target.InstanceId;
                Refresh();
                return;
            }

            if (ReferenceEquals(target, selected))
            {
                selectedInstanceId = null;
                Refresh();
                return;
            }

            // Example: the selected unit is in slot 2 (front) and the target is in slot 8 (back).
            // The target moves to slot 2 with line Front, and the selected unit moves to slot 8
            // with line Back. If the selected unit had no slot (-1), the target gets -1 and its
            // PreferredLine is left as it was.
            int oldSlot = selected.FormationSlot;
            if (target != null)
            {
                target.FormationSlot = oldSlot;
                if (oldSlot >= 0) target.PreferredLine = LineForSlot(oldSlot);
            }
            selected.FormationSlot = slotIndex;
            selected.PreferredLine = LineForSlot(slotIndex);
            // The unit stays selected after a move, so the player can keep moving it without
            // clicking it again.
            selectedInstanceId = selected.InstanceId;

            Bus.NotifyGameStateChanged();
            Refresh();
        }

        /// <summary>
        /// A null unit clears the selection. Clicking the already selected unit again deselects it,
        /// and clicking any other unit selects that one instead.
        /// </summary>
        private void ToggleSelection(ArmyUnitInstance unit)
        {
            if (unit == null)
            {
                selectedInstanceId = null;
                Refresh();
                return;
            }

            selectedInstanceId = selectedInstanceId == unit.InstanceId ? null : unit.InstanceId;
            Refresh();
        }

        /// <summary>
        /// The upgrade checks, in order, that a unit is selected, that the index points to an
        /// option, that the current definition exists, that the option is in range and that the
        /// army has enough XP. Any failed check returns before anything changes. Only the XP check
        /// writes a hint.
        /// </summary>
        private void UpgradeSelected(int optionIndex)
        {
            GameState state = StateProvider.Invoke();
            KopV2ContentDatabase content = ContentProvider.Invoke();
            ArmyUnitInstance unit = GetSelectedUnit(state);
            if (unit == null || optionIndex < 0) return;

            UnitDefinition current = content.GetUnit(unit.UnitId);
            if (current == null) return;

            var options = content.GetUpgradeOptions(current.UnitId);
            if (optionIndex >= options.Count) return;

            UnitDefinition next = options[optionIndex];
            int cost = content.GetUpgradeCost(current.UnitId, next.UnitId);
            // Example: with 20 army XP and a cost of 30, only the hint changes. With 50 XP, the
            // cost is spent and 20 XP remains.
            if (state.ArmyXp < cost)
            {
                hintText.text = "Не хватает опыта: нужно " + cost + " XP.";
                return;
            }

            state.ArmyXp -= cost;
            unit.UnitId = next.UnitId;
            // The level is set from the new definition's Tier, and HP is refilled to the new
            // maximum. Damage taken before the upgrade is therefore not carried over.
            unit.Level = next.Tier;
            unit.CurrentHp = next.MaxHp;
            // The preferred line follows the new unit's role. FormationSlot is not changed, so the
            // unit stays in the same formation cell.
            unit.PreferredLine = LineForUnit(next);

            Bus.NotifyGameStateChanged();
            Bus.RequestZeustReport(new ZeustReportData
            {
                ReportType = ZeustReportType.ArmyUpgraded,
                UpgradeName = current.Title + " → " + next.Title,
                UpgradeEffectText = next.Description,
                Emotion = ZeustEmotion.Sly
            });
            // Refresh runs after the report request, so the tree redraws with the reduced XP and
            // the new unit's options. The hint comes after it, as Refresh sets the selection hint.
            Refresh();
            hintText.text = "Улучшено: " + current.Title + " → " + next.Title + ".";
        }

        /// <summary>
        /// Returns null when nothing is selected or when no roster entry has the stored id.
        /// </summary>
        private ArmyUnitInstance GetSelectedUnit(GameState state)
        {
            if (string.IsNullOrEmpty(selectedInstanceId)) return null;
            return state.ArmyRoster.FirstOrDefault(u => u.InstanceId == selectedInstanceId);
        }

        /// <summary>
        /// Cards follow roster order. Each card shows the unit's slot name as text, not its
        /// position in the formation.
        /// </summary>
        private void RefreshRoster()
        {
            GameState state = StateProvider.Invoke();
            KopV2ContentDatabase content = ContentProvider.Invoke();

            for (int i = 0; i < 12; i++)
            {
                // Buttons beyond the roster count are made non-interactable and shown as empty
                // cards.
                bool exists = i < state.ArmyRoster.Count;
                rosterButtons[i].interactable = exists;

                if (!exists)
                {
                    SetCardLabel(rosterTexts[i], false, "", "—");
                    ApplyCardSprite(rosterCardImages[i], "");
                    SetButtonVisual(rosterButtons[i], EmptyCard, false);
                    continue;
                }

                ArmyUnitInstance unit = state.ArmyRoster[i];
                UnitDefinition def = content.GetUnit(unit.UnitId);
                bool selected = unit.InstanceId == selectedInstanceId;

                // The label shows a short level and HP line when card art exists, and a longer
                // name, level and slot text when it does not. The ◆ mark shows the selection only
                // in that longer text.
                bool hasArt = ApplyCardSprite(rosterCardImages[i], unit.UnitId);
                SetCardLabel(rosterTexts[i], hasArt, "ур." + unit.Level + "\nHP " + unit.CurrentHp, (selected ? "◆ " : "") + (def != null ? def.Title : unit.UnitId) + "\nур. " + unit.Level + "   " + SlotNameShort(unit.FormationSlot));
                SetButtonVisual(rosterButtons[i], selected ? SelectedCard : NormalCard, selected);
            }
        }

        private void RefreshSlots()
        {
            GameState state = StateProvider.Invoke();
            KopV2ContentDatabase content = ContentProvider.Invoke();

            for (int i = 0; i < 12; i++)
            {
                // Each slot is filled by searching the roster for a unit whose FormationSlot
                // equals that slot's index. Roster units with no slot or an out-of-range slot
                // appear in no cell.
                ArmyUnitInstance unit = state.ArmyRoster.FirstOrDefault(u => u.FormationSlot == i);
                if (unit == null)
                {
                    SetCardLabel(slotTexts[i], false, "", "Слот " + (i + 1) + "\n+");
                    ApplyCardSprite(slotCardImages[i], "");
                    SetButtonVisual(slotButtons[i], EmptyCard, false);
                    continue;
                }

                UnitDefinition def = content.GetUnit(unit.UnitId);
                bool selected = unit.InstanceId == selectedInstanceId;
                bool hasArt = ApplyCardSprite(slotCardImages[i], unit.UnitId);
                SetCardLabel(slotTexts[i], hasArt, "ур." + unit.Level + "\nHP " + unit.CurrentHp, (selected ? "◆ " : "") + (def != null ? def.Title : unit.UnitId) + "\nур. " + unit.Level + "\n" + ShortStats(def));
                SetButtonVisual(slotButtons[i], selected ? SelectedCard : NormalCard, selected);
            }
        }

        /// <summary>
        /// Fills the right-hand panel and the upgrade tree for the selected unit. With no
        /// selection, it shows placeholder texts and the interaction help hint.
        /// </summary>
        private void RefreshSelected()
        {
            GameState state = StateProvider.Invoke();
            KopV2ContentDatabase content = ContentProvider.Invoke();
            ArmyUnitInstance unit = GetSelectedUnit(state);

            if (unit == null)
            {
                selectedTitleText.text = "Выбери бойца";
                selectedPortraitText.text = "";
                ApplyCardSprite(selectedPortraitImage, "");
                selectedStatsText.text = "Выбери бойца в составе армии.";
                selectedRoleText.text = "Описание появится после выбора бойца.";
                treeText.text = "";
                RefreshUpgradeTree(null, null);
                hintText.text = "Выбери бойца. Повторный клик снимает выбор. Пустая клетка перемещает. Другой боец меняет местами.";
                return;
            }

            UnitDefinition def = content.GetUnit(unit.UnitId);
            // If the unit's id has no content definition, the method returns here. The panel and
            // tree then keep whatever they showed before.
            if (def == null) return;

            selectedTitleText.text = def.Title;
            selectedPortraitText.text = "";
            ApplyCardSprite(selectedPortraitImage, unit.UnitId);
            // The stats come from the definition, not the instance, so they show the base values
            // for that unit type. The slot is the only value taken from the instance.
            selectedStatsText.text = FullStats(def, unit.FormationSlot);
            // Preserve the selected unit's control description so the right
            // panel does not read as if every unit plays identically.
            selectedRoleText.text = "Описание\n" + def.Description;
            treeText.text = "";

            RefreshUpgradeTree(def, unit);
            hintText.text = "Выбран: " + def.Title + ". В дереве показаны все доступные ветки апгрейда.";
        }

        /// <summary>
        /// Maps each known role to a Russian display name. Any role not listed gets the generic
        /// label.
        /// </summary>
        private string RoleName(UnitRole role)
        {
            switch (role)
            {
                case UnitRole.Infantry: return "фронтовик";
                case UnitRole.Spearman: return "копейщик";
                case UnitRole.Archer: return "стрелок";
                case UnitRole.Medic: return "лекарь";
                case UnitRole.Knight: return "тяжёлая гвардия";
                case UnitRole.Cavalry: return "кавалерия";
                case UnitRole.Support: return "маг поддержки";
                case UnitRole.Debuffer: return "колдун";
                case UnitRole.Leader: return "лидер";
                default: return "отряд";
            }
        }

        /// <summary>
        /// Gives a one-line summary of HP, melee and ranged values for formation cards. A missing
        /// definition produces an empty string.
        /// </summary>
        private string ShortStats(UnitDefinition def)
        {
            if (def == null) return "";
            return "HP " + def.MaxHp + "  БА " + def.Damage + "  ДА " + def.RangedDamage;
        }

        /// <summary>
        /// First resets all four cards to a disabled, empty state. It then fills card 0 with the
        /// current unit and cards 1 to 3 with up to three upgrade options. Passing null for def
        /// leaves only the "choose a unit" prompt.
        /// </summary>
        private void RefreshUpgradeTree(UnitDefinition def, ArmyUnitInstance unit)
        {
            GameState state = StateProvider.Invoke();
            KopV2ContentDatabase content = ContentProvider.Invoke();

            for (int i = 0; i < treeButtons.Length; i++)
            {
                if (treeButtons[i] == null) continue;
                treeButtons[i].interactable = false;
                ApplyCardSprite(treeCardImages[i], "");
                SetButtonVisual(treeButtons[i], EmptyCard, false);
                SetCardLabel(treeLabels[i], false, "", "—");
            }

            if (def == null)
            {
                SetCardLabel(treeLabels[0], false, "", "Выбери\nбойца");
                return;
            }

            // Card 0 is always drawn in the selected style. It has no click handler, only hover.
            bool hasCurrentArt = ApplyCardSprite(treeCardImages[0], def.UnitId);
            SetCardLabel(treeLabels[0], hasCurrentArt, "ТЕКУЩИЙ\nур." + def.Tier, "ТЕКУЩИЙ\n" + def.Title + "\nур. " + def.Tier);
            SetButtonVisual(treeButtons[0], SelectedCard, true);

            // Options past the third are never shown, because only three option cards exist.
            var options = content.GetUpgradeOptions(def.UnitId);
            for (int i = 0; i < treeButtons.Length - 1; i++)
            {
                int cardIndex = i + 1;
                if (cardIndex >= treeButtons.Length) break;

                if (i >= options.Count)
                {
                    SetCardLabel(treeLabels[cardIndex], false, "", "нет\nулучшения");
                    ApplyCardSprite(treeCardImages[cardIndex], "");
                    treeButtons[cardIndex].interactable = false;
                    SetButtonVisual(treeButtons[cardIndex], EmptyCard, false);
                    continue;
                }

                UnitDefinition target = options[i];
                int cost = content.GetUpgradeCost(def.UnitId, target.UnitId);
                // Affordability is checked against the current army XP on every redraw. An upgrade
                // therefore updates these labels as soon as Refresh runs.
                bool available = state.ArmyXp >= cost;
                bool hasTargetArt = ApplyCardSprite(treeCardImages[cardIndex], target.UnitId);
                SetCardLabel(treeLabels[cardIndex], hasTargetArt, cost + " XP" + (available ? "" : "\nмало"), target.Title + "\n" + cost + " XP" + (available ? "" : "\nне хватает XP"));

                // Cards stay clickable even when the army cannot afford them, so that a click
                // reaches UpgradeSelected, which writes the "not enough XP" hint. Only the
                // background colour shows that the option is out of reach.
                treeButtons[cardIndex].interactable = true;
                SetButtonVisual(treeButtons[cardIndex], available ? NormalCard : EmptyCard, false);
            }
        }

        /// <summary>
        /// Sets the card button's fixed size and stretches the art image over the whole button with
        /// a 2-pixel inset. It then resets the label to its no-art layout while keeping the text
        /// the label already has.
        /// </summary>
        private void PrepareVerticalCardButton(Button button, Text label, Image cardImage, Vector2 size)
        {
            if (button != null)
            {
                RectTransform rt = button.GetComponent<RectTransform>();
                if (rt != null) rt.sizeDelta = size;
            }

            if (cardImage != null)
            {
                // The art is stretched to fill the card instead of keeping its aspect ratio,
                // unlike the large portrait image.
                cardImage.preserveAspect = false;
                RectTransform crt = cardImage.GetComponent<RectTransform>();
                if (crt != null)
                {
                    crt.anchorMin = Vector2.zero;
                    crt.anchorMax = Vector2.one;
                    crt.offsetMin = new Vector2(2f, 2f);
                    crt.offsetMax = new Vector2(-2f, -2f);
                }
            }

            SetCardLabel(label, false, "", label != null ? label.text : "");
        }

        private void LayoutFormationSlot(Button button, int slotIndex)
        {
            if (button == null) return;
            RectTransform rt = button.GetComponent<RectTransform>();
            if (rt == null) return;

            // Authored CSS geometry: front and rear are two clamped lines.
            // Side reserves sit at both ends of the rear line.
            float[] xs = { -245f, -145f, -45f, 55f, 155f, 255f };
            // Example: slots 0 to 5 sit on the front row at y -112. Slot 6 takes the rear row's
            // first x (-245), slots 7 to 10 take x indexes 1 to 4, and slot 11 takes the last x
            // (255), all at y -240.
            if (slotIndex >= 0 && slotIndex <= 5)
            {
                rt.anchoredPosition = new Vector2(xs[slotIndex], -112f);
            }
            else if (slotIndex == 6)
            {
                rt.anchoredPosition = new Vector2(xs[0], -240f);
            }
            else if (slotIndex >= 7 && slotIndex <= 10)
            {
                rt.anchoredPosition = new Vector2(xs[slotIndex - 6], -240f);
            }
            else if (slotIndex == 11)
            {
                rt.anchoredPosition = new Vector2(xs[5], -240f);
            }
        }

        /// <summary>
        /// Places tree cards 0, 1 and 2 in fixed spots: the current unit below and two options
        /// above it. Any other index keeps its scene position.
        /// </summary>
        private void LayoutTreeNode(Button button, int index)
        {
            if (button == null) return;
            RectTransform rt = button.GetComponent<RectTransform>();
            if (rt == null) return;

            switch (index)
            {
                case 0: rt.anchoredPosition = new Vector2(95f, 48f); rt.sizeDelta = new Vector2(92f, 124f); break;
                case 1: rt.anchoredPosition = new Vector2(-60f, 182f); rt.sizeDelta = new Vector2(92f, 124f); break;
                case 2: rt.anchoredPosition = new Vector2(250f, 182f); rt.sizeDelta = new Vector2(92f, 124f); break;
            }
        }

        /// <summary>
        /// With art, the label shrinks to a 22-pixel strip along the card's bottom edge, using
        /// 10-point white text over the image. Without art, it fills the card with a 4-pixel inset
        /// and cream text, and its font is never made smaller than 10.
        /// </summary>
        private void SetCardLabel(Text label, bool hasArt, string compactText, string fallbackText)
        {
            if (label == null) return;
            label.text = hasArt ? compactText : fallbackText;
            label.fontSize = hasArt ? 10 : Mathf.Max(10, label.fontSize);
            label.alignment = TextAnchor.MiddleCenter;
            label.color = hasArt ? Color.white : new Color(0.95f, 0.92f, 0.84f, 1f);

            RectTransform rt = label.rectTransform;
            if (rt == null) return;
            if (hasArt)
            {
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = new Vector2(1f, 0f);
                rt.pivot = new Vector2(0.5f, 0f);
                rt.offsetMin = new Vector2(2f, 2f);
                rt.offsetMax = new Vector2(-2f, 24f);
            }
            else
            {
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;
                rt.offsetMin = new Vector2(4f, 4f);
                rt.offsetMax = new Vector2(-4f, -4f);
            }
        }

        /// <summary>
        /// Reuses a child with this name under the text's parent if one exists. Otherwise it
        /// creates one that copies the text's rectangle, ignores raycasts and starts hidden until a
        /// sprite is applied.
        /// </summary>
        private Image EnsureLargeCardImage(Transform textTransform, string name)
        {
            if (textTransform == null || textTransform.parent == null) return null;
            Transform existing = FindDeep(textTransform.parent, name);
            if (existing != null) return existing.GetComponent<Image>();

            RectTransform template = textTransform.GetComponent<RectTransform>();
            GameObject go = new GameObject(name);
            go.transform.SetParent(textTransform.parent, false);
            RectTransform rt = go.AddComponent<RectTransform>();
            if (template != null)
            {
                rt.anchorMin = template.anchorMin;
                rt.anchorMax = template.anchorMax;
                rt.pivot = template.pivot;
                rt.sizeDelta = template.sizeDelta;
                rt.anchoredPosition = template.anchoredPosition;
                rt.offsetMin = template.offsetMin;
                rt.offsetMax = template.offsetMax;
            }

            Image img = go.AddComponent<Image>();
            img.preserveAspect = true;
            img.raycastTarget = false;
            img.gameObject.SetActive(false);
            // Making the text the last sibling draws it above the new image.
            textTransform.SetAsLastSibling();
            return img;
        }

        /// <summary>
        /// Reuses the named child if one exists. Otherwise it creates a hidden, raycast-transparent
        /// image inset 2 pixels inside the button.
        /// </summary>
        private Image EnsureButtonCardImage(Button button, string name)
        {
            if (button == null) return null;
            Transform existing = FindDeep(button.transform, name);
            if (existing != null) return existing.GetComponent<Image>();

            GameObject go = new GameObject(name);
            go.transform.SetParent(button.transform, false);
            RectTransform rt = go.AddComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(2f, 2f);
            rt.offsetMax = new Vector2(-2f, -2f);

            Image img = go.AddComponent<Image>();
            img.preserveAspect = false;
            img.raycastTarget = false;
            img.gameObject.SetActive(false);
            img.color = Color.white;
            // As the first sibling, the art is drawn behind the label and every other child of the
            // button.
            go.transform.SetAsFirstSibling();
            return img;
        }

        /// <summary>
        /// Shows the sprite that UnitCardArtProvider returns for the id, or hides the image when no
        /// sprite comes back. The return value tells callers whether to use the compact label
        /// layout. Empty cards pass an empty id.
        /// </summary>
        private bool ApplyCardSprite(Image target, string unitId)
        {
            if (target == null) return false;
            Sprite sprite = UnitCardArtProvider.GetSprite(unitId);
            target.sprite = sprite;
            target.color = sprite != null ? Color.white : Color.clear;
            target.gameObject.SetActive(sprite != null);
            return sprite != null;
        }

        /// <summary>
        /// Reuses the button's EventTrigger or adds one. Each call appends a new enter and exit
        /// pair to it.
        /// </summary>
        private void AddTreeHover(Button button, int optionIndex)
        {
            if (button == null) return;
            EventTrigger trigger = button.GetComponent<EventTrigger>();
            if (trigger == null) trigger = button.gameObject.AddComponent<EventTrigger>();
            if (trigger.triggers == null) trigger.triggers = new List<EventTrigger.Entry>();

            EventTrigger.Entry enter = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
            enter.callback.AddListener(_ => PreviewUpgradeNode(optionIndex));
            trigger.triggers.Add(enter);

            EventTrigger.Entry exit = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
            // Leaving a card redraws the detail panel and tree from the real selection, which
            // removes any hover preview.
            exit.callback.AddListener(_ => RefreshSelected());
            trigger.triggers.Add(exit);
        }

        /// <summary>
        /// Shows a preview in the detail panel without changing state. Index -1 shows the current
        /// unit again, and an option index shows the upgrade target's stats, description and cost.
        /// </summary>
        private void PreviewUpgradeNode(int optionIndex)
        {
            GameState state = StateProvider.Invoke();
            KopV2ContentDatabase content = ContentProvider.Invoke();
            ArmyUnitInstance unit = GetSelectedUnit(state);
            if (unit == null) return;

            UnitDefinition current = content.GetUnit(unit.UnitId);
            if (current == null) return;

            if (optionIndex < 0)
            {
                selectedTitleText.text = current.Title;
                ApplyCardSprite(selectedPortraitImage, current.UnitId);
                selectedStatsText.text = FullStats(current, unit.FormationSlot);
                selectedRoleText.text = "Описание\n" + current.Description;
                hintText.text = "Текущий боец: " + current.Title + ".";
                return;
            }

            var options = content.GetUpgradeOptions(current.UnitId);
            if (optionIndex >= options.Count)
            {
                hintText.text = "У этой ветки пока нет следующего улучшения.";
                return;
            }

            UnitDefinition next = options[optionIndex];
            int cost = content.GetUpgradeCost(current.UnitId, next.UnitId);
            selectedTitleText.text = "Апгрейд: " + current.Title + " → " + next.Title;
            ApplyCardSprite(selectedPortraitImage, next.UnitId);
            selectedStatsText.text = FullStats(next, unit.FormationSlot);
            selectedRoleText.text = "Во что эволюционирует\n" + next.Description + "\n\nЦена улучшения: " + cost + " XP.";
            // The preview only reports whether the army has enough XP. Spending it happens in
            // UpgradeSelected.
            hintText.text = StateProvider.Invoke().ArmyXp >= cost
                ? "Можно улучшить в " + next.Title + ". Кликни по ветке."
                : "Не хватает опыта для " + next.Title + ": нужно " + cost + " XP.";
        }

        /// <summary>
        /// Builds the multi-line stat block for the detail panel. The slot is passed separately
        /// because the definition does not know where the unit stands.
        /// </summary>
        private string FullStats(UnitDefinition def, int slot)
        {
            if (def == null) return "";
            return "Уровень: " + def.Tier + "\n" +
                   "Слот: " + SlotNameShort(slot) + "\n" +
                   "Жизнь: " + def.MaxHp + "\n" +
                   "БА (ближняя атака): " + def.Damage + "\n" +
                   "ДА (дальняя атака / умение): " + def.RangedDamage + "\n" +
                   "БЗ (ближняя защита): " + def.Armor + "\n" +
                   "ДЗ (дальняя защита): " + def.RangedArmor + "\n" +
                   "Инициатива: " + def.Initiative + "\n" +
                   "Действий за раунд: 1";
        }

        /// <summary>
        /// Units whose role is Archer, Medic, Support or Debuffer go to the back line. Every other
        /// role, and a missing definition, goes to the front.
        /// </summary>
        private SlotLine LineForUnit(UnitDefinition def)
        {
            if (def == null) return SlotLine.Front;
            if (def.Role == UnitRole.Archer || def.Role == UnitRole.Medic || def.Role == UnitRole.Support || def.Role == UnitRole.Debuffer)
                return SlotLine.Back;
            return SlotLine.Front;
        }

        /// <summary>
        /// Turning off the Selectable transition stops Unity's own tint from overriding the colour
        /// set here. Turning off navigation stops keyboard or gamepad focus from moving between
        /// cards.
        /// </summary>
        private void SetButtonVisual(Button button, Color color, bool selected)
        {
            if (button == null) return;
            button.transition = Selectable.Transition.None;
            Navigation navigation = button.navigation;
            navigation.mode = Navigation.Mode.None;
            button.navigation = navigation;

            Image image = button.GetComponent<Image>();
            if (image != null) image.color = color;
            // The card colour is also passed to a ClearSelectionOnClick component if the button
            // has one.
            ClearSelectionOnClick clearer = button.GetComponent<ClearSelectionOnClick>();
            if (clearer != null) clearer.RememberNormalColor(color);
            Outline outline = button.GetComponent<Outline>();
            if (outline != null)
            {
                outline.effectColor = selected ? Gold : GoldDark;
                outline.effectDistance = selected ? new Vector2(3f, -3f) : new Vector2(1f, -1f);
            }
        }

        /// <summary>
        /// Slots 0 to 5 are Front and slots 7 to 10 are Back. The two end slots, 6 and 11, are
        /// Reserve, and so is any negative or out-of-range slot.
        /// </summary>
        private SlotLine LineForSlot(int slot)
        {
            if (slot >= 0 && slot <= 5) return SlotLine.Front;
            if (slot >= 7 && slot <= 10) return SlotLine.Back;
            return SlotLine.Reserve;
        }

        /// <summary>
        /// Uses the same slot ranges as LineForSlot, numbering the front from 1 to 6 and the rear
        /// from 1 to 4.
        /// </summary>
        private string SlotName(int i)
        {
            if (i >= 0 && i <= 5) return "Фронт " + (i + 1);
            if (i == 6) return "Резерв лев.";
            if (i >= 7 && i <= 10) return "Тыл " + (i - 6);
            if (i == 11) return "Резерв прав.";
            return "без слота";
        }

        /// <summary>
        /// Returns the "no slot" text for negative slots. SlotName itself returns the same text for
        /// indexes above 11.
        /// </summary>
        private string SlotNameShort(int i)
        {
            if (i < 0) return "без слота";
            return SlotName(i);
        }
    }
}
