/*
 * Maps unit ids to card sprites in a ScriptableObject asset. GetSprite and HasEntry run the same
 * linear, case-sensitive id search and stop at the first match. An empty id or a null list gives
 * null or false. ReplaceEntries stores the given list, or an empty list when it is given null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace KingdomOfPromisesV2.Art
{
    /// <summary>
    /// Конкретные ассеты репозитория:
    /// 1) Asset: KingdomOfPromisesV2/Assets/KopV2/Resources/KopV2/UnitCards/UnitCardArtDatabase.asset.
    /// 2) Спрайты замены/добавления рамок: KingdomOfPromisesV2/Assets/KopV2/Resources/KopV2/UnitCards/*.png.
    /// </summary>
    [CreateAssetMenu(
        fileName = "UnitCardArtDatabase",
        menuName = "Kingdom Of Promises/Unit Card Art Database")]
    public class UnitCardArtDatabase : ScriptableObject
    {
        public const string ResourcesPath = "KopV2/UnitCards/UnitCardArtDatabase";

        [Serializable]
        public class Entry
        {
            public string UnitId;
            public string Title;
            public Sprite CardSprite;
        }

        [SerializeField] private List<Entry> entries = new List<Entry>();

        public List<Entry> Entries => entries;

        public Sprite GetSprite(string unitId)
        {
            if (string.IsNullOrEmpty(unitId) || entries == null)
            {
                return null;
            }

            for (int i = 0; i < entries.Count; i++)
            {
                Entry entry = entries[i];
                if (entry != null && entry.UnitId == unitId)
                {
                    return entry.CardSprite;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true when an entry with this id exists, even if its CardSprite is unassigned. In
        /// that case GetSprite still returns null, so this does not confirm that a sprite is
        /// available.
        /// </summary>
        public bool HasEntry(string unitId)
        {
            if (string.IsNullOrEmpty(unitId) || entries == null)
            {
                return false;
            }

            for (int i = 0; i < entries.Count; i++)
            {
                Entry entry = entries[i];
                if (entry != null && entry.UnitId == unitId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The passed list itself becomes the stored list, so later changes the caller makes to it
        /// affect lookups.
        /// </summary>
        public void ReplaceEntries(List<Entry> newEntries)
        {
            entries = newEntries ?? new List<Entry>();
        }
    }
}
