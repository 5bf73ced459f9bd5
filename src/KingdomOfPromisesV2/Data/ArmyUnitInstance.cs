/*
 * A serializable record of one owned unit: unit type, level, current HP, preferred line and
 * formation slot (default -1). Clone copies each field into a new object, so edits to the copy
 * leave the original alone.
 */
using UnityEngine;

namespace KingdomOfPromisesV2.Data
{
    [System.Serializable]
    public class ArmyUnitInstance
    {
        public string InstanceId;
        public string UnitId;
        public int Level = 1;
        public int CurrentHp;
        public SlotLine PreferredLine;
        public int FormationSlot = -1;

        public ArmyUnitInstance Clone()
        {
            return new ArmyUnitInstance
            {
                InstanceId = InstanceId,
                UnitId = UnitId,
                Level = Level,
                CurrentHp = CurrentHp,
                PreferredLine = PreferredLine,
                FormationSlot = FormationSlot
            };
        }
    }
}
