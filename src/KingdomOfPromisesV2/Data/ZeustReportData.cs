/*
 * Serializable report data: a report type with optional texts, XP gained, lists of units joined
 * and lost with counts, and an emotion that defaults to Sly. UnitReward and UnitLoss have the same
 * three fields but are kept as separate types.
 */
using System.Collections.Generic;
using UnityEngine;

namespace KingdomOfPromisesV2.Data
{
    [System.Serializable]
    public class UnitReward
    {
        public string UnitId;
        public string DisplayName;
        public int Count;
    }

    [System.Serializable]
    public class UnitLoss
    {
        public string UnitId;
        public string DisplayName;
        public int Count;
    }

    [System.Serializable]
    public class ZeustReportData
    {
        public ZeustReportType ReportType;
        public int XpGained;
        public string LawTitle;
        public string LawBuffText;
        public string CancelResultText;
        public List<UnitReward> UnitsJoined = new List<UnitReward>();
        public List<UnitLoss> UnitsLost = new List<UnitLoss>();

        public string PromiseTitle;
        public string UpgradeName;
        public string UpgradeEffectText;
        public string CustomText;
        public string ResultText;
        public ZeustEmotion Emotion = ZeustEmotion.Sly;
        public string HighlightTargetId;
    }
}
