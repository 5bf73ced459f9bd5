using System.Linq;
using KingdomOfPromisesV2.Data;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace KingdomOfPromises.Tests
{
    public class BattleAndArmyTests : GameSceneTest
    {
        /// <summary>
        /// Replaces the whole roster, so the battle fields only the given units, in the given
        /// order; the rest of the fresh game's state is kept.
        /// </summary>
        private static void WithArmy(params ArmyUnitInstance[] units)
        {
            NewGame();
            GameState state = Saved();
            state.ArmyRoster = units.ToList();
            ContinueRun(state);
        }

        /// <summary>
        /// Each click gets 0.4 seconds of engine time, so attacks made in a loop are spaced out and
        /// the next assertion reads the screen after that pause.
        /// </summary>
        private static void Attack(string slot)
        {
            Click(slot);
            Engine.Wait(0.4f);
        }

        [Fact]
        public void RaidBattleOpensWithBothFormationsAndEnemiesActByThemselves()
        {
            NewGame();
            RaidVillage("OrderDeclineButton");

            // Both sides open at full HP: the default army puts Охотник in slot 7 and Послушница
            // in slot 8, and the first unit selected is Охотник.
            Assert.StartsWith("[PlayerBattleSlotButton_7] Охотник HP 45/45", Line("PlayerBattleSlotButton_7"));
            Assert.StartsWith("[PlayerBattleSlotButton_8] Послушница HP 50/50", Line("PlayerBattleSlotButton_8"));
            Assert.StartsWith("[EnemyBattleSlotButton_2] Дубинщик HP 80/80", Line("EnemyBattleSlotButton_2"));
            Assert.StartsWith("[EnemyBattleSlotButton_8] Охотник HP 45/45", Line("EnemyBattleSlotButton_8"));
            Assert.Equal("BattleSelectedTitleText: Охотник", Line("BattleSelectedTitleText"));

            Attack("EnemyBattleSlotButton_2");
            // 80 to 62 means the hunter's hit took 18.
            Assert.StartsWith("[EnemyBattleSlotButton_2] Дубинщик HP 62/80", Line("EnemyBattleSlotButton_2"));

            // With no further click, one second of engine time drops the hunter from 45 to 27, so
            // the enemy side acts without player input, and the selection passes to Послушница.
            Engine.Wait(1f);
            Assert.StartsWith("[PlayerBattleSlotButton_7] Охотник HP 27/45", Line("PlayerBattleSlotButton_7"));
            Assert.Equal("BattleSelectedTitleText: Послушница", Line("BattleSelectedTitleText"));
            // 18/45 is 0.4, compared to three decimal places; 18 matches the HP the hunter lost
            // (45 to 27).
            Assert.Equal(18f / 45f, ((RectTransform)Engine.Find("PlayerBattleSlotFill_7").transform).anchorMax.y, 3);
        }

        [Fact]
        public void MeleeFallbackTargetIsTheOneTheBattleRulesAllow()
        {
            WithArmy(Unit("unit_infantry", 5, 70));
            RaidVillage("OrderDeclineButton");
            Engine.Wait(1f);

            // The click on enemy slot 8 leaves that hunter at 45/45, so that target is refused;
            // slot 2 then takes a hit of 12 (80 to 68).
            Attack("EnemyBattleSlotButton_8");
            Assert.StartsWith("[EnemyBattleSlotButton_8] Охотник HP 45/45", Line("EnemyBattleSlotButton_8"));

            Attack("EnemyBattleSlotButton_2");
            Assert.StartsWith("[EnemyBattleSlotButton_2] Дубинщик HP 68/80", Line("EnemyBattleSlotButton_2"));
        }

        [Fact]
        public void VictoryCompletesThePointAddsXpFixesTheDecreeAndSaves()
        {
            // Five snipers, with the order accepted instead of declined.
            WithArmy(Unit("unit_sniper", 0, 120), Unit("unit_sniper", 7, 120), Unit("unit_sniper", 8, 120), Unit("unit_sniper", 9, 120), Unit("unit_sniper", 10, 120));
            RaidVillage("OrderAcceptButton");
            // Slot 2 is attacked twice, with slots 0 and 1 in between; by the end slot 0 reads
            // ПАВШИЙ and gains a dead overlay object.
            foreach (string target in new[] { "EnemyBattleSlotButton_2", "EnemyBattleSlotButton_0", "EnemyBattleSlotButton_1", "EnemyBattleSlotButton_2" }) Attack(target);
            Assert.EndsWith("ПАВШИЙ", Line("EnemyBattleSlotButton_0"));
            Assert.NotNull(Engine.Find("EnemyBattleDeadOverlay_0"));

            // Bringing down the last enemy, in slot 8, opens the victory result with 250 army XP
            // and the decree turning into a law.
            Attack("EnemyBattleSlotButton_8");
            Assert.Equal("ResultTitleText: ПОБЕДА", Line("ResultTitleText"));
            Assert.Contains("Награда: опыт армии +250", Line("ResultBodyText"));
            Assert.Contains("Указ: Указ о навозном помазании оружия → будущий закон", Line("ResultBodyText"));
            Assert.StartsWith("ZeustSpeechText: Сир, указ подписан.", Line("ZeustSpeechText"));

            // The state is read only after the result is confirmed: 250 XP, the point raided and
            // completed, one accepted law, influence 1, and a ✓ on the map button.
            Click("ConfirmBattleResultButton");
            GameState saved = Saved();
            Assert.Equal(250, saved.ArmyXp);
            Assert.True(saved.GetProgress("point_village").RaidedAct1 && saved.IsPointCompleted("point_village"));
            Assert.Equal(new[] { "law_manure_weapon_anointing" }, saved.AcceptedLawIds);
            Assert.Equal(1, saved.ZmeeustInfluence);
            Assert.Equal("[point_village_Button] Деревня Марты ✓ завершено", Line("point_village_Button"));
        }

        [Fact]
        public void DefeatChangesNothingAndLeavesThePointOpen()
        {
            // One infantry unit; a second of engine time is enough for the battle to be lost with
            // no click at all.
            WithArmy(Unit("unit_infantry", 0, 1));
            RaidVillage("OrderAcceptButton");
            Engine.Wait(1f);

            Assert.Equal("ResultTitleText: БОЙ ПРОИГРАН", Line("ResultTitleText"));
            Click("ConfirmBattleResultButton");
            Assert.Equal("DefeatTitleText: ВЫ ПРОИГРАЛИ", Line("DefeatTitleText"));
            Click("DefeatToMenuButton");
            // Going to the menu and continuing reloads the saved run, whose point stays open, has
            // no accepted laws and still holds its single unit.
            Click("ContinueButton");

            GameState saved = Saved();
            Assert.False(saved.IsPointCompleted("point_village"));
            Assert.Empty(saved.AcceptedLawIds);
            Assert.Single(saved.ArmyRoster);
            Assert.Equal("[point_village_Button] Деревня Марты доступно", Line("point_village_Button"));
        }

        [Fact]
        public void AUnitStepsOntoAFallenOnesSlotAndTheLostLeaveTheRoster()
        {
            // Four snipers in slots 7 to 10 and one infantry unit in slot 2, which is the one
            // expected to fall.
            WithArmy(Unit("unit_sniper", 7, 120), Unit("unit_sniper", 8, 120), Unit("unit_sniper", 9, 120), Unit("unit_sniper", 10, 120), Unit("unit_infantry", 2, 1));
            RaidVillage("OrderDeclineButton");
            foreach (string target in new[] { "EnemyBattleSlotButton_0", "EnemyBattleSlotButton_1", "EnemyBattleSlotButton_8", "EnemyBattleSlotButton_2" }) Attack(target);
            // After the four enemy attacks, a click on the player's own slot 2 and 1.5 seconds of
            // waiting leave the infantry unit shown as ПАВШИЙ.
            Attack("PlayerBattleSlotButton_2");
            Engine.Wait(1.5f);
            Assert.EndsWith("ПАВШИЙ", Line("PlayerBattleSlotButton_2"));
            // A second click on the now-empty slot 2 puts a Снайпер there, before the last enemy
            // is struck.
            Attack("PlayerBattleSlotButton_2");
            Assert.StartsWith("[PlayerBattleSlotButton_2] Снайпер", Line("PlayerBattleSlotButton_2"));
            Attack("EnemyBattleSlotButton_2");

            Assert.Equal("ResultTitleText: ПОБЕДА", Line("ResultTitleText"));
            Click("ConfirmBattleResultButton");
            // After the confirmed victory, the roster no longer holds the infantry unit that fell.
            Assert.DoesNotContain(Saved().ArmyRoster, unit => unit.UnitId == "unit_infantry");
        }

        [Fact]
        public void ArmyScreenSelectsMovesAndKeepsTheFormationForTheNextBattle()
        {
            NewGame();
            Click("ArmyButton");
            Click("RosterButton_0");
            Assert.Equal("SelectedUnitTitleText: Ополченец", Line("SelectedUnitTitleText"));
            Assert.Contains("Слот: Фронт 1", Line("SelectedUnitStatsText"));
            Assert.StartsWith("SelectedUnitRoleText: Описание\nСлабый юнит ближнего боя.", Line("SelectedUnitRoleText"));

            // Clicking slot 4 and then slot 7 with roster entry 0 selected leaves Охотник in 4 and
            // the selected Ополченец, marked ◆, in 7.
            Click("FormationSlotButton_4");
            Click("FormationSlotButton_7");
            Assert.StartsWith("[FormationSlotButton_4] Охотник", Line("FormationSlotButton_4"));
            Assert.StartsWith("[FormationSlotButton_7] ◆ Ополченец", Line("FormationSlotButton_7"));

            Click("SaveFormationButton");
            // Formation slots come back in roster order, with entry 0 now at 7; the battle then
            // shows Охотник in player slot 4, so the saved formation carries into the next fight.
            Assert.Equal(new[] { 7, 1, 2, 4, 8 }, Saved().ArmyRoster.Select(u => u.FormationSlot));
            RaidVillage("OrderDeclineButton");
            Assert.StartsWith("[PlayerBattleSlotButton_4] Охотник", Line("PlayerBattleSlotButton_4"));
        }

        [Fact]
        public void UpgradeSpendsArmyXpAndTheAdvisorPointsAtTheArmyOnce()
        {
            NewGame();
            GameState state = Saved();
            state.ArmyXp = 100;
            ContinueRun(state);

            // With XP to spend, the advisor speaks, and its highlight frame sits at the same
            // position as ArmyButton.
            Assert.StartsWith("ZeustSpeechText: У армии есть опыт.", Line("ZeustSpeechText"));
            Assert.Equal(Engine.Find("ArmyButton").transform.position, Engine.Find("ZeustHighlightFrame").transform.position);
            Click("ArmyButton");
            Click("BackToMapButton");
            // After one visit to the army screen and back, the advisor line is gone, so the hint
            // is given once.
            Assert.Null(Line("ZeustSpeechText"));

            Click("ArmyButton");
            Click("RosterButton_3");
            // Roster entry 3 upgrades from Охотник to Стрелок, and the army XP falls from 100 to
            // 0.
            Click("TreeNode_1");
            Assert.Equal("SelectedUnitTitleText: Стрелок", Line("SelectedUnitTitleText"));
            Assert.StartsWith("ZeustResultText: Улучшение армии применено:\nОхотник → Стрелок", Line("ZeustResultText"));
            Assert.Equal(0, Saved().ArmyXp);

            // A second upgrade, with no XP left, is refused with a hint asking for 100 XP, and
            // roster entry 0 keeps its unit id.
            Click("RosterButton_0");
            Click("TreeNode_1");
            Assert.Equal("ArmyInteractionHintText: Не хватает опыта: нужно 100 XP.", Line("ArmyInteractionHintText"));
            Assert.Equal("unit_infantry", Saved().ArmyRoster[0].UnitId);
        }
    }
}
