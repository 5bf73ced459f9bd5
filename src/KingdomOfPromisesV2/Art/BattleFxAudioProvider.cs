/*
 * Loads the battle FX and audio asset from Resources on first use and exposes its sprites and
 * clips as static properties that return null when the asset is missing. All properties share the
 * loaded flag and the cached reference. ClearCache resets both, so the next access loads again.
 */
using UnityEngine;

namespace KingdomOfPromisesV2.Art
{
    /// <summary>
    /// Безопасный доступ к BattleFxAudioDatabase.
    /// Если asset не создан, runtime просто продолжит работу без звуков и шариков.
    /// </summary>
    public static class BattleFxAudioProvider
    {
        private static BattleFxAudioDatabase cachedDatabase;
        /// <summary>
        /// Set before the load runs, so a missing asset is looked up only once; after that a null
        /// cachedDatabase is returned with no retry until ClearCache.
        /// </summary>
        private static bool loaded;

        public static BattleFxAudioDatabase Database
        {
            get
            {
                if (!loaded)
                {
                    loaded = true;
                    cachedDatabase = Resources.Load<BattleFxAudioDatabase>(BattleFxAudioDatabase.ResourcesPath);
                }

                return cachedDatabase;
            }
        }

        /// <summary>
        /// Database is read twice here, but after the first access both reads return the same
        /// cached reference.
        /// </summary>
        public static Sprite AttackOrbSprite => Database != null ? Database.AttackOrbSprite : null;
        public static Sprite HealOrbSprite => Database != null ? Database.HealOrbSprite : null;

        public static AudioClip AttackHitSound => Database != null ? Database.AttackHitSound : null;
        public static AudioClip HealSound => Database != null ? Database.HealSound : null;
        public static AudioClip BackgroundMusic => Database != null ? Database.BackgroundMusic : null;

        public static void ClearCache()
        {
            loaded = false;
            cachedDatabase = null;
        }
    }
}
