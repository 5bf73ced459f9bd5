/*
 * Holds the scouting summary shown for a map point and turns its DangerLevel into a Russian
 * display label.
 */
using System;

namespace KingdomOfPromisesV2.Data
{
    [Serializable]
    public class PointIntelData
    {
        public string EnemySummary;
        public string ReserveSummary;
        public DangerLevel DangerLevel;
        public string SpecialFeature;
        public string ZmeeustAdvice;
        /// <summary>
        /// Any value outside the four named levels, such as a cast integer, yields "Неизвестно".
        /// </summary>
        public string DangerRu()
        {
            switch (DangerLevel)
            {
                case DangerLevel.Low: return "Низкая";
                case DangerLevel.Medium: return "Средняя";
                case DangerLevel.High: return "Высокая";
                case DangerLevel.Extreme: return "Критическая";
                default: return "Неизвестно";
            }
        }
    }
}
