/*
 * Builds and serves the game's static content: unit stats and upgrade chains, campaign laws stored
 * as orders, map points with enemy formations, and tutorial messages. CreateDefault fills the four
 * public collections through private Add* helpers. Each entry is one call to a small builder (U,
 * AddLaw, Point, E). After that the lookup methods only read those collections: units and orders
 * by dictionary key, points and messages by linear search in insertion order. Some keys share one
 * definition object, so a lookup key and the returned object's id can differ. Points refer to
 * units and orders only by id string, and nothing here checks those ids.
 */
using System.Collections.Generic;
using System.Linq;

namespace KingdomOfPromisesV2.Data
{
    public class KopV2ContentDatabase
    {
        /// <summary>
        /// AddPoints fills this in a fixed order (village, mine, monastery, forest, fortress,
        /// capital), so IndexOfPoint returns 0 for "point_village" and 5 for "point_capital". If an
        /// id were added twice, GetPoint and IndexOfPoint would both return the first match.
        /// </summary>
        public readonly List<MapPointDefinition> Points = new List<MapPointDefinition>();
        /// <summary>
        /// Keyed by unit id. AddUnits also stores the halberdier definition under "unit_spearman",
        /// so Units.Count and Units.Values include that object twice.
        /// </summary>
        public readonly Dictionary<string, UnitDefinition> Units = new Dictionary<string, UnitDefinition>();
        /// <summary>
        /// Keyed by order or law id. GetOrder needs the "order_none" entry to exist. Three extra
        /// keys map onto law objects whose OrderId is the law id, not the key.
        /// </summary>
        public readonly Dictionary<string, OrderDefinition> Orders = new Dictionary<string, OrderDefinition>();
        /// <summary>
        /// GetZeustMessage searches this in list order. AddZeustMessages adds nine messages with
        /// distinct triggers, so with the default content the first match is the only one.
        /// </summary>
        public readonly List<ZeustTutorialMessage> ZeustMessages = new List<ZeustTutorialMessage>();

        /// <summary>
        /// Linear scan using ordinal string equality. Returns null when no point has this id, and a
        /// null id returns null here instead of throwing.
        /// </summary>
        public MapPointDefinition GetPoint(string pointId)
        {
            return Points.FirstOrDefault(p => p.PointId == pointId);
        }

        /// <summary>
        /// Same scan as GetPoint but returns the list position, or -1 when absent. For example,
        /// "point_forest" gives 3 with the default content.
        /// </summary>
        public int IndexOfPoint(string pointId)
        {
            for (int i = 0; i < Points.Count; i++)
            {
                if (Points[i].PointId == pointId)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing, but a null unitId still throws
        /// ArgumentNullException from Dictionary.TryGetValue. "unit_spearman" resolves to the
        /// halberdier object, whose UnitId is "unit_halberdier".
        /// </summary>
        public UnitDefinition GetUnit(string unitId)
        {
            UnitDefinition unit;
            return Units.TryGetValue(unitId, out unit) ? unit : null;
        }

        /// <summary>
        /// Unlike GetUnit, an unknown id never yields null: it falls back to the "order_none"
        /// entry. The fallback indexer throws KeyNotFoundException if that key was never added, so
        /// this method requires a database filled by CreateDefault or one that adds the key itself.
        /// </summary>
        public OrderDefinition GetOrder(string orderId)
        {
            OrderDefinition order;
            return Orders.TryGetValue(orderId, out order) ? order : Orders["order_none"];
        }

        /// <summary>
        /// Returns the first message with this trigger in insertion order, or null when none is
        /// registered, so callers must handle a trigger that has no message.
        /// </summary>
        public ZeustTutorialMessage GetZeustMessage(ZeustTrigger trigger)
        {
            return ZeustMessages.FirstOrDefault(m => m.Trigger == trigger);
        }

        /// <summary>
        /// Each helper writes into the fresh instance. Inside AddUnits and AddOrders, the extra
        /// keys copy entries added earlier in the same method, because reading a missing key
        /// through the indexer throws. AddPoints stores unit and order ids as plain strings without
        /// reading Units or Orders, so the order of these four calls does not affect lookups.
        /// </summary>
        public static KopV2ContentDatabase CreateDefault()
        {
            KopV2ContentDatabase db = new KopV2ContentDatabase();

            AddUnits(db);
            AddOrders(db);
            AddPoints(db);
            AddZeustMessages(db);

            return db;
        }
/// <summary>
/// Resolves the unit's UpgradeTo ids into definitions, keeping list order and silently dropping ids
/// that are absent from Units. For example, "unit_soldier" yields guard, clubman and squire. An
/// unknown unit, or a final-stage unit such as "unit_hammer", yields an empty list. A new list is
/// returned on every call.
/// </summary>
public List<UnitDefinition> GetUpgradeOptions(string unitId)
{
    UnitDefinition unit = GetUnit(unitId);

    // Units built through U always get a non-null UpgradeTo list, but this check also covers
    // definitions put into Units directly.
    if (unit == null || unit.UpgradeTo == null)
        return new List<UnitDefinition>();

    // Checking ContainsKey before the indexer keeps an id with no matching unit from throwing
    // KeyNotFoundException.
    return unit.UpgradeTo
        .Where(id => Units.ContainsKey(id))
        .Select(id => Units[id])
        .ToList();
}

/// <summary>
/// Only Tier is compared: any move to a strictly higher tier costs a flat 100, and everything else
/// returns 999999, whether or not the target appears in the current unit's UpgradeTo. For example,
/// "unit_infantry" (tier 1) to "unit_clubman" (tier 3) gives 100, while "unit_guard" (tier 3) to
/// "unit_soldier" (tier 2) gives 999999.
/// </summary>
public int GetUpgradeCost(string currentUnitId, string targetUnitId)
{
    UnitDefinition current = GetUnit(currentUnitId);
    UnitDefinition target = GetUnit(targetUnitId);

    // An unknown id on either side returns the same value as a downgrade, so the result alone does
    // not tell the two cases apart.
    if (current == null || target == null)
        return 999999;

    // Equal tiers also take this branch, so "unit_ranger" to "unit_sniper" (both tier 4) returns
    // 999999.
    if (target.Tier <= current.Tier)
        return 999999;

    // The cost ignores the tier gap and the units involved, so skipping two tiers costs the same
    // as one step.
    return 100;
}

        /// <summary>
        /// Registers every unit through U, one call per unit, then adds the "unit_spearman" key
        /// pointing at the same halberdier object. Each call's trailing strings become that unit's
        /// UpgradeTo list, and GetUpgradeOptions drops any that match no U call's id. Every entry
        /// passes 0 for both armor values, 1 action and an XP multiplier of 1. Units therefore
        /// differ only in role, hp, the two damage values, initiative, tier and ability.
        /// </summary>
        private static void AddUnits(KopV2ContentDatabase db)
{
    // Named arguments label each stat. The two unnamed strings after description fill the params
    // upgradeTo array, so this tier-1 unit can become "unit_soldier" (tier 2) or "unit_clubman"
    // (tier 3).
    U(db, "unit_infantry", "Ополченец",
        UnitRole.Infantry,
        hp: 70, dmg: 12, rdmg: 0, armor: 0, rangedArmor: 0,
        init: 12, actions: 1, tier: 1, xp: 1f, abilityKind: "", abilityPower: 0,
        description: "Слабый юнит ближнего боя. Один из самых дешёвых бойцов. На раннем этапе полезен числом. Может развиться в Пехотинца или Дубинщика.",
        "unit_soldier", "unit_clubman");

    U(db, "unit_soldier", "Пехотинец",
        UnitRole.Infantry,
        hp: 100, dmg: 20, rdmg: 0, armor: 0, rangedArmor: 0,
        init: 13, actions: 1, tier: 2, xp: 1f, abilityKind: "", abilityPower: 0,
        description: "Юнит ближнего боя. Основа армии большинства феодалов. Получается из Ополченца и может дальше развиваться в Стражника, Дубинщика или Оруженосца.",
        "unit_guard", "unit_clubman", "unit_squire");

    U(db, "unit_guard", "Стражник",
        UnitRole.Infantry,
        hp: 135, dmg: 28, rdmg: 0, armor: 0, rangedArmor: 0,
        init: 14, actions: 1, tier: 3, xp: 1f, abilityKind: "", abilityPower: 0,
        description: "Юнит ближнего боя. Сильнее и медленнее Пехотинца. Хорош для обороны. В этой версии работает как крепкий фронтовой боец.",
        "unit_halberdier", "unit_guard_captain");

    // This is the only entry with role Spearman. After the last U call, AddUnits copies this
    // object to the key "unit_spearman", so it is reachable under that key too.
    U(db, "unit_halberdier", "Алебардист",
        UnitRole.Spearman,
        hp: 150, dmg: 34, rdmg: 0, armor: 0, rangedArmor: 0,
        init: 10, actions: 1, tier: 4, xp: 1f, abilityKind: "", abilityPower: 0,
        description: "Юнит ближнего боя. Получается из Стражника. Имеет малую инициативу, но сильную атаку и защиту. Подходит для удержания линии.",
        "unit_elite_guard");

    // No trailing ids, so U gives this unit an empty UpgradeTo list and GetUpgradeOptions returns
    // nothing for it.
    U(db, "unit_elite_guard", "Гвардеец",
        UnitRole.Infantry,
        hp: 170, dmg: 40, rdmg: 0, armor: 0, rangedArmor: 0,
        init: 12, actions: 1, tier: 5, xp: 1f, abilityKind: "", abilityPower: 0,
        description: "Юнит ближнего боя. Получается из Алебардиста. Имеет малую инициативу, но сильную атаку и защиту. Хорош как поздний фронтовой солдат.");

    // The second upgrade target of the guard, so GetUpgradeOptions for "unit_guard" returns the
    // halberdier and then this unit. It reaches tier 5 directly from tier 3.
    U(db, "unit_guard_captain", "Начальник стражи",
        UnitRole.Leader,
        hp: 220, dmg: 55, rdmg: 0, armor: 0, rangedArmor: 0,
        init: 11, actions: 1, tier: 5, xp: 1f, abilityKind: "", abilityPower: 0,
        description: "Юнит ближнего боя. Получается из Стражника. Полезен в гарнизоне и в плотном строю как тяжёлый командирский боец.");

    U(db, "unit_clubman", "Дубинщик",
        UnitRole.Infantry,
        hp: 80, dmg: 16, rdmg: 0, armor: 0, rangedArmor: 0,
        init: 10, actions: 1, tier: 3, xp: 1f, abilityKind: "", abilityPower: 0,
        description: "Юнит ближнего боя. Альтернативная ветка развития Пехотинца. Имеет хуже защиту и инициативу, чем Оруженосец, но подходит как простой ударный боец.",
        "unit_mace");

    U(db, "unit_mace", "Булавщик",
        UnitRole.Infantry,
        hp: 105, dmg: 24, rdmg: 0, armor: 0, rangedArmor: 0,
        init: 9, actions: 1, tier: 4, xp: 1f, abilityKind: "", abilityPower: 0,
        description: "Юнит ближнего боя. Улучшение Дубинщика. Используется как более сильный боец ближнего боя с упором на грубый урон.",
        "unit_hammer");

    U(db, "unit_hammer", "Молотоборец",
        UnitRole.Infantry,
        hp: 135, dmg: 34, rdmg: 0, armor: 0, rangedArmor: 0,
        init: 8, actions: 1, tier: 5, xp: 1f, abilityKind: "", abilityPower: 0,
        description: "Юнит ближнего боя. Конечная стадия ветки Дубинщика. Делает упор на сильную атаку и грубую силу.");

    // Ranged entries put their attack in rdmg, pass dmg 0 and set abilityKind to "ranged". Every
    // Archer and Support entry below follows the same pattern.
    U(db, "unit_archer", "Охотник",
        UnitRole.Archer,
        hp: 45, dmg: 0, rdmg: 18, armor: 0, rangedArmor: 0,
        init: 18, actions: 1, tier: 1, xp: 1f, abilityKind: "ranged", abilityPower: 0,
        description: "Слабый юнит дальнего боя. Может уничтожать пехоту начальных этапов игры, но без экипировки и улучшений остаётся слабым. Может быть улучшен в Стрелка.",
        "unit_marksman");

    // The sniper target skips tier 3, so this tier-2 unit offers one tier-3 and one tier-4
    // upgrade.
    U(db, "unit_marksman", "Стрелок",
        UnitRole.Archer,
        hp: 65, dmg: 0, rdmg: 28, armor: 0, rangedArmor: 0,
        init: 19, actions: 1, tier: 2, xp: 1f, abilityKind: "ranged", abilityPower: 0,
        description: "Юнит дальнего боя. Получается из Охотника. Может быть улучшен в Лучника или Снайпера.",
        "unit_longbow", "unit_sniper");

    U(db, "unit_longbow", "Лучник",
        UnitRole.Archer,
        hp: 80, dmg: 0, rdmg: 38, armor: 0, rangedArmor: 0,
        init: 20, actions: 1, tier: 3, xp: 1f, abilityKind: "ranged", abilityPower: 0,
        description: "Юнит дальнего боя. Получается из Стрелка. В этой версии делает одно действие за раунд, но имеет стабильную дальнюю атаку. Может быть улучшен в Егеря.",
        "unit_ranger");

    U(db, "unit_ranger", "Егерь",
        UnitRole.Archer,
        hp: 100, dmg: 0, rdmg: 52, armor: 0, rangedArmor: 0,
        init: 21, actions: 1, tier: 4, xp: 1f, abilityKind: "ranged", abilityPower: 0,
        description: "Юнит дальнего боя. Получается из Лучника. Имеет высокие показатели здоровья и атаки среди лучников.");

    U(db, "unit_sniper", "Снайпер",
        UnitRole.Archer,
        hp: 120, dmg: 0, rdmg: 70, armor: 0, rangedArmor: 0,
        init: 22, actions: 1, tier: 4, xp: 1f, abilityKind: "ranged", abilityPower: 0,
        description: "Юнит дальнего боя. Получается из Стрелка. Имеет сильную стрелковую атаку. Подходит для уничтожения важных целей.");

    // Healers carry abilityKind "heal" with a nonzero abilityPower (20, 30 and 45 along this
    // branch), while every other entry passes 0 power. They keep a small melee dmg value.
    U(db, "unit_medic", "Послушница",
        UnitRole.Medic,
        hp: 50, dmg: 5, rdmg: 0, armor: 0, rangedArmor: 0,
        init: 16, actions: 1, tier: 1, xp: 1f, abilityKind: "heal", abilityPower: 20,
        description: "Юнит-целитель. Самый слабый целитель. Лечит раненого союзника, а если лечить некого — может атаковать. Может развиться в Монашку или Колдунью.",
        "unit_nun", "unit_witch");

    // Branches into one Medic (the saint) and one Support caster (the wizard), so the role changes
    // across this upgrade.
    U(db, "unit_nun", "Монашка",
        UnitRole.Medic,
        hp: 70, dmg: 8, rdmg: 0, armor: 0, rangedArmor: 0,
        init: 17, actions: 1, tier: 2, xp: 1f, abilityKind: "heal", abilityPower: 30,
        description: "Юнит-целитель. Лечит лучше Послушницы, но не слишком сильно. Может быть улучшена в Святую или Волшебницу.",
        "unit_saint", "unit_wizard");

    U(db, "unit_saint", "Святая",
        UnitRole.Medic,
        hp: 90, dmg: 10, rdmg: 0, armor: 0, rangedArmor: 0,
        init: 18, actions: 1, tier: 3, xp: 1f, abilityKind: "heal", abilityPower: 45,
        description: "Юнит-целитель. Одна из сильнейших целительниц. Конечная стадия развития Послушницы через ветку Монашки.");

    U(db, "unit_squire", "Оруженосец",
        UnitRole.Infantry,
        hp: 85, dmg: 15, rdmg: 0, armor: 0, rangedArmor: 0,
        init: 15, actions: 1, tier: 3, xp: 1f, abilityKind: "", abilityPower: 0,
        description: "Юнит ближнего боя. Получается из Пехотинца. Может быть улучшен в Мечника, Воина-пилигрима или Кирасира. Представляет баланс между атакой и защитой.",
        "unit_swordsman", "unit_pilgrim", "unit_cuirassier");

    U(db, "unit_swordsman", "Мечник",
        UnitRole.Infantry,
        hp: 110, dmg: 26, rdmg: 0, armor: 0, rangedArmor: 0,
        init: 16, actions: 1, tier: 4, xp: 1f, abilityKind: "", abilityPower: 0,
        description: "Юнит ближнего боя. Получается из Оруженосца. Делает упор на боевые качества и может быть улучшен в Мастера меча.",
        "unit_swordmaster");

    U(db, "unit_swordmaster", "Мастер меча",
        UnitRole.Infantry,
        hp: 140, dmg: 40, rdmg: 0, armor: 0, rangedArmor: 0,
        init: 17, actions: 1, tier: 5, xp: 1f, abilityKind: "", abilityPower: 0,
        description: "Юнит ближнего боя. Получается из Мечника. Имеет повышенную инициативу и среднюю защиту. В этой версии делает одно действие за раунд. Конечная стадия одной из веток Оруженосца.");

    U(db, "unit_pilgrim", "Воин-пилигрим",
        UnitRole.Infantry,
        hp: 125, dmg: 30, rdmg: 0, armor: 0, rangedArmor: 0,
        init: 13, actions: 1, tier: 4, xp: 1f, abilityKind: "", abilityPower: 0,
        description: "Юнит ближнего боя. Получается из Оруженосца. Довольно мощный пехотный юнит. Может быть улучшен в Паладина.",
        "unit_paladin");

    U(db, "unit_paladin", "Паладин",
        UnitRole.Knight,
        hp: 165, dmg: 42, rdmg: 0, armor: 0, rangedArmor: 0,
        init: 12, actions: 1, tier: 5, xp: 1f, abilityKind: "", abilityPower: 0,
        description: "Юнит ближнего боя. Получается из Воина-пилигрима. Один из самых мощных пехотных юнитов.");

    U(db, "unit_cuirassier", "Кирасир",
        UnitRole.Knight,
        hp: 190, dmg: 48, rdmg: 0, armor: 0, rangedArmor: 0,
        init: 11, actions: 1, tier: 4, xp: 1f, abilityKind: "", abilityPower: 0,
        description: "Юнит ближнего боя. Получается из Оруженосца. Имеет сильную атаку и хорошую физическую защиту. Может быть улучшен в Рыцаря-юнита.",
        "unit_knight");

    U(db, "unit_knight", "Рыцарь-юнит",
        UnitRole.Knight,
        hp: 220, dmg: 58, rdmg: 0, armor: 0, rangedArmor: 0,
        init: 10, actions: 1, tier: 5, xp: 1f, abilityKind: "", abilityPower: 0,
        description: "Юнит ближнего боя. Соответствует обычному Рыцарю как солдату, а не герою. Получается из Кирасира. Имеет сильную атаку и умеренную защиту.");

    // No trailing ids, so this is the last stage of its branch and has no upgrade options.
    U(db, "unit_wizard", "Волшебница",
        UnitRole.Support,
        hp: 40, dmg: 0, rdmg: 22, armor: 0, rangedArmor: 0,
        init: 20, actions: 1, tier: 3, xp: 1f, abilityKind: "ranged", abilityPower: 0,
        description: "Уникальный юнит магической поддержки. Получается из Монашки. В этой версии не добавляет вторые действия, но помогает армии стабильным магическим дальним уроном.");

    // The only entry listing this unit is the medic's UpgradeTo, where it sits at tier 2 beside
    // the nun.
    U(db, "unit_witch", "Колдунья",
        UnitRole.Support,
        hp: 55, dmg: 0, rdmg: 32, armor: 0, rangedArmor: 0,
        init: 21, actions: 1, tier: 2, xp: 1f, abilityKind: "ranged", abilityPower: 0,
        description: "Юнит дальнего боя, маг. Получается из Послушницы как альтернатива Монашке. Может атаковать магией и ослаблять противника по смыслу роли, но не лечит здоровье.",
        "unit_hag");

    U(db, "unit_hag", "Ведьма",
        UnitRole.Support,
        hp: 70, dmg: 0, rdmg: 45, armor: 0, rangedArmor: 0,
        init: 22, actions: 1, tier: 3, xp: 1f, abilityKind: "ranged", abilityPower: 0,
        description: "Юнит дальнего боя, маг. Более сильная версия магической ветки. Может атаковать магией и ослаблять противника по смыслу роли, но не лечит здоровье.");

    // No entry lists "unit_cavalry" in its UpgradeTo, so GetUpgradeOptions never offers it. Its
    // own chain starts at tier 3.
    U(db, "unit_cavalry", "Кавалерист",
        UnitRole.Cavalry,
        hp: 120, dmg: 30, rdmg: 0, armor: 0, rangedArmor: 0,
        init: 22, actions: 1, tier: 3, xp: 1f, abilityKind: "", abilityPower: 0,
        description: "Юнит ближнего боя. Имеет высокую инициативу и большой запас жизни, но слабую физическую защиту. Очень дорог в содержании.",
        "unit_mounted_sergeant");

    U(db, "unit_mounted_sergeant", "Конный сержант",
        UnitRole.Cavalry,
        hp: 155, dmg: 42, rdmg: 0, armor: 0, rangedArmor: 0,
        init: 23, actions: 1, tier: 4, xp: 1f, abilityKind: "", abilityPower: 0,
        description: "Юнит ближнего боя. Получается из Кавалериста. Имеет повышенную инициативу, сильную рукопашную атаку и улучшенную защиту.",
        "unit_mounted_knight");

    // This is the last U call. The "unit_spearman" assignment right after it reads the halberdier
    // entry through the indexer, so it must stay after the halberdier call.
    U(db, "unit_mounted_knight", "Конный рыцарь",
        UnitRole.Cavalry,
        hp: 200, dmg: 58, rdmg: 0, armor: 0, rangedArmor: 0,
        init: 24, actions: 1, tier: 5, xp: 1f, abilityKind: "", abilityPower: 0,
        description: "Юнит ближнего боя. Получается из Конного сержанта. Имеет очень сильную атаку, внушительное здоровье, хорошую защиту и отличную инициативу. Очень дорогой юнит.");

    // Временный алиас, чтобы старый экран Алебардиста 1 не сломался.
    db.Units["unit_spearman"] = db.Units["unit_halberdier"];
}


        /// <summary>
        /// Builds one UnitDefinition from the given stats and stores it in db.Units under id.
        /// </summary>
        private static void U(
            KopV2ContentDatabase db,
            string id,
            string title,
            UnitRole role,
            int hp,
            int dmg,
            int rdmg,
            int armor,
            int rangedArmor,
            int init,
            int actions,
            int tier,
            float xp,
            string abilityKind,
            int abilityPower,
            string description,
            params string[] upgradeTo)
        {
            // Copies upgradeTo into a new list, so each definition owns its own list. A null
            // array, which a caller gets by passing null explicitly for the params argument,
            // becomes an empty list.
            UnitDefinition unit = new UnitDefinition
            {
                UnitId = id,
                Title = title,
                Role = role,
                MaxHp = hp,
                Damage = dmg,
                RangedDamage = rdmg,
                Armor = armor,
                RangedArmor = rangedArmor,
                Initiative = init,
                Actions = actions,
                Tier = tier,
                XpMultiplier = xp,
                AbilityKind = abilityKind,
                AbilityPower = abilityPower,
                Description = description,
                UpgradeTo = upgradeTo != null ? new List<string>(upgradeTo) : new List<string>()
            };
            // Indexer assignment overwrites instead of throwing, so a repeated id silently
            // replaces the earlier unit.
            db.Units[id] = unit;
        }

        /// <summary>
        /// Adds the neutral "order_none" entry, then five campaign laws through AddLaw, then three
        /// extra keys that reuse law objects.
        /// </summary>
        private static void AddOrders(KopV2ContentDatabase db)
        {
            // Set directly instead of through AddLaw, so its influence delta is 0 instead of 1 and
            // RequiredSeals and DecoySeals keep their OrderDefinition defaults. GetOrder falls
            // back to this entry for unknown ids.
            db.Orders["order_none"] = new OrderDefinition
            {
                OrderId = "order_none",
                Title = "Без указа",
                Description = "Не отдавать Змееусту власть над этой операцией.",
                BattleEffectText = "Нет бонуса. Закон не создаётся.",
                LawTitle = "Нет закона",
                IconText = "∅",
                ZmeeustSpeech = "Можно обойтись без моего пера, государь. Но тогда победа будет честнее и скучнее.",
                AcceptButtonText = "Без указа",
                CancelResultText = "",
                ZmeeustInfluenceDelta = 0
            };

            // 5 обычных законов кампании. Order_* оставлены как алиасы для старых сцен.
                        AddLaw(
                db,
                "law_manure_weapon_anointing",
                "Указ о навозном помазании оружия",
                "Всё оружие армии обмазывается навозом, ибо враг должен страдать не только от раны, но и от запаха.",
                "+1 урон всей армии.",
                "Вражеская армия больше не получает +1 урон.",
                "Вилы, обмазанные коричневой жижей, рядом муха.",
                "Государь, повелите обмазать вилы, мечи и копья навозом.\nПусть враг, получив удар, страдает сразу и телом, и разумом.",
                "Принять указ о навозном помазании оружия",
                "♆",
                new[] { SealId.Pitchfork, SealId.Manure, SealId.Fly },
                new[] { SealId.Boot, SealId.Shield });

            // Each law takes three required seals and two decoys, and seals are reused across
            // laws. For example, Boot is required here and in two other laws but is a decoy for
            // the manure law.
            AddLaw(
                db,
                "law_boots_for_armor",
                "Указ о пожертвовании сапог на доспех",
                "Сапоги конфискуются и из них делают броню, потому что нога потерпит, а грудь важнее.",
                "+1 защита всем юнитам. -1 инициатива всем юнитам.",
                "Вражеские юниты больше не получают +1 защиту.",
                "Сапог, прибитый к щиту.",
                "Сапог на ноге служит одному человеку.\nСапог на груди служит всему войску.",
                "Принять указ о сапогах на доспех",
                "◈",
                new[] { SealId.Boot, SealId.Shield, SealId.BareFoot },
                new[] { SealId.Fly, SealId.Bag });

            AddLaw(
                db,
                "law_prayer_kick",
                "Постановление о молитвенном пинке",
                "Лекарь лечит лучше, если перед этим пинает больного или себя.",
                "Лечение x2, но каждое лечение наносит цели 2 урона.",
                "Вражеские лекари больше не лечат x2.",
                "Сапог и зад.",
                "Пинок всегда может раскрыть потенциал.\nОсобенно если больной ещё не понял, что его лечат.",
                "Принять постановление о молитвенном пинке",
                "✚",
                new[] { SealId.Boot, SealId.Butt, SealId.Cross },
                new[] { SealId.Arrow, SealId.Manure });

            // As in every law, the required and decoy arrays share no seal: here the required
            // Hand, Bag and Arrow differ from the decoys Shield and Fly.
            AddLaw(
                db,
                "law_army_supply_theft",
                "Указ, разрешающий воровать для нужд армии",
                "Воровство запрещено, кроме случаев, когда ворует армия, потому что тогда это снабжение.",
                "+2 урон лучникам.",
                "Вражеские лучники больше не получают +2 урон.",
                "Рука ворует из мешка.",
                "Воровство - грех, когда ворует бедный.\nНо когда ворует армия, это уже снабжение.",
                "Принять указ о военном снабжении",
                "☞",
                new[] { SealId.Hand, SealId.Bag, SealId.Arrow },
                new[] { SealId.Shield, SealId.Fly });

            // The last law. Point "point_fortress" names it as its default order id.
            AddLaw(
                db,
                "law_stand_pretty",
                "Повеление стоять красиво",
                "Каждый ближник обязан держать позу, даже если его сейчас бьют.",
                "+1 защита ближнего боя фронтовым юнитам. Фронт не может сменить позицию в первом раунде.",
                "Вражеский фронт больше не получает +1 защиту ближнего боя.",
                "Силуэт, стоящий по стойке смирно.",
                "Воин, который красиво стоит, уже наполовину победил.",
                "Принять повеление стоять красиво",
                "♟",
                new[] { SealId.SoldierAttention, SealId.Shield, SealId.Boot },
                new[] { SealId.Manure, SealId.Bag });

            // Старые id alias-ы, чтобы сохранения и MapPointDefinition из старых запусков не ломались.
            db.Orders["order_war_forges"] = db.Orders["law_manure_weapon_anointing"];
            // These keys return the same OrderDefinition instance as the law. Reading OrderId
            // through them gives the law id, and a change made through either key shows under
            // both. The last two laws get no extra key.
            db.Orders["order_door_shields"] = db.Orders["law_boots_for_armor"];
            db.Orders["order_forced_draft"] = db.Orders["law_prayer_kick"];
        }

        /// <summary>
        /// Builds one law as an OrderDefinition. The title also fills LawTitle, the influence delta
        /// is always 1, and the seal arrays are copied into fresh lists.
        /// </summary>
        private static void AddLaw(
            KopV2ContentDatabase db,
            string id,
            string title,
            string description,
            string effect,
            string cancelResult,
            string iconDescription,
            string speech,
            string acceptText,
            string iconText,
            SealId[] required,
            SealId[] decoys)
        {
            db.Orders[id] = new OrderDefinition
            {
                OrderId = id,
                Title = title,
                Description = description,
                BattleEffectText = effect,
                LawTitle = title,
                IconText = iconText,
                ZmeeustSpeech = speech,
                AcceptButtonText = acceptText,
                CancelResultText = cancelResult,
                ZmeeustInfluenceDelta = 1,
                RequiredSeals = new List<SealId>(required),
                DecoySeals = new List<SealId>(decoys)
            };
        }

        /// <summary>
        /// Adds six points in map order. Each Point call also builds that point's enemy formation
        /// from its id, so a new point needs a matching branch in FillEnemyFormation or it starts
        /// with no enemies.
        /// </summary>
        private static void AddPoints(KopV2ContentDatabase db)
        {
            // Arguments follow Point's parameter order: id, title, leader, description, promise
            // and raid labels, promise id, recruit unit, default order, guard unit id and guard
            // title, three dialogue lines, then the five intel fields.
            db.Points.Add(Point("point_village", "Деревня Марты", "Марта", "Деревня даёт первых людей восстанию, но просит землю и свободу после победы.",
                "ВЗЯТЬ ОБЕЩАНИЕ МАРТЫ", "ОГРАБИТЬ ДЕРЕВНЮ",
                "promise_village_land", "unit_infantry", "law_manure_weapon_anointing", "unit_elite_guard", "Гвардеец",
                "Обещание выполнено. В регионе стоит обычный коронный гарнизон.",
                "Обещание нарушено. Люди злы на прошлую корону и могут дать новых бойцов.",
                "После грабежа деревня стала логовом разбойников, но бойцы там используют обычное оружие.",
                "2 ополченца, 1 дубинщик, 1 охотник", "нет", DangerLevel.Low,
                "Первый бой. Стартовая армия должна иметь около 60% шанса победить.",
                "Держи фронт, охотник должен стрелять из-за спин."));

            db.Points.Add(Point("point_mine", "Шахты", "Брум", "Шахтёры хотят выйти из-под коронной повинности и не быть топливом новой войны.",
                "ВЗЯТЬ ОБЕЩАНИЕ ШАХТЁРОВ", "ЗАБРАТЬ РУДУ СИЛОЙ",
                "promise_mine_freedom", "unit_clubman", "law_boots_for_armor", "unit_mace", "Булавщик",
                "Обещание выполнено. Шахты охраняет обычный гарнизон.",
                "Обещание нарушено. Шахтёры готовы снова идти за новым принцем.",
                "После грабежа шахты стали местом силовых банд.",
                "2 дубинщика, 1 булавщик, 1 ополченец, 1 охотник", "нет", DangerLevel.Medium,
                "Больше HP и урона, чем в деревне.",
                "После одного боя лучше сделать первые апгрейды."));

            db.Points.Add(Point("point_monastery", "Монастырь", "Авель", "Монастырь лечит беглецов и просит не превращать милосердие в государственную службу.",
                "ОБЕЩАТЬ ЗАЩИТУ", "ЗАБРАТЬ ЛЕКАРЕЙ",
                "promise_monastery_protection", "unit_medic", "law_prayer_kick", "unit_nun", "Монашка",
                "Обещание выполнено. Монастырь охраняет коронный надзор.",
                "Обещание нарушено. Лекари не верят королям, но могут помочь восстанию.",
                "После грабежа монастырь стал опасным убежищем.",
                "2 воина-пилигрима, 1 послушница, 1 ополченец, 1 охотник", "нет", DangerLevel.Medium,
                "Есть лечение.",
                "Не затягивай бой: послушница будет лечить раненых."));

            db.Points.Add(Point("point_forest", "Лесные тропы", "Лиза", "Лесные разведчики хотят автономию и не доверяют ни старой короне, ни новой.",
                "ОБЕЩАТЬ АВТОНОМИЮ", "ЗАХВАТИТЬ СЕТЬ РАЗВЕДКИ",
                "promise_forest_autonomy", "unit_archer", "law_army_supply_theft", "unit_marksman", "Стрелок",
                "Обещание выполнено. Лес контролирует обычная коронная застава.",
                "Обещание нарушено. Разведчики готовы стрелять за нового принца.",
                "После грабежа лес стал разбойной сетью.",
                "2 охотника, 1 лучник, 2 дубинщика, 1 булавщик", "нет", DangerLevel.High,
                "Много дальнего урона.",
                "Если фронт развалится, стрелки быстро снимут поддержку."));

            // The guard unit id and guard title are passed separately, so the title must be kept
            // in step with that unit's Title by hand. Here "unit_elite_guard" matches "Гвардеец".
            db.Points.Add(Point("point_fortress", "Дворянская крепость", "Роланд", "Дворяне готовы помочь против тирана, но хотят титулы в новом порядке.",
                "ОБЕЩАТЬ ТИТУЛЫ", "ВЗЯТЬ КРЕПОСТЬ ШТУРМОМ",
                "promise_fortress_titles", "unit_squire", "law_stand_pretty", "unit_elite_guard", "Гвардеец",
                "Обещание выполнено. Крепость стала опорой новой короны.",
                "Обещание нарушено. Дворяне не простили обмана, но могут ударить по старой власти.",
                "После штурма крепость стала местом вооружённых отрядов.",
                "2 пехотинца, 1 стражник, 1 оруженосец, 1 лучник, 1 послушница", "нет", DangerLevel.High,
                "Самая тяжёлая обычная точка.",
                "Без апгрейдов штурм будет кровавым."));

            // The capital passes empty promise and recruit ids and uses "order_none" as its
            // default order. GetOrder would also resolve any unknown order id to that same entry.
            db.Points.Add(Point("point_capital", "Столица", "Старый король", "Финальный бой акта.",
                "СВЕРГНУТЬ КОРОЛЯ", "НАЧАТЬ ШТУРМ",
                "", "", "order_none", "unit_elite_guard", "Гвардеец",
                "Столица держится на выполненных обещаниях и законах.",
                "Столица гудит от нарушенных обещаний.",
                "Столица собирает всех, кто выжил после грабежей.",
                "2 пехотинца, 1 стражник, 1 гвардеец, 1 лучник, 1 монашка, 1 кирасир", "нет", DangerLevel.Extreme,
                "Король завершает акт и не даёт XP.",
                "Баланс считается под 2 обещания и 2-3 боя, а не под полную зачистку."));
        }

        /// <summary>
        /// Registers nine tutorial messages, one per trigger. All of them are skippable, shown once
        /// and set not to wait for a target click, and only some name a HighlightTargetId.
        /// </summary>
        private static void AddZeustMessages(KopV2ContentDatabase db)
        {
            db.ZeustMessages.Add(new ZeustTutorialMessage
            {
                MessageId = "zeust_game_start",
                Trigger = ZeustTrigger.GameStart,
                Emotion = ZeustEmotion.Sly,
                Text = "Сир, корона сама себя не свергнет.\nВыберите регион и решите: обещать или брать силой.",
                HighlightTargetId = "",
                WaitForTargetClick = false,
                CanBeSkipped = true,
                ShowOnlyOnce = true
            });

            db.ZeustMessages.Add(new ZeustTutorialMessage
            {
                MessageId = "zeust_first_promise",
                Trigger = ZeustTrigger.FirstPromiseTaken,
                Emotion = ZeustEmotion.Mocking,
                Text = "Обещание принято.\nЛюди любят обещания почти так же, как ненавидят их выполнение.",
                HighlightTargetId = "",
                WaitForTargetClick = false,
                CanBeSkipped = true,
                ShowOnlyOnce = true
            });

            db.ZeustMessages.Add(new ZeustTutorialMessage
            {
                MessageId = "zeust_first_raid",
                Trigger = ZeustTrigger.FirstRaidCompleted,
                Emotion = ZeustEmotion.Sly,
                Text = "Грабёж тоже политика, сир.\nПросто без лишней бумаги.",
                HighlightTargetId = "",
                WaitForTargetClick = false,
                CanBeSkipped = true,
                ShowOnlyOnce = true
            });

            // Highlight ids are free strings, and nothing in this class checks them against any
            // other data.
            db.ZeustMessages.Add(new ZeustTutorialMessage
            {
                MessageId = "zeust_army_upgrade",
                Trigger = ZeustTrigger.ArmyCanUpgrade,
                Emotion = ZeustEmotion.Warning,
                Text = "У армии есть опыт.\nПора улучшить бойцов, иначе король улучшит землю вашей могилой.",
                HighlightTargetId = "army_button",
                WaitForTargetClick = false,
                CanBeSkipped = true,
                ShowOnlyOnce = true
            });

            db.ZeustMessages.Add(new ZeustTutorialMessage
            {
                MessageId = "zeust_first_law_choice",
                Trigger = ZeustTrigger.FirstLawChoiceAvailable,
                Emotion = ZeustEmotion.Mocking,
                Text = "Можно принять указ.\nОн поможет сейчас, а последствия... последствия всегда потом.",
                HighlightTargetId = "law_button",
                WaitForTargetClick = false,
                CanBeSkipped = true,
                ShowOnlyOnce = true
            });

            // Second-run triggers sit in the same list as first-run ones. GetZeustMessage tells
            // messages apart only by the trigger value.
            db.ZeustMessages.Add(new ZeustTutorialMessage
            {
                MessageId = "zeust_second_run_start",
                Trigger = ZeustTrigger.SecondRunStart,
                Emotion = ZeustEmotion.Warning,
                Text = "Прошло десять лет.\nКороль развратился, народ снова недоволен, а корона снова ждёт чужой головы.",
                HighlightTargetId = "",
                WaitForTargetClick = false,
                CanBeSkipped = true,
                ShowOnlyOnce = true
            });

            db.ZeustMessages.Add(new ZeustTutorialMessage
            {
                MessageId = "zeust_second_run_laws",
                Trigger = ZeustTrigger.SecondRunLawsActive,
                Emotion = ZeustEmotion.Warning,
                Text = "Сир, старые указы работают на старого короля.\nИх можно переписать, если найдёте печати.",
                HighlightTargetId = "active_laws_panel",
                WaitForTargetClick = false,
                CanBeSkipped = true,
                ShowOnlyOnce = true
            });

            db.ZeustMessages.Add(new ZeustTutorialMessage
            {
                MessageId = "zeust_first_law_cancel",
                Trigger = ZeustTrigger.FirstLawCancelAvailable,
                Emotion = ZeustEmotion.Sly,
                Text = "Вот он, сир.\nПерепишите печати, и указ потеряет силу.",
                HighlightTargetId = "rewrite_law_button",
                WaitForTargetClick = false,
                CanBeSkipped = true,
                ShowOnlyOnce = true
            });

            db.ZeustMessages.Add(new ZeustTutorialMessage
            {
                MessageId = "zeust_before_old_king",
                Trigger = ZeustTrigger.BeforeOldKingBattle,
                Emotion = ZeustEmotion.Warning,
                Text = "Старый король ждёт.\nПора проверить, кто достоин трона.",
                HighlightTargetId = "",
                WaitForTargetClick = false,
                CanBeSkipped = true,
                ShowOnlyOnce = true
            });
        }

        /// <summary>
        /// Assembles a MapPointDefinition and its PointIntelData from flat arguments, then builds
        /// the enemy formation.
        /// </summary>
        private static MapPointDefinition Point(
            string id, string title, string leader, string desc,
            string promiseLabel, string raidLabel, string promiseId,
            string recruitUnitId, string orderId, string guardUnitId, string guardTitle,
            string fulfilledDialogue, string brokenDialogue, string raidedDialogue,
            string enemySummary, string reserve, DangerLevel danger, string feature, string advice)
        {
            // Only these fields are set, and all others keep their defaults. EnemyFormation must
            // already be a non-null list, because FillEnemyFormation calls Clear on it.
            MapPointDefinition point = new MapPointDefinition
            {
                PointId = id,
                Title = title,
                LeaderName = leader,
                BaseDescription = desc,
                PromiseLabel = promiseLabel,
                RaidLabel = raidLabel,
                PromiseId = promiseId,
                RecruitUnitId = recruitUnitId,
                DefaultOrderId = orderId,
                GuardUnitId = guardUnitId,
                GuardTitle = guardTitle,
                FulfilledDialogue = fulfilledDialogue,
                BrokenDialogue = brokenDialogue,
                RaidedDialogue = raidedDialogue
            };

            // Intel holds display text only. The enemySummary text plays no part in building the
            // formation, so the two can name different units.
            point.Intel = new PointIntelData
            {
                EnemySummary = enemySummary,
                ReserveSummary = reserve,
                DangerLevel = danger,
                SpecialFeature = feature,
                ZmeeustAdvice = advice
            };

            // Must run after PointId is assigned above, since FillEnemyFormation picks the
            // formation by comparing PointId.
            FillEnemyFormation(point);
            return point;
        }

        /// <summary>
        /// Picks a fixed formation by exact PointId match. Each branch returns after adding its
        /// slots, and an id with no branch leaves the formation empty.
        /// </summary>
        private static void FillEnemyFormation(MapPointDefinition p)
        {
            // Clearing first lets the method run again on the same point without duplicating
            // slots.
            p.EnemyFormation.Clear();

            if (p.PointId == "point_village")
            {
                E(p, 0, "unit_infantry"); E(p, 1, "unit_infantry"); E(p, 2, "unit_clubman"); E(p, 7, "unit_archer");
                return;
            }

            if (p.PointId == "point_mine")
            {
                E(p, 0, "unit_clubman"); E(p, 1, "unit_clubman"); E(p, 2, "unit_mace"); E(p, 3, "unit_infantry"); E(p, 7, "unit_archer");
                return;
            }

            if (p.PointId == "point_monastery")
            {
                // Slots are appended in call order, not sorted, so this formation ends up as slots
                // 0, 1, 7, 2, 8. Code that needs slot order must sort by SlotIndex.
                E(p, 0, "unit_pilgrim"); E(p, 1, "unit_pilgrim"); E(p, 7, "unit_medic"); E(p, 2, "unit_infantry"); E(p, 8, "unit_archer");
                return;
            }

            if (p.PointId == "point_forest")
            {
                E(p, 7, "unit_archer"); E(p, 8, "unit_archer"); E(p, 9, "unit_marksman"); E(p, 0, "unit_clubman"); E(p, 1, "unit_clubman"); E(p, 2, "unit_mace");
                return;
            }

            if (p.PointId == "point_fortress")
            {
                E(p, 0, "unit_soldier"); E(p, 1, "unit_soldier"); E(p, 2, "unit_guard"); E(p, 3, "unit_squire"); E(p, 7, "unit_marksman"); E(p, 8, "unit_medic");
                return;
            }

            // The last branch, so it needs no return. It is the only formation with seven slots
            // and the only one using slot 4.
            if (p.PointId == "point_capital")
            {
                E(p, 0, "unit_soldier"); E(p, 1, "unit_soldier"); E(p, 2, "unit_guard"); E(p, 3, "unit_elite_guard");
                E(p, 7, "unit_marksman"); E(p, 8, "unit_nun"); E(p, 4, "unit_cuirassier");
            }
        }

        /// <summary>
        /// Appends one EnemySlotData without checking for a repeated slot index or an unknown unit
        /// id.
        /// </summary>
        private static void E(MapPointDefinition p, int slot, string unitId)
        {
            p.EnemyFormation.Add(new EnemySlotData { SlotIndex = slot, UnitId = unitId });
        }
    }
}
