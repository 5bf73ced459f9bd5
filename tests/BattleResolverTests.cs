/*
 * Checks the tactical slot battle resolver against the default content database. It covers how a
 * battle is built from a fresh run's roster and a map point, and how a player command and the
 * enemy's reply change hit points and the action index. It also covers how refused commands leave
 * the turn untouched, and how victory or an immediate defeat shows in the built result. xUnit
 * makes a new instance per test, so each test gets its own content, resolver and game state, and
 * edits to units or roster never reach another test.
 */
using System.Collections.Generic;
using System.Linq;
using KingdomOfPromisesV2.Battle;
using KingdomOfPromisesV2.Data;
using Xunit;

namespace KingdomOfPromises.Tests
{
    public class BattleResolverTests : StandInTest
    {
        private readonly KopV2ContentDatabase content = KopV2ContentDatabase.CreateDefault();
        private readonly TacticalSlotBattleResolver resolver;
        private readonly GameState state;

        public BattleResolverTests()
        {
            resolver = new TacticalSlotBattleResolver(content);
            // The new run is seeded with the ids of all points in the default content, the same
            // list the game state tests build.
            state = GameState.CreateNew(content.Points.Select(p => p.PointId).ToList());
        }

        [Fact]
        public void BattleStartsFromTheRosterFormationAndThePointsEnemies()
        {
            BattleRuntimeData battle = resolver.CreateBattle(state, content.GetPoint("point_village"), "law_manure_weapon_anointing");

            // Player units sit in formation slots 0, 1, 2, 7 and 8, and with the manure law passed
            // in, the first of them deals 13 damage.
            Assert.Equal(new[] { 0, 1, 2, 7, 8 }, battle.PlayerUnits.Select(u => u.SlotIndex));
            Assert.Equal(13, battle.PlayerUnits[0].Damage);
            Assert.Equal(new[] { "unit_infantry", "unit_infantry", "unit_clubman", "unit_archer" }, battle.EnemyUnits.Select(u => u.UnitId));
            // The round queue opens with the starting hunter, so the first turn belongs to the
            // player.
            Assert.Equal("p_u_start_hunter_1", battle.RoundQueueRuntimeIds[0]);
            Assert.True(resolver.IsPlayerTurn(battle));
            Assert.False(battle.IsFinished);
        }

        [Fact]
        public void PlayerAttackHurtsTheTargetAndTheEnemyAnswers()
        {
            BattleRuntimeData battle = resolver.CreateBattle(state, content.GetPoint("point_village"), "order_none");

            // With false and 0 the attack aims at the first enemy, which the assertions then show
            // at 52 hp, and the turn passes away from the player.
            resolver.ExecutePlayerCommand(battle, BattleCommandType.Attack, false, 0);

            Assert.Equal(52, battle.EnemyUnits[0].Hp);
            Assert.Equal("attack", battle.LastEventType);
            Assert.False(resolver.IsPlayerTurn(battle));

            // One enemy step hits the archer down to 27 hp and moves the action index to 2, one
            // step for each side's action.
            resolver.StepEnemyTurn(battle);

            // The archer is found by unit id rather than by index, so the check does not depend on
            // roster order.
            BattleUnitState hunter = battle.PlayerUnits.Single(u => u.UnitId == "unit_archer");
            Assert.Equal(27, hunter.Hp);
            Assert.Equal(2, battle.ActionIndex);
        }

        [Fact]
        public void RefusedCommandSaysWhyAndSpendsNoTurn()
        {
            BattleRuntimeData battle = resolver.CreateBattle(state, content.GetPoint("point_village"), "order_none");

            // Moving onto slot 8 is refused because a player unit already stands there, and a heal
            // is refused as unavailable.
            resolver.ExecutePlayerCommand(battle, BattleCommandType.Move, true, 8);
            Assert.Equal("deny", battle.LastEventType);
            Assert.Equal("Клетка занята.", battle.LastEventText);

            resolver.ExecutePlayerCommand(battle, BattleCommandType.Heal, true, 0);
            Assert.Equal("Лечение недоступно.", battle.LastEventText);

            // Neither refusal advances the action index, moves the archer off slot 7 or hands the
            // turn to the enemy.
            Assert.Equal(0, battle.ActionIndex);
            Assert.Equal(7, battle.PlayerUnits.Single(u => u.UnitId == "unit_archer").SlotIndex);
            Assert.True(resolver.IsPlayerTurn(battle));
        }

        [Fact]
        public void KillingTheLastEnemyWinsAndTheResultCarriesTheReward()
        {
            BattleRuntimeData battle = resolver.CreateBattle(state, content.GetPoint("point_village"), "order_none");
            // Every enemy but the first is set to 0 hp and the first to 1 hp, so a single attack
            // ends the battle.
            foreach (BattleUnitState enemy in battle.EnemyUnits.Skip(1)) enemy.Hp = 0;
            battle.EnemyUnits[0].Hp = 1;

            resolver.ExecutePlayerCommand(battle, BattleCommandType.Attack, false, 0);
            BattleResultData result = resolver.BuildResult(state, content.GetPoint("point_village"), battle);

            Assert.True(battle.IsFinished);
            Assert.True(result.Victory);
            // The village reward is 250 army XP, and all 4 enemies count as losses while the
            // player loses none.
            Assert.Equal(250, result.ArmyXpReward);
            Assert.Equal(4, result.EnemyLosses);
            Assert.Equal(0, result.PlayerLosses);
        }

        [Fact]
        public void AnArmyWithNooneAbleToFightLosesAtOnce()
        {
            // With every roster unit at 0 hp, no player units are placed and the battle is already
            // finished at creation, a defeat with no XP.
            foreach (ArmyUnitInstance unit in state.ArmyRoster) unit.CurrentHp = 0;

            BattleRuntimeData battle = resolver.CreateBattle(state, content.GetPoint("point_mine"), "order_none");
            BattleResultData result = resolver.BuildResult(state, content.GetPoint("point_mine"), battle);

            Assert.True(battle.IsFinished);
            Assert.False(result.Victory);
            Assert.Equal(0, result.ArmyXpReward);
            Assert.Empty(battle.PlayerUnits);
        }
    }
}
