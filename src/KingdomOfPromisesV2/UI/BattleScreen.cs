/*
 * Draws a twelve-slot battle board for each side, turns slot clicks into queued battle commands,
 * and animates an orb for the latest battle event. Bind looks up and lays out the widgets once.
 * Refresh then reads the current battle from StateProvider and repaints the slots, outlines, the
 * unit detail panel and the hint, and starts an orb when the battle reports a new event id. Player
 * clicks are checked against the same targeting rules that colour the outlines, shown as a short
 * windup text, and sent to Bus after a delay. Enemy turns are requested on a timer whenever no
 * player unit is acting, and Update moves the active orb each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using KingdomOfPromisesV2.Art;
using KingdomOfPromisesV2.Core;
using KingdomOfPromisesV2.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace KingdomOfPromisesV2.UI
{
    public class BattleScreen : ScreenBase
    {
        /// <summary>
        /// Per-slot widget arrays, indexed by slot 0 to 11 and filled once in Bind. Slots 0-5 are
        /// the front row, 6 and 11 are the reserve ends of the second row, and 7-10 are the back
        /// row in between.
        /// </summary>
        private readonly Button[] playerButtons = new Button[12];
        private readonly Button[] enemyButtons = new Button[12];
        private readonly Text[] playerSlotTexts = new Text[12];
        private readonly Text[] enemySlotTexts = new Text[12];
        private readonly Image[] playerSlotImages = new Image[12];
        private readonly Image[] enemySlotImages = new Image[12];
        private readonly Image[] playerCardImages = new Image[12];
        private readonly Image[] enemyCardImages = new Image[12];
        private readonly Image[] playerSlotFills = new Image[12];
        private readonly Image[] enemySlotFills = new Image[12];
        private readonly Text[] playerStatusIcons = new Text[12];
        private readonly Text[] enemyStatusIcons = new Text[12];
        private readonly Image[] playerDeadOverlays = new Image[12];
        private readonly Image[] enemyDeadOverlays = new Image[12];
        private readonly Outline[] playerOutlines = new Outline[12];
        private readonly Outline[] enemyOutlines = new Outline[12];
        private readonly RectTransform[] playerSlotRects = new RectTransform[12];
        private readonly RectTransform[] enemySlotRects = new RectTransform[12];

        /// <summary>
        /// Shared labels and the detail panel that shows either the hovered unit or the unit whose
        /// turn it is.
        /// </summary>
        private Text titleText;
        private Text phaseText;
        private Text hintText;
        private Text selectedTitleText;
        private Text selectedPortraitText;
        private Image selectedPortraitImage;
        private Text selectedStatsText;
        private Text selectedRoleText;
        private Button finishBattleButton;
        /// <summary>
        /// Orb objects that fly from the acting slot to the target slot. moveGhost uses the same
        /// animation path as the orbs.
        /// </summary>
        private RectTransform attackOrb;
        private RectTransform healOrb;
        private RectTransform debuffOrb;
        private RectTransform moveGhost;
        private Image attackOrbImage;
        private Image healOrbImage;
        private Image debuffOrbImage;
        private Text moveGhostText;
        private Image moveGhostImage;

        /// <summary>
        /// Battle object last drawn, compared by reference so that a new battle instance triggers
        /// ResetBattleVisualState even if its contents look alike.
        /// </summary>
        private BattleRuntimeData visualBattle;
        /// <summary>
        /// Hover state set by the pointer enter and exit callbacks. While hoverActive is true, the
        /// detail panel shows the unit in the hovered slot instead of the active actor.
        /// </summary>
        private bool hoverActive;
        private bool hoverIsPlayer;
        private int hoverSlotIndex = -1;
        /// <summary>
        /// Guards the delayed RequestEnemyAdvance call, so repeated Refresh calls during an enemy
        /// turn schedule only one step request.
        /// </summary>
        private bool enemyAdvanceQueued;
        /// <summary>
        /// One pending player command, held for the windup delay. While commandQueued is true,
        /// further clicks are ignored.
        /// </summary>
        private bool commandQueued;
        private BattleCommandType queuedCommand;
        private bool queuedTargetIsPlayer;
        private int queuedTargetSlotIndex = -1;

        /// <summary>
        /// Animation state for the single orb that is in flight. HideOrbs clears it and sets the
        /// sound flag to true, so an interrupted orb never plays its impact sound later.
        /// </summary>
        private RectTransform activeOrb;
        private bool activeOrbImpactSoundPlayed;
        private Vector2 orbStart;
        private Vector2 orbEnd;
        private float orbTimer;
        private const float OrbDuration = 0.48f;
        /// <summary>
        /// Id of the last battle event already animated, so each event starts its orb once however
        /// often Refresh runs. It is reset to -1 when a new battle is shown.
        /// </summary>
        private int lastShownEventId = -1;
        private string activeOrbEventType = "";
        /// <summary>
        /// Resolves the named child widgets under root, wires the click and hover callbacks for all
        /// 24 slots, gives each slot its fixed size and board position, and hides the orbs and the
        /// finish button. It must run before Refresh, because Refresh and the click handlers
        /// dereference these fields.
        /// </summary>
        protected override void Bind(Transform root)
        {
            titleText = Required<Text>(root, "BattleTitleText");
            phaseText = Required<Text>(root, "BattlePhaseText");
            hintText = Required<Text>(root, "BattleHintText");
            if (phaseText != null) phaseText.gameObject.SetActive(false);
            if (hintText != null)
            {
                hintText.gameObject.SetActive(true);
                // The same hint string is restored by RefreshHint whenever the battle is not
                // finished.
                hintText.text = "Враг — удар. Синяя клетка — ход/лечение. По себе — пропуск.";
            }
            HideIfExists(root, "BattleControlHintText");

            selectedTitleText = Required<Text>(root, "BattleSelectedTitleText");
            selectedPortraitText = Required<Text>(root, "BattleSelectedPortraitText");
            selectedPortraitText.text = "";
            // Creates, or reuses, a card image beside the portrait text, because the panel shows
            // unit art and not the text.
            selectedPortraitImage = EnsureLargeCardImage(selectedPortraitText.transform, "BattleSelectedUnitCardImage");
            selectedStatsText = Required<Text>(root, "BattleSelectedStatsText");
            selectedRoleText = Required<Text>(root, "BattleSelectedRoleText");

            for (var i = 0; i < 12; i++)
            {
                // A for loop shares one variable across iterations, so the lambdas below capture
                // this copy. Capturing i directly would make every listener see 12 after the loop
                // ends.
                var index = i;
                playerButtons[i] = Required<Button>(root, "PlayerBattleSlotButton_" + i);
                enemyButtons[i] = Required<Button>(root, "EnemyBattleSlotButton_" + i);
                playerButtons[i].onClick.AddListener(() => OnSlotClicked(true, index));
                enemyButtons[i].onClick.AddListener(() => OnSlotClicked(false, index));
                AddHover(playerButtons[i].gameObject, true, index);
                AddHover(enemyButtons[i].gameObject, false, index);
                playerSlotTexts[i] = Required<Text>(root, "PlayerBattleSlotText_" + i);
                enemySlotTexts[i] = Required<Text>(root, "EnemyBattleSlotText_" + i);
                // The slot Image is looked up under the button's own name, so the background that
                // is coloured here is the button graphic itself.
                playerSlotImages[i] = Required<Image>(root, "PlayerBattleSlotButton_" + i);
                enemySlotImages[i] = Required<Image>(root, "EnemyBattleSlotButton_" + i);
                playerCardImages[i] = EnsureButtonCardImage(playerButtons[i], "PlayerBattleCardImage");
                enemyCardImages[i] = EnsureButtonCardImage(enemyButtons[i], "EnemyBattleCardImage");
                playerSlotFills[i] = Required<Image>(root, "PlayerBattleSlotFill_" + i);
                enemySlotFills[i] = Required<Image>(root, "EnemyBattleSlotFill_" + i);
                playerStatusIcons[i] = Required<Text>(root, "PlayerBattleStatusIcon_" + i + "_Text");
                enemyStatusIcons[i] = Required<Text>(root, "EnemyBattleStatusIcon_" + i + "_Text");
                playerDeadOverlays[i] = Required<Image>(root, "PlayerBattleDeadOverlay_" + i);
                enemyDeadOverlays[i] = Required<Image>(root, "EnemyBattleDeadOverlay_" + i);
                // Outlines are optional: a button without an Outline leaves a null entry, and
                // ApplyOutline skips null entries.
                playerOutlines[i] = playerButtons[i].GetComponent<Outline>();
                enemyOutlines[i] = enemyButtons[i].GetComponent<Outline>();
                playerSlotRects[i] = playerSlotImages[i].GetComponent<RectTransform>();
                enemySlotRects[i] = enemySlotImages[i].GetComponent<RectTransform>();
                PrepareBattleCardButton(playerButtons[i], playerSlotTexts[i], playerCardImages[i]);
                PrepareBattleCardButton(enemyButtons[i], enemySlotTexts[i], enemyCardImages[i]);
                LayoutBattleSlot(playerSlotRects[i], true, i);
                LayoutBattleSlot(enemySlotRects[i], false, i);
            }

            attackOrb = Required<RectTransform>(root, "BattleOrbAttack");
            healOrb = Required<RectTransform>(root, "BattleOrbHeal");
            debuffOrb = Required<RectTransform>(root, "BattleOrbDebuff");
            attackOrbImage = attackOrb != null ? attackOrb.GetComponent<Image>() : null;
            healOrbImage = healOrb != null ? healOrb.GetComponent<Image>() : null;
            debuffOrbImage = debuffOrb != null ? debuffOrb.GetComponent<Image>() : null;
            // Only the attack and heal orbs get provider sprites. The debuff orb keeps whatever
            // image it already has.
            ApplyBattleOrbSprites();
            moveGhost = Required<RectTransform>(root, "BattleMoveGhost");
            moveGhostText = Required<Text>(root, "BattleMoveGhostText");
            moveGhostImage = moveGhost.GetComponent<Image>();
            HideOrbs();
            RemoveFinishBattleButton(root);
        }

        /// <summary>
        /// Repaints the whole screen from the current state. With no battle, it blanks every slot
        /// and the panel and forgets the drawn battle. Otherwise it resets the visuals on a battle
        /// change, repaints the slots and outlines for the active actor, fills the panel from the
        /// hovered unit (or the actor), and starts any new event orb. Last, it schedules an enemy
        /// step when the battle is still running and no player unit is acting. A null actor also
        /// counts, so a round with no living queued actor is handed back to the battle logic.
        /// </summary>
        public override void Refresh()
        {
            var state = StateProvider();
            var content = ContentProvider();
            var battle = state.CurrentBattle;
            if (battle == null)
            {
                visualBattle = null;
                titleText.text = "";
                phaseText.text = "";
                hintText.text = "";
                ClearSlots();
                RefreshSelected(null);
                HideOrbs();
                return;
            }

            if (!ReferenceEquals(visualBattle, battle))
            {
                visualBattle = battle;
                ResetBattleVisualState();
            }

            var point = content.GetPoint(battle.PointId);
            titleText.text = point != null ? "ПРИНЦ ПРОТИВ " + point.Title : "БОЙ";
            // finishBattleButton is set to null in RemoveFinishBattleButton, so this branch runs
            // only if the field holds a button at this point. It hides the button while the
            // capital point is fought during Act1.
            if (finishBattleButton != null)
            {
                var act1DefenseActive = battle.PointId == "point_capital" && state.Phase == RunPhase.Act1;
                finishBattleButton.gameObject.SetActive(!act1DefenseActive);
            }
            var actor = GetActiveActor(battle);
            phaseText.text = "";
            RefreshSlots(battle, actor);
            RefreshSelected(hoverActive ? HoveredUnit(battle) : actor);
            RefreshHint(battle, actor);
            TryShowOrb(battle);

            if (!battle.IsFinished && (actor == null || !actor.IsPlayer))
            {
                QueueEnemyAdvance();
            }
        }

        /// <summary>
        /// Cancels both pending delayed calls and clears their flags. Without this, a step or
        /// command could be sent after the screen closes, and the stale flags would block queuing
        /// when it opens again.
        /// </summary>
        public override void Hide()
        {
            CancelInvoke(nameof(RequestEnemyAdvance));
            CancelInvoke(nameof(ExecuteQueuedCommand));
            enemyAdvanceQueued = false;
            commandQueued = false;
            base.Hide();
        }

        /// <summary>
        /// Waits 0.75 seconds before asking for the next enemy step, so each enemy action can be
        /// seen. An inactive screen schedules nothing, because Invoke does not run on disabled
        /// objects.
        /// </summary>
        private void QueueEnemyAdvance()
        {
            if (enemyAdvanceQueued || !gameObject.activeInHierarchy)
            {
                return;
            }

            enemyAdvanceQueued = true;
            Invoke(nameof(RequestEnemyAdvance), 0.75f);
        }

        /// <summary>
        /// Clears the flag first, so the Refresh that follows the step can queue the next enemy
        /// turn. The request is dropped if the screen was deactivated during the wait.
        /// </summary>
        private void RequestEnemyAdvance()
        {
            enemyAdvanceQueued = false;
            if (gameObject.activeInHierarchy)
            {
                Bus.RequestBattleStep();
            }
        }

        /// <summary>
        /// Eases the active orb from orbStart to orbEnd over OrbDuration. It uses unscaled time, so
        /// the orb moves even when timeScale is zero.
        /// </summary>
        private void Update()
        {
            if (activeOrb == null || !activeOrb.gameObject.activeSelf)
            {
                return;
            }

            orbTimer += Time.unscaledDeltaTime;
            var t = Mathf.Clamp01(orbTimer / OrbDuration);
            // Ease-out curve: at t = 0.5, eased = 1 - 0.5 * 0.5 = 0.75, so three quarters of the
            // distance is covered in half the time.
            var eased = 1f - (1f - t) * (1f - t);
            activeOrb.anchoredPosition = Vector2.Lerp(orbStart, orbEnd, eased);
            // The scale peaks at 1.45 at the midpoint (sin of pi/2 is 1) and returns to 1 at both
            // ends.
            var bounce = 1f + Mathf.Sin(t * Mathf.PI) * 0.45f;
            activeOrb.localScale = new Vector3(bounce, bounce, 1f);
            // On arrival the impact sound plays at most once, because of the flag, and the orb is
            // hidden. The hide makes the next Update return early.
            if (t >= 1f)
            {
                PlayOrbImpactSound();
                activeOrb.gameObject.SetActive(false);
            }
        }

        private void HideIfExists(Transform root, string name)
        {
            var found = FindDeep(root, name);
            if (found != null) found.gameObject.SetActive(false);
        }

        /// <summary>
        /// Strips the listeners from the finish button and disables and hides it, so the battle
        /// cannot be ended from this screen. The field stays null even when the button exists.
        /// </summary>
        private void RemoveFinishBattleButton(Transform root)
        {
            finishBattleButton = null;
            var found = FindDeep(root, "FinishBattleButton");
            if (found == null) return;
            var button = found.GetComponent<Button>();
            if (button != null)
            {
                button.onClick.RemoveAllListeners();
                button.interactable = false;
            }
            found.gameObject.SetActive(false);
        }

        /// <summary>
        /// Maps a click to one command for the acting player unit. A click on the actor's own card
        /// is a skip. On the player side, a wounded ally gets a heal when the actor is a healer,
        /// and an empty reachable slot gets a move. On the enemy side, a unit gets an attack only
        /// if IsAttackTarget allows it. Any other click does nothing. FindUnitAt returns only
        /// living units, so a slot holding a fallen unit counts as empty here.
        /// </summary>
        private void OnSlotClicked(bool isPlayerSlot, int slotIndex)
        {
            if (commandQueued)
            {
                return;
            }

            var battle = StateProvider().CurrentBattle;
            var actor = GetActiveActor(battle);
            if (battle == null || actor == null || !actor.IsPlayer)
            {
                return;
            }

            var target = FindUnitAt(battle, isPlayerSlot, slotIndex);
            if (target != null && target.RuntimeId == actor.RuntimeId)
            {
                // Skip always reports the player side and the clicked slot as its target.
                QueuePlayerCommand(BattleCommandType.Skip, true, slotIndex);
                return;
            }

            if (isPlayerSlot)
            {
                if (target != null && IsAllySupport(actor) && IsHealTarget(actor, target))
                {
                    QueuePlayerCommand(BattleCommandType.Heal, true, slotIndex);
                    return;
                }

                if (target == null && IsMoveTarget(actor, true, slotIndex, battle))
                {
                    QueuePlayerCommand(BattleCommandType.Move, true, slotIndex);
                }
                return;
            }

            if (target != null && IsAttackTarget(actor, target, battle))
            {
                QueuePlayerCommand(BattleCommandType.Attack, false, slotIndex);
            }
        }

        /// <summary>
        /// Records the command, shows its windup word in the hint, and sends it 0.32 seconds later.
        /// The commandQueued check also blocks a second command within that window.
        /// </summary>
        private void QueuePlayerCommand(BattleCommandType command, bool targetIsPlayer, int targetSlotIndex)
        {
            if (commandQueued)
            {
                return;
            }

            commandQueued = true;
            queuedCommand = command;
            queuedTargetIsPlayer = targetIsPlayer;
            queuedTargetSlotIndex = targetSlotIndex;
            hintText.text = CommandWindupText(command);
            Invoke(nameof(ExecuteQueuedCommand), 0.32f);
        }

        /// <summary>
        /// The flag check makes a call that Hide cancelled, or one that was already sent, do
        /// nothing.
        /// </summary>
        private void ExecuteQueuedCommand()
        {
            if (!commandQueued)
            {
                return;
            }

            commandQueued = false;
            Bus.RequestBattleCommand(queuedCommand, queuedTargetIsPlayer, queuedTargetSlotIndex);
        }

        /// <summary>
        /// Any command type other than move, heal or skip shows the attack windup word.
        /// </summary>
        private string CommandWindupText(BattleCommandType command)
        {
            if (command == BattleCommandType.Move)
            {
                return "Ход.";
            }

            if (command == BattleCommandType.Heal)
            {
                return "Лечение.";
            }

            if (command == BattleCommandType.Skip)
            {
                return "Пропуск.";
            }

            return "Удар.";
        }

        /// <summary>
        /// Fixes the card at 72 by 104 and stretches the art image to fill it with a 2-pixel inset.
        /// The label starts in its full-card text mode with its current text.
        /// </summary>
        private void PrepareBattleCardButton(Button button, Text label, Image cardImage)
        {
            if (button != null)
            {
                var rect = button.GetComponent<RectTransform>();
                if (rect != null)
                {
                    rect.sizeDelta = new Vector2(72f, 104f);
                }
            }

            if (cardImage != null)
            {
                cardImage.preserveAspect = false;
                var rt = cardImage.GetComponent<RectTransform>();
                if (rt != null)
                {
                    rt.anchorMin = Vector2.zero;
                    rt.anchorMax = Vector2.one;
                    rt.offsetMin = new Vector2(2f, 2f);
                    rt.offsetMax = new Vector2(-2f, -2f);
                }
            }
            SetCardLabel(label, false, "", label != null ? label.text : "");
        }

        /// <summary>
        /// Places the slot on a six-column grid that is mirrored about the board centre. Player
        /// rows sit at y -92 (front) and -212, and enemy rows at +92 and +212, so both front rows
        /// face each other in the middle. For example, slot 8 uses column 8 % 6 = 2 (x = -50) in
        /// the second row. Reserve slots 6 and 11 land at the left and right ends of that row.
        /// </summary>
        private void LayoutBattleSlot(RectTransform rt, bool player, int slotIndex)
        {
            if (rt == null)
            {
                return;
            }

            var columnX = new[] { -280f, -165f, -50f, 65f, 180f, 295f };
            var column = slotIndex % 6;
            var row = slotIndex < 6 ? 0 : 1;
            if (player)
            {
                rt.anchoredPosition = new Vector2(columnX[column], row == 0 ? -92f : -212f);
            }
            else
            {
                rt.anchoredPosition = new Vector2(columnX[column], row == 0 ? 92f : 212f);
            }
        }

        /// <summary>
        /// Switches the label between two modes. With art, it shows the compact text in a 24-pixel
        /// strip along the bottom of the card in white size-9 type. Without art, it shows the full
        /// text over the whole card with a 4-pixel inset, and the font is never smaller than 9.
        /// </summary>
        private void SetCardLabel(Text label, bool hasArt, string compactText, string fallbackText)
        {
            if (label == null)
            {
                return;
            }

            label.text = hasArt ? compactText : fallbackText;
            label.fontSize = hasArt ? 9 : Mathf.Max(9, label.fontSize);
            label.alignment = TextAnchor.MiddleCenter;
            label.color = hasArt ? Color.white : new Color(0.95f, 0.92f, 0.84f, 1f);
            var rt = label.rectTransform;
            if (rt == null)
            {
                return;
            }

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
        /// Returns the named image beside the text if it already exists, so binding again does not
        /// add duplicates. Otherwise it creates the image with a copy of the text's rect, starts it
        /// hidden with raycasts off, and moves the text to the last sibling so the text draws above
        /// the art.
        /// </summary>
        private Image EnsureLargeCardImage(Transform textTransform, string name)
        {
            if (textTransform == null || textTransform.parent == null)
            {
                return null;
            }

            var existing = FindDeep(textTransform.parent, name);
            if (existing != null)
            {
                return existing.GetComponent<Image>();
            }

            var textRect = textTransform.GetComponent<RectTransform>();
            var go = new GameObject(name);
            go.transform.SetParent(textTransform.parent, false);
            var rt = go.AddComponent<RectTransform>();
            if (textRect != null)
            {
                rt.anchorMin = textRect.anchorMin;
                rt.anchorMax = textRect.anchorMax;
                rt.pivot = textRect.pivot;
                rt.sizeDelta = textRect.sizeDelta;
                rt.anchoredPosition = textRect.anchoredPosition;
                rt.offsetMin = textRect.offsetMin;
                rt.offsetMax = textRect.offsetMax;
            }

            var image = go.AddComponent<Image>();
            image.preserveAspect = true;
            image.raycastTarget = false;
            image.gameObject.SetActive(false);
            textTransform.SetAsLastSibling();
            return image;
        }

        /// <summary>
        /// Same reuse-or-create pattern for a card image inside a slot button. The new image is
        /// made the first child, so it draws behind the label and the other slot children, and it
        /// ignores raycasts so clicks still reach the button.
        /// </summary>
        private Image EnsureButtonCardImage(Button button, string name)
        {
            if (button == null)
            {
                return null;
            }

            var existing = FindDeep(button.transform, name);
            if (existing != null)
            {
                return existing.GetComponent<Image>();
            }

            var go = new GameObject(name);
            go.transform.SetParent(button.transform, false);
            var rt = go.AddComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(2f, 2f);
            rt.offsetMax = new Vector2(-2f, -2f);
            var image = go.AddComponent<Image>();
            image.preserveAspect = false;
            image.raycastTarget = false;
            image.color = Color.white;
            image.gameObject.SetActive(false);
            go.transform.SetAsFirstSibling();
            return image;
        }

        /// <summary>
        /// Shows the provider's sprite for the unit, or hides and clears the image when none is
        /// returned. The result tells SetCardLabel whether the compact label mode applies.
        /// </summary>
        private bool ApplyCardSprite(Image target, string unitId)
        {
            if (target == null)
            {
                return false;
            }

            var sprite = UnitCardArtProvider.GetSprite(unitId);
            target.sprite = sprite;
            target.color = sprite != null ? Color.white : Color.clear;
            target.gameObject.SetActive(sprite != null);
            return sprite != null;
        }

        private void ApplyBattleOrbSprites()
        {
            ApplyOrbSprite(attackOrbImage, BattleFxAudioProvider.AttackOrbSprite);
            ApplyOrbSprite(healOrbImage, BattleFxAudioProvider.HealOrbSprite);
        }

        private void ApplyOrbSprite(Image target, Sprite sprite)
        {
            if (target == null || sprite == null)
            {
                return;
            }

            target.sprite = sprite;
            target.color = Color.white;
            target.preserveAspect = true;
        }

        /// <summary>
        /// Plays the hit sound for attacks, or the heal sound for heal and buff events. Other event
        /// types play nothing but still consume the one allowed play.
        /// </summary>
        private void PlayOrbImpactSound()
        {
            if (activeOrbImpactSoundPlayed)
            {
                return;
            }

            activeOrbImpactSoundPlayed = true;
            if (activeOrbEventType == "attack")
            {
                GameAudioService.PlayAttackHit();
            }
            else if (activeOrbEventType == "heal" || activeOrbEventType == "buff")
            {
                GameAudioService.PlayHeal();
            }
        }

        /// <summary>
        /// Each slot takes at most one unit per side. OrderBy is a stable sort, so among units of
        /// the same alive state the list order decides which one is shown.
        /// </summary>
        private void RefreshSlots(BattleRuntimeData battle, BattleUnitState actor)
        {
            for (var i = 0; i < 12; i++)
            {
                // A living unit may stand where another fell; the living one is shown.
                var player = battle.PlayerUnits.OrderBy(u => u.IsAlive ? 0 : 1).FirstOrDefault(u => u.SlotIndex == i);
                var enemy = battle.EnemyUnits.OrderBy(u => u.IsAlive ? 0 : 1).FirstOrDefault(u => u.SlotIndex == i);
                ApplySlot(playerSlotTexts[i], playerSlotImages[i], playerCardImages[i], playerSlotFills[i], playerStatusIcons[i], playerDeadOverlays[i], player, true, i);
                ApplySlot(enemySlotTexts[i], enemySlotImages[i], enemyCardImages[i], enemySlotFills[i], enemyStatusIcons[i], enemyDeadOverlays[i], enemy, false, i);
                ApplyOutline(playerOutlines[i], player, true, i, battle, actor);
                ApplyOutline(enemyOutlines[i], enemy, false, i, battle, actor);
            }
        }

        /// <summary>
        /// Paints one slot in one of three states. A living unit gets art, stats, a status icon and
        /// an HP bar. A fallen unit gets art with a fallen label showing 0 HP and a dark overlay.
        /// An empty slot is blanked and its HP bar snaps without animation.
        /// </summary>
        private void ApplySlot(Text label, Image slotImage, Image cardImage, Image fillImage, Text statusIcon, Image deadOverlay, BattleUnitState unit, bool player, int slotIndex)
        {
            if (unit != null && unit.IsAlive)
            {
                var hasArt = ApplyCardSprite(cardImage, unit.UnitId);
                SetCardLabel(
                    label,
                    hasArt,
                    "HP " + unit.Hp + "/" + unit.MaxHp + "\nБА " + unit.Damage,
                    unit.Title + "\nHP " + unit.Hp + "/" + unit.MaxHp + "\nБА:" + unit.Damage + " ДА:" + unit.RangedDamage);
                slotImage.color = player ? PlayerColor : EnemyColor;
                SetDeadOverlay(deadOverlay, false);
                SetStatusIcon(statusIcon, unit);
                SetVerticalHpFill(fillImage, unit);
            }
            else if (unit != null && !unit.IsAlive)
            {
                var hasArt = ApplyCardSprite(cardImage, unit.UnitId);
                SetCardLabel(label, hasArt, "ПАВШИЙ\n0/" + unit.MaxHp, unit.Title + "\nHP 0/" + unit.MaxHp + "\nПАВШИЙ");
                slotImage.color = player ? PlayerColor : EnemyColor;
                SetStatusIcon(statusIcon, null);
                SetVerticalHpFill(fillImage, unit);
                SetDeadOverlay(deadOverlay, true);
            }
            else
            {
                SetCardLabel(label, false, "", "");
                ApplyCardSprite(cardImage, "");
                slotImage.color = EmptyColor;
                SetStatusIcon(statusIcon, null);
                SetDeadOverlay(deadOverlay, false);
                SetVerticalHpFill(fillImage, null, true);
            }
        }

        /// <summary>
        /// The icon is shown or hidden through its parent object, so the whole badge appears only
        /// when the unit has a non-empty status icon.
        /// </summary>
        private void SetStatusIcon(Text statusIcon, BattleUnitState unit)
        {
            if (statusIcon == null)
            {
                return;
            }

            var parentObject = statusIcon.transform.parent != null ? statusIcon.transform.parent.gameObject : statusIcon.gameObject;
            if (unit == null || string.IsNullOrEmpty(unit.StatusIcon))
            {
                statusIcon.text = "";
                parentObject.SetActive(false);
                return;
            }

            statusIcon.text = unit.StatusIcon;
            parentObject.SetActive(true);
        }

        /// <summary>
        /// Outline rules apply only on a player unit's turn. Otherwise every slot keeps the thin
        /// gold default. The acting unit gets the thickest yellow border. Living enemies are red
        /// (purple for debuffers) when attackable and grey when not. Player slots turn blue when
        /// they are heal targets or move destinations. Fallen enemies and other player slots keep
        /// the default.
        /// </summary>
        private void ApplyOutline(Outline outline, BattleUnitState unit, bool isPlayerSlot, int slotIndex, BattleRuntimeData battle, BattleUnitState actor)
        {
            if (outline == null)
            {
                return;
            }

            outline.effectColor = Gold;
            outline.effectDistance = new Vector2(1f, -1f);

            if (actor == null || !actor.IsPlayer)
            {
                return;
            }

            if (unit != null && unit.RuntimeId == actor.RuntimeId)
            {
                outline.effectColor = new Color(1f, 0.86f, 0.2f, 1f);
                outline.effectDistance = new Vector2(5f, -5f);
                return;
            }

            if (!isPlayerSlot && unit != null && unit.IsAlive)
            {
                if (IsAttackTarget(actor, unit, battle))
                {
                    outline.effectColor = IsDebuffer(actor) ? DebuffPurple : AttackRed;
                    outline.effectDistance = new Vector2(4f, -4f);
                }
                else
                {
                    outline.effectColor = Grey;
                    outline.effectDistance = new Vector2(2f, -2f);
                }
                return;
            }

            if (isPlayerSlot && unit != null && unit.IsAlive && IsAllySupport(actor) && IsHealTarget(actor, unit))
            {
                outline.effectColor = ActionBlue;
                outline.effectDistance = new Vector2(4f, -4f);
            }
            else if (isPlayerSlot && unit == null && IsMoveTarget(actor, true, slotIndex, battle))
            {
                outline.effectColor = ActionBlue;
                outline.effectDistance = new Vector2(4f, -4f);
            }
        }

        /// <summary>
        /// The bar shows the missing share of HP, not the remaining share. For example, Hp 30 of
        /// MaxHp 40 gives ratio 1 - 0.75 = 0.25. A null unit, or MaxHp of zero, gives 0. The
        /// BattleHpFillBar component is added on first use and handles the move toward the ratio.
        /// </summary>
        private void SetVerticalHpFill(Image fillImage, BattleUnitState unit, bool instant = false)
        {
            if (fillImage == null)
            {
                return;
            }

            float ratio = 0f;
            if (unit != null && unit.MaxHp > 0)
            {
                ratio = 1f - Mathf.Clamp01((float)unit.Hp / unit.MaxHp);
            }

            var animator = fillImage.GetComponent<BattleHpFillBar>();
            if (animator == null)
            {
                animator = fillImage.gameObject.AddComponent<BattleHpFillBar>();
            }

            animator.SetTarget(ratio, HpVerticalRed, instant);
        }

        private void SetDeadOverlay(Image overlay, bool visible)
        {
            if (overlay == null)
            {
                return;
            }

            overlay.gameObject.SetActive(visible);
            overlay.color = visible ? new Color(0f, 0f, 0f, 0.88f) : Color.clear;
        }

        /// <summary>
        /// Clears the per-slot effects left from a previous battle and forgets the last event id,
        /// so the new battle's first event still gets its orb.
        /// </summary>
        private void ResetBattleVisualState()
        {
            lastShownEventId = -1;
            HideOrbs();
            for (var i = 0; i < 12; i++)
            {
                SetVerticalHpFill(playerSlotFills[i], null, true);
                SetVerticalHpFill(enemySlotFills[i], null, true);
                SetStatusIcon(playerStatusIcons[i], null);
                SetStatusIcon(enemyStatusIcons[i], null);
                SetDeadOverlay(playerDeadOverlays[i], false);
                SetDeadOverlay(enemyDeadOverlays[i], false);
            }
        }

        /// <summary>
        /// Fills the detail panel with the unit's title, card art and full stat block, or blanks
        /// the panel for null. Hovering an empty slot therefore clears the panel.
        /// </summary>
        private void RefreshSelected(BattleUnitState unit)
        {
            if (unit == null)
            {
                selectedTitleText.text = "";
                selectedPortraitText.text = "";
                ApplyCardSprite(selectedPortraitImage, "");
                selectedStatsText.text = "";
                selectedRoleText.text = "";
                return;
            }

            selectedTitleText.text = unit.Title;
            selectedPortraitText.text = "";
            ApplyCardSprite(selectedPortraitImage, unit.UnitId);
            selectedStatsText.text =
                "Сторона: " + (unit.IsPlayer ? "принц" : "враг") + "\n" +
                "Уровень: " + unit.Level + "\n\n" +
                "Жизнь: " + unit.Hp + " / " + unit.MaxHp + "\n" +
                "БА (ближняя атака): " + unit.Damage + "\n" +
                "ДА (дальняя атака / умение): " + unit.RangedDamage + "\n" +
                "БЗ (ближняя защита): " + unit.Armor + "\n" +
                "ДЗ (дальняя защита): " + unit.RangedArmor + "\n" +
                "Инициатива: " + unit.Initiative + "\n" +
                "Статус: " + (string.IsNullOrEmpty(unit.StatusText) ? "нет" : unit.StatusText);
            selectedRoleText.text = "";
        }

        /// <summary>
        /// Shows a victory or defeat word once the battle is finished. Otherwise it shows the
        /// standing controls hint.
        /// </summary>
        private void RefreshHint(BattleRuntimeData battle, BattleUnitState actor)
        {
            if (hintText == null)
            {
                return;
            }

            hintText.gameObject.SetActive(true);
            if (battle != null && battle.IsFinished)
            {
                hintText.text = battle.Victory ? "Победа." : "Поражение.";
                return;
            }

            hintText.text = "Враг — удар. Синяя клетка — ход/лечение. По себе — пропуск.";
        }

        /// <summary>
        /// Finds the unit whose turn it is. When the battle supplies a round queue, it scans from
        /// ActionIndex and returns the first id whose unit is alive, skipping units that fell
        /// mid-round. Without a queue, it orders the living units itself and indexes the order by
        /// ActionIndex. It returns null for a finished battle or when the index runs past the end.
        /// </summary>
        private BattleUnitState GetActiveActor(BattleRuntimeData battle)
        {
            if (battle == null || battle.IsFinished)
            {
                return null;
            }

            if (battle.RoundQueueRuntimeIds != null && battle.RoundQueueRuntimeIds.Count > 0)
            {
                for (var i = battle.ActionIndex; i < battle.RoundQueueRuntimeIds.Count; i++)
                {
                    var candidate = FindActorByRuntimeId(battle, battle.RoundQueueRuntimeIds[i]);
                    if (candidate != null && candidate.IsAlive)
                    {
                        return candidate;
                    }
                }

                return null;
            }

            // Order: higher initiative first, then player before enemy, then the lower slot. For
            // example, an enemy with initiative 7, a player in slot 2 with initiative 5 and an
            // enemy in slot 0 with initiative 5 give the order enemy7, player, enemy5. ActionIndex
            // 1 then picks the player. ActionCountFor is 1, so each unit appears once.
            var actors = battle.PlayerUnits.Concat(battle.EnemyUnits).Where(u => u.IsAlive)
                .OrderByDescending(u => u.Initiative)
                .ThenBy(u => u.IsPlayer ? 0 : 1)
                .ThenBy(u => u.SlotIndex)
                .SelectMany(u => Enumerable.Range(0, ActionCountFor(u, battle)).Select(_ => u))
                .ToList();

            if (battle.ActionIndex >= actors.Count)
            {
                return null;
            }
            return actors[battle.ActionIndex];
        }

        private BattleUnitState FindActorByRuntimeId(BattleRuntimeData battle, string runtimeId)
        {
            if (battle == null || string.IsNullOrEmpty(runtimeId))
            {
                return null;
            }

            return battle.PlayerUnits.Concat(battle.EnemyUnits).FirstOrDefault(u => u.RuntimeId == runtimeId);
        }

        private int ActionCountFor(BattleUnitState unit, BattleRuntimeData battle)
        {
            return 1;
        }

        /// <summary>
        /// Only living units count, so a slot holding only a fallen unit is treated as empty for
        /// clicks, moves and hover.
        /// </summary>
        private BattleUnitState FindUnitAt(BattleRuntimeData battle, bool isPlayer, int slot)
        {
            return (isPlayer ? battle.PlayerUnits : battle.EnemyUnits).FirstOrDefault(u => u.SlotIndex == slot && u.IsAlive);
        }

        /// <summary>
        /// A unit counts as a healer by its Medic role or by its heal ability kinds.
        /// </summary>
        private bool IsHealer(BattleUnitState unit)
        {
            return unit != null && (unit.Role == UnitRole.Medic || unit.AbilityKind == "heal" || unit.AbilityKind == "heal_bless");
        }

        private bool IsAllySupport(BattleUnitState unit)
        {
            return unit != null && IsHealer(unit);
        }

        private bool IsRangedAttacker(BattleUnitState unit)
        {
            return unit != null && (unit.Role == UnitRole.Archer || unit.AbilityKind == "ranged");
        }

        private bool IsDebuffer(BattleUnitState unit)
        {
            return unit != null && (unit.Role == UnitRole.Debuffer || unit.AbilityKind == "witch" || unit.AbilityKind == "debuff" || unit.AbilityKind == "slow_debuff");
        }

        /// <summary>
        /// Both units must be alive, on opposite sides and outside the reserve slots. Ranged
        /// attackers and debuffers may then hit any such enemy. Healers may attack only through
        /// IsHealerAttackTarget, and all other units follow the melee reach rules.
        /// </summary>
        private bool IsAttackTarget(BattleUnitState actor, BattleUnitState target, BattleRuntimeData battle)
        {
            if (actor == null || target == null || !actor.IsAlive || !target.IsAlive || actor.IsPlayer == target.IsPlayer)
            {
                return false;
            }

            if (IsReserveSlot(actor.SlotIndex) || IsReserveSlot(target.SlotIndex))
            {
                return false;
            }

            if (IsRangedAttacker(actor))
            {
                return true;
            }

            if (IsHealer(actor))
            {
                return IsHealerAttackTarget(actor, target, battle);
            }

            if (IsDebuffer(actor))
            {
                return true;
            }

            return CanMeleeAttack(actor, target, battle);
        }

        /// <summary>
        /// A healer attacks only when no ally on its side is wounded. It then may hit only the
        /// single nearest enemy, chosen with the same ordering as the melee fallback.
        /// </summary>
        private bool IsHealerAttackTarget(BattleUnitState actor, BattleUnitState target, BattleRuntimeData battle)
        {
            if (actor == null || target == null || battle == null)
            {
                return false;
            }

            if (HasWoundedActiveAlly(actor, battle))
            {
                return false;
            }

            var fallbackTarget = (actor.IsPlayer ? battle.EnemyUnits : battle.PlayerUnits)
                .Where(u => u.IsAlive && !IsReserveSlot(u.SlotIndex))
                .OrderBy(u => Mathf.Abs(ColumnOf(u.SlotIndex) - ColumnOf(actor.SlotIndex)))
                .ThenBy(u => IsBackSlot(u.SlotIndex) ? 1 : 0)
                .ThenBy(u => u.Hp)
                .FirstOrDefault();

            return fallbackTarget != null && fallbackTarget.RuntimeId == target.RuntimeId;
        }

        /// <summary>
        /// Counts the actor itself too. Units on 0 HP or in reserve slots are not counted as
        /// wounded.
        /// </summary>
        private bool HasWoundedActiveAlly(BattleUnitState actor, BattleRuntimeData battle)
        {
            if (actor == null || battle == null)
            {
                return false;
            }

            return (actor.IsPlayer ? battle.PlayerUnits : battle.EnemyUnits)
                .Any(u => u.IsAlive && !IsReserveSlot(u.SlotIndex) && u.Hp > 0 && u.Hp < u.MaxHp);
        }

        /// <summary>
        /// Melee needs the actor in the front row. If any living enemy front-row unit stands within
        /// one column, the target must be one of those units. For example, an actor in slot 2
        /// (column 3) may reach front slots 1, 2 and 3.
        /// </summary>
        private bool CanMeleeAttack(BattleUnitState actor, BattleUnitState target, BattleRuntimeData battle)
        {
            if (!IsFrontSlot(actor.SlotIndex))
            {
                return false;
            }

            var enemies = actor.IsPlayer ? battle.EnemyUnits : battle.PlayerUnits;
            var actorColumn = ColumnOf(actor.SlotIndex);
            var adjacentFront = enemies.Where(u => u.IsAlive && IsFrontSlot(u.SlotIndex) && Mathf.Abs(ColumnOf(u.SlotIndex) - actorColumn) <= 1).ToList();
            if (adjacentFront.Count > 0)
            {
                return IsFrontSlot(target.SlotIndex) && adjacentFront.Any(u => u.RuntimeId == target.RuntimeId);
            }

            // The fallback ordering is nearest column first, then front-row units before the
            // back row, then the lowest HP, as the battle logic orders it. Only the first unit in
            // that order is attackable. Ties past HP are resolved by list order.
            var fallbackTarget = enemies
                .Where(u => u.IsAlive && !IsReserveSlot(u.SlotIndex))
                .OrderBy(u => Mathf.Abs(ColumnOf(u.SlotIndex) - actorColumn))
                .ThenBy(u => IsBackSlot(u.SlotIndex) ? 1 : 0)
                .ThenBy(u => u.Hp)
                .FirstOrDefault();

            // For example, an actor in slot 2 (column 3) facing a front unit in slot 5 (column 6)
            // and a back unit in slot 8 (column 3) finds no adjacent front unit. The back unit is
            // at column distance 0, so it is the only legal target.
            return fallbackTarget != null && fallbackTarget.RuntimeId == target.RuntimeId;
        }

        /// <summary>
        /// A healer may target any living ally with Hp below MaxHp, including itself, as long as
        /// neither unit is in a reserve slot. OnSlotClicked handles a click on the actor's own card
        /// as a skip before this check.
        /// </summary>
        private bool IsHealTarget(BattleUnitState actor, BattleUnitState target)
        {
            if (actor == null || target == null || actor.IsPlayer != target.IsPlayer || !target.IsAlive || IsReserveSlot(target.SlotIndex))
            {
                return false;
            }

            if (IsReserveSlot(actor.SlotIndex))
            {
                return false;
            }

            return IsHealer(actor) && target.Hp < target.MaxHp;
        }

        /// <summary>
        /// Moves stay on the player side and need an empty target slot. A unit in reserve may go to
        /// any non-reserve slot. A reserve slot may be entered from anywhere. Other moves go one
        /// step in any direction. For example, from slot 2 (column 3, row 0), slots 7 and 8
        /// (columns 2 and 3, row 1) are reachable, but slot 4 (column 5) is not.
        /// </summary>
        private bool IsMoveTarget(BattleUnitState actor, bool isPlayerSlot, int targetSlot, BattleRuntimeData battle)
        {
            if (actor == null || !actor.IsAlive || !isPlayerSlot)
            {
                return false;
            }

            if (FindUnitAt(battle, isPlayerSlot, targetSlot) != null)
            {
                return false;
            }

            if (IsReserveSlot(actor.SlotIndex))
            {
                return !IsReserveSlot(targetSlot);
            }

            if (targetSlot == 6 || targetSlot == 11)
            {
                return true;
            }

            var columnDistance = Mathf.Abs(ColumnOf(actor.SlotIndex) - ColumnOf(targetSlot));
            var rowDistance = Mathf.Abs(RowOf(actor.SlotIndex) - RowOf(targetSlot));
            return columnDistance <= 1 && rowDistance <= 1 && columnDistance + rowDistance > 0;
        }

        /// <summary>
        /// Adds pointer enter and exit entries to the slot's EventTrigger, creating the component
        /// and its list if needed. Entries are appended, so binding again would add a second pair.
        /// </summary>
        private void AddHover(GameObject go, bool isPlayer, int slotIndex)
        {
            var trigger = go.GetComponent<EventTrigger>();
            if (trigger == null)
            {
                trigger = go.AddComponent<EventTrigger>();
            }

            if (trigger.triggers == null)
            {
                trigger.triggers = new List<EventTrigger.Entry>();
            }

            var enter = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
            enter.callback.AddListener(_ => OnSlotHover(isPlayer, slotIndex));
            trigger.triggers.Add(enter);

            var exit = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
            exit.callback.AddListener(_ => OnSlotExit());
            trigger.triggers.Add(exit);
        }

        /// <summary>
        /// Stores the hovered slot even when no battle exists, then refreshes the panel right away
        /// instead of waiting for the next Refresh.
        /// </summary>
        private void OnSlotHover(bool isPlayer, int slotIndex)
        {
            hoverActive = true;
            hoverIsPlayer = isPlayer;
            hoverSlotIndex = slotIndex;
            var battle = StateProvider().CurrentBattle;
            if (battle == null)
            {
                return;
            }
            RefreshSelected(HoveredUnit(battle));
        }

        /// <summary>
        /// Returns the panel to the unit whose turn it is. A null battle gives a null actor and a
        /// blank panel.
        /// </summary>
        private void OnSlotExit()
        {
            hoverActive = false;
            hoverSlotIndex = -1;
            var battle = StateProvider().CurrentBattle;
            RefreshSelected(GetActiveActor(battle));
        }

        private BattleUnitState HoveredUnit(BattleRuntimeData battle)
        {
            if (battle == null || !hoverActive)
            {
                return null;
            }

            return FindUnitAt(battle, hoverIsPlayer, hoverSlotIndex);
        }

        /// <summary>
        /// Starts the move ghost along the same flight path as an orb, labelled with the title of
        /// the last acting unit. The sound flag is set to true, so its arrival plays no impact
        /// sound.
        /// </summary>
        private void ShowMoveGhost(BattleRuntimeData battle, RectTransform from, RectTransform to)
        {
            HideOrbs();
            activeOrb = moveGhost;
            activeOrbEventType = "move";
            activeOrbImpactSoundPlayed = true;
            orbStart = from.anchoredPosition;
            orbEnd = to.anchoredPosition;
            orbTimer = 0f;

            if (moveGhostText != null)
            {
                var unit = battle.PlayerUnits.Concat(battle.EnemyUnits).FirstOrDefault(u => u.RuntimeId == battle.LastActorRuntimeId);
                moveGhostText.text = unit != null ? unit.Title : "Переход";
            }
            if (moveGhostImage != null)
            {
                moveGhostImage.color = new Color(0.2f, 0.55f, 1f, 0.82f);
            }

            activeOrb.anchoredPosition = orbStart;
            activeOrb.localScale = Vector3.one;
            activeOrb.gameObject.SetActive(true);
        }

        /// <summary>
        /// Animates each new battle event once. Ids of zero or below, and the id already shown, are
        /// ignored. A slot index out of range drops the event. Move events hide any orb without
        /// starting a new one. Buff events and unknown types start no orb, because OrbForType
        /// returns null for them. The id is recorded before these checks, so a skipped event is not
        /// retried.
        /// </summary>
        private void TryShowOrb(BattleRuntimeData battle)
        {
            if (battle.LastEventId <= 0 || battle.LastEventId == lastShownEventId)
            {
                return;
            }

            lastShownEventId = battle.LastEventId;

            var from = SlotRect(battle.LastActorIsPlayer, battle.LastActorSlotIndex);
            var to = SlotRect(battle.LastTargetIsPlayer, battle.LastTargetSlotIndex);
            if (from == null || to == null)
            {
                return;
            }

            if (battle.LastEventType == "move")
            {
                HideOrbs();
                return;
            }

            var orb = OrbForType(battle.LastEventType);
            if (orb == null)
            {
                return;
            }

            HideOrbs();
            activeOrb = orb;
            activeOrbEventType = battle.LastEventType;
            activeOrbImpactSoundPlayed = false;
            orbStart = from.anchoredPosition;
            orbEnd = to.anchoredPosition;
            orbTimer = 0f;
            activeOrb.anchoredPosition = orbStart;
            activeOrb.localScale = Vector3.one;
            activeOrb.gameObject.SetActive(true);
        }

        /// <summary>
        /// Returns null for indices outside 0-11, so bad event slots fail the null check in
        /// TryShowOrb instead of throwing.
        /// </summary>
        private RectTransform SlotRect(bool player, int slotIndex)
        {
            if (slotIndex < 0 || slotIndex >= 12)
            {
                return null;
            }
            return player ? playerSlotRects[slotIndex] : enemySlotRects[slotIndex];
        }

        private RectTransform OrbForType(string eventType)
        {
            if (eventType == "heal")
            {
                return healOrb;
            }
            if (eventType == "buff")
            {
                return null;
            }
            if (eventType == "debuff")
            {
                return debuffOrb;
            }
            if (eventType == "attack")
            {
                return attackOrb;
            }
            return null;
        }

        /// <summary>
        /// Hides all three orbs and the ghost, and resets the in-flight state to idle.
        /// </summary>
        private void HideOrbs()
        {
            if (attackOrb != null) attackOrb.gameObject.SetActive(false);
            if (healOrb != null) healOrb.gameObject.SetActive(false);
            if (debuffOrb != null) debuffOrb.gameObject.SetActive(false);
            if (moveGhost != null) moveGhost.gameObject.SetActive(false);
            activeOrb = null;
            activeOrbEventType = "";
            activeOrbImpactSoundPlayed = true;
        }

        /// <summary>
        /// Blanks all 24 slots when no battle is active. HP bars snap instantly instead of
        /// animating out.
        /// </summary>
        private void ClearSlots()
        {
            for (var i = 0; i < 12; i++)
            {
                playerSlotTexts[i].text = "";
                enemySlotTexts[i].text = "";
                playerSlotImages[i].color = EmptyColor;
                enemySlotImages[i].color = EmptyColor;
                ApplyCardSprite(playerCardImages[i], "");
                ApplyCardSprite(enemyCardImages[i], "");
                SetVerticalHpFill(playerSlotFills[i], null, true);
                SetVerticalHpFill(enemySlotFills[i], null, true);
                SetStatusIcon(playerStatusIcons[i], null);
                SetStatusIcon(enemyStatusIcons[i], null);
                SetDeadOverlay(playerDeadOverlays[i], false);
                SetDeadOverlay(enemyDeadOverlays[i], false);
            }
        }

        /// <summary>
        /// Maps a slot to a board column from 1 to 6, with 0 for an invalid slot. Front slots 0-5
        /// are columns 1-6. Reserve slot 6 is column 1, back slots 7-10 are columns 2-5, and
        /// reserve slot 11 is column 6. For example, slot 9 gives column 4, directly behind front
        /// slot 3.
        /// </summary>
        private int ColumnOf(int slot)
        {
            if (slot >= 0 && slot <= 5)
            {
                return slot + 1;
            }
            if (slot == 6)
            {
                return 1;
            }
            if (slot >= 7 && slot <= 10)
            {
                return slot - 5;
            }
            if (slot == 11)
            {
                return 6;
            }
            return 0;
        }

        /// <summary>
        /// Any slot outside 0-5, including an invalid one, is reported as row 1.
        /// </summary>
        private int RowOf(int slot)
        {
            return slot >= 0 && slot <= 5 ? 0 : 1;
        }

        private bool IsFrontSlot(int slot)
        {
            return slot >= 0 && slot <= 5;
        }

        /// <summary>
        /// The back row excludes the two reserve ends of the second row.
        /// </summary>
        private bool IsBackSlot(int slot)
        {
            return slot >= 7 && slot <= 10;
        }

        private bool IsReserveSlot(int slot)
        {
            return slot == 6 || slot == 11;
        }

        /// <summary>
        /// Builds a short position label with a 1-based number. Front slot 0 gives number 1, back
        /// slot 9 gives number 3, and the reserves get left and right markers.
        /// </summary>
        private string SlotName(int slot)
        {
            if (slot >= 0 && slot <= 5)
            {
                return "Фронт " + (slot + 1);
            }
            if (slot == 6)
            {
                return "Запас L";
            }
            if (slot >= 7 && slot <= 10)
            {
                return "Тыл " + (slot - 6);
            }
            if (slot == 11)
            {
                return "Запас R";
            }
            return "слот";
        }

        /// <summary>
        /// Palette for slot backgrounds and outline highlights. The HP bar red has an alpha of
        /// 0.25, so the card art shows through the bar.
        /// </summary>
        private static readonly Color PlayerColor = new Color(0.018f, 0.032f, 0.050f, 1f);
        private static readonly Color EnemyColor = new Color(0.018f, 0.032f, 0.050f, 1f);
        private static readonly Color EmptyColor = new Color(0.010f, 0.015f, 0.018f, 1f);
        private static readonly Color DeadColor = new Color(0.030f, 0.030f, 0.030f, 1f);
        private static readonly Color HpVerticalRed = new Color(0.95f, 0.05f, 0.03f, 0.25f);
        private static readonly Color Gold = new Color(0.88f, 0.62f, 0.25f, 1f);
        private static readonly Color ActiveGreen = new Color(0.10f, 1.00f, 0.22f, 1f);
        private static readonly Color AttackRed = new Color(1.00f, 0.08f, 0.05f, 1f);
        private static readonly Color ActionBlue = new Color(0.2f, 0.55f, 1f, 1f);
        private static readonly Color DebuffPurple = new Color(0.65f, 0.25f, 1f, 1f);
        private static readonly Color Grey = new Color(0.3f, 0.3f, 0.3f, 1f);
    }
}
