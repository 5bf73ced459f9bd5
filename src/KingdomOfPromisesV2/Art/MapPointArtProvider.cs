/*
 * Loads the map point art asset from Resources on first use, caches it together with a loaded flag
 * and forwards sprite requests to it, returning null when the asset is missing. ClearCache resets
 * both cached fields, so the next request loads again.
 */
using UnityEngine;

namespace KingdomOfPromisesV2.Art
{
    /// <summary>
    /// Доступ к MapPointArtDatabase.asset.
    /// Если asset не создан или спрайт не назначен, код просто вернет null.
    /// </summary>
    public static class MapPointArtProvider
    {
        private static MapPointArtDatabase cachedDatabase;
        private static bool loaded;

        public static MapPointArtDatabase Database
        {
            get
            {
                if (!loaded)
                {
                    // Set before the load, so a missing asset is tried only once per cache reset.
                    loaded = true;
                    cachedDatabase = Resources.Load<MapPointArtDatabase>(MapPointArtDatabase.ResourcesPath);
                }

                return cachedDatabase;
            }
        }

        public static Sprite GetSprite(string pointId, bool burnedOrRaided)
        {
            MapPointArtDatabase database = Database;
            return database != null ? database.GetSprite(pointId, burnedOrRaided) : null;
        }

        public static void ClearCache()
        {
            loaded = false;
            cachedDatabase = null;
        }
    }
}
