/*
 * Stores dialogue backgrounds keyed by point id and character portraits keyed by character id in
 * one ScriptableObject asset, each entry with its own size override and offset. Every lookup scans
 * its list in order and returns the first entry whose id matches exactly, so a duplicate id later
 * in a list is never reached. An empty or null id, a null list or no match gives null. ReplaceData
 * swaps both lists together and turns a null argument into an empty list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace KingdomOfPromisesV2.Art
{
    /// <summary>
    /// Chooses which of a character entry's three portrait sprites GetPortrait returns; the members
    /// are 0, 1 and 2 in declaration order.
    /// </summary>
    public enum DialoguePortraitKind
    {
        Act1Default,
        Act1Angry,
        Act2
    }

    /// <summary>
    /// Конкретные ассеты репозитория:
    /// 1) KingdomOfPromisesV2/Assets/KopV2/Resources/KopV2/Dialogue/DialogueArtDatabase.asset
    /// 2) KingdomOfPromisesV2/Assets/KopV2/Resources/KopV2/Dialogue/Backgrounds/*.png для фонов точек диалогов.
    /// 3) KingdomOfPromisesV2/Assets/KopV2/Resources/KopV2/Dialogue/Portraits/*.png для портретов всех участвующих персонажей.
    /// Меняются только ссылки Sprite BackgroundSprite / Act1Default / Act1Angry / Act2 / BackgroundSizeOverride / PortraitSizeOverride в asset-файле.
    /// </summary>
    [CreateAssetMenu(
        fileName = "DialogueArtDatabase",
        menuName = "Kingdom Of Promises/Dialogue Art Database")]
    public class DialogueArtDatabase : ScriptableObject
    {
        public const string ResourcesPath = "KopV2/Dialogue/DialogueArtDatabase";

        [Serializable]
        public class PointBackgroundEntry
        {
            public string PointId;
            public string Title;
            public Sprite BackgroundSprite;

            /// <summary>
            /// The tooltip treats a zero vector as the standard scene window size. This class only
            /// stores the value and never reads it.
            /// </summary>
            [Tooltip("0,0 = стандартный размер окна сцены. Можно задать свой размер фона.")]
            public Vector2 BackgroundSizeOverride;
            public Vector2 BackgroundOffset;
        }

        [Serializable]
        public class CharacterPortraitEntry
        {
            public string CharacterId;
            public string DisplayName;
            public Sprite Act1Default;
            public Sprite Act1Angry;
            public Sprite Act2;

            [Tooltip("0,0 = стандартный размер портрета. Можно задать свой размер персонажа.")]
            public Vector2 PortraitSizeOverride;
            public Vector2 PortraitOffset;
        }

        /// <summary>
        /// Serialized so the asset keeps the lists. The public properties below return these same
        /// list instances, so a caller that adds or removes entries through them changes what every
        /// lookup sees.
        /// </summary>
        [SerializeField] List<PointBackgroundEntry> pointBackgrounds = new List<PointBackgroundEntry>();
        [SerializeField] List<CharacterPortraitEntry> characterPortraits = new List<CharacterPortraitEntry>();

        public List<PointBackgroundEntry> PointBackgrounds => pointBackgrounds;
        public List<CharacterPortraitEntry> CharacterPortraits => characterPortraits;

        /// <summary>
        /// Uses string ==, which is ordinal and case-sensitive. For example, with entries "a" then
        /// "b" and pointId "b", the second entry's sprite is returned, and that sprite may itself
        /// be null if it was never assigned.
        /// </summary>
        public Sprite GetBackground(string pointId)
        {
            if (string.IsNullOrEmpty(pointId) || pointBackgrounds == null)
            {
                return null;
            }

            for (int i = 0; i < pointBackgrounds.Count; i++)
            {
                PointBackgroundEntry entry = pointBackgrounds[i];
                if (entry != null && entry.PointId == pointId)
                {
                    return entry.BackgroundSprite;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the first entry with this character id, then returns the sprite field for kind. A
        /// kind cast from a number outside 0–2 matches none of the three checks, so the loop moves
        /// on to later entries with the same id and finally returns null.
        /// </summary>
        public Sprite GetPortrait(string characterId, DialoguePortraitKind kind)
        {
            if (string.IsNullOrEmpty(characterId) || characterPortraits == null)
            {
                return null;
            }

            for (int i = 0; i < characterPortraits.Count; i++)
            {
                CharacterPortraitEntry entry = characterPortraits[i];
                if (entry == null || entry.CharacterId != characterId)
                {
                    continue;
                }

                if (kind == DialoguePortraitKind.Act1Default)
                {
                    return entry.Act1Default;
                }

                if (kind == DialoguePortraitKind.Act1Angry)
                {
                    return entry.Act1Angry;
                }

                if (kind == DialoguePortraitKind.Act2)
                {
                    return entry.Act2;
                }
            }

            return null;
        }

        /// <summary>
        /// Same search as GetBackground, but returns the whole entry so callers can read the size
        /// override and offset. Null here means there is no matching entry, while GetBackground can
        /// also return null for an entry whose sprite is unassigned.
        /// </summary>
        public PointBackgroundEntry GetBackgroundEntry(string pointId)
        {
            if (string.IsNullOrEmpty(pointId) || pointBackgrounds == null)
            {
                return null;
            }

            for (int i = 0; i < pointBackgrounds.Count; i++)
            {
                PointBackgroundEntry entry = pointBackgrounds[i];
                if (entry != null && entry.PointId == pointId)
                {
                    return entry;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the whole portrait entry, including size override and offset, using the same
        /// first-exact-match rule as GetPortrait.
        /// </summary>
        public CharacterPortraitEntry GetPortraitEntry(string characterId)
        {
            if (string.IsNullOrEmpty(characterId) || characterPortraits == null)
            {
                return null;
            }

            for (int i = 0; i < characterPortraits.Count; i++)
            {
                CharacterPortraitEntry entry = characterPortraits[i];
                if (entry != null && entry.CharacterId == characterId)
                {
                    return entry;
                }
            }

            return null;
        }

        /// <summary>
        /// Stores the given lists themselves, not copies, so changes the caller later makes to them
        /// show up in lookups.
        /// </summary>
        public void ReplaceData(List<PointBackgroundEntry> newPoints, List<CharacterPortraitEntry> newCharacters)
        {
            pointBackgrounds = newPoints ?? new List<PointBackgroundEntry>();
            characterPortraits = newCharacters ?? new List<CharacterPortraitEntry>();
        }
    }
}
