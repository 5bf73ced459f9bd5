/*
 * Loads the Zeust and law art asset from Resources once, caches it in shared static fields and
 * forwards both lookups to it, returning null when the asset is missing. ClearCache resets the
 * cache, so the next lookup loads again.
 */
using UnityEngine;

namespace KingdomOfPromisesV2.Art
{
    /// <summary>
    /// Безопасный доступ к ZeustLawArtDatabase.
    /// Если asset не создан, код возвращает null, песочница сохраняет функциональность.
    /// </summary>
    public static class ZeustLawArtProvider
    {
        private static ZeustLawArtDatabase cachedDatabase;
        private static bool loaded;

        public static ZeustLawArtDatabase Database
        {
            get
            {
                if (!loaded)
                {
                    // Marked as loaded before the call, so a missing asset is looked up only once
                    // per cache reset.
                    loaded = true;
                    cachedDatabase = Resources.Load<ZeustLawArtDatabase>(ZeustLawArtDatabase.ResourcesPath);
                }

                return cachedDatabase;
            }
        }

        public static Sprite GetZeustSprite(bool tongue)
        {
            ZeustLawArtDatabase database = Database;
            return database != null ? database.GetZeustSprite(tongue) : null;
        }

        public static Sprite GetLawIcon(string lawId)
        {
            ZeustLawArtDatabase database = Database;
            return database != null ? database.GetLawIcon(lawId) : null;
        }

        public static void ClearCache()
        {
            loaded = false;
            cachedDatabase = null;
        }
    }
}
