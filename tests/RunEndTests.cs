/*
 * Plays the end of a run through the scene. RunAtTheCapital edits a new game's save so that all
 * five regions are finished in both acts and the army is five snipers. Each test passes that
 * state, sometimes changed further, to ContinueRun. It then clicks UI objects by name and checks
 * the displayed text, the saved GameState and the achievements. WinBattle, ClearTheLair and
 * DismissAdvisor are shared click sequences. Restart followed by ContinueButton checks that each
 * stage survives a reload.
 */
using System.Collections.Generic;
using System.Linq;
using KingdomOfPromisesV2.Core;
using KingdomOfPromisesV2.Data;
using UnityStandIn;
using Xunit;

namespace KingdomOfPromises.Tests
{
    public class RunEndTests : GameSceneTest
    {
        /// <summary>
        /// RunAtTheCapital walks these regions in this order, so the village comes first and its
        /// promise is skipped.
        /// </summary>
        private static readonly string[] Regions = { "point_village", "point_mine", "point_monastery", "point_forest", "point_fortress" };

        /// <summary>
        /// A run with the five regions behind it (the village raided, promises taken elsewhere)
        /// and an army of snipers.
        /// </summary>
        private static GameState RunAtTheCapital(RunPhase phase)
        {
            // Starts from the save of a new game and edits it in memory; every test hands the
            // result to ContinueRun.
            NewGame();
            GameState state = Saved();
            state.Phase = phase;
            foreach (string region in Regions)
            {
                MapPointProgress progress = state.GetProgress(region);
                // Both acts are marked done for every region, so a test that wants a region
                // playable in act two clears CompletedAct2 itself.
                progress.CompletedAct1 = progress.CompletedAct2 = true;
                // Only the village is raided and the other four take a promise, so PromisesTaken
                // holds four ids in Regions order: mine, monastery, forest, fortress.
                progress.RaidedAct1 = region == "point_village";
                progress.PromiseTakenAct1 = region != "point_village";
                if (progress.PromiseTakenAct1) state.PromisesTaken.Add(PromiseOf(region));
            }

            // Slots 7, 8, 9, 10 and 0 are kept in this order; the coronation test expects exactly
            // this list in PreviousKingArmySlots.
            state.ArmyRoster = new[] { 7, 8, 9, 10, 0 }.Select(slot => Unit("unit_sniper", slot, 120)).ToList();
            return state;
        }

        private static string PromiseOf(string region)
        {
            // Builds a new default content database on each call and reads the region's PromiseId
            // from it.
            return KopV2ContentDatabase.CreateDefault().GetPoint(region).PromiseId;
        }

        /// <summary>
        /// Shoots the first living enemy whenever the prince's side may act.
        /// </summary>
        private static void WinBattle()
        {
            // Capped at 300 rounds of 0.4 each, 120 in all, so a stalled battle ends in a failed
            // assertion instead of a hang. The loop exits early once ResultTitleText has text.
            for (int i = 0; i < 300 && Line("ResultTitleText") == null; i++)
            {
                // Checks enemy slots 0 to 11 in order. It takes the first slot whose text contains
                // " HP " and does not end with ПАВШИЙ; slots with no text are skipped by the
                // null-conditional.
                string target = Enumerable.Range(0, 12).Select(n => "EnemyBattleSlotButton_" + n).FirstOrDefault(n => Line(n)?.Contains(" HP ") == true && !Line(n).EndsWith("ПАВШИЙ"));
                // With no target, as when the prince's side may not act, the round only waits.
                if (target != null) Engine.Click(target);
                Engine.Wait(0.4f);
            }

            Assert.Equal("ResultTitleText: ПОБЕДА", Line("ResultTitleText"));
        }

        /// <summary>
        /// The raided village's bandit lair, assaulted without a decree.
        /// </summary>
        private static void ClearTheLair()
        {
            // Enters the raided village and starts the assault. OrderDeclineButton refuses the
            // decree, leaving the enemy slots on screen for the caller to read.
            Click("point_village_Button");
            Click("EnterButton");
            TalkUntil("RaidButton");
            Click("RaidButton");
            Click("OrderDeclineButton");
        }

        /// <summary>
        /// The advisor can show several messages in a row, so this clicks OK until the button is
        /// gone.
        /// </summary>
        private static void DismissAdvisor()
        {
            while (Engine.Find("ZeustOkButton") != null) Click("ZeustOkButton");
        }

        /// <summary>
        /// Starts in act one: the capital must be open, the old king must speak first, and after
        /// victory the prince's dialogue leads to the coronation with no pending dialogue left.
        /// </summary>
        [Fact]
        public void CapitalOpensAfterTheFiveAndItsFallLeadsThroughTheOldKingToTheCoronation()
        {
            ContinueRun(RunAtTheCapital(RunPhase.Act1));
            Click("point_capital_Button");
            Assert.Equal("[point_capital_Button] Столица доступно", Line("point_capital_Button"));

            Click("EnterButton");
            Assert.StartsWith("ZeustSpeechText: Старый король ждёт.", Line("ZeustSpeechText"));
            Assert.Equal("RegionDialogueSpeakerNameText: Старый король", Line("RegionDialogueSpeakerNameText"));
            DismissAdvisor();
            TalkUntil("RaidButton");
            Assert.Equal("[PromiseButton] НАЗАД НА КАРТУ", Line("PromiseButton"));
            Assert.Equal("[RaidButton] НАЧАТЬ ШТУРМ", Line("RaidButton"));

            Click("RaidButton");
            WinBattle();
            DismissAdvisor();
            Click("ConfirmBattleResultButton");
            // Gives the post-battle dialogue time to appear before its text is read.
            Engine.Wait(1f);
            Assert.Equal("RegionDialogueBodyText: Ваше время кончилось.", Line("RegionDialogueBodyText"));
            Assert.Equal("RegionDialogueSpeakerNameText: Принц", Line("RegionDialogueSpeakerNameText"));

            TalkUntil("CoronationText");
            Assert.Equal(RunPhase.Coronation, Saved().Phase);
            Assert.Equal("", Saved().PendingDialogueId);
        }

        /// <summary>
        /// Restarts twice. After the win, Continue must reopen the result screen. After that is
        /// confirmed, Continue must reopen the prince's dialogue, so both stages must be saved.
        /// </summary>
        [Fact]
        public void ContinueAfterTheCapitalFallsResumesAtTheResultAndTheOldKingsLastWords()
        {
            ContinueRun(RunAtTheCapital(RunPhase.Act1));
            Click("point_capital_Button");
            Click("EnterButton");
            DismissAdvisor();
            TalkUntil("RaidButton");
            Click("RaidButton");
            WinBattle();

            Restart();
            Click("ContinueButton");
            Assert.Equal("ResultTitleText: ПОБЕДА", Line("ResultTitleText"));
            Click("ConfirmBattleResultButton");
            Engine.Wait(1f);

            Restart();
            Click("ContinueButton");
            Engine.Wait(1f);
            Assert.Equal("RegionDialogueSpeakerNameText: Принц", Line("RegionDialogueSpeakerNameText"));
            TalkUntil("CoronationText");
            Assert.Equal(RunPhase.Coronation, Saved().Phase);
        }

        [Fact]
        public void CoronationKeepsUpToHalfThePromisesBreaksTheRestAndStartsTheSecondAct()
        {
            GameState state = RunAtTheCapital(RunPhase.Coronation);
            state.AcceptLaw("law_boots_for_armor", "Указ о сапогах");
            ContinueRun(state);

            // Choice buttons follow the Regions index, so the raided village, which has no
            // promise, leaves slot 0 empty and slots 1 to 4 exist.
            Assert.Null(Line("PromiseChoiceButton_0"));
            Click("PromiseChoiceButton_1");
            Click("PromiseChoiceButton_3");
            // Four promises give a limit of two, so this third pick must not be selected, as the
            // next two assertions check.
            Click("PromiseChoiceButton_4");
            Assert.EndsWith("Выбрано: 2 / 2", Line("CoronationText"));
            Assert.Equal("[PromiseChoiceButton_4] Дворянская крепость — НЕ ВЫПОЛНЯТЬ", Line("PromiseChoiceButton_4"));

            Click("CoronationConfirmButton");
            GameState crowned = Saved();
            Assert.Equal(RunPhase.Act2, crowned.Phase);
            // The mine and the forest, picked at buttons 1 and 3, are fulfilled in the order they
            // were picked.
            Assert.Equal(new[] { "promise_mine_freedom", "promise_forest_autonomy" }, crowned.PromisesFulfilled);
            // The monastery's promise was taken but not chosen, so it becomes broken, while the
            // village keeps its raided state.
            Assert.Equal(PointRuntimeState.PromiseBrokenState, crowned.GetPointRuntimeState("point_monastery"));
            Assert.Equal(PointRuntimeState.RaidedState, crowned.GetPointRuntimeState("point_village"));
            // The prince's act-one army, both unit ids and slots, is carried over unchanged as the
            // previous king's army.
            Assert.Equal(Enumerable.Repeat("unit_sniper", 5), crowned.PreviousKingArmyUnitIds);
            Assert.Equal(new[] { 7, 8, 9, 10, 0 }, crowned.PreviousKingArmySlots);

            Assert.Equal("RunInfoText: АКТ: ВТОРОЙ ПОХОД\nОпыт армии: 0", Line("RunInfoText"));
            Assert.StartsWith("ZeustSpeechText: Прошло десять лет.", Line("ZeustSpeechText"));
            Click("ZeustOkButton");
            Assert.StartsWith("ZeustSpeechText: Сир, старые указы работают на старого короля.", Line("ZeustSpeechText"));
        }

        [Fact]
        public void SecondActRegionsPlayTheirFirstActOutcomeAndSetTheirFlags()
        {
            // Clearing CompletedAct2 reopens the mine for act two, and the fulfilled flag selects
            // the outcome its dialogue plays.
            GameState state = RunAtTheCapital(RunPhase.Act2);
            state.GetProgress("point_mine").PromiseFulfilledAfterAct1 = true;
            state.GetProgress("point_mine").CompletedAct2 = false;
            ContinueRun(state);

            Click("point_mine_Button");
            Assert.Equal("PointStateText: Состояние: обещание выполнено", Line("PointStateText"));
            Click("EnterButton");
            TalkUntil("Choice - Поднять рабочих");
            Assert.Equal("RegionDialogueSpeakerNameText: Брум", Line("RegionDialogueSpeakerNameText"));

            Click("Choice - Поднять рабочих");
            TalkUntil("EnterButton");
            // The choice sets both GuardDrivenOutAct2 and CompletedAct2 on the mine's progress,
            // and the result text names the unit gained.
            MapPointProgress mine = Saved().GetProgress("point_mine");
            Assert.True(mine.GuardDrivenOutAct2 && mine.CompletedAct2);
            Assert.Contains("+1 Дубинщик", TextOf("ZeustResultText"));
        }

        [Fact]
        public void AcceptedLawsStrengthenTheEnemyUntilCanceled()
        {
            // The same state object is loaded twice: once with the law, and once after CancelLaw.
            // The lair's first enemy must show БА 13 and then 12.
            GameState state = RunAtTheCapital(RunPhase.Act2);
            state.GetProgress("point_village").CompletedAct2 = false;
            state.AcceptLaw("law_manure_weapon_anointing", "Указ о навозном помазании оружия");
            ContinueRun(state);

            ClearTheLair();
            Assert.StartsWith("[EnemyBattleSlotButton_0] Ополченец HP 70/70 БА:13", Line("EnemyBattleSlotButton_0"));

            state.CancelLaw("law_manure_weapon_anointing");
            ContinueRun(state);
            ClearTheLair();
            Assert.StartsWith("[EnemyBattleSlotButton_0] Ополченец HP 70/70 БА:12", Line("EnemyBattleSlotButton_0"));
        }

        [Fact]
        public void PreviousKingFallsToTheDarkEndingWhichTheChronicleKeeps()
        {
            GameState state = RunAtTheCapital(RunPhase.Act2);
            state.AcceptLaw("law_boots_for_armor", "Указ о сапогах");
            // These two lists become the enemy line: the infantry in slot 5 and the archer in slot
            // 10, as the slot assertions below show.
            state.PreviousKingArmyUnitIds = new List<string> { "unit_infantry", "unit_archer" };
            state.PreviousKingArmySlots = new List<int> { 5, 10 };
            ContinueRun(state);

            Click("point_capital_Button");
            Click("EnterButton");
            TalkUntil("RaidButton");
            Click("RaidButton");
            Assert.StartsWith("[EnemyBattleSlotButton_5] Ополченец", Line("EnemyBattleSlotButton_5"));
            Assert.StartsWith("[EnemyBattleSlotButton_10] Охотник", Line("EnemyBattleSlotButton_10"));

            WinBattle();
            Click("ConfirmBattleResultButton");
            // With a law still accepted, winning the capital gives this ending and unlocks
            // AchievementDontTrustClose.
            Assert.Equal("EndingTitleText: НЕ ВЕРЬ БЛИЖНЕМУ", Line("EndingTitleText"));
            Assert.True(KopV2SaveSystem.IsAchievementUnlocked(KopV2Ids.AchievementDontTrustClose));

            Click("EndingConfirmButton");
            // Once the ending is confirmed, Continue is disabled, and after a restart the
            // chronicle still holds the ending, while the true-king label stays empty.
            Assert.Equal("[ContinueButton] ПРОДОЛЖИТЬ (off)", Line("ContinueButton"));
            Assert.Null(Line("ZeustSpeechText"));
            Restart();
            Click("ChronicleButton");
            Assert.Equal("ChronicleZmeeustLabel: НЕ ДОВЕРЯЙ БЛИЖНЕМУ СВОЕМУ", Line("ChronicleZmeeustLabel"));
            Assert.Equal("ChronicleTrueKingLabel: ---", Line("ChronicleTrueKingLabel"));
        }

        [Fact]
        public void ARunWithoutTheAdvisorsLawsEndsWithTheTrueKing()
        {
            // No law is accepted here, so the same win ends with the true king and unlocks only
            // that achievement.
            GameState state = RunAtTheCapital(RunPhase.Act2);
            state.PreviousKingArmyUnitIds = new List<string> { "unit_infantry" };
            state.PreviousKingArmySlots = new List<int> { 2 };
            ContinueRun(state);

            Click("point_capital_Button");
            Click("EnterButton");
            TalkUntil("RaidButton");
            Click("RaidButton");
            WinBattle();
            Click("ConfirmBattleResultButton");

            Assert.Equal("EndingTitleText: ИСТИННЫЙ КОРОЛЬ", Line("EndingTitleText"));
            Assert.True(KopV2SaveSystem.IsAchievementUnlocked(KopV2Ids.AchievementTrueKing));
            Assert.False(KopV2SaveSystem.IsAchievementUnlocked(KopV2Ids.AchievementDontTrustClose));

            // The ending was not confirmed, so Continue after a restart must show it again, unlike
            // the confirmed dark ending.
            Restart();
            Click("ContinueButton");
            Assert.Equal("EndingTitleText: ИСТИННЫЙ КОРОЛЬ", Line("EndingTitleText"));
        }
    }
}
