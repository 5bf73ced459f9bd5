/*
 * Loads the dialogue art asset from Resources on first use and forwards each lookup to it,
 * returning null when the asset cannot be found. All four lookups share the loaded flag and the
 * cached reference, so the load is tried once until ClearCache resets both fields.
 */
using UnityEngine;

namespace KingdomOfPromisesV2.Art
{
    /// <summary>
    /// Безопасный доступ к DialogueArtDatabase.asset.
    /// Если вы не создали asset или не назначили спрайт, код просто вернет null
    /// и текущие заготовки с Text продолжат работать.
    /// </summary>
    public static class DialogueArtProvider
    {
        private static DialogueArtDatabase cachedDatabase;
        private static bool loaded;

        public static DialogueArtDatabase Database
        {
            get
            {
                if (!loaded)
                {
                    // Set before the load, so a missing asset is not searched for again on every
                    // lookup.
                    loaded = true;
                    cachedDatabase = Resources.Load<DialogueArtDatabase>(DialogueArtDatabase.ResourcesPath);
                }

                return cachedDatabase;
            }
        }

        public static Sprite GetBackground(string pointId)
        {
            // Copied to a local so the null check and the forwarded call use the same reference
            // and the property getter runs only once.
            DialogueArtDatabase database = Database;
            return database != null ? database.GetBackground(pointId) : null;
        }

        public static DialogueArtDatabase.PointBackgroundEntry GetBackgroundEntry(string pointId)
        {
            DialogueArtDatabase database = Database;
            return database != null ? database.GetBackgroundEntry(pointId) : null;
        }

        public static DialogueArtDatabase.CharacterPortraitEntry GetPortraitEntry(string characterId)
        {
            DialogueArtDatabase database = Database;
            return database != null ? database.GetPortraitEntry(characterId) : null;
        }

        public static Sprite GetPortrait(string characterId, DialoguePortraitKind kind)
        {
            DialogueArtDatabase database = Database;
            return database != null ? database.GetPortrait(characterId, kind) : null;
        }

        /// <summary>
        /// Makes the next lookup call Resources.Load again, for example after the asset has been
        /// created or replaced.
        /// </summary>
        public static void ClearCache()
        {
            loaded = false;
            cachedDatabase = null;
        }
    }
}
