/*
 * Shows the defeat screen. Bind hooks its single button to Bus.ConfirmDefeat. Refresh writes a
 * fixed title and a body text that includes the last battle's short summary when GameState has
 * one.
 */
using UnityEngine;
using UnityEngine.UI;
using KingdomOfPromisesV2.Data;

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

            // When LastBattleResult is null, the summary and its blank lines are left out and the
            // fixed text follows straight on.
            bodyText.text =
                "Поход завершён поражением.\n\n" +
                (result != null ? result.ShortSummary + "\n\n" : "") +
                "Принц пал, армия рассыпалась,\n" +
                "а корона удержала власть.\n\n" +
                "Вернись в главное меню и начни новый поход.";
        }
    }
}
