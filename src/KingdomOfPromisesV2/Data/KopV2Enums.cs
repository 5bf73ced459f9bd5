/*
 * Declares the enums for run phases, formation lines, unit roles, point states, danger, region
 * actions, Zeust's emotions, triggers and reports, seals and battle commands. No member has an
 * explicit value, so each member's number is its position counting from zero. Reordering or
 * inserting members changes the numbers that any serialized data holds, and Unity stores enum
 * fields as integers.
 */
namespace KingdomOfPromisesV2.Data
{
    public enum RunPhase
    {
        Act1,
        Coronation,
        Act2,
        Chronicle
    }

    public enum SlotLine
    {
        Front,
        Back,
        Reserve
    }

    public enum UnitRole
    {
        Infantry,
        Spearman,
        Archer,
        Medic,
        Knight,
        Cavalry,
        Support,
        Debuffer,
        Leader
    }

    /// <summary>
    /// BaseState through PromiseBrokenState take the values 0–3, and the three Capital members take
    /// 4–6.
    /// </summary>
    public enum PointRuntimeState
    {
        BaseState,
        PromiseFulfilledState,
        RaidedState,
        PromiseBrokenState,

        CapitalDefault,
        CapitalRegime,
        CapitalCollapse
    }

    public enum DangerLevel
    {
        Low,
        Medium,
        High,
        Extreme
    }

    public enum RegionActionType
    {
        None,
        Promise,
        Raid
    }

    public enum ZeustEmotion
    {
        Normal,
        Sly,
        Mocking,
        Warning
    }

    /// <summary>
    /// GameStart through LawCanceled are 0–10, and BattleVictory through ArmyUpgraded are 11–18.
    /// Several names also appear in ZeustReportType with different numbers, so a numeric cast
    /// between the two enums does not map a name to the same name.
    /// </summary>
    public enum ZeustTrigger
    {
        GameStart,
        FirstPromiseTaken,
        FirstRaidCompleted,
        ArmyCanUpgrade,
        FirstLawChoiceAvailable,
        LawAccepted,
        BeforeOldKingBattle,
        SecondRunStart,
        SecondRunLawsActive,
        FirstLawCancelAvailable,
        LawCanceled,

        BattleVictory,
        BattleDefeat,
        UprisingStarted,
        PromiseTaken,
        PromiseFulfilled,
        PromiseBroken,
        RegionRaided,
        ArmyUpgraded
    }

    public enum ZeustReportType
    {
        BattleVictory,
        BattleDefeat,
        UprisingStarted,
        PromiseTaken,
        PromiseFulfilled,
        PromiseBroken,
        RegionRaided,
        ArmyUpgraded,
        LawAccepted,
        LawCanceled
    }

    public enum SealId
    {
        Pitchfork,
        Manure,
        Fly,
        Boot,
        Shield,
        BareFoot,
        Butt,
        Cross,
        Hand,
        Bag,
        Arrow,
        SoldierAttention
    }

    public enum BattleCommandType
    {
        None,
        Attack,
        Heal,
        Move,
        Defend,
        Skip
    }
}
