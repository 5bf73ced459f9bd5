/*
 * Holds the two ending background sprites in a ScriptableObject asset and maps each EndingArtKind
 * value to its sprite through a switch.
 */
using UnityEngine;

namespace KingdomOfPromisesV2.Art
{
    /// <summary>
    /// Keys for GetBackground. A new member also needs its own case there, otherwise it falls to
    /// the default branch and gets null.
    /// </summary>
    public enum EndingArtKind
    {
        TrueKing,
        ZmeeustWins
    }

    /// <summary>
    /// Конкретные ассеты репозитория:
    /// KingdomOfPromisesV2/Assets/KopV2/Resources/KopV2/Endings/EndingArtDatabase.asset
    /// KingdomOfPromisesV2/Assets/KopV2/Resources/KopV2/Endings/TrueKingBackground.png
    /// KingdomOfPromisesV2/Assets/KopV2/Resources/KopV2/Endings/ZmeeustWinsBackground.png
    /// Меняются только фоновые спрайты TrueKingBackground / ZmeeustWinsBackground.
    /// </summary>
    [CreateAssetMenu(
        fileName = "EndingArtDatabase",
        menuName = "Kingdom Of Promises/Ending Art Database")]
    public class EndingArtDatabase : ScriptableObject
    {
        public const string ResourcesPath = "KopV2/Endings/EndingArtDatabase";

        [Header("Успешный финал")]
        public Sprite TrueKingBackground;

        [Header("Плохой финал")]
        public Sprite ZmeeustWinsBackground;

        /// <summary>
        /// An unassigned sprite field returns null, just as an unknown kind does, so callers cannot
        /// tell the two cases apart.
        /// </summary>
        public Sprite GetBackground(EndingArtKind kind)
        {
            switch (kind)
            {
                case EndingArtKind.TrueKing:
                    return TrueKingBackground;

                case EndingArtKind.ZmeeustWins:
                    return ZmeeustWinsBackground;

                default:
                    return null;
            }
        }
    }
}
