/*
 * Defines string constants for region, law and order, and achievement content ids. Each id starts
 * with a prefix that tells its kind: point_, law_, order_ or achievement_.
 */
namespace KingdomOfPromisesV2.Data
{
    /// <summary>
    /// Константы content-id для быстрой проверки.
    /// </summary>
    public static class KopV2Ids
    {
        // Регионы
        public const string Village = "point_village";
        public const string Mine = "point_mine";
        public const string Monastery = "point_monastery";
        public const string Forest = "point_forest";
        public const string Fortress = "point_fortress";
        public const string Capital = "point_capital";

        // Указы Змееуста
        public const string OrderNone = "order_none";

        /// <summary>
        /// These five use the law_ prefix, while the others in this group and OrderNone use order_.
        /// The prefix alone therefore does not tell which ids share the group.
        /// </summary>
        public const string LawManureWeaponAnointing = "law_manure_weapon_anointing";
        public const string LawBootsForArmor = "law_boots_for_armor";
        public const string LawPrayerKick = "law_prayer_kick";
        public const string LawArmySupplyTheft = "law_army_supply_theft";
        public const string LawStandPretty = "law_stand_pretty";

        public const string OrderWarForges = "order_war_forges";
        public const string OrderDoorShields = "order_door_shields";
        public const string OrderForcedDraft = "order_forced_draft";

        // Достижения
        public const string AchievementDontTrustClose = "achievement_dont_trust_close";
        /// <summary>
        /// Like every id here, this one is compared as an exact, case-sensitive string when checked
        /// with ==.
        /// </summary>
        public const string AchievementTrueKing = "achievement_true_king";
    }
}
