/*
 * Runs a turn-based battle on a twelve-slot grid for each side: slots 0–5 are the front row, 7–10
 * the back row, and 6 and 11 are reserve. CreateBattle builds both sides from the army roster, the
 * map point and any active order or law, then queues every living unit by initiative. The caller
 * then drives the battle one action at a time, with ExecutePlayerCommand for player units and
 * StepEnemyTurn or ExecuteAutoTurn for automatic ones. Each action runs through FinishActorTurn,
 * which moves the queue index on and checks whether the battle has ended. Each action also writes
 * the Last* event fields and the log for the UI. BuildResult reads the finished battle back into a
 * result record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KingdomOfPromisesV2.Data;

namespace KingdomOfPromisesV2.Battle
{
    /// <summary>
    /// Holds no per-battle data except the prayer-law flag, so one instance can serve successive
    /// battles as long as CreateBattle runs before each one.
    /// </summary>
    public class TacticalSlotBattleResolver
    {
        /// <summary>
        /// Unit definitions come from here, both when building armies and when resolving unknown
        /// ids, which are skipped in both cases.
        /// </summary>
        private readonly KopV2ContentDatabase content;
        /// <summary>
        /// Set by CreateBattle from the game state and read by IsPrayerKickActiveFor for enemy
        /// healers only. Player healers look at the battle's order id instead.
        /// </summary>
        private bool stateLawPrayerActiveCache;

        public TacticalSlotBattleResolver(KopV2ContentDatabase content)
        {
            this.content = content;
        }

        /// <summary>
        /// Every order bonus below is keyed on the exact order id string. A null or empty id
        /// becomes "order_none", which matches no bonus. The point must not be null, because its id
        /// is read directly.
        /// </summary>
        public BattleRuntimeData CreateBattle(GameState state, MapPointDefinition point, string orderId)
        {
            // Cached here because the enemy-side heal checks later see only the battle, not the
            // GameState.
            stateLawPrayerActiveCache = state != null && state.IsLawBuffActive("law_prayer_kick");

            var battle = new BattleRuntimeData
            {
                PointId = point.PointId,
                UsedOrderId = string.IsNullOrEmpty(orderId) ? "order_none" : orderId,
                Round = 1,
                ActionIndex = 0
            };

            // Roster units whose definition cannot be found are dropped silently, so the battle
            // can start with fewer units than were selected.
            foreach (var instance in SelectActiveArmyForBattle(state))
            {
                var def = content.GetUnit(instance.UnitId);
                if (def == null) continue;
                int maxHp = def.MaxHp;
                int dmg = def.Damage;
                int rDmg = def.RangedDamage;
                int armor = def.Armor;
                int rArmor = def.RangedArmor;
                // Example: under law_manure_weapon_anointing, a unit with Damage 4 and
                // RangedDamage 0 enters with 5 and 1.
                if (battle.UsedOrderId == "law_manure_weapon_anointing") { dmg += 1; rDmg += 1; }
                if (battle.UsedOrderId == "law_boots_for_armor") { armor += 1; rArmor += 1; }
                if (battle.UsedOrderId == "law_army_supply_theft" && def.Role == UnitRole.Archer) rDmg += 2;
                // The front check uses the roster slot, not the spawn slot, so a unit that asked
                // for the front but spilled to the back row still gets the +1 armor.
                if (battle.UsedOrderId == "law_stand_pretty" && IsFrontSlot(instance.FormationSlot)) armor += 1;
                // Units are placed in roster order, so a later unit that asks for an occupied slot
                // is pushed to a free slot by ResolveSpawnSlot.
                int spawnSlot = ResolveSpawnSlot(battle.PlayerUnits, instance.FormationSlot, def.Role);
                // The runtime id is "p_" plus the roster instance id. KillUnit later maps losses
                // back to the roster through SourceInstanceId.
                battle.PlayerUnits.Add(new BattleUnitState
                {
                    RuntimeId = "p_" + instance.InstanceId,
                    SourceInstanceId = instance.InstanceId,
                    UnitId = instance.UnitId,
                    Title = def.Title,
                    IsPlayer = true,
                    SlotIndex = spawnSlot,
                    Level = Math.Max(def.Tier, instance.Level),
                    Hp = instance.CurrentHp > 0 ? Math.Min(instance.CurrentHp, maxHp) : maxHp,
                    MaxHp = maxHp,
                    Damage = dmg,
                    RangedDamage = rDmg,
                    Armor = armor,
                    RangedArmor = rArmor,
                    Initiative = battle.UsedOrderId == "law_boots_for_armor" ? Math.Max(1, def.Initiative - 1) : def.Initiative,
                    Actions = 1,
                    AbilityKind = def.AbilityKind,
                    AbilityPower = def.AbilityPower,
                    StatusIcon = "",
                    StatusText = "",
                    Role = def.Role
                });
            }

            // In Act 2, at a point whose promise was fulfilled, the enemy whose unit id matches
            // the point's guard unit is renamed to the guard title when one is set. Every matching
            // unit is renamed, not just the first.
            foreach (var slot in BuildEnemyFormationForState(state, point))
            {
                BattleUnitState enemy = AddEnemyUnit(battle, slot.UnitId, slot.SlotIndex, state);
                if (state.Phase == RunPhase.Act2 && point.PointId != "point_capital" && state.GetPointRuntimeState(point.PointId) == PointRuntimeState.PromiseFulfilledState && enemy != null && !string.IsNullOrEmpty(point.GuardUnitId) && enemy.UnitId == point.GuardUnitId)
                    enemy.Title = string.IsNullOrEmpty(point.GuardTitle) ? enemy.Title : point.GuardTitle;
            }

            // Called on both sides, but ApplyLeaderBuffs currently leaves the units as they are.
            ApplyLeaderBuffs(battle.PlayerUnits);
            ApplyLeaderBuffs(battle.EnemyUnits);

            // Initial counts are stored before any fighting. BuildResult subtracts the survivors
            // from EnemyInitialCount to get enemy losses.
            battle.PlayerInitialCount = battle.PlayerUnits.Count;
            battle.EnemyInitialCount = battle.EnemyUnits.Count;
            RebuildRoundQueue(battle);
            SetLastEvent(battle, "start", null, null, 0, "Сражение началось.");
            // An empty side ends the battle at once. With no enemies and at least one player unit,
            // the result is a victory before any turn is taken.
            CheckBattleEnd(battle);
            return battle;
        }

        /// <summary>
        /// Uses at most ten units, all alive and with known definitions. If there are ten or fewer,
        /// all of them are used, sorted by formation slot, and negative slots (99 for sorting) go
        /// last.
        /// </summary>
        private List<ArmyUnitInstance> SelectActiveArmyForBattle(GameState state)
        {
            if (state == null || state.ArmyRoster == null)
                return new List<ArmyUnitInstance>();

            var usable = state.ArmyRoster.Where(u => u != null && content.GetUnit(u.UnitId) != null && u.CurrentHp > 0).ToList();
            if (usable.Count <= 10)
                return usable.OrderBy(u => u.FormationSlot < 0 ? 99 : u.FormationSlot).ToList();

            // With more than ten units, picks in fixed quotas: four front-line roles, two ranged
            // or magic units, one medic, then the strongest of the rest to fill up to ten. A quota
            // with too few candidates simply leaves more room for the final fill.
            var picked = new List<ArmyUnitInstance>();
            AddBestByRole(picked, usable, u => IsFrontRole(u), 4);
            AddBestByRole(picked, usable, u => IsRangedOrMageRole(u), 2);
            AddBestByRole(picked, usable, u => IsHealerRole(u), 1);
            AddBestByRole(picked, usable, u => true, 10 - picked.Count);
            return picked.Take(10).OrderBy(u => u.FormationSlot < 0 ? 99 : u.FormationSlot).ToList();
        }

        /// <summary>
        /// Adds up to count units from source that are not already in selected and whose definition
        /// matches the predicate. Picks the highest UnitPowerScore first, and on a tie the lower
        /// formation slot. Changes selected in place and does nothing if count is zero or negative.
        /// </summary>
        private void AddBestByRole(List<ArmyUnitInstance> selected, List<ArmyUnitInstance> source, Func<UnitDefinition, bool> predicate, int count)
        {
            if (selected == null || source == null || predicate == null || count <= 0)
                return;
            var extra = source
                .Where(u => !selected.Contains(u))
                .Select(u => new { Unit = u, Def = content.GetUnit(u.UnitId) })
                .Where(x => x.Def != null && predicate(x.Def))
                .OrderByDescending(x => UnitPowerScore(x.Def))
                .ThenBy(x => x.Unit.FormationSlot < 0 ? 99 : x.Unit.FormationSlot)
                .Take(count)
                .Select(x => x.Unit)
                .ToList();
            selected.AddRange(extra);
        }

        /// <summary>
        /// Counts Support and Debuffer roles together with archers, and also any unit whose ability
        /// kind is "ranged", whatever its role.
        /// </summary>
        private bool IsRangedOrMageRole(UnitDefinition def)
        {
            return def != null && (def.Role == UnitRole.Archer || def.Role == UnitRole.Support || def.Role == UnitRole.Debuffer || def.AbilityKind == "ranged");
        }

        private bool IsHealerRole(UnitDefinition def)
        {
            return def != null && def.Role == UnitRole.Medic;
        }

        /// <summary>
        /// Tier dominates the score. Example: tier 2, MaxHp 30, Damage 5, RangedDamage 0,
        /// AbilityPower 3 gives 2000 + 30 + 20 + 0 + 6 = 2056, so any tier-3 unit outranks it
        /// unless the other stats add up to more than 1000.
        /// </summary>
        private int UnitPowerScore(UnitDefinition def)
        {
            if (def == null)
                return 0;
            return def.Tier * 1000 + def.MaxHp + def.Damage * 4 + def.RangedDamage * 4 + def.AbilityPower * 2;
        }

        /// <summary>
        /// This can change the battle: when the queue is used up, it starts a new round
        /// (incrementing Round and adding a round event) before returning the first actor of that
        /// round. It returns null once the battle is finished, or when nobody is left to act even
        /// after the new round.
        /// </summary>
        public BattleUnitState GetActiveActor(BattleRuntimeData battle)
        {
            if (battle == null || battle.IsFinished) return null;

            var first = NextActor(battle);
            if (first != null) return first;

            StartNextRound(battle);
            return NextActor(battle);
        }

        /// <summary>
        /// Because it goes through GetActiveActor, even this query can advance the round.
        /// </summary>
        public bool IsPlayerTurn(BattleRuntimeData battle)
        {
            var actor = GetActiveActor(battle);
            return actor != null && actor.IsPlayer;
        }

        /// <summary>
        /// The turn passes only when the command succeeds. A refused move, heal or attack writes a
        /// "deny" event and leaves the same actor active. A command type not handled here does
        /// nothing.
        /// </summary>
        public void ExecutePlayerCommand(BattleRuntimeData battle, BattleCommandType command, bool targetIsPlayer, int targetSlotIndex)
        {
            if (battle == null || battle.IsFinished) return;
            var actor = GetActiveActor(battle);
            if (actor == null || !actor.IsPlayer) return;

            if (command == BattleCommandType.Skip)
            {
                SetLastEvent(battle, "skip", actor, actor, 0, actor.Title + " пропускает ход.");
                FinishActorTurn(battle);
                return;
            }

            if (command == BattleCommandType.Move)
            {
                // The slot is checked against the actor's own side. TryMove refuses a slot on the
                // other side.
                if (TryMove(actor, targetIsPlayer, targetSlotIndex, battle))
                    FinishActorTurn(battle);
                return;
            }

            if (command == BattleCommandType.Heal)
            {
                var healTarget = FindUnitAt(battle, targetIsPlayer, targetSlotIndex);
                if (TryManualHeal(actor, healTarget, battle))
                    FinishActorTurn(battle);
                return;
            }

            if (command == BattleCommandType.Attack)
            {
                var target = FindUnitAt(battle, targetIsPlayer, targetSlotIndex);
                if (TryManualAttack(actor, target, battle))
                    FinishActorTurn(battle);
            }
        }

        /// <summary>
        /// Does nothing when the active actor belongs to the player, so calling it on the player's
        /// turn is harmless.
        /// </summary>
        public void StepEnemyTurn(BattleRuntimeData battle)
        {
            if (battle == null || battle.IsFinished) return;
            var actor = GetActiveActor(battle);
            if (actor == null || actor.IsPlayer) return;
            ExecuteAutoTurnForActor(battle, actor);
        }

        /// <summary>
        /// Returns true if anything happened: the battle finished, or the round, the action index
        /// or the event id changed. This lets a caller loop until no more progress is made. It also
        /// runs the automatic logic for player units.
        /// </summary>
        public bool ExecuteAutoTurn(BattleRuntimeData battle)
        {
            if (battle == null || battle.IsFinished) return false;
            // LastEventId rises on every event, denials included, so comparing it catches actions
            // that did not move the queue.
            int beforeEvent = battle.LastEventId;
            int beforeRound = battle.Round;
            int beforeAction = battle.ActionIndex;

            var actor = GetActiveActor(battle);
            if (actor == null)
            {
                CheckBattleEnd(battle);
                return battle.IsFinished || battle.Round != beforeRound || battle.ActionIndex != beforeAction || battle.LastEventId != beforeEvent;
            }

            ExecuteAutoTurnForActor(battle, actor);
            return battle.IsFinished || battle.Round != beforeRound || battle.ActionIndex != beforeAction || battle.LastEventId != beforeEvent;
        }

        /// <summary>
        /// Ends the battle by comparing the summed HP of living units on each side. A tie counts as
        /// a player victory; for example, 40 against 40 is a win.
        /// </summary>
        public void ForceFinishByScore(BattleRuntimeData battle)
        {
            if (battle == null || battle.IsFinished) return;
            int playerHp = battle.PlayerUnits.Where(u => u.IsAlive).Sum(u => Math.Max(0, u.Hp));
            int enemyHp = battle.EnemyUnits.Where(u => u.IsAlive).Sum(u => Math.Max(0, u.Hp));
            battle.IsFinished = true;
            battle.Victory = playerHp >= enemyHp;
            SetLastEvent(battle, battle.Victory ? "victory" : "defeat", null, null, 0, battle.Victory ? "Бой был завершён по преимуществу армии героя." : "Бой был завершён по преимуществу врага.");
        }

        /// <summary>
        /// Checks run in fixed priority: step out of reserve, heal, attack the chosen target, step
        /// into the front line, and otherwise skip. Each branch ends with exactly one
        /// FinishActorTurn.
        /// </summary>
        private void ExecuteAutoTurnForActor(BattleRuntimeData battle, BattleUnitState actor)
        {
            if (battle == null || actor == null || battle.IsFinished) return;

            if (IsReserveSlot(actor.SlotIndex))
            {
                var units = actor.IsPlayer ? battle.PlayerUnits : battle.EnemyUnits;
                // Archer-like units and medics look for a back-row slot first, and all others look
                // at the front row first. Leaving the reserve uses up the whole turn.
                bool back = IsArcherLike(actor) || actor.Role == UnitRole.Medic;
                int target = FirstFreeActiveSlot(units, back);
                if (target >= 0)
                {
                    int oldSlot = actor.SlotIndex;
                    actor.SlotIndex = target;
                    SetMoveEvent(battle, actor, oldSlot, target, actor.Title + " выходит из запаса.");
                }
                else
                {
                    SetLastEvent(battle, "skip", actor, actor, 0, actor.Title + " остаётся в запасе.");
                }

                FinishActorTurn(battle);
                return;
            }

            // A healer that finds someone to heal never attacks that turn.
            if (IsHealer(actor) && TryHeal(actor, AlliesOf(battle, actor), battle))
            {
                FinishActorTurn(battle);
                return;
            }

            // The null case covers both no reachable enemy and no active enemy at all, because
            // reserve units cannot be targeted.
            var target2 = ChooseTarget(battle, actor);
            if (target2 == null)
            {
                if (TryAutoMoveIntoFight(actor, battle))
                {
                    FinishActorTurn(battle);
                    return;
                }

                SetLastEvent(battle, "skip", actor, actor, 0, actor.Title + " не находит цель и пропускает ход.");
                FinishActorTurn(battle);
                return;
            }

            DoAttack(actor, target2, battle);
            FinishActorTurn(battle);
        }

        /// <summary>
        /// Only works for a battle that has finished; Victory and Round are copied as they are.
        /// Both the log and the loss lists are copied into new lists, so later changes to the
        /// battle do not affect the result.
        /// </summary>
        public BattleResultData BuildResult(GameState state, MapPointDefinition point, BattleRuntimeData battle)
        {
            var result = new BattleResultData
            {
                PointId = point.PointId,
                UsedOrderId = battle.UsedOrderId,
                Title = "Бой: " + point.Title,
                Rounds = battle.Round,
                Victory = battle.Victory,
                PlayerLosses = battle.PlayerLostInstanceIds.Count,
                EnemyLosses = battle.EnemyInitialCount - battle.EnemyUnits.Count(u => u.IsAlive),
                ArmyXpReward = battle.Victory ? CalculateArmyXpReward(state, point, battle) : 0,
                Log = new List<string>(battle.Log),
                PlayerLostInstanceIds = new List<string>(battle.PlayerLostInstanceIds)
            };

            // The summary branches are checked in order and the first match wins. A
            // fulfilled-promise raid takes priority over the capital message.
            PointRuntimeState runtime = state.GetPointRuntimeState(point.PointId);
            if (result.Victory && runtime == PointRuntimeState.PromiseFulfilledState && state.PendingAction == RegionActionType.Raid)
                result.ShortSummary = "Гарнизон разбит, но " + point.GuardTitle + " сбежал и сохранит имя в хронике.";
            else if (result.Victory && runtime == PointRuntimeState.RaidedState)
                result.ShortSummary = "Логово разбойников зачищено. Здесь уже не осталось союзников.";
            else if (result.Victory && runtime == PointRuntimeState.PromiseBrokenState && state.PendingAction == RegionActionType.Raid)
                result.ShortSummary = "Обиженный регион взят силой. Союзников здесь больше не будет.";
            else if (result.Victory && point.PointId == "point_capital" && state.Phase == RunPhase.Act2)
                result.ShortSummary = "Режим прошлого героя пал. Теперь решится судьба короны и Змееуста.";
            else
                result.ShortSummary = result.Victory ? "Отряд удержал фронт и продавил врага." : "Фронт не выдержал, бой пришлось отступить.";
            return result;
        }

        /// <summary>
        /// Checks run in order: own side only, the first-round front lock from law_stand_pretty
        /// (player only), a free target slot, and then reach. Each refusal writes its own "deny"
        /// event.
        /// </summary>
        private bool TryMove(BattleUnitState actor, bool targetIsPlayer, int targetSlotIndex, BattleRuntimeData battle)
        {
            if (actor == null || !actor.IsAlive || targetIsPlayer != actor.IsPlayer)
            {
                SetLastEvent(battle, "deny", actor, actor, 0, "Нельзя перейти на чужую сторону.");
                return false;
            }
            // The lock applies only in round 1 and only to player units standing in the front row.
            // Back-row and reserve units can still move.
            if (battle.UsedOrderId == "law_stand_pretty" && battle.Round == 1 && actor.IsPlayer && IsFrontSlot(actor.SlotIndex))
            {
                SetLastEvent(battle, "deny", actor, actor, 0, "Повеление стоять красиво запрещает фронту двигаться в первом раунде.");
                return false;
            }
            if (!IsSlotFree(battle, targetIsPlayer, targetSlotIndex))
            {
                SetLastEvent(battle, "deny", actor, actor, 0, "Клетка занята.");
                return false;
            }
            if (!CanMoveTo(actor, targetSlotIndex))
            {
                SetLastEvent(battle, "deny", actor, actor, 0, "Клетка слишком далеко.");
                return false;
            }
            int oldSlot = actor.SlotIndex;
            actor.SlotIndex = targetSlotIndex;
            SetMoveEvent(battle, actor, oldSlot, targetSlotIndex, actor.Title + " перемещается: " + SlotName(oldSlot) + " → " + SlotName(targetSlotIndex) + ".");
            return true;
        }

        /// <summary>
        /// Refuses dead targets, allies, and any target CanAttack rejects, such as one screened by
        /// the front row or out of range. A refusal uses no action.
        /// </summary>
        private bool TryManualAttack(BattleUnitState actor, BattleUnitState target, BattleRuntimeData battle)
        {
            if (actor == null || target == null || !target.IsAlive || target.IsPlayer == actor.IsPlayer)
            {
                SetLastEvent(battle, "deny", actor, actor, 0, "Недоступная цель.");
                return false;
            }
            if (!CanAttack(actor, target, battle))
            {
                SetLastEvent(battle, "deny", actor, target, 0, "Цель закрыта фронтом или вне зоны.");
                return false;
            }
            DoAttack(actor, target, battle);
            return true;
        }

        /// <summary>
        /// Checks run in order: living ally, actor not in reserve, target not in reserve, actor is
        /// a healer, and target wounded. Healing a unit at full HP is refused, so the player has to
        /// attack instead.
        /// </summary>
        private bool TryManualHeal(BattleUnitState actor, BattleUnitState target, BattleRuntimeData battle)
        {
            if (actor == null || target == null || !target.IsAlive || target.IsPlayer != actor.IsPlayer)
            {
                SetLastEvent(battle, "deny", actor, actor, 0, "Поддержка недоступна.");
                return false;
            }
            if (IsReserveSlot(actor.SlotIndex))
            {
                SetLastEvent(battle, "deny", actor, actor, 0, "Из запаса можно только выйти на свободную клетку.");
                return false;
            }
            if (IsReserveSlot(target.SlotIndex))
            {
                SetLastEvent(battle, "deny", actor, target, 0, "Запас нельзя лечить.");
                return false;
            }
            if (!IsHealer(actor))
            {
                SetLastEvent(battle, "deny", actor, actor, 0, "Лечение недоступно.");
                return false;
            }
            if (target.Hp < target.MaxHp)
                return ApplyHeal(actor, target, battle);
            SetLastEvent(battle, "deny", actor, target, 0, "Цель не ранена. Если лечить некого, поддержка должна атаковать врага.");
            return false;
        }

        /// <summary>
        /// Debuffers and witch-type abilities never deal normal weapon damage; their hit goes to
        /// ApplyWitchEnemyAction.
        /// </summary>
        private void DoAttack(BattleUnitState actor, BattleUnitState target, BattleRuntimeData battle)
        {
            if (actor == null || target == null) return;

            if (actor.Role == UnitRole.Debuffer || actor.AbilityKind == "witch" || actor.AbilityKind == "slow_debuff" || actor.AbilityKind == "debuff")
            {
                ApplyWitchEnemyAction(actor, target, battle);
                return;
            }

            bool ranged = IsArcherLike(actor);
            int attack = ranged ? actor.RangedDamage : actor.Damage;
            int defence = ranged ? target.RangedArmor : target.Armor;
            // Damage is always at least 1. Example: Damage 6 against Armor 4 deals 2, and Damage 3
            // against Armor 7 still deals 1.
            int damage = Math.Max(1, attack - defence);

            // Example: a ranged hit of 6 from a front slot becomes 6 * 75 / 100 = 4 with integer
            // division, and a hit of 1 stays at 1.
            if (ranged && IsFrontSlot(actor.SlotIndex))
                damage = Math.Max(1, damage * 75 / 100); // -25%, если лучник в фронте

            // Poison adds the full AbilityPower on top of the reduced damage and marks the target
            // with the "↓" icon. ApplyWitchEnemyAction reads that icon as already cursed.
            if (actor.AbilityKind == "poison")
            {
                damage += Math.Max(0, actor.AbilityPower);
                SetStatus(target, "↓", "Отравление / критический удар.");
            }

            string eventType = "attack";
            string text = actor.Title + " атакует " + target.Title + " на " + damage + " урона.";

            // HP is clamped at 0 before KillUnit is called. The unit stays in its list, and
            // KillUnit only logs it and records the loss.
            target.Hp = Math.Max(0, target.Hp - damage);
            battle.Log.Add(text);
            SetLastEvent(battle, eventType, actor, target, damage, text);
            if (target.Hp <= 0) KillUnit(target, battle);
        }

        /// <summary>
        /// Picks the lowest-HP living ally in an active slot whose HP is above 0 and below MaxHp,
        /// which can be the healer itself. It returns false when nobody is wounded, so the caller
        /// falls back to attacking.
        /// </summary>
        private bool TryHeal(BattleUnitState actor, IEnumerable<BattleUnitState> allies, BattleRuntimeData battle)
        {
            if (!IsHealer(actor)) return false;

            var wounded = allies.Where(u => u.IsAlive && !IsReserveSlot(u.SlotIndex)).ToList();
            if (wounded.Count == 0) return false;

            var target = wounded.Where(u => u.Hp > 0 && u.Hp < u.MaxHp).OrderBy(u => u.Hp).FirstOrDefault();
            return target != null && ApplyHeal(actor, target, battle);
        }

        /// <summary>
        /// Among enemies this actor may legally hit, it takes the one with the least HP; on a tie,
        /// the one earlier in the list wins. Returns null if the enemy side has no living unit
        /// outside the reserve.
        /// </summary>
        private BattleUnitState ChooseTarget(BattleRuntimeData battle, BattleUnitState actor)
        {
            var enemies = actor.IsPlayer ? battle.EnemyUnits : battle.PlayerUnits;
            if (!enemies.Any(u => u.IsAlive && !IsReserveSlot(u.SlotIndex))) return null;

            var results = enemies
                .Where(u => u.IsAlive && CanAttack(actor, u, battle))
                .OrderBy(u => u.Hp)
                .ToList();

            if (results.Count > 0)
                return results[0];

            return null;
        }

        /// <summary>
        /// Only melee units standing in the back row move forward. Units in reserve or already at
        /// the front, archer-like units, healers and debuffers never do.
        /// </summary>
        private bool TryAutoMoveIntoFight(BattleUnitState actor, BattleRuntimeData battle)
        {
            if (actor == null || battle == null || !actor.IsAlive) return false;
            if (IsReserveSlot(actor.SlotIndex) || IsFrontSlot(actor.SlotIndex)) return false;
            if (IsArcherLike(actor) || IsHealer(actor) || IsDebuffer(actor)) return false;

            int currentColumn = ColumnOf(actor.SlotIndex);
            // The first pass looks only at free front slots within reach of CanMoveTo. The second
            // pass takes any free front slot. In both passes the slot with the nearest column
            // wins, and a tie goes to the lower slot index.
            for (int pass = 0; pass < 2; pass++)
            {
                int bestSlot = -1;
                int bestDistance = 999;
                for (int slot = 0; slot <= 5; slot++)
                {
                    if (!IsSlotFree(battle, actor.IsPlayer, slot)) continue;
                    if (pass == 0 && !CanMoveTo(actor, slot)) continue; // приоритетно к своей линии
                    int dist = Math.Abs(ColumnOf(slot) - currentColumn);
                    if (dist < bestDistance)
                    {
                        bestDistance = dist;
                        bestSlot = slot;
                    }
                }

                if (bestSlot >= 0)
                {
                    int oldSlot = actor.SlotIndex;
                    actor.SlotIndex = bestSlot;
                    SetMoveEvent(battle, actor, oldSlot, bestSlot, actor.Title + " выходит к линии боя: " + SlotName(oldSlot) + " → " + SlotName(bestSlot) + ".");
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Both units must be alive, on opposite sides and outside the reserve. The actor's kind
        /// then decides the rule, checked in this order: archer-like, healer, debuffer or witch,
        /// and otherwise melee.
        /// </summary>
        public bool CanAttack(BattleUnitState actor, BattleUnitState target, BattleRuntimeData battle)
        {
            if (actor == null || target == null || !actor.IsAlive || !target.IsAlive) return false;
            if (actor.IsPlayer == target.IsPlayer) return false;
            if (IsReserveSlot(actor.SlotIndex) || IsReserveSlot(target.SlotIndex)) return false;

            if (IsArcherLike(actor)) return CanRangedAttack(actor, target, battle);
            if (IsHealer(actor)) return CanHealerAttack(actor, target, battle);
            if (actor.Role == UnitRole.Debuffer || actor.AbilityKind == "witch" || actor.AbilityKind == "debuff" || actor.AbilityKind == "slow_debuff") return CanMagicTarget(actor, target, battle);
            return CanMeleeAttack(actor, target, battle);
        }

        /// <summary>
        /// A melee unit must stand in the front row. Example: an actor in slot 2 (column 3) facing
        /// enemy front units in slots 0 (column 1) and 3 (column 4) may hit only slot 3, because
        /// column 1 is two columns away.
        /// </summary>
        private bool CanMeleeAttack(BattleUnitState actor, BattleUnitState target, BattleRuntimeData battle)
        {
            if (!IsFrontSlot(actor.SlotIndex)) return false;
            var enemyUnits = actor.IsPlayer ? battle.EnemyUnits : battle.PlayerUnits;
            int actorColumn = ColumnOf(actor.SlotIndex);

            var adjacentFrontTargets = enemyUnits
                .Where(u => u.IsAlive && IsFrontSlot(u.SlotIndex) && Math.Abs(ColumnOf(u.SlotIndex) - actorColumn) <= 1)
                .ToList();

            if (adjacentFrontTargets.Count > 0)
                return IsFrontSlot(target.SlotIndex) && adjacentFrontTargets.Any(u => u.RuntimeId == target.RuntimeId);

            // With no enemy front unit nearby, exactly one target is allowed: the nearest by
            // column, with front before back on a tie, then the lowest HP.
            var nearest = enemyUnits
                .Where(u => u.IsAlive && !IsReserveSlot(u.SlotIndex))
                .OrderBy(u => Math.Abs(ColumnOf(u.SlotIndex) - actorColumn))
                .ThenBy(u => IsBackSlot(u.SlotIndex) ? 1 : 0)
                .ThenBy(u => u.Hp)
                .FirstOrDefault();

            return nearest != null && nearest.RuntimeId == target.RuntimeId;
        }

        /// <summary>
        /// Lets a healer attack only when no active ally is wounded. Even then it may hit just one
        /// enemy, picked as in the melee fallback: nearest column, front first, then lowest HP.
        /// </summary>
        private bool CanHealerAttack(BattleUnitState actor, BattleUnitState target, BattleRuntimeData battle)
        {
            if (actor == null || target == null || battle == null)
                return false;

            // Пока армия целая, жрица/монашка — поддержка, не обычный стрелок.
            // Они приоритетно лечат союзника. Если раненых нет, ИИ выбирает атаку вместо лечения.
            if (HasWoundedActiveAlly(actor, battle))
                return false;

            var enemyUnits = actor.IsPlayer ? battle.EnemyUnits : battle.PlayerUnits;
            var fallback = enemyUnits
                .Where(u => u.IsAlive && !IsReserveSlot(u.SlotIndex))
                .OrderBy(u => Math.Abs(ColumnOf(u.SlotIndex) - ColumnOf(actor.SlotIndex)))
                .ThenBy(u => IsBackSlot(u.SlotIndex) ? 1 : 0)
                .ThenBy(u => u.Hp)
                .FirstOrDefault();

            return fallback != null && fallback.RuntimeId == target.RuntimeId;
        }

        /// <summary>
        /// Counts the actor itself, so a wounded healer also counts as having a wounded ally.
        /// </summary>
        private bool HasWoundedActiveAlly(BattleUnitState actor, BattleRuntimeData battle)
        {
            if (actor == null || battle == null)
                return false;
            return (actor.IsPlayer ? battle.PlayerUnits : battle.EnemyUnits)
                .Any(u => u.IsAlive && !IsReserveSlot(u.SlotIndex) && u.Hp > 0 && u.Hp < u.MaxHp);
        }

        /// <summary>
        /// Ranged units ignore front-row screening and distance; any living enemy outside the
        /// reserve is a valid target.
        /// </summary>
        private bool CanRangedAttack(BattleUnitState actor, BattleUnitState target, BattleRuntimeData battle)
        {
            return target != null && target.IsAlive && !IsReserveSlot(target.SlotIndex);
        }


        /// <summary>
        /// Uses the same rule as ranged attacks: any living enemy outside the reserve.
        /// </summary>
        private bool CanMagicTarget(BattleUnitState actor, BattleUnitState target, BattleRuntimeData battle)
        {
            if (target == null || !target.IsAlive) return false;
            if (IsReserveSlot(target.SlotIndex)) return false;
            return true;
        }

        /// <summary>
        /// Returns the player or enemy list for the given side, or an empty list if there is no
        /// battle.
        /// </summary>
        private IEnumerable<BattleUnitState> TargetSideUnits(BattleRuntimeData battle, bool targetIsPlayer)
        {
            if (battle == null) return new List<BattleUnitState>();
            return targetIsPlayer ? battle.PlayerUnits : battle.EnemyUnits;
        }

        /// <summary>
        /// True when the given side has a living front-row unit in exactly that column, using
        /// ColumnOf numbering (1–6).
        /// </summary>
        private bool HasAliveFrontInColumn(IEnumerable<BattleUnitState> units, int column)
        {
            return units != null && units.Any(u => u.IsAlive && IsFrontSlot(u.SlotIndex) && ColumnOf(u.SlotIndex) == column);
        }

        /// <summary>
        /// The one place where a turn ends. NextActor skips dead queue entries on the next call.
        /// </summary>
        private void FinishActorTurn(BattleRuntimeData battle)
        {
            battle.ActionIndex++;
            CheckBattleEnd(battle);
        }

        /// <summary>
        /// The round event stores the new round number as its value.
        /// </summary>
        private void StartNextRound(BattleRuntimeData battle)
        {
            battle.Round++;
            battle.ActionIndex = 0;
            RebuildRoundQueue(battle);
            SetLastEvent(battle, "round", null, null, battle.Round, "Раунд " + battle.Round + ".");
            CheckBattleEnd(battle);
        }

        /// <summary>
        /// Moves every living reserve unit into an active slot, highest initiative first, so faster
        /// units get the preferred slots. Archer-like units and medics look for the back row first.
        /// Units stay in reserve if no active slot is free.
        /// </summary>
        private void AutoReserveEnter(List<BattleUnitState> units)
        {
            if (units == null) return;
            foreach (var u in units.Where(x => x.IsAlive && IsReserveSlot(x.SlotIndex)).OrderByDescending(x => x.Initiative).ToList())
            {
                bool back = IsArcherLike(u) || u.Role == UnitRole.Medic;
                int target = FirstFreeActiveSlot(units, back);
                if (target >= 0) u.SlotIndex = target;
            }
        }

        /// <summary>
        /// Example with back = true: the first free of 7–10, then the first free of 0–5. With back
        /// = false the rows are tried in the opposite order. Reserve slots are never returned, and
        /// -1 means every active slot is taken by a living unit.
        /// </summary>
        private int FirstFreeActiveSlot(List<BattleUnitState> units, bool back)
        {
            if (back)
            {
                for (int i = 7; i <= 10; i++)
                    if (!units.Any(u => u.IsAlive && u.SlotIndex == i)) return i;
            }
            for (int i = 0; i <= 5; i++)
                if (!units.Any(u => u.IsAlive && u.SlotIndex == i)) return i;

            if (!back)
            {
                for (int i = 7; i <= 10; i++)
                    if (!units.Any(u => u.IsAlive && u.SlotIndex == i)) return i;
            }
            return -1;
        }

        /// <summary>
        /// Records each player loss only once, through the roster instance id, so a second call for
        /// the same unit does not double-count it. Enemy deaths are only logged.
        /// </summary>
        private void KillUnit(BattleUnitState target, BattleRuntimeData battle)
        {
            battle.Log.Add(target.Title + " выбыл.");
            if (target.IsPlayer && !string.IsNullOrEmpty(target.SourceInstanceId) && !battle.PlayerLostInstanceIds.Contains(target.SourceInstanceId))
                battle.PlayerLostInstanceIds.Add(target.SourceInstanceId);
        }

        /// <summary>
        /// Rebuilds an empty queue first. The while loop moves ActionIndex past units that died
        /// after the queue was built, so the index can end beyond the last action taken.
        /// </summary>
        private BattleUnitState NextActor(BattleRuntimeData battle)
        {
            if (battle.RoundQueueRuntimeIds == null || battle.RoundQueueRuntimeIds.Count == 0)
                RebuildRoundQueue(battle);

            while (battle.ActionIndex < battle.RoundQueueRuntimeIds.Count)
            {
                string runtimeId = battle.RoundQueueRuntimeIds[battle.ActionIndex];
                BattleUnitState unit = FindActorByRuntimeId(battle, runtimeId);
                if (unit != null && unit.IsAlive)
                    return unit;
                battle.ActionIndex++;
            }
            return null;
        }

        /// <summary>
        /// Order: higher initiative first; on a tie, player before enemy; then lower slot index.
        /// Changes to initiative or slot during a round take effect only here, at the next rebuild.
        /// </summary>
        private void RebuildRoundQueue(BattleRuntimeData battle)
        {
            if (battle == null) return;
            if (battle.RoundQueueRuntimeIds == null) battle.RoundQueueRuntimeIds = new List<string>();
            battle.RoundQueueRuntimeIds.Clear();

            var orderedUnits = battle.PlayerUnits.Concat(battle.EnemyUnits)
                .Where(u => u.IsAlive)
                .OrderByDescending(u => u.Initiative)
                .ThenBy(u => u.IsPlayer ? 0 : 1)
                .ThenBy(u => u.SlotIndex)
                .ToList();

            foreach (var unit in orderedUnits)
            {
                // ActionCountFor always returns 1 at present, so each living unit appears once per
                // round.
                int actions = ActionCountFor(unit, battle);
                for (int i = 0; i < actions; i++)
                    battle.RoundQueueRuntimeIds.Add(unit.RuntimeId);
            }
        }

        /// <summary>
        /// Returns the first unit in either list with this id. Uniqueness depends on the "p_" and
        /// "e_" prefixes.
        /// </summary>
        private BattleUnitState FindActorByRuntimeId(BattleRuntimeData battle, string runtimeId)
        {
            if (battle == null || string.IsNullOrEmpty(runtimeId)) return null;
            return battle.PlayerUnits.Concat(battle.EnemyUnits).FirstOrDefault(u => u.RuntimeId == runtimeId);
        }

        /// <summary>
        /// Order of choice: the Act 2 capital uses the saved army of the previous king. Any other
        /// point uses its own formation, unless in Act 2 its state is fulfilled or raided; then the
        /// whole list is replaced by a fixed line-up. A point missing from that fixed table ends up
        /// with an empty list.
        /// </summary>
        private List<EnemySlotData> BuildEnemyFormationForState(GameState state, MapPointDefinition point)
        {
            var result = new List<EnemySlotData>();

            // Настоящий прошлый герой из 2-го акта: state хранит его старый живой состав.
            // Источник правды только один — PreviousKingArmyUnitIds + PreviousKingArmySlots.
            if (state != null && point.PointId == "point_capital" && state.Phase == RunPhase.Act2)
            {
                FillSecondActKingFormation(result, state);
                return result;
            }

            foreach (var slot in point.EnemyFormation)
                result.Add(new EnemySlotData { SlotIndex = NormalizeEnemySlot(slot.SlotIndex), UnitId = slot.UnitId });

            if (state == null || state.Phase != RunPhase.Act2 || point.PointId == "point_capital")
                return result;

            var runtime = state.GetPointRuntimeState(point.PointId);
            if (runtime == PointRuntimeState.PromiseFulfilledState)
            {
                result.Clear();
                FillFulfilledPromiseFormation(result, point);
            }
            else if (runtime == PointRuntimeState.RaidedState)
            {
                result.Clear();
                FillRaidedFormation(result, point);
            }
            return result;
        }

        /// <summary>
        /// Adds one enemy entry and runs the slot through NormalizeEnemySlot, so a slot of 7 passed
        /// here actually lands in 8 and 10 lands in reserve 6. Entries with an empty unit id are
        /// skipped.
        /// </summary>
        private void E(List<EnemySlotData> result, int slotIndex, string unitId)
        {
            if (result == null || string.IsNullOrEmpty(unitId)) return;
            result.Add(new EnemySlotData { SlotIndex = NormalizeEnemySlot(slotIndex), UnitId = unitId });
        }

        /// <summary>
        /// Fixed line-ups for points whose promise was kept, keyed on the point id. Slot numbers
        /// pass through E's normalisation.
        /// </summary>
        private void FillFulfilledPromiseFormation(List<EnemySlotData> result, MapPointDefinition point)
        {
            if (point.PointId == "point_village")
            {
                E(result, 0, "unit_infantry"); E(result, 1, "unit_infantry"); E(result, 2, "unit_soldier"); E(result, 3, "unit_soldier"); E(result, 7, "unit_archer");
            }
            else if (point.PointId == "point_mine")
            {
                E(result, 0, "unit_clubman"); E(result, 1, "unit_clubman"); E(result, 2, "unit_mace"); E(result, 3, "unit_soldier"); E(result, 7, "unit_archer");
            }
            else if (point.PointId == "point_monastery")
            {
                E(result, 0, "unit_pilgrim"); E(result, 1, "unit_pilgrim"); E(result, 7, "unit_medic"); E(result, 8, "unit_nun"); E(result, 2, "unit_infantry");
            }
            else if (point.PointId == "point_forest")
            {
                E(result, 7, "unit_archer"); E(result, 8, "unit_archer"); E(result, 9, "unit_marksman"); E(result, 10, "unit_marksman"); E(result, 0, "unit_clubman");
            }
            else if (point.PointId == "point_fortress")
            {
                E(result, 0, "unit_soldier"); E(result, 1, "unit_soldier"); E(result, 2, "unit_guard"); E(result, 3, "unit_elite_guard"); E(result, 7, "unit_marksman"); E(result, 4, "unit_squire");
            }
        }

        /// <summary>
        /// Fixed line-ups for raided points, keyed on the point id. Slots are normalised by E in
        /// the same way.
        /// </summary>
        private void FillRaidedFormation(List<EnemySlotData> result, MapPointDefinition point)
        {
            if (point.PointId == "point_village")
            {
                E(result, 0, "unit_infantry"); E(result, 1, "unit_infantry"); E(result, 2, "unit_clubman"); E(result, 3, "unit_clubman"); E(result, 7, "unit_archer");
            }
            else if (point.PointId == "point_mine")
            {
                E(result, 0, "unit_clubman"); E(result, 1, "unit_clubman"); E(result, 2, "unit_mace"); E(result, 3, "unit_mace"); E(result, 4, "unit_infantry");
            }
            else if (point.PointId == "point_monastery")
            {
                E(result, 0, "unit_pilgrim"); E(result, 1, "unit_pilgrim"); E(result, 7, "unit_medic"); E(result, 2, "unit_clubman"); E(result, 8, "unit_wizard");
            }
            else if (point.PointId == "point_forest")
            {
                E(result, 7, "unit_archer"); E(result, 8, "unit_archer"); E(result, 9, "unit_marksman"); E(result, 10, "unit_marksman"); E(result, 0, "unit_clubman"); E(result, 1, "unit_mace");
            }
            else if (point.PointId == "point_fortress")
            {
                E(result, 0, "unit_soldier"); E(result, 1, "unit_soldier"); E(result, 2, "unit_guard"); E(result, 3, "unit_squire"); E(result, 4, "unit_swordsman"); E(result, 7, "unit_marksman");
            }
        }

        /// <summary>
        /// Slots are copied as saved and do not go through NormalizeEnemySlot. ResolveSpawnSlot can
        /// still move a unit if its slot is taken or out of range.
        /// </summary>
        private void FillSecondActKingFormation(List<EnemySlotData> result, GameState state)
        {
            if (result == null) return;
            result.Clear();

            List<string> savedIds = state != null && state.PreviousKingArmyUnitIds != null ? state.PreviousKingArmyUnitIds : new List<string>();
            List<int> savedSlots = state != null && state.PreviousKingArmySlots != null ? state.PreviousKingArmySlots : new List<int>();

            for (int i = 0; i < savedIds.Count; i++)
            {
                string unitId = savedIds[i];
                if (string.IsNullOrEmpty(unitId) || content.GetUnit(unitId) == null) continue;

                // Unit ids and slots are parallel lists. When the slot list is shorter, the slot
                // is derived from the index. An entry whose unit is unknown is skipped, but its
                // index still counts. These are the prince's formation slots, not legacy values,
                // so they stand as they were.
                int slot = i < savedSlots.Count ? savedSlots[i] : SuggestedEnemySlot(i, content.GetUnit(unitId));
                result.Add(new EnemySlotData { SlotIndex = slot, UnitId = unitId });
            }
        }

        /// <summary>
        /// Ranged, mage and healer units at index 0–3 go to the back row. Otherwise index 0–5 goes
        /// to the front row, index 6–9 to back slots 7–10, and index 10 and above alternates
        /// between reserves 6 and 11. Example: an archer at index 1 goes to 8, and infantry at
        /// index 7 also goes to 8.
        /// </summary>
        private int SuggestedEnemySlot(int index, UnitDefinition def)
        {
            int[] frontSlots = { 0, 1, 2, 3, 4, 5 };
            int[] backSlots = { 7, 8, 9, 10 };
            int[] reserveSlots = { 6, 11 };

            if (def != null && (IsRangedOrMageRole(def) || IsHealerRole(def)))
            {
                if (index < backSlots.Length) return backSlots[index];
            }

            if (index < frontSlots.Length) return frontSlots[index];
            if (index < frontSlots.Length + backSlots.Length)
                return index >= frontSlots.Length ? backSlots[index - frontSlots.Length] : frontSlots[index];
            return reserveSlots[index % reserveSlots.Length];
        }

        /// <summary>
        /// Returns null for an unknown unit id, and CreateBattle then skips the guard rename. In
        /// Act 2, law buffs read from the game state apply to every enemy.
        /// </summary>
        private BattleUnitState AddEnemyUnit(BattleRuntimeData battle, string unitId, int slotIndex, GameState state)
        {
            UnitDefinition def = content.GetUnit(unitId);
            if (def == null) return null;

            int maxHp = def.MaxHp;
            int dmg = def.Damage;
            int rDmg = def.RangedDamage;
            int armor = def.Armor;
            int rArmor = def.RangedArmor;

            if (state.Phase == RunPhase.Act2)
            {
                if (state.IsLawBuffActive("law_manure_weapon_anointing")) { dmg += 1; rDmg += 1; }
                if (state.IsLawBuffActive("law_boots_for_armor")) { armor += 1; rArmor += 1; }
                if (state.IsLawBuffActive("law_army_supply_theft") && def.Role == UnitRole.Archer) rDmg += 2;
                // The front check uses the requested slot, already normalised by the formation
                // builder, before any fallback placement.
                if (state.IsLawBuffActive("law_stand_pretty") && IsFrontSlot(slotIndex)) armor += 1;
            }

            // The enemy runtime id uses the number of enemies already added, for example
            // "e_0_unit_archer" and then "e_1_unit_archer", so repeated unit ids stay distinct.
            int spawnSlot = ResolveSpawnSlot(battle.EnemyUnits, slotIndex, def.Role);
            var enemy = new BattleUnitState
            {
                RuntimeId = "e_" + battle.EnemyUnits.Count + "_" + unitId,
                SourceInstanceId = "",
                UnitId = unitId,
                Title = def.Title,
                IsPlayer = false,
                SlotIndex = spawnSlot,
                Level = state.Phase == RunPhase.Act2 ? Math.Max(2, def.Tier) : def.Tier,
                Hp = maxHp,
                MaxHp = maxHp,
                Damage = dmg,
                RangedDamage = rDmg,
                Armor = armor,
                RangedArmor = rArmor,
                Initiative = def.Initiative,
                Actions = 1,
                AbilityKind = def.AbilityKind,
                AbilityPower = def.AbilityPower,
                StatusIcon = "",
                StatusText = "",
                Role = def.Role
            };
            battle.EnemyUnits.Add(enemy);
            return enemy;
        }

        /// <summary>
        /// Adds a unit built straight from its definition with no slot request, so ResolveSpawnSlot
        /// places it by role. The caller must give a runtime id that is unique for its side.
        /// </summary>
        private void AddTemporaryUnit(List<BattleUnitState> list, string runtimeId, bool isPlayer, string unitId)
        {
            UnitDefinition def = content.GetUnit(unitId);
            if (def == null) return;

            int spawnSlot = ResolveSpawnSlot(list, -1, def.Role);
            list.Add(new BattleUnitState
            {
                RuntimeId = (isPlayer ? "p_" : "e_") + runtimeId,
                SourceInstanceId = "",
                UnitId = unitId,
                Title = isPlayer ? "Временный ополченец" : "Ополченец повинности",
                IsPlayer = isPlayer,
                SlotIndex = spawnSlot,
                Level = def.Tier,
                Hp = def.MaxHp,
                MaxHp = def.MaxHp,
                Damage = def.Damage,
                RangedDamage = def.RangedDamage,
                Armor = def.Armor,
                RangedArmor = def.RangedArmor,
                Initiative = def.Initiative,
                Actions = 1,
                AbilityKind = def.AbilityKind,
                AbilityPower = def.AbilityPower,
                StatusIcon = "",
                StatusText = "",
                Role = def.Role
            });
        }

        /// <summary>
        /// Tries the normalised requested slot first, if it lies in 0–11 and no living unit holds
        /// it. Otherwise it takes the first free active slot, favouring the back row for archer,
        /// medic, support and debuffer roles, then reserve 6, then 11. If every one of those is
        /// taken, it returns 11.
        /// </summary>
        private int ResolveSpawnSlot(List<BattleUnitState> list, int requestedSlot, UnitRole role)
        {
            int slot = NormalizeRequestedSlot(requestedSlot, role);
            if (slot >= 0 && slot < 12 && !list.Any(u => u.IsAlive && u.SlotIndex == slot)) return slot;

            // Если запрошенная зона занята, ставим в первую свободную клетку этой роли
            // или в ближайшую свободную клетку.
            bool back = role == UnitRole.Archer || role == UnitRole.Medic || role == UnitRole.Support || role == UnitRole.Debuffer;
            int free = FirstFreeActiveSlot(list, back);
            if (free >= 0) return free;
            if (!list.Any(u => u.IsAlive && u.SlotIndex == 6)) return 6;
            if (!list.Any(u => u.IsAlive && u.SlotIndex == 11)) return 11;
            return 11;
        }

        /// <summary>
        /// Slot 6 becomes back slot 7 for back-row roles. For all other roles, 6 and any
        /// out-of-range value return -1, which sends the unit to fallback placement.
        /// </summary>
        private int NormalizeRequestedSlot(int slot, UnitRole role)
        {
            if (slot < 0) return -1;
            if (slot == 6 && (role == UnitRole.Archer || role == UnitRole.Medic || role == UnitRole.Support || role == UnitRole.Debuffer)) return 7;
            if (slot >= 7 && slot <= 10) return slot;
            if (slot == 11) return slot;
            if (slot >= 0 && slot <= 5) return slot;
            return -1;
        }

        /// <summary>
        /// The mapping shifts the old back row along by one: 6→7, 7→8, 8→9, 9→10, and 10 goes to
        /// reserve 6. Slots 0–5 and 11 are unchanged, and any other value passes through as is.
        /// </summary>
        private int NormalizeEnemySlot(int slot)
        {
            // Защита старых JSON: 6 был резервом. Тыл врага теперь начинается с 7.
            if (slot >= 0 && slot <= 5) return slot;
            if (slot == 6) return 7;
            if (slot == 7) return 8;
            if (slot == 8) return 9;
            if (slot == 9) return 10;
            if (slot == 10) return 6;
            if (slot == 11) return 11;
            return slot;
        }

        /// <summary>
        /// Dead units are ignored, so a living unit can take a slot where a fallen one still lies.
        /// </summary>
        private BattleUnitState FindUnitAt(BattleRuntimeData battle, bool isPlayer, int slot)
        {
            return (isPlayer ? battle.PlayerUnits : battle.EnemyUnits)
                .FirstOrDefault(u => u.SlotIndex == slot && u.IsAlive);
        }

        private bool IsSlotFree(BattleRuntimeData battle, bool isPlayer, int slot)
        {
            var own = isPlayer ? battle.PlayerUnits : battle.EnemyUnits;
            return slot >= 0 && slot <= 11 && !own.Any(u => u.IsAlive && u.SlotIndex == slot);
        }

        /// <summary>
        /// A unit in reserve may move to any active slot. Any unit may go straight into a reserve
        /// slot. Other moves allow one step in column and row, diagonals included. Example: slot 2
        /// (column 3, row 0) to slot 8 (column 3, row 1) is allowed; slot 0 to slot 9 (column 4) is
        /// not.
        /// </summary>
        public bool CanMoveTo(BattleUnitState actor, int targetSlot)
        {
            if (actor == null || !actor.IsAlive || targetSlot < 0 || targetSlot > 11) return false;
            if (IsReserveSlot(actor.SlotIndex))
                return !IsReserveSlot(targetSlot);
            if (targetSlot == 6 || targetSlot == 11) return true;

            int fromColumn = ColumnOf(actor.SlotIndex);
            int toColumn = ColumnOf(targetSlot);
            int fromRow = RowOf(actor.SlotIndex);
            int toRow = RowOf(targetSlot);
            int dx = Math.Abs(fromColumn - toColumn);
            int dy = Math.Abs(fromRow - toRow);
            return dx <= 1 && dy <= 1 && (dx + dy) > 0;
        }

        private IEnumerable<BattleUnitState> AlliesOf(BattleRuntimeData battle, BattleUnitState actor)
        {
            return actor.IsPlayer ? battle.PlayerUnits : battle.EnemyUnits;
        }

        /// <summary>
        /// Victory needs a living player unit and no living enemy. If both sides are wiped out
        /// together, the result is a defeat.
        /// </summary>
        private void CheckBattleEnd(BattleRuntimeData battle)
        {
            bool p = battle.PlayerUnits.Any(u => u.IsAlive);
            bool e = battle.EnemyUnits.Any(u => u.IsAlive);
            if (p && e) return;

            battle.IsFinished = true;
            battle.Victory = p && !e;
            SetLastEvent(battle, battle.Victory ? "victory" : "defeat", null, null, 0, battle.Victory ? "Враг разбит." : "Армия отступает.");
        }

        private bool IsArcherLike(BattleUnitState unit)
        {
            return unit != null && (unit.Role == UnitRole.Archer || unit.AbilityKind == "ranged");
        }

        private bool IsHealer(BattleUnitState unit)
        {
            return unit != null && (unit.Role == UnitRole.Medic || unit.AbilityKind == "heal" || unit.AbilityKind == "heal_bless");
        }

        /// <summary>
        /// Player healers check the order used for this battle. Enemy healers check the flag cached
        /// in CreateBattle.
        /// </summary>
        private bool IsPrayerKickActiveFor(BattleUnitState actor, BattleRuntimeData battle)
        {
            if (actor == null || battle == null || !IsHealer(actor))
                return false;
            if (actor.IsPlayer)
                return battle.UsedOrderId == "law_prayer_kick";
            return stateLawPrayerActiveCache;
        }

        private bool IsDebuffer(BattleUnitState unit)
        {
            return unit != null && (unit.Role == UnitRole.Debuffer || unit.AbilityKind == "witch" || unit.AbilityKind == "debuff" || unit.AbilityKind == "slow_debuff");
        }

        private bool IsActionBuffer(BattleUnitState unit)
        {
            return unit != null && unit.AbilityKind == "wizard";
        }

        private bool IsFrontRole(UnitDefinition def)
        {
            return def != null && (def.Role == UnitRole.Infantry || def.Role == UnitRole.Spearman || def.Role == UnitRole.Knight || def.Role == UnitRole.Cavalry || def.Role == UnitRole.Leader);
        }

        private int ActionCountFor(BattleUnitState unit, BattleRuntimeData battle)
        {
            // Никаких автоматических 2-х действий ни у игрока, ни у врага.
            return 1;
        }

        private void ApplyLeaderBuffs(List<BattleUnitState> units)
        {
            // Пассивная аура лидера не применяется.
        }

        /// <summary>
        /// Fixed heal amounts for the three named healer ids. Any other unit heals by its
        /// AbilityPower, at least 1.
        /// </summary>
        private int HealValue(BattleUnitState actor)
        {
            if (actor == null) return 0;
            if (actor.UnitId == "unit_medic") return 20;
            if (actor.UnitId == "unit_nun") return 30;
            if (actor.UnitId == "unit_saint") return 45;
            return Math.Max(1, actor.AbilityPower);
        }

        /// <summary>
        /// Fixed attack and defence bonuses per unit id. Example: unit_nun gives +2 and +5. Any
        /// other unit gives AbilityPower to both, at least 1 each.
        /// </summary>
        private void BlessValues(BattleUnitState actor, out int attackBonus, out int defenseBonus)
        {
            attackBonus = 0;
            defenseBonus = 0;
            if (actor == null) return;
            if (actor.UnitId == "unit_medic")
            {
                attackBonus = 1;
                defenseBonus = 3;
            }
            else if (actor.UnitId == "unit_nun")
            {
                attackBonus = 2;
                defenseBonus = 5;
            }
            else if (actor.UnitId == "unit_saint")
            {
                attackBonus = 2;
                defenseBonus = 6;
            }
            else if (actor.UnitId == "unit_witch")
            {
                attackBonus = 7;
                defenseBonus = 3;
            }
            else if (actor.UnitId == "unit_hag")
            {
                attackBonus = 11;
                defenseBonus = 5;
            }
            else
            {
                attackBonus = Math.Max(1, actor.AbilityPower);
                defenseBonus = Math.Max(1, actor.AbilityPower);
            }
        }

        /// <summary>
        /// Witch and hag have fixed values. Any other unit uses AbilityPower / 2 and / 4 (at least
        /// 1) as penalties and the larger of RangedDamage and AbilityPower as magic power. Example:
        /// AbilityPower 10 gives penalties of 5 and 2.
        /// </summary>
        private void CurseValues(BattleUnitState actor, out int attackPenalty, out int defensePenalty, out int magicPower)
        {
            attackPenalty = 0;
            defensePenalty = 0;
            magicPower = 0;
            if (actor == null) return;
            if (actor.UnitId == "unit_witch")
            {
                attackPenalty = 9;
                defensePenalty = 4;
                magicPower = 40;
            }
            else if (actor.UnitId == "unit_hag")
            {
                attackPenalty = 13;
                defensePenalty = 6;
                magicPower = 60;
            }
            else
            {
                attackPenalty = Math.Max(1, actor.AbilityPower / 2);
                defensePenalty = Math.Max(1, actor.AbilityPower / 4);
                magicPower = Math.Max(actor.RangedDamage, actor.AbilityPower);
            }
        }

        /// <summary>
        /// Example: unit_nun heals 30, halved to 15 in the front row and doubled back to 30 under
        /// the prayer law. A target at 50/60 is capped at 60, so 10 is healed, and the 2-point
        /// recoil leaves it at 58.
        /// </summary>
        private bool ApplyHeal(BattleUnitState actor, BattleUnitState target, BattleRuntimeData battle)
        {
            int heal = HealValue(actor);
            if (IsFrontSlot(actor.SlotIndex)) heal = Math.Max(1, heal / 2);

            bool punishingLawActive = IsPrayerKickActiveFor(actor, battle);
            if (punishingLawActive) heal *= 2;

            int old = target.Hp;
            target.Hp = Math.Min(target.MaxHp, target.Hp + heal);
            // The actual heal is measured before the recoil, so the logged amount does not include
            // the 2 HP taken back.
            int actualHeal = target.Hp - old;

            int lawRecoil = 0;
            // The recoil can bring HP to 0, and then KillUnit runs below: a heal under the prayer
            // law can kill a unit at 1 or 2 HP.
            if (punishingLawActive)
            {
                lawRecoil = 2;
                target.Hp = Math.Max(0, target.Hp - lawRecoil);
            }

            string hpText = lawRecoil > 0
                ? "Лечение +" + actualHeal + " HP, откат закона -" + lawRecoil + " HP."
                : "Лечение +" + actualHeal + " HP.";
            SetStatus(target, "+", hpText);
            string text = actor.Title + " лечит " + target.Title + " на " + actualHeal + " HP" + (lawRecoil > 0 ? ", но закон ранит цель на " + lawRecoil + " HP." : ".");
            battle.Log.Add(text);
            SetLastEvent(battle, "heal", actor, target, actualHeal, text);
            if (target.Hp <= 0) KillUnit(target, battle);
            return true;
        }

        /// <summary>
        /// A target can be blessed only once, checked through the BlessApplied flag or the "↑"
        /// icon. The same bonus is added to both melee and ranged values and is never removed
        /// during the battle.
        /// </summary>
        private bool ApplyHealerBless(BattleUnitState actor, BattleUnitState target, BattleRuntimeData battle)
        {
            if (target == null) return false;
            if (target.BlessApplied || target.StatusIcon == "↑")
            {
                SetLastEvent(battle, "deny", actor, target, 0, target.Title + " уже получил эффект.");
                return false;
            }

            BlessValues(actor, out int attackBonus, out int defenseBonus);
            target.Damage += attackBonus;
            target.RangedDamage += attackBonus;
            target.Armor += defenseBonus;
            target.RangedArmor += defenseBonus;
            target.BlessApplied = true;
            SetStatus(target, "↑", "Эффект: +" + attackBonus + " атака, +" + defenseBonus + " защита.");
            string text = actor.Title + " усиливает " + target.Title + ": +" + attackBonus + " атака, +" + defenseBonus + " защита.";
            battle.Log.Add(text);
            SetLastEvent(battle, "buff", actor, target, attackBonus + defenseBonus, text);
            return true;
        }

        /// <summary>
        /// Heals the target if it is wounded. Otherwise it refuses the caster itself and gives a
        /// one-time +6 initiative, tracked by the ExtraActionApplied flag.
        /// </summary>
        private bool ApplyWizardSupport(BattleUnitState actor, BattleUnitState target, BattleRuntimeData battle)
        {
            if (target.Hp < target.MaxHp)
                return ApplyHeal(actor, target, battle);

            if (target.RuntimeId == actor.RuntimeId)
            {
                SetLastEvent(battle, "deny", actor, target, 0, "Волшебница не может применить поддержку к самой себе.");
                return false;
            }

            // «Ускорение»: добавляет +6 к инициативе. Новый порядок очереди применится со следующего раунда.
            if (target.ExtraActionApplied || target.StatusIcon == "+Д")
            {
                SetLastEvent(battle, "deny", actor, target, 0, target.Title + " уже получил ускорение.");
                return false;
            }

            target.ExtraActionApplied = true;
            target.Initiative += 6;
            SetStatus(target, "+И", "+6 инициативы.");
            string text = actor.Title + " вдохновляет " + target.Title + ": +6 инициативы.";
            battle.Log.Add(text);
            SetLastEvent(battle, "buff", actor, target, 6, text);
            return true;
        }

        /// <summary>
        /// Refuses the caster itself and any target already blessed, then adds the BlessValues
        /// bonuses. For unit_witch that is +7 attack and +3 defence.
        /// </summary>
        private bool ApplyWitchAllyBless(BattleUnitState actor, BattleUnitState target, BattleRuntimeData battle)
        {
            if (target.RuntimeId == actor.RuntimeId)
            {
                SetLastEvent(battle, "deny", actor, target, 0, "Колдунья/Ведьма не усиливает саму себя.");
                return false;
            }

            if (target.BlessApplied || target.StatusIcon == "↑")
            {
                SetLastEvent(battle, "deny", actor, target, 0, target.Title + " уже получил эффект.");
                return false;
            }

            BlessValues(actor, out int attackBonus, out int defenseBonus);
            target.Damage += attackBonus;
            target.RangedDamage += attackBonus;
            target.Armor += defenseBonus;
            target.RangedArmor += defenseBonus;
            target.BlessApplied = true;
            SetStatus(target, "↑", "Тёмное благословение: +" + attackBonus + " атака, +" + defenseBonus + " защита.");
            string text = actor.Title + " усиливает " + target.Title + ": +" + attackBonus + " атака, +" + defenseBonus + " защита.";
            battle.Log.Add(text);
            SetLastEvent(battle, "buff", actor, target, attackBonus + defenseBonus, text);
            return true;
        }

        /// <summary>
        /// The first action against a target is a curse. Once the target is cursed or shows "↓", or
        /// when the magic damage alone would kill it, the witch deals direct damage instead.
        /// Example: magic power 40 against RangedArmor 5 deals 35, so a target at 30 HP is killed
        /// outright.
        /// </summary>
        private void ApplyWitchEnemyAction(BattleUnitState actor, BattleUnitState target, BattleRuntimeData battle)
        {
            CurseValues(actor, out int attackPenalty, out int defensePenalty, out int magicPower);
            int magicDamage = Math.Max(1, magicPower - target.RangedArmor);

            bool magic = target.CurseApplied || target.StatusIcon == "↓" || target.Hp <= magicDamage;
            if (magic)
            {
                target.Hp = Math.Max(0, target.Hp - magicDamage);
                SetStatus(target, "↓", "Магический удар: " + magicDamage + " урона.");
                string hurtText = actor.Title + " бьёт магией " + target.Title + " на " + magicDamage + " урона.";
                battle.Log.Add(hurtText);
                SetLastEvent(battle, "debuff", actor, target, magicDamage, hurtText);
                if (target.Hp <= 0) KillUnit(target, battle);
                return;
            }

            target.CurseApplied = true;
            // Melee damage never falls below 1, while ranged damage and both armors can drop to 0.
            target.Damage = Math.Max(1, target.Damage - attackPenalty);
            target.RangedDamage = Math.Max(0, target.RangedDamage - attackPenalty);
            target.Armor = Math.Max(0, target.Armor - defensePenalty);
            target.RangedArmor = Math.Max(0, target.RangedArmor - defensePenalty);
            SetStatus(target, "↓", "Проклятие: -" + attackPenalty + " атака, -" + defensePenalty + " защита.");
            string text = actor.Title + " проклинает " + target.Title + ": -" + attackPenalty + " атака, -" + defensePenalty + " защита.";
            battle.Log.Add(text);
            SetLastEvent(battle, "debuff", actor, target, attackPenalty + defensePenalty, text);
        }

        /// <summary>
        /// A flat 250 XP for any victory except at the capital, which gives none. BuildResult calls
        /// this only on victory.
        /// </summary>
        private int CalculateArmyXpReward(GameState state, MapPointDefinition point, BattleRuntimeData battle)
        {
            if (point == null || point.PointId == "point_capital")
                return 0;
            return 250;
        }

        private int ColumnOf(int slot)
        {
            // 0..5 — слоты 1-я сетка, 6 — скрытый запас ближний, 7..10 — слоты 2-й сетки, 11 — скрытый запас дальний.
            if (slot >= 0 && slot <= 5) return slot + 1;       // ближняя сетка: 1..6
            if (slot == 6) return 1;                            // ближний запас примыкает к первому столбику
            if (slot >= 7 && slot <= 10) return slot - 5;      // дальняя сетка: 2..5
            if (slot == 11) return 6;                           // дальний запас примыкает к последнему столбику
            return 0;
        }

        /// <summary>
        /// Every slot outside 0–5 counts as row 1, reserves and invalid values included.
        /// </summary>
        private int RowOf(int slot)
        {
            if (slot >= 0 && slot <= 5) return 0; // 1-я сетка: верхний ряд
            return 1;                             // 2-я сетка: нижний ряд
        }

        private bool IsFrontSlot(int slot) { return slot >= 0 && slot <= 5; }
        private bool IsBackSlot(int slot) { return slot >= 7 && slot <= 10; }
        private bool IsReserveSlot(int slot) { return slot == 6 || slot == 11; }

        /// <summary>
        /// Back slots 7–10 are shown as 1–4, and the two reserves are labelled L and R.
        /// </summary>
        private string SlotName(int slot)
        {
            if (slot >= 0 && slot <= 5) return "Фронт " + (slot + 1);
            if (slot == 6) return "Запас L";
            if (slot >= 7 && slot <= 10) return "Тыл " + (slot - 6);
            if (slot == 11) return "Запас R";
            return "слот";
        }

        private void SetStatus(BattleUnitState target, string icon, string text)
        {
            if (target == null) return;
            target.StatusIcon = icon;
            target.StatusText = text;
        }

        /// <summary>
        /// A move has no separate target, so both the actor and target fields point to the moving
        /// unit. The slot fields store the old and new position instead.
        /// </summary>
        private void SetMoveEvent(BattleRuntimeData battle, BattleUnitState actor, int fromSlot, int toSlot, string text)
        {
            if (battle == null) return;
            battle.LastEventId++;
            battle.LastEventType = "move";
            battle.LastActorRuntimeId = actor != null ? actor.RuntimeId : "";
            battle.LastTargetRuntimeId = actor != null ? actor.RuntimeId : "";
            battle.LastActorIsPlayer = actor != null && actor.IsPlayer;
            battle.LastTargetIsPlayer = actor != null && actor.IsPlayer;
            battle.LastActorSlotIndex = fromSlot;
            battle.LastTargetSlotIndex = toSlot;
            battle.LastEventValue = 0;
            battle.LastEventText = text;
        }

        /// <summary>
        /// Each call raises LastEventId by one. ExecuteAutoTurn compares this id to detect
        /// progress, and the UI can use it to notice a new event even when the type repeats. A
        /// missing actor or target is written as an empty id with slot -1.
        /// </summary>
        private void SetLastEvent(BattleRuntimeData battle, string eventType, BattleUnitState actor, BattleUnitState target, int value, string text)
        {
            if (battle == null) return;
            battle.LastEventId++;
            battle.LastEventType = eventType;
            battle.LastActorRuntimeId = actor != null ? actor.RuntimeId : "";
            battle.LastTargetRuntimeId = target != null ? target.RuntimeId : "";
            battle.LastActorIsPlayer = actor != null && actor.IsPlayer;
            battle.LastTargetIsPlayer = target != null && target.IsPlayer;
            battle.LastActorSlotIndex = actor != null ? actor.SlotIndex : -1;
            battle.LastTargetSlotIndex = target != null ? target.SlotIndex : -1;
            battle.LastEventValue = value;
            battle.LastEventText = text;
        }
    }
}
