using UnityEngine;

namespace KingdomOfPromisesV2.Art
{
    /// <summary>
    /// Безопасный доступ к UnitCardArtDatabase.asset.
    /// Если asset не создан или спрайт не назначен, код возвращает null
    /// и текущий способ отображения рамки/текста юнита продолжает работать без изменений.
    /// </summary>
    public static class UnitCardArtProvider
    {
        private static UnitCardArtDatabase cachedDatabase;
        /// <summary>
        /// Loading is attempted once; a missing asset stays null until ClearCache.
        /// </summary>
        private static bool loaded;

        public static UnitCardArtDatabase Database
        {
            get
            {
                if (!loaded)
                {
                    loaded = true;
                    cachedDatabase = Resources.Load<UnitCardArtDatabase>(UnitCardArtDatabase.ResourcesPath);
                }

                return cachedDatabase;
            }
        }

        public static Sprite GetSprite(string unitId)
        {
            UnitCardArtDatabase database = Database;
            return database != null ? database.GetSprite(unitId) : null;
        }

        /// <summary>
        /// False when the asset, the entry or the sprite is missing, so an entry without a sprite
        /// counts as absent.
        /// </summary>
        public static bool HasSprite(string unitId)
        {
            return GetSprite(unitId) != null;
        }

        /// <summary>
        /// Next access reloads the asset.
        /// </summary>
        public static void ClearCache()
        {
            loaded = false;
            cachedDatabase = null;
        }
    }
}
