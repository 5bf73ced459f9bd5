/*
 * Serializable battle types. BattleUnitState holds one combatant's stats, level, HP and status
 * flags. BattleRuntimeData holds both sides, round and action counters, a finished and victory
 * pair, a record of the latest event and a text log. BattleResultData summarizes a finished battle
 * with counts, an XP reward and the same log and lost-id lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace KingdomOfPromisesV2.Data
{
    [System.Serializable]
    public class BattleUnitState
    {
        public string RuntimeId;
        public string SourceInstanceId;
        public string UnitId;
        public string Title;
        public bool IsPlayer;
        public int SlotIndex;
        public int Level = 1;
        public int Hp;
        public int MaxHp;

        public int Damage;
        public int RangedDamage;
        public int Armor;
        public int RangedArmor;
        public int Initiative;
        public int Actions = 1;
        public string AbilityKind;
        public int AbilityPower;
        public string StatusIcon;
        public string StatusText;
        public UnitRole Role;
        public bool BlessApplied;
        public bool ExtraActionApplied;
        public bool CurseApplied;

        /// <summary>
        /// Derived from Hp, so zero or negative Hp counts as dead without a separate flag.
        /// </summary>
        public bool IsAlive => Hp > 0;
    }

    [System.Serializable]
    public class BattleRuntimeData
    {
        public string PointId;
        public string UsedOrderId;

        public int Round;
        public int ActionIndex;
        public bool IsFinished;
        public bool Victory;

        public List<BattleUnitState> PlayerUnits = new List<BattleUnitState>();
        public List<BattleUnitState> EnemyUnits = new List<BattleUnitState>();
        /// <summary>
        /// The turn queue stores RuntimeId strings rather than unit references, so entries are
        /// matched back to units by id.
        /// </summary>
        public List<string> RoundQueueRuntimeIds = new List<string>();

        public int EnemyInitialCount;
        public int PlayerInitialCount;

        public int LastEventId;
        public string LastEventType;
        public string LastActorRuntimeId;
        /// <summary>
        /// Slot indexes default to -1 rather than 0, so an unset index can't be mistaken for slot
        /// 0.
        /// </summary>
        public int LastActorSlotIndex = -1;
        public string LastTargetRuntimeId;
        public int LastTargetSlotIndex = -1;
        public bool LastActorIsPlayer;
        public bool LastTargetIsPlayer;
        public int LastEventValue;
        public string LastEventText;

        /// <summary>
        /// Lists start empty rather than null, so callers can add to them without checking.
        /// </summary>
        public List<string> Log = new List<string>();
        public List<string> PlayerLostInstanceIds = new List<string>();
    }

    [System.Serializable]
    public class BattleResultData
    {
        public bool Victory;
        public string PointId;
        public string Title;
        public string ShortSummary;
        public int Rounds;
        public int PlayerLosses;
        public int EnemyLosses;
        public int ArmyXpReward;
        public string UsedOrderId;
        public List<string> Log = new List<string>();
        public List<string> PlayerLostInstanceIds = new List<string>();
    }
}
