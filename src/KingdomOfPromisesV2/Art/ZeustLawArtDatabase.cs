/*
 * Holds two sprites for Zeust and a list of law icons keyed by law id, all in a ScriptableObject
 * asset. Icon lookup scans the list and returns the first exact id match, or null for an empty id,
 * a null list or no match. ReplaceLawIcons stores a new list and uses an empty one when given
 * null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace KingdomOfPromisesV2.Art
{
    /// <summary>
    /// Конкретные ассеты репозитория:
    /// Asset: KingdomOfPromisesV2/Assets/KopV2/Resources/KopV2/Zeust/ZeustLawArtDatabase.asset
    /// Спрайты: Змееуст.png, Указ*.png и Замок.png в Resources/KopV2/Zeust.
    /// Меняются только иконки Змееуста и указов через ZeustLawArtDatabase.asset.
    /// </summary>
    [CreateAssetMenu(
        fileName = "ZeustLawArtDatabase",
        menuName = "Kingdom Of Promises/Zeust And Law Art Database")]
    public class ZeustLawArtDatabase : ScriptableObject
    {
        public const string ResourcesPath = "KopV2/Zeust/ZeustLawArtDatabase";

        [Header("Змееуст")]
        public Sprite ZeustNormal;
        public Sprite ZeustTongue;

        [Header("Иконки указов")]
        [SerializeField] private List<LawIconEntry> lawIcons = new List<LawIconEntry>();

        [Serializable]
        public class LawIconEntry
        {
            public string LawId;
            public string Title;
            public Sprite IconSprite;
        }

        public List<LawIconEntry> LawIcons => lawIcons;

        /// <summary>
        /// When tongue is true but ZeustTongue is unassigned, ZeustNormal is returned instead. The
        /// caller therefore gets a picture whenever ZeustNormal is set, and gets null only when the
        /// chosen sprite and its fallback are both empty.
        /// </summary>
        public Sprite GetZeustSprite(bool tongue)
        {
            if (tongue && ZeustTongue != null)
            {
                return ZeustTongue;
            }

            return ZeustNormal;
        }

        public Sprite GetLawIcon(string lawId)
        {
            if (string.IsNullOrEmpty(lawId) || lawIcons == null)
            {
                return null;
            }

            for (int i = 0; i < lawIcons.Count; i++)
            {
                LawIconEntry entry = lawIcons[i];
                if (entry != null && entry.LawId == lawId)
                {
                    return entry.IconSprite;
                }
            }

            return null;
        }

        public void ReplaceLawIcons(List<LawIconEntry> newIcons)
        {
            lawIcons = newIcons ?? new List<LawIconEntry>();
        }
    }
}
