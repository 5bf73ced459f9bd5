/*
 * Maps point ids to their normal map sprites in a ScriptableObject asset and keeps one shared
 * sprite for burned or raided points. GetSprite uses the shared sprite when it is asked for the
 * raided look and otherwise falls back to the per-point sprite. ReplacePointArts swaps in a new
 * list and turns null into an empty one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace KingdomOfPromisesV2.Art
{
    /// <summary>
    /// Конкретные ассеты репозитория:
    /// KingdomOfPromisesV2/Assets/KopV2/Resources/KopV2/MapPoints/*.png
    /// 7 файлов: 6 обычных точек + общий BurnedOrRaided.
    /// </summary>
    [CreateAssetMenu(
        fileName = "MapPointArtDatabase",
        menuName = "Kingdom Of Promises/Map Point Art Database")]
    public class MapPointArtDatabase : ScriptableObject
    {
        public const string ResourcesPath = "KopV2/MapPoints/MapPointArtDatabase";

        [Serializable]
        public class PointArtEntry
        {
            public string PointId;
            public string Title;
            public Sprite NormalSprite;
        }

        [Header("6 обычных картинок точек")]
        [SerializeField] private List<PointArtEntry> pointArts = new List<PointArtEntry>();

        [Header("Общая картинка после грабежа / логова разбойников")]
        public Sprite BurnedOrRaidedSprite;

        public List<PointArtEntry> PointArts => pointArts;

        public Sprite GetNormalSprite(string pointId)
        {
            if (string.IsNullOrEmpty(pointId) || pointArts == null)
            {
                return null;
            }

            for (int i = 0; i < pointArts.Count; i++)
            {
                PointArtEntry entry = pointArts[i];
                if (entry != null && entry.PointId == pointId)
                {
                    return entry.NormalSprite;
                }
            }

            return null;
        }

        /// <summary>
        /// If burnedOrRaided is true but no shared sprite is assigned, the point's normal sprite is
        /// returned instead. For example, ("point_village", true) with an empty shared slot gives
        /// the village entry's NormalSprite.
        /// </summary>
        public Sprite GetSprite(string pointId, bool burnedOrRaided)
        {
            if (burnedOrRaided && BurnedOrRaidedSprite != null)
            {
                return BurnedOrRaidedSprite;
            }

            return GetNormalSprite(pointId);
        }

        public void ReplacePointArts(List<PointArtEntry> newEntries)
        {
            pointArts = newEntries ?? new List<PointArtEntry>();
        }
    }
}
