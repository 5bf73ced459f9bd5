/*
 * Holds editor-assigned references to the two battle orb sprites, the attack-hit and heal sounds
 * and the background music in one ScriptableObject asset, which BattleFxAudioProvider loads from
 * Resources by the path below.
 */
using UnityEngine;

namespace KingdomOfPromisesV2.Art
{
    /// <summary>
    /// Централизованная база звуков, картинок боевых шариков и фоновой музыки.
    /// Asset-файл находится в Resources/KopV2/BattleFx/BattleFxAudioDatabase.
    /// </summary>
    [CreateAssetMenu(
        fileName = "BattleFxAudioDatabase",
        menuName = "Kingdom Of Promises/Battle FX And Audio Database")]
    public class BattleFxAudioDatabase : ScriptableObject
    {
        /// <summary>
        /// Resources.Load resolves this path under any Resources folder, without the file
        /// extension, so moving or renaming the asset makes the load return null.
        /// </summary>
        public const string ResourcesPath = "KopV2/BattleFx/BattleFxAudioDatabase";

        [Header("Картинки боевых шариков")]
        public Sprite AttackOrbSprite;
        public Sprite HealOrbSprite;

        [Header("Звуки боевых действий")]
        public AudioClip AttackHitSound;
        public AudioClip HealSound;

        [Header("Фоновая музыка всей игры")]
        public AudioClip BackgroundMusic;
    }
}
