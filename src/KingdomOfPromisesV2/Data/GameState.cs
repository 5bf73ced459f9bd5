/*
 * Holds the whole serializable run state: phase, map selection and pending choices, army XP and
 * influence, per-point progress, the roster, and id lists for promises, laws and shown messages.
 * Its methods are small queries and duplicate-free adders over those lists; they accept a null
 * list and skip null, empty and "order_none" ids. GetPointRuntimeState combines the act with a
 * point's progress flags to choose the region's state. CreateNew builds the starting state with
 * one progress entry per point and five starting units.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace KingdomOfPromisesV2.Data
{
    [System.Serializable]
    public class GameState
    {
        public RunPhase Phase;
        public int CurrentPointIndex;
        public string SelectedPointId;
        public string PendingBattlePointId;
        /// <summary>
        /// "order_none" is the value the law methods treat as no law, so it can never be accepted
        /// or canceled.
        /// </summary>
        public string PendingOrderId = "order_none";
        public RegionActionType PendingAction;
        public bool CleanEndingPossible = true;

        public int ArmyXp;
        public int ZmeeustInfluence;

        public List<MapPointProgress> PointProgress = new List<MapPointProgress>();
        public List<ArmyUnitInstance> ArmyRoster = new List<ArmyUnitInstance>();

        public List<string> PromisesTaken = new List<string>();
        public List<string> PromisesFulfilled = new List<string>();
        public List<string> PromisesSelectedForFulfillment = new List<string>();
        public List<string> LawsCreated = new List<string>();
        public List<string> AcceptedLawIds = new List<string>();
        public List<string> CanceledLawIds = new List<string>();
        public List<string> ShownZeustMessageIds = new List<string>();
        public List<string> PreviousKingArmyUnitIds = new List<string>();
        public List<int> PreviousKingArmySlots = new List<int>();
        public string SelectedLawId = "";
        public string PendingDialogueId = "";
        public BattleResultData LastBattleResult;
        public BattleRuntimeData CurrentBattle;

        public bool IsAct2 => Phase == RunPhase.Act2;

        public bool IsLawAccepted(string lawId)
        {
            // Returns false for null, empty or "order_none" ids, and also when the list is null.
            if (string.IsNullOrEmpty(lawId) || lawId == "order_none") return false;
            return AcceptedLawIds != null && AcceptedLawIds.Contains(lawId);
        }

        public bool IsLawCanceled(string lawId)
        {
            if (string.IsNullOrEmpty(lawId) || lawId == "order_none") return false;
            return CanceledLawIds != null && CanceledLawIds.Contains(lawId);
        }

        public bool IsLawBuffActive(string lawId)
        {
            // Needs Act2, acceptance and no cancellation. A law accepted in Act1 reports false
            // until Phase becomes Act2, and it reports false for good once canceled.
            return IsAct2 && IsLawAccepted(lawId) && !IsLawCanceled(lawId);
        }

        public bool WasZeustMessageShown(string messageId)
        {
            if (string.IsNullOrEmpty(messageId)) return false;
            return ShownZeustMessageIds != null && ShownZeustMessageIds.Contains(messageId);
        }

        public void MarkZeustMessageShown(string messageId)
        {
            if (string.IsNullOrEmpty(messageId)) return;
            if (ShownZeustMessageIds == null) ShownZeustMessageIds = new List<string>();
            if (!ShownZeustMessageIds.Contains(messageId)) ShownZeustMessageIds.Add(messageId);
        }

        public void AcceptLaw(string lawId, string lawTitle)
        {
            // The id and the title go to separate lists. The title is added only when it is
            // non-empty, and both lists skip duplicates.
            if (string.IsNullOrEmpty(lawId) || lawId == "order_none") return;
            if (AcceptedLawIds == null) AcceptedLawIds = new List<string>();
            if (!AcceptedLawIds.Contains(lawId)) AcceptedLawIds.Add(lawId);
            if (!string.IsNullOrEmpty(lawTitle))
            {
                if (LawsCreated == null) LawsCreated = new List<string>();
                if (!LawsCreated.Contains(lawTitle)) LawsCreated.Add(lawTitle);
            }
        }

        public void CancelLaw(string lawId)
        {
            // Canceling adds the id to CanceledLawIds without removing it from AcceptedLawIds, so
            // IsLawAccepted stays true while IsLawBuffActive turns false.
            if (string.IsNullOrEmpty(lawId) || lawId == "order_none") return;
            if (CanceledLawIds == null) CanceledLawIds = new List<string>();
            if (!CanceledLawIds.Contains(lawId)) CanceledLawIds.Add(lawId);
        }

        public MapPointProgress GetProgress(string pointId)
        {
            // Returns the first entry with this id, or null if none matches. PointProgress itself
            // must be non-null, or FirstOrDefault throws.
            return PointProgress.FirstOrDefault(p => p.PointId == pointId);
        }

        public bool IsPointCompleted(string pointId)
        {
            MapPointProgress p = GetProgress(pointId);
            if (p == null) return false;

            // The current act decides which completion flag counts.
            return IsAct2 ? p.CompletedAct2 : p.CompletedAct1;
        }

        /// <summary>
        /// The capital ignores progress flags and depends on the act alone; in Act1 every other
        /// region shows BaseState.
        /// </summary>
        public PointRuntimeState GetPointRuntimeState(string pointId)
        {
            if (pointId == "point_capital")
            {
                return IsAct2 ? PointRuntimeState.CapitalRegime : PointRuntimeState.CapitalDefault;
            }

            MapPointProgress p = GetProgress(pointId);
            // Only Act1 returns early here; every other phase goes on to the flag checks.
            if (p == null || Phase == RunPhase.Act1)
                return PointRuntimeState.BaseState;

            // The order of checks sets priority: a point that is both raided and broken reports
            // RaidedState.
            if (p.RaidedAct1) return PointRuntimeState.RaidedState;
            if (p.PromiseFulfilledAfterAct1) return PointRuntimeState.PromiseFulfilledState;
            if (p.BrokenPromiseAct1) return PointRuntimeState.PromiseBrokenState;

            return PointRuntimeState.BaseState;
        }

        public static GameState CreateNew(IList<string> pointIds)
        {
            GameState state = new GameState();

            // Duplicate ids give duplicate entries, and GetProgress then returns only the first of
            // them.
            foreach (string id in pointIds)
                state.PointProgress.Add(new MapPointProgress { PointId = id });

            // With an empty list the selection falls back to "point_village", which then has no
            // progress entry.
            state.SelectedPointId = pointIds.Count > 0 ? pointIds[0] : "point_village";

            // Five starting units: three infantry in front slots 0 to 2, an archer in back slot 7
            // and a medic in slot 8, each starting at the HP given.
            state.ArmyRoster.Add(new ArmyUnitInstance
            {
                InstanceId = "u_start_militia_1",
                UnitId = "unit_infantry",
                Level = 1,
                CurrentHp = 70,
                PreferredLine = SlotLine.Front,
                FormationSlot = 0
            });

            state.ArmyRoster.Add(new ArmyUnitInstance
            {
                InstanceId = "u_start_militia_2",
                UnitId = "unit_infantry",
                Level = 1,
                CurrentHp = 70,
                PreferredLine = SlotLine.Front,
                FormationSlot = 1
            });

            state.ArmyRoster.Add(new ArmyUnitInstance
            {
                InstanceId = "u_start_militia_3",
                UnitId = "unit_infantry",
                Level = 1,
                CurrentHp = 70,
                PreferredLine = SlotLine.Front,
                FormationSlot = 2
            });

            state.ArmyRoster.Add(new ArmyUnitInstance
            {
                InstanceId = "u_start_hunter_1",
                UnitId = "unit_archer",
                Level = 1,
                CurrentHp = 45,
                PreferredLine = SlotLine.Back,
                FormationSlot = 7
            });

            state.ArmyRoster.Add(new ArmyUnitInstance
            {
                InstanceId = "u_start_novice_1",
                UnitId = "unit_medic",
                Level = 1,
                CurrentHp = 50,
                PreferredLine = SlotLine.Back,
                FormationSlot = 8
            });

            return state;
        }
    }
}
