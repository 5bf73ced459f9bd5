/*
 * Shows the outcome of the most recent battle and lets the player confirm it. Bind looks up the
 * three widgets and routes the button click to the bus. Refresh reads the stored result, the order
 * and the map point from the state and content providers, then picks victory or defeat wording.
 * For a victory it adds the point's state label and a consequence line built by the two helpers.
 * Refresh writes into the widgets that Bind assigns, so Bind has to have run first.
 */
using KingdomOfPromisesV2.Data;
using UnityEngine;
using UnityEngine.UI;

namespace KingdomOfPromisesV2.UI
{
    public class BattleResultScreen : ScreenBase
    {
        private Text titleText;
        private Text bodyText;
        private Button confirmButton;

        protected override void Bind(Transform root)
        {
            titleText = Required<Text>(root, "ResultTitleText");
            bodyText = Required<Text>(root, "ResultBodyText");
            confirmButton = Required<Button>(root, "ConfirmBattleResultButton");
            // The listener only forwards the click, so what confirming does is decided by Bus.
            confirmButton.onClick.AddListener(delegate { Bus.ConfirmBattleResult(); });
        }

        public override void Refresh()
        {
            var state = StateProvider();
            var content = ContentProvider();
            var result = state.LastBattleResult;
            // With no stored result, placeholder text is shown and the button label keeps whatever
            // it had before.
            if (result == null)
            {
                titleText.text = "Итог боя";
                bodyText.text = "Нет данных.";
                return;
            }
            var order = content.GetOrder(result.UsedOrderId);
            var point = content.GetPoint(result.PointId);
            // If the point id is not found in content, the state falls back to BaseState, which
            // StateText shows through its default label.
            var stateAfter = point != null ? state.GetPointRuntimeState(point.PointId) : PointRuntimeState.BaseState;
            // The "order_none" id skips the order entirely. Any other id dereferences order for
            // Title and LawTitle, so it has to resolve in content.
            var receipt = result.UsedOrderId == "order_none"
                ? "Без указа. Закон не создан."
                : order.Title + " → будущий закон: " + order.LawTitle + ".";
            titleText.text = result.Victory ? "ПОБЕДА" : "БОЙ ПРОИГРАН";
            // The label is written to the first Text found under the button.
            confirmButton.GetComponentInChildren<Text>().text = result.Victory ? "ПРОДОЛЖИТЬ" : "В ГЛАВНОЕ МЕНЮ";
            if (result.Victory)
            {
                bodyText.text = result.ShortSummary + "\n\nРегион: " + (point != null ? point.Title : result.PointId) + "\nСостояние: " + StateText(stateAfter) + "\nПотери принца: " + result.PlayerLosses + "\nПотери врага: " + result.EnemyLosses + "\nНаграда: опыт армии +" + result.ArmyXpReward + "\n\nУказ: " + receipt + "\n\n" + ConsequenceText(point, stateAfter, state);
                return;
            }
            // Defeat text leaves out the region, the point state, the order receipt and the
            // consequence line.
            bodyText.text = result.ShortSummary + "\n\nЭто поражение похода.\nТочка остаётся открытой. Последствия НЕ применяются.\n\nПотери принца: " + result.PlayerLosses + "\nПотери врага: " + result.EnemyLosses + "\nНаграда: нет\nЗаконы/указы после поражения не закрепляются.\n\nКнопка ниже вернёт в главное меню.";
        }

        /// <summary>
        /// Unlisted values, BaseState included, fall through to the default label.
        /// </summary>
        private string StateText(PointRuntimeState state)
        {
            switch (state)
            {
                case PointRuntimeState.PromiseFulfilledState: return "обещание выполнено";
                case PointRuntimeState.PromiseBrokenState: return "обещание нарушено";
                case PointRuntimeState.RaidedState: return "логово разбойников";
                case PointRuntimeState.CapitalRegime: return "режим прошлого героя";
                case PointRuntimeState.CapitalDefault: return "старая корона";
                default: return "базовое";
            }
        }

        /// <summary>
        /// Checks run in order: a missing point, then three Act2 states, then Act1. For example,
        /// Act2 with PromiseFulfilledState names point.GuardTitle, while Act2 in any other state
        /// gets the generic closing line.
        /// </summary>
        private string ConsequenceText(MapPointDefinition point, PointRuntimeState pointState, GameState state)
        {
            if (point == null) return "Последствие будет записано в состояние мира.";
            if (state.Phase == RunPhase.Act2 && pointState == PointRuntimeState.PromiseFulfilledState)
            {
                return point.GuardTitle + " не погибает окончательно: он сбегает и останется следом в хронике.";
            }
            if (state.Phase == RunPhase.Act2 && pointState == PointRuntimeState.RaidedState)
            {
                return "Логово разбойников будет закрыто. Союзников из этого региона уже не получить.";
            }
            if (state.Phase == RunPhase.Act2 && pointState == PointRuntimeState.PromiseBrokenState)
            {
                return "Регион будет подавлен силой. Обиженных союзников уже не вернуть.";
            }
            if (state.Phase == RunPhase.Act1) return "Решение первого похода изменит регион во втором походе.";
            return "Последствие будет записано в состояние мира.";
        }
    }
}
