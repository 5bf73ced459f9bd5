/*
 * Persists one GameState as JSON under a single PlayerPrefs key and stores each achievement as its
 * own integer flag under a prefix plus its id. Delete clears only the game state, so achievements
 * survive a deleted save.
 */
using KingdomOfPromisesV2.Data;
using UnityEngine;

namespace KingdomOfPromisesV2.Core
{
    public static class KopV2SaveSystem
    {
        private const string SaveKey = "KOP_V2_SAVE_GAMESTATE";
        private const string AchievementPrefix = "KOP_V2_ACHIEVEMENT_";

        /// <summary>
        /// True only means the key exists; TryLoad can still fail on an empty or unparseable value.
        /// </summary>
        public static bool HasSave() => PlayerPrefs.HasKey(SaveKey);

        public static void Save(GameState state)
        {
            if (state == null) return;
            string json = JsonUtility.ToJson(state);
            PlayerPrefs.SetString(SaveKey, json);
            PlayerPrefs.Save();
        }

        public static bool TryLoad(out GameState state)
        {
            state = null;
            if (!PlayerPrefs.HasKey(SaveKey)) return false;
            string json = PlayerPrefs.GetString(SaveKey, "");
            if (string.IsNullOrEmpty(json)) return false;
            // A parse failure is swallowed and returned as false with state null, so a corrupt
            // save looks the same as no save.
            try
            {
                state = JsonUtility.FromJson<GameState>(json);
                return state != null;
            }
            catch
            {
                state = null;
                return false;
            }
        }

        public static void UnlockAchievement(string achievementId)
        {
            if (string.IsNullOrEmpty(achievementId)) return;
            PlayerPrefs.SetInt(AchievementPrefix + achievementId, 1);
            PlayerPrefs.Save();
        }

        public static bool IsAchievementUnlocked(string achievementId)
        {
            if (string.IsNullOrEmpty(achievementId)) return false;
            // Unset ids read the default 0, and only a stored 1 counts as unlocked.
            return PlayerPrefs.GetInt(AchievementPrefix + achievementId, 0) == 1;
        }

        public static void Delete()
        {
            if (PlayerPrefs.HasKey(SaveKey))
            {
                PlayerPrefs.DeleteKey(SaveKey);
                PlayerPrefs.Save();
            }
        }
    }
}
