/*
 * Serializable static description of one map point: display texts, promise and raid labels, the
 * unit it recruits, its default order, a guard, a dialogue for each outcome, intel, and the enemy
 * formation as slot and unit pairs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace KingdomOfPromisesV2.Data
{
    [System.Serializable]
    public class MapPointDefinition
    {
        public string PointId;
        public string Title;
        public string LeaderName;
        public string BaseDescription;

        public string PromiseLabel;
        public string RaidLabel;
        public string PromiseId;

        public string RecruitUnitId;
        public string DefaultOrderId;

        public string GuardUnitId;
        public string GuardTitle;

        public string FulfilledDialogue;
        public string BrokenDialogue;
        public string RaidedDialogue;

        public PointIntelData Intel;
        public List<EnemySlotData> EnemyFormation = new List<EnemySlotData>();
    }
}
