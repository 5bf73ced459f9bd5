/*
 * Plays the map and region screens of a new or edited run. The tests cover selecting and entering
 * points, locks on completed points and the capital, and the region dialogue's typing, skipping
 * and voice. They also cover rebuilding an incomplete dialogue view, the promise and raid branches
 * with the decree panel that leads into battle, rewriting an accepted decree with seals, and the
 * advisor's highlight. Runs in a given phase or with given flags are made by editing the loaded
 * save and continuing it through a restart.
 */
using System.Linq;
using KingdomOfPromisesV2.Data;
using KingdomOfPromisesV2.Editor;
using TMPro;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace KingdomOfPromises.Tests
{
    public class MapAndRegionTests : GameSceneTest
    {
        [Fact]
        public void SelectingAPointShowsItMovesTheMarkerAndEnterOpensIt()
        {
            NewGame();
            Click("point_forest_Button");

            Assert.Equal("PointTitleText: Лесные тропы", Line("PointTitleText"));
            Assert.StartsWith("PointDescriptionText: Лесные разведчики", Line("PointDescriptionText"));
            Assert.Contains("Опасность: Высокая", TextOf("IntelText"));
            // Selecting the forest moves the army marker to that point's anchored position, 145 by
            // 96.
            Assert.Equal(new Vector2(145f, 96f), ((RectTransform)Engine.Find("ArmyMarkerText").transform).anchoredPosition);

            Click("EnterButton");
            Assert.Equal("RegionTitleText: Лесные тропы", Line("RegionTitleText"));
        }

        [Fact]
        public void CompletedPointsAndTheEarlyCapitalCannotBeEntered()
        {
            NewGame();
            GameState state = Saved();
            // With the first four points completed in act 1, Enter is disabled for the village and
            // the capital stays closed; once the fifth entry is completed too, the capital can be
            // entered.
            foreach (MapPointProgress progress in state.PointProgress.Take(4)) progress.CompletedAct1 = true;
            ContinueRun(state);

            Click("point_village_Button");
            Assert.Equal("[EnterButton] ВОЙТИ (off)", Line("EnterButton"));
            Assert.Equal("[point_capital_Button] Столица закрыто (off)", Line("point_capital_Button"));

            state.PointProgress[4].CompletedAct1 = true;
            ContinueRun(state);
            Click("point_capital_Button");
            Assert.Equal("[EnterButton] ВОЙТИ", Line("EnterButton"));
        }

        [Fact]
        public void RegionDialogueTypesOutSkipsContinuesAndVoicesItsLines()
        {
            NewGame();
            Click("EnterButton");
            Engine.Wait(0.2f);

            // Voice lines show in the screen dump as a note sign followed by the kop_voice_
            // prefix.
            Assert.Contains("♪ kop_voice_", Engine.Screen());
            Assert.Equal("RegionDialogueSpeakerNameText: Марта", Line("RegionDialogueSpeakerNameText"));
            string typing = Line("RegionDialogueBodyText");
            Assert.StartsWith("RegionDialogueBodyText: Ваш", typing);
            Assert.DoesNotContain("староста", typing);

            // The first space completes the line being typed, showing both of its manual lines;
            // the next advances, and after 3 s the following line is fully typed.
            Engine.Key("space");
            Engine.Step();
            Assert.Equal("RegionDialogueBodyText: Ваша милость...\nЯ Марта, староста этой деревни.", Line("RegionDialogueBodyText"));

            Engine.Key("space");
            Engine.Wait(3f);
            Assert.Equal("RegionDialogueBodyText: Люди голодают.", Line("RegionDialogueBodyText"));

            TalkUntil("Choice - Взять обещание");
            // Down then up brings the selection back before the choice is clicked.
            Engine.Key("down");
            Engine.Key("up");
            Click("Choice - Взять обещание");
            TalkUntil("PointTitleText");
        }

        [Fact]
        public void AnIncompleteDialogueViewInTheSceneIsRebuiltAndTheDialogueTypesInTheNewOne()
        {
            KopV2SceneMenu.CreateM1CoreScene();
            // A view root holding only a body text is placed under the dialogue screen before the
            // first frame; after the game boots, the dialogue still types into the body text.
            var legacy = new GameObject("RegionDialogueViewRoot");
            legacy.transform.SetParent(Engine.Find("region_dialogue_Screen").transform, false);
            new GameObject("RegionDialogueBodyText").AddComponent<TextMeshProUGUI>().transform.SetParent(legacy.transform, false);
            Engine.Step();
            Click("StartButton");
            Click("IntroContinueButton");
            Click("ZeustOkButton");

            Click("EnterButton");
            Engine.Wait(0.2f);
            Assert.StartsWith("RegionDialogueBodyText: Ваш", Line("RegionDialogueBodyText"));
        }

        [Fact]
        public void PromiseCompletesThePointRecruitsSavesAndTheAdvisorReports()
        {
            NewGame();
            Click("EnterButton");
            TalkUntil("Choice - Взять обещание");
            // Enter takes the choice selected when the choices appear, which here is the promise,
            // since no arrow key is pressed.
            Engine.Key("enter");
            TalkUntil("EnterButton");

            GameState saved = Saved();
            Assert.True(saved.GetProgress("point_village").PromiseTakenAct1);
            Assert.True(saved.IsPointCompleted("point_village"));
            Assert.Equal(new[] { "promise_village_land" }, saved.PromisesTaken);
            // Taking the promise adds a sixth roster unit, an infantry unit, records the promise
            // and marks the village completed on the map.
            Assert.Equal(6, saved.ArmyRoster.Count);
            Assert.Equal("unit_infantry", saved.ArmyRoster.Last().UnitId);
            Assert.Equal("[point_village_Button] Деревня Марты ✓ завершено", Line("point_village_Button"));
            Assert.Contains("+1 Ополченец", TextOf("ZeustResultText"));

            Click("ZeustOkButton");
            Assert.StartsWith("ZeustSpeechText: Обещание принято.", Line("ZeustSpeechText"));
            Assert.Contains("zeust_first_promise", Saved().ShownZeustMessageIds);
        }

        [Fact]
        public void RaidOffersTheDecreeAndEitherAnswerStartsTheBattleWithoutFixingALaw()
        {
            NewGame();
            Click("EnterButton");
            TalkUntil("Choice - Ограбить деревню");
            Click("Choice - Ограбить деревню");
            TalkUntil("ZmeeustOrderPanel");

            // Accepting the decree starts the battle with 19 in the selected unit's ranged stat;
            // after a restart no law is saved as accepted, and declining shows 18.
            Assert.Equal("[OrderAcceptButton] Принять указ о навозном помазании оружия", Line("OrderAcceptButton"));
            Click("OrderAcceptButton");
            Assert.Equal("BattleTitleText: ПРИНЦ ПРОТИВ Деревня Марты", Line("BattleTitleText"));
            Assert.Contains("ДА (дальняя атака / умение): 19", TextOf("BattleSelectedStatsText"));

            Restart();
            Click("ContinueButton");
            Assert.Empty(Saved().AcceptedLawIds);
            Click("EnterButton");
            TalkUntil("Choice - Ограбить деревню");
            Click("Choice - Ограбить деревню");
            TalkUntil("OrderDeclineButton");
            Click("OrderDeclineButton");
            Assert.Contains("ДА (дальняя атака / умение): 18", TextOf("BattleSelectedStatsText"));
        }

        [Fact]
        public void RewritingADecreeCancelsItOnlyWhenEverySealFits()
        {
            NewGame();
            GameState state = Saved();
            state.Phase = RunPhase.Act2;
            state.AcceptLaw("law_manure_weapon_anointing", "Указ о навозном помазании оружия");
            ContinueRun(state);

            Click("OrdersButton");
            Assert.Equal("LawRewriteTitleText: Указ о навозном помазании оружия", Line("LawRewriteTitleText"));
            // A wrong seal dragged onto the first slot only shows a hint, and leaving the screen
            // keeps the law in force.
            Assert.True(Engine.Drag("LawSealButton_3", "LawSealSlotButton_0"));
            Assert.Equal("LawRewriteHintText: Не та печать. Писарь бы заметил.", Line("LawRewriteHintText"));
            Click("LawRewriteExitButton");
            Assert.False(Saved().IsLawCanceled("law_manure_weapon_anointing"));

            Click("OrdersButton");
            // Seals 0, 1 and 2 go into slots 0, 1 and 2, by dragging or by clicking a seal and
            // then a slot, and this completes the rewrite.
            Assert.True(Engine.Drag("LawSealButton_0", "LawSealSlotButton_0"));
            Click("LawSealButton_1");
            Click("LawSealSlotButton_1");
            Assert.True(Engine.Drag("LawSealButton_2", "LawSealSlotButton_2"));
            Assert.StartsWith("LawRewriteSuccessText: Указ переписан.", Line("LawRewriteSuccessText"));

            // After continuing, the save marks the law canceled, the orders button reports none
            // active and is disabled, and the advisor's result names the decree.
            Click("LawRewriteSuccessContinueButton");
            Assert.Equal("[OrdersButton] УКАЗЫ нет активных (off)", Line("OrdersButton"));
            Assert.Contains("Указ о навозном помазании оружия", TextOf("ZeustResultText"));
            Assert.True(Saved().IsLawCanceled("law_manure_weapon_anointing"));
        }

        [Fact]
        public void RaidedRegionOffersTheRaidButtonWhichOpensTheDecree()
        {
            NewGame();
            GameState state = Saved();
            state.Phase = RunPhase.Act2;
            // In act 2 a village raided in act 1 offers the raid button instead of the promise
            // button, and the raid button opens the decree.
            state.GetProgress("point_village").RaidedAct1 = true;
            ContinueRun(state);

            Click("EnterButton");
            TalkUntil("RaidButton");
            Assert.Equal("[RaidButton] ЗАЧИСТИТЬ ЛОГОВО", Line("RaidButton"));
            Assert.Null(Line("PromiseButton"));

            Click("RaidButton");
            Assert.StartsWith("OrderText: Указ о навозном помазании оружия", Line("OrderText"));
        }

        [Fact]
        public void AdvisorHighlightsTheShownDecreePanelAndAClickOnItDismisses()
        {
            NewGame();
            Click("EnterButton");
            TalkUntil("Choice - Ограбить деревню");
            Click("Choice - Ограбить деревню");
            TalkUntil("ZmeeustOrderPanel");

            Assert.StartsWith("ZeustSpeechText: Можно принять указ.", Line("ZeustSpeechText"));
            GameObject frame = Engine.Find("ZeustHighlightFrame");
            Assert.NotNull(frame);
            // The highlight frame sits at the decree panel's position; clicking the panel
            // dismisses both the advisor and the frame and records the message as shown.
            Assert.Equal(Engine.Find("ZmeeustOrderPanel").transform.position, frame.transform.position);

            Click("ZmeeustOrderPanel");
            Assert.Null(Line("ZeustSpeechText"));
            Assert.Null(Engine.Find("ZeustHighlightFrame"));
            Assert.Contains("zeust_first_law_choice", Saved().ShownZeustMessageIds);
        }
    }
}
