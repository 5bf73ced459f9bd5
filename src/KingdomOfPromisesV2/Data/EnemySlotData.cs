/*
 * Pairs an enemy formation slot index with the unit id placed there.
 */
using UnityEngine;

namespace KingdomOfPromisesV2.Data
{
    [System.Serializable]
    public class EnemySlotData
    {
        public int SlotIndex;
        public string UnitId;
    }
}
