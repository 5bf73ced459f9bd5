/*
 * Serializable template for a unit type: role, base combat stats matching BattleUnitState's
 * fields, tier, an XP multiplier defaulting to 1, the ids it can upgrade to, and an ability kind
 * and power.
 */
using System.Collections.Generic;
using UnityEngine;

namespace KingdomOfPromisesV2.Data
{
    [System.Serializable]
    public class UnitDefinition
    {
        public string UnitId;
        public string Title;
        public UnitRole Role;

        public int MaxHp;
        public int Damage;
        public int RangedDamage;
        public int Armor;
        public int RangedArmor;
        public int Initiative;
        public int Actions = 1;

        public int Tier = 1;
        public float XpMultiplier = 1f;
        public List<string> UpgradeTo = new List<string>();

        public string AbilityKind;
        public int AbilityPower;

        public string Description;
    }
}
