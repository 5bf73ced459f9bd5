using UnityEngine;

namespace KingdomOfPromisesV2.Art
{
    /// <summary>
    /// Безопасный доступ к EndingArtDatabase.asset.
    /// Если asset не создан или спрайт не назначен, код возвращает null
    /// и сцены финалов продолжают работать с текстовыми заготовками.
    /// </summary>
    public static class EndingArtProvider
    {
        private static EndingArtDatabase cachedDatabase;
        /// <summary>
        /// Loading is attempted once; a missing asset stays cached as null until ClearCache.
        /// </summary>
        private static bool loaded;

        public static EndingArtDatabase Database
        {
            get
            {
                if (!loaded)
                {
                    loaded = true;
                    cachedDatabase = Resources.Load<EndingArtDatabase>(EndingArtDatabase.ResourcesPath);
                }

                return cachedDatabase;
            }
        }

        /// <summary>
        /// Null when the asset or sprite is missing, so ending screens must tolerate no background.
        /// </summary>
        public static Sprite GetBackground(EndingArtKind kind)
        {
            EndingArtDatabase database = Database;
            return database != null ? database.GetBackground(kind) : null;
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
