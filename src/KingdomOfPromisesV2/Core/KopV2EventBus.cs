/*
 * Decouples senders from listeners through one hub of C# events: callers invoke a Request,
 * Confirm, Complete, Select or Notify method, and each of those methods raises exactly one
 * matching event with its arguments passed through unchanged. Subscribers attach and detach with
 * += and -= on the events, which share no other state. Handlers run synchronously on the caller's
 * thread, in subscription order, before the raising method returns.
 */
using System;

namespace KingdomOfPromisesV2.Core
{
    /// <summary>
    /// Holds no state besides the subscriber lists, so any ordering between a request and the
    /// change it causes comes from the handlers, not from this class.
    /// </summary>
    public class KopV2EventBus
    {
        /// <summary>
        /// Only this class can raise these events; outside code can just subscribe or unsubscribe,
        /// so raising has to go through the methods below.
        /// </summary>
        public event Action StartNewGameRequested;
        public event Action ContinueGameRequested;
        public event Action IntroContinueRequested;
        public event Action<string> PointSelected;
        public event Action<string> EnterPointRequested;
        public event Action ArmyRequested;
        public event Action MapRequested;
        public event Action SettingsRequested;
        public event Action ChronicleRequested;
        public event Action GameStateChanged;
        public event Action<Data.RegionActionType, string> RegionActionConfirmed;
        public event Action<string> LawRewriteRequested;
        public event Action<string> LawRewriteCompleted;
        public event Action<Data.ZeustTrigger> ZeustTriggerRequested;
        public event Action<Data.ZeustReportData> ZeustReportRequested;
        public event Action BattleStartRequested;
        public event Action BattleStepRequested;
        public event Action BattleAutoRequested;
        public event Action BattleResultRequested;
        public event Action<Data.BattleCommandType, bool, int> BattleCommandRequested;
        public event Action BattleResultConfirmed;
        public event Action DialogueSequenceCompleted;
        public event Action CoronationConfirmed;
        public event Action ChronicleConfirmed;
        public event Action EndingConfirmed;
        public event Action DefeatConfirmed;

        /// <summary>
        /// The null-conditional invoke makes each call a no-op when nothing is subscribed, and an
        /// exception thrown by a handler propagates to the caller and skips the handlers after it.
        /// </summary>
        public void RequestStartNewGame() => StartNewGameRequested?.Invoke();
        public void RequestContinueGame() => ContinueGameRequested?.Invoke();
        public void RequestIntroContinue() => IntroContinueRequested?.Invoke();
        public void SelectPoint(string pointId) => PointSelected?.Invoke(pointId);
        public void RequestEnterPoint(string pointId) => EnterPointRequested?.Invoke(pointId);
        public void RequestArmy() => ArmyRequested?.Invoke();
        public void RequestMap() => MapRequested?.Invoke();
        public void RequestSettings() => SettingsRequested?.Invoke();
        public void RequestChronicle() => ChronicleRequested?.Invoke();
        public void NotifyGameStateChanged() => GameStateChanged?.Invoke();
        public void ConfirmRegionAction(Data.RegionActionType action, string orderId) => RegionActionConfirmed?.Invoke(action, orderId);
        public void RequestLawRewrite(string lawId) => LawRewriteRequested?.Invoke(lawId);
        public void CompleteLawRewrite(string lawId) => LawRewriteCompleted?.Invoke(lawId);
        public void RequestZeustTrigger(Data.ZeustTrigger trigger) => ZeustTriggerRequested?.Invoke(trigger);
        public void RequestZeustReport(Data.ZeustReportData report) => ZeustReportRequested?.Invoke(report);
        public void RequestBattleStart() => BattleStartRequested?.Invoke();
        public void RequestBattleStep() => BattleStepRequested?.Invoke();
        public void RequestBattleAuto() => BattleAutoRequested?.Invoke();
        public void RequestBattleResult() => BattleResultRequested?.Invoke();
        /// <summary>
        /// The bus does no range check on the slot index, so any int, including negatives, reaches
        /// subscribers as given.
        /// </summary>
        public void RequestBattleCommand(Data.BattleCommandType command, bool targetIsPlayer, int targetSlotIndex) => BattleCommandRequested?.Invoke(command, targetIsPlayer, targetSlotIndex);
        public void ConfirmBattleResult() => BattleResultConfirmed?.Invoke();
        public void CompleteDialogueSequence() => DialogueSequenceCompleted?.Invoke();
        public void ConfirmCoronation() => CoronationConfirmed?.Invoke();
        public void ConfirmChronicle() => ChronicleConfirmed?.Invoke();
        public void ConfirmEnding() => EndingConfirmed?.Invoke();
        public void ConfirmDefeat() => DefeatConfirmed?.Invoke();
    }
}
