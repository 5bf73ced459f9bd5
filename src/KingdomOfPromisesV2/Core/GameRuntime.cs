/*
 * Drives one play session. Boot creates the bus, the content, a fresh run state and the screens,
 * then hooks each bus event to a handler here, so after Boot control arrives as bus events.
 * Handlers change the single GameState, save it through KopV2SaveSystem, and switch screens
 * through Show, which hides the previous screen before showing the next. Screens and the overlay
 * read state and content through getters, so replacing state on a new or loaded run needs no
 * rewiring. A raid runs as create battle, then player or enemy actions, then FinishBattle, then
 * ConfirmBattleResult, which clears the battle and picks the next screen.
 */
using System.Collections.Generic;
using System.Linq;
using KingdomOfPromisesV2.Battle;
using KingdomOfPromisesV2.Data;
using KingdomOfPromisesV2.UI;
using UnityEngine;

namespace KingdomOfPromisesV2.Core
{
    /// <summary>
    /// The game's orchestrator: builds the screens once, answers every request a screen raises on
    /// the bus by moving between screens, and changes and saves the run's state.
    /// </summary>
    public class GameRuntime
    {
        /// <summary>
        /// Its transform root holds the screens and the overlay, and its own transform parents the
        /// audio service.
        /// </summary>
        private readonly MonoBehaviour host;
        private KopV2EventBus bus;
        private KopV2ContentDatabase content;
        private GameState state;
        /// <summary>
        /// Keyed by KopV2ScreenIds values; Show looks ids up here.
        /// </summary>
        private Dictionary<string, ScreenBase> screens;
        private ZeustAdvisorOverlay overlay;
        private TacticalSlotBattleResolver resolver;
        /// <summary>
        /// The screen Show last made visible, or null when the id was not found; SelectPoint and
        /// AfterBattleAction refresh it in place.
        /// </summary>
        private ScreenBase current;

        public GameRuntime(MonoBehaviour host)
        {
            this.host = host;
        }

        public void Boot()
        {
            // The bus must exist before the factory and the overlay receive it.
            bus = new KopV2EventBus();
            // One content instance for the whole session: the dialogue database is cached by it.
            content = KopV2ContentDatabase.CreateDefault();
            // An unsaved run, so screens always read a state, even before one is started.
            state = NewRun();

            Transform sceneRoot = host.transform.root;
            // The getters let screens read whichever state object is current, since StartNewGame
            // and ContinueGame replace it.
            screens = RuntimeUiFactory.Build(sceneRoot, bus, () => state, () => content);
            // With every screen hidden first, Show's single hide-the-previous step is enough to
            // leave one screen visible.
            foreach (ScreenBase screen in screens.Values) screen.Hide();
            Show(KopV2ScreenIds.MainMenu);

            // The overlay is no screen of the factory's and stays out of screen switching.
            overlay = sceneRoot.GetComponentInChildren<ZeustAdvisorOverlay>(true);
            if (overlay != null) overlay.Construct(bus, () => state, () => content);

            GameAudioService.Ensure(host.transform).StartBackgroundMusic();
            // The resolver shares the same content instance.
            resolver = new TacticalSlotBattleResolver(content);
            // Handlers are attached only after everything they use exists.
            Subscribe();
        }

        /// <summary>
        /// The overlay, the battle screen and the HP bars drive themselves.
        /// </summary>
        public void Tick()
        {
        }

        /// <summary>
        /// Each bus event maps to one handler; the lambdas cover steps too short for a method of
        /// their own. GameStateChanged lets a screen that edits state have it saved.
        /// </summary>
        private void Subscribe()
        {
            bus.StartNewGameRequested += StartNewGame;
            bus.ContinueGameRequested += ContinueGame;
            bus.IntroContinueRequested += () => { ShowMap(); Trigger(ZeustTrigger.GameStart); };
            bus.PointSelected += SelectPoint;
            bus.EnterPointRequested += EnterPoint;
            bus.ArmyRequested += () => Show(KopV2ScreenIds.Army);
            bus.MapRequested += ShowMap;
            bus.SettingsRequested += ChangeVolume;
            bus.ChronicleRequested += () => Show(KopV2ScreenIds.Chronicle);
            bus.ChronicleConfirmed += () => Show(KopV2ScreenIds.MainMenu);
            bus.GameStateChanged += Save;
            bus.RegionActionConfirmed += ConfirmRegionAction;
            // The law id is stored before the screen is shown, so the law rewrite screen can read
            // it when it appears.
            bus.LawRewriteRequested += lawId => { state.SelectedLawId = lawId; Show(KopV2ScreenIds.LawRewrite); };
            bus.LawRewriteCompleted += CancelLaw;
            bus.ZeustTriggerRequested += Trigger;
            bus.ZeustReportRequested += Report;
            // Both battle inputs go through AfterBattleAction, which either ends the battle or
            // refreshes the screen.
            bus.BattleStepRequested += () => AfterBattleAction(() => resolver.StepEnemyTurn(state.CurrentBattle));
            bus.BattleCommandRequested += (command, targetIsPlayer, slot) => AfterBattleAction(() => resolver.ExecutePlayerCommand(state.CurrentBattle, command, targetIsPlayer, slot));
            bus.BattleResultConfirmed += ConfirmBattleResult;
            // Clearing PendingDialogueId and setting the Coronation phase before saving makes a
            // later Continue open the coronation rather than the dialogue, since ContinueGame
            // checks the dialogue first.
            bus.DialogueSequenceCompleted += () => { state.PendingDialogueId = ""; state.Phase = RunPhase.Coronation; Save(); Show(KopV2ScreenIds.Coronation); };
            bus.CoronationConfirmed += Crown;
            // The ending deletes the save; a defeat only leaves the run.
            bus.EndingConfirmed += () => { KopV2SaveSystem.Delete(); LeaveRun(); };
            bus.DefeatConfirmed += LeaveRun;
        }

        /// <summary>
        /// Back to the menu when a run ends; the advisor's messages of that run go with it.
        /// </summary>
        private void LeaveRun()
        {
            if (overlay != null) overlay.HideAdvisor();
            Show(KopV2ScreenIds.MainMenu);
        }

        /// <summary>
        /// Reads content.Points, which is why Boot loads content before creating the first run.
        /// </summary>
        private GameState NewRun()
        {
            return GameState.CreateNew(content.Points.Select(p => p.PointId).ToList());
        }

        private void Save()
        {
            KopV2SaveSystem.Save(state);
        }

        /// <summary>
        /// An id missing from the dictionary hides the current screen and leaves none shown.
        /// </summary>
        private void Show(string screenId)
        {
            if (current != null) current.Hide();
            current = screens.TryGetValue(screenId, out ScreenBase next) ? next : null;
            if (current != null) current.Show();
        }

        /// <summary>
        /// The advisor points at the army once the army has XP enough for some upgrade.
        /// </summary>
        private void ShowMap()
        {
            Show(KopV2ScreenIds.Map);
            // True when some roster unit has an upgrade option costing at most ArmyXp: with 40 XP,
            // a cost of 40 fires the hint and a cost of 45 does not. The trigger fires on every
            // map visit while this holds.
            bool canUpgrade = state.ArmyRoster.Any(unit => content.GetUpgradeOptions(unit.UnitId).Any(option => content.GetUpgradeCost(unit.UnitId, option.UnitId) <= state.ArmyXp));
            if (canUpgrade) Trigger(ZeustTrigger.ArmyCanUpgrade);
        }

        private void Trigger(ZeustTrigger trigger)
        {
            // Every trigger also saves the state, with or without an overlay; Report does not
            // save.
            if (overlay != null) overlay.ShowTutorial(content.GetZeustMessage(trigger));
            Save();
        }

        private void Report(ZeustReportData report)
        {
            if (overlay != null) overlay.ShowReport(report);
        }

        private void StartNewGame()
        {
            state = NewRun();
            Save();
            Show(KopV2ScreenIds.Intro);
        }

        private void ContinueGame()
        {
            // With no loadable save, Continue starts a fresh run instead.
            if (!KopV2SaveSystem.TryLoad(out GameState loaded))
            {
                StartNewGame();
                return;
            }

            state = loaded;
            // Checks run in order of precedence: a finished battle, a pending dialogue, the
            // coronation phase, then a completed second-act capital. Anything else, including a
            // saved battle not yet finished, lands on the map.
            if (state.CurrentBattle != null && state.CurrentBattle.IsFinished) Show(KopV2ScreenIds.BattleResult);
            else if (!string.IsNullOrEmpty(state.PendingDialogueId)) Show(KopV2ScreenIds.RegionDialogue);
            else if (state.Phase == RunPhase.Coronation) Show(KopV2ScreenIds.Coronation);
            else if (state.IsAct2 && state.IsPointCompleted(KopV2Ids.Capital)) Show(KopV2ScreenIds.Ending);
            else ShowMap();
        }

        /// <summary>
        /// The one setting the game keeps: each press raises the master volume by a quarter,
        /// wrapping from full to silent.
        /// </summary>
        private void ChangeVolume()
        {
            // From 0 the presses give 0.25, 0.5, 0.75, 1, then 0 again.
            GameAudioService.MasterVolume = GameAudioService.MasterVolume >= 1f ? 0f : GameAudioService.MasterVolume + 0.25f;
            Debug.Log("[KOP V2] Master volume: " + Mathf.RoundToInt(GameAudioService.MasterVolume * 100f) + "%");
        }

        private void SelectPoint(string pointId)
        {
            state.SelectedPointId = pointId;
            state.CurrentPointIndex = content.IndexOfPoint(pointId);
            // Selecting a point only refreshes the shown screen; it does not switch screens.
            if (current != null) current.Refresh();
        }

        private void EnterPoint(string pointId)
        {
            state.SelectedPointId = pointId;
            // The dialogue always opens with no pending action.
            state.PendingAction = RegionActionType.None;
            Show(KopV2ScreenIds.RegionDialogue);
            // Only the first-act visit to the capital raises the warning before the old king's
            // battle.
            if (pointId == KopV2Ids.Capital && state.Phase == RunPhase.Act1) Trigger(ZeustTrigger.BeforeOldKingBattle);
        }

        private void ConfirmRegionAction(RegionActionType action, string orderId)
        {
            MapPointDefinition point = content.GetPoint(state.SelectedPointId);
            // If the selected point is unknown to content, nothing happens; actions other than
            // Promise and Raid are ignored.
            if (point == null) return;
            if (action == RegionActionType.Promise) KeepPromise(point);
            else if (action == RegionActionType.Raid) StartRaid(point, orderId);
        }

        /// <summary>
        /// The first act takes the region's promise and its recruit; in the second act the region
        /// rises against the garrison of a kept promise, or returns to the prince after a broken
        /// one, and its recruit joins either way.
        /// </summary>
        private void KeepPromise(MapPointDefinition point)
        {
            MapPointProgress progress = state.GetProgress(point.PointId);
            PointRuntimeState runtimeState = state.GetPointRuntimeState(point.PointId);
            // Recruiting runs before the act check, so both branches report the same joined list,
            // which is empty when there is no recruit or the roster is full.
            List<UnitReward> joined = Recruit(point.RecruitUnitId);
            if (state.IsAct2)
            {
                progress.CompletedAct2 = true;
                // Each flag is true only for its own runtime state; a point in any other state is
                // completed with both flags false.
                progress.GuardDrivenOutAct2 = runtimeState == PointRuntimeState.PromiseFulfilledState;
                progress.RecruitedAct2 = runtimeState == PointRuntimeState.PromiseBrokenState;
                Save();
                ShowMap();
                Report(new ZeustReportData { ReportType = ZeustReportType.UprisingStarted, UnitsJoined = joined });
                return;
            }

            progress.PromiseTakenAct1 = progress.CompletedAct1 = true;
            // A promise id is recorded once, and an empty id is never recorded.
            if (!string.IsNullOrEmpty(point.PromiseId) && !state.PromisesTaken.Contains(point.PromiseId)) state.PromisesTaken.Add(point.PromiseId);
            Save();
            ShowMap();
            Report(new ZeustReportData { ReportType = ZeustReportType.PromiseTaken, UnitsJoined = joined, PromiseTitle = point.Title });
            Trigger(ZeustTrigger.FirstPromiseTaken);
        }

        /// <summary>
        /// A new level 1 unit at full health and without a formation slot, while the army has
        /// fewer than 12.
        /// </summary>
        private List<UnitReward> Recruit(string unitId)
        {
            var joined = new List<UnitReward>();
            UnitDefinition unit = string.IsNullOrEmpty(unitId) ? null : content.GetUnit(unitId);
            if (unit == null || state.ArmyRoster.Count >= 12) return joined;

            // Numbering starts at roster size plus one and climbs past ids already taken: with 3
            // units where u_guard_4 exists, a new guard gets u_guard_5.
            int number = state.ArmyRoster.Count + 1;
            while (state.ArmyRoster.Any(u => u.InstanceId == "u_" + unitId + "_" + number)) number++;
            state.ArmyRoster.Add(new ArmyUnitInstance
            {
                InstanceId = "u_" + unitId + "_" + number,
                UnitId = unitId,
                Level = 1,
                CurrentHp = unit.MaxHp,
                PreferredLine = SlotLine.Reserve,
                FormationSlot = -1
            });
            joined.Add(new UnitReward { UnitId = unitId, DisplayName = unit.Title, Count = 1 });
            return joined;
        }

        private void StartRaid(MapPointDefinition point, string orderId)
        {
            state.PendingAction = RegionActionType.Raid;
            // An empty order id becomes OrderNone, the value ApplyVictory compares against.
            state.PendingOrderId = string.IsNullOrEmpty(orderId) ? KopV2Ids.OrderNone : orderId;
            state.PendingBattlePointId = point.PointId;
            state.CurrentBattle = resolver.CreateBattle(state, point, state.PendingOrderId);
            // A battle already decided when it is created goes straight to the result, skipping
            // the battle screen.
            if (state.CurrentBattle.IsFinished) FinishBattle();
            else Show(KopV2ScreenIds.Battle);
        }

        /// <summary>
        /// The battle screen queues the next enemy step only from its Refresh.
        /// </summary>
        private void AfterBattleAction(System.Action action)
        {
            // Input that arrives after the battle has been cleared is dropped.
            if (state.CurrentBattle == null) return;
            action();
            if (state.CurrentBattle.IsFinished) FinishBattle();
            else if (current != null) current.Refresh();
        }

        /// <summary>
        /// The result is built before the point's flags change, as it reads them. Only a victory
        /// has consequences.
        /// </summary>
        private void FinishBattle()
        {
            BattleRuntimeData battle = state.CurrentBattle;
            MapPointDefinition point = content.GetPoint(battle.PointId);
            BattleResultData result = resolver.BuildResult(state, point, battle);
            state.LastBattleResult = result;
            // Losses are battle units whose source instance is in PlayerLostInstanceIds, grouped
            // by unit type. Two lost archers and one lost knight give two entries with counts 2
            // and 1, each titled from the first unit of its group.
            List<UnitLoss> losses = battle.PlayerUnits
                .Where(u => battle.PlayerLostInstanceIds.Contains(u.SourceInstanceId))
                .GroupBy(u => u.UnitId)
                .Select(g => new UnitLoss { UnitId = g.Key, DisplayName = g.First().Title, Count = g.Count() })
                .ToList();

            if (result.Victory) ApplyVictory(point, battle, result, losses);
            else Report(new ZeustReportData { ReportType = ZeustReportType.BattleDefeat, UnitsLost = losses, Emotion = ZeustEmotion.Mocking });

            // The save holds a finished CurrentBattle, so ContinueGame reopens the result screen
            // from here.
            Save();
            Show(KopV2ScreenIds.BattleResult);
        }

        private void ApplyVictory(MapPointDefinition point, BattleRuntimeData battle, BattleResultData result, List<UnitLoss> losses)
        {
            MapPointProgress progress = state.GetProgress(point.PointId);
            if (state.IsAct2)
            {
                PointRuntimeState runtimeState = state.GetPointRuntimeState(point.PointId);
                progress.CompletedAct2 = true;
                // Which flag is set depends on the point's runtime state at the moment of victory;
                // other states leave both flags false.
                progress.GuardDefeatedAct2 = runtimeState == PointRuntimeState.PromiseFulfilledState;
                progress.BanditLairClearedAct2 = runtimeState == PointRuntimeState.RaidedState;
            }
            else
            {
                progress.RaidedAct1 = progress.CompletedAct1 = true;
            }

            state.ArmyXp += result.ArmyXpReward;
            // Lost units leave the roster by instance id once the XP is added.
            state.ArmyRoster.RemoveAll(unit => result.PlayerLostInstanceIds.Contains(unit.InstanceId));

            // Only a raid fought under an order turns that order into an accepted law, together
            // with its influence change.
            if (battle.UsedOrderId != KopV2Ids.OrderNone)
            {
                OrderDefinition order = content.GetOrder(battle.UsedOrderId);
                state.AcceptLaw(order.OrderId, order.LawTitle);
                state.ZmeeustInfluence += order.ZmeeustInfluenceDelta;
                Report(new ZeustReportData { ReportType = ZeustReportType.LawAccepted, LawTitle = order.LawTitle, LawBuffText = order.BattleEffectText });
            }

            Report(new ZeustReportData { ReportType = ZeustReportType.BattleVictory, XpGained = result.ArmyXpReward, UnitsLost = losses });
            // The capital is excluded from the first-raid hint.
            if (point.PointId != KopV2Ids.Capital) Trigger(ZeustTrigger.FirstRaidCompleted);
        }

        /// <summary>
        /// A won assault on the capital leads, in the first act, to the old king's last words and
        /// the coronation, and in the second to the ending.
        /// </summary>
        private void ConfirmBattleResult()
        {
            // Victory and the capital flag are read before the pending fields are cleared below,
            // because PendingBattlePointId is reset to empty there.
            bool victory = state.LastBattleResult != null && state.LastBattleResult.Victory;
            bool capital = state.PendingBattlePointId == KopV2Ids.Capital;
            state.CurrentBattle = null;
            state.PendingAction = RegionActionType.None;
            state.PendingBattlePointId = "";
            state.PendingOrderId = KopV2Ids.OrderNone;

            // The pending dialogue sends the region dialogue screen to the old king's final words,
            // and ContinueGame resumes there if the game is closed at this point.
            if (victory && capital && state.Phase == RunPhase.Act1) state.PendingDialogueId = "old_king_final_after_act1";
            if (victory && capital && state.IsAct2) KopV2SaveSystem.UnlockAchievement(DarkEnding() ? KopV2Ids.AchievementDontTrustClose : KopV2Ids.AchievementTrueKing);
            Save();

            if (!victory) Show(KopV2ScreenIds.Defeat);
            else if (capital && state.Phase == RunPhase.Act1) Show(KopV2ScreenIds.RegionDialogue);
            else if (capital && state.IsAct2) Show(KopV2ScreenIds.Ending);
            else ShowMap();
        }

        private bool DarkEnding()
        {
            // Any one condition is enough: positive influence, a lost clean ending, or a single
            // accepted law.
            return state.ZmeeustInfluence > 0 || !state.CleanEndingPossible || state.AcceptedLawIds.Count > 0;
        }

        /// <summary>
        /// Promises marked on the coronation screen are kept and the rest broken; the army as it
        /// stands becomes the previous king's army of the second act.
        /// </summary>
        private void Crown()
        {
            foreach (MapPointDefinition point in content.Points)
            {
                MapPointProgress progress = state.GetProgress(point.PointId);
                // Points with no progress, or no promise taken in the first act, are neither kept
                // nor broken.
                if (progress == null || !progress.PromiseTakenAct1) continue;
                if (state.PromisesSelectedForFulfillment.Contains(point.PromiseId))
                {
                    progress.PromiseFulfilledAfterAct1 = true;
                    if (!state.PromisesFulfilled.Contains(point.PromiseId)) state.PromisesFulfilled.Add(point.PromiseId);
                }
                else
                {
                    progress.BrokenPromiseAct1 = true;
                }
            }

            // Units at 0 HP are left out. Ids and slots come from the same list, so index i in
            // both lists describes the same unit.
            List<ArmyUnitInstance> living = state.ArmyRoster.Where(unit => unit.CurrentHp > 0).ToList();
            state.PreviousKingArmyUnitIds = living.Select(unit => unit.UnitId).ToList();
            state.PreviousKingArmySlots = living.Select(unit => unit.FormationSlot).ToList();
            state.Phase = RunPhase.Act2;
            Save();
            ShowMap();
            Trigger(ZeustTrigger.SecondRunStart);
            // The second hint fires only when an accepted law still has its buff active.
            if (state.AcceptedLawIds.Any(state.IsLawBuffActive)) Trigger(ZeustTrigger.SecondRunLawsActive);
        }

        private void CancelLaw(string lawId)
        {
            // The order is looked up before the law is cancelled, and its texts fill the report.
            OrderDefinition order = content.GetOrder(lawId);
            state.CancelLaw(lawId);
            Report(new ZeustReportData { ReportType = ZeustReportType.LawCanceled, LawTitle = order.LawTitle, CancelResultText = order.CancelResultText });
            state.SelectedLawId = "";
            Save();
            ShowMap();
        }
    }
}
