/*
 * Defines string constants that name screens for routing. All twelve values are distinct. Because
 * they are const fields, their values are copied into the calling code at compile time.
 */
namespace KingdomOfPromisesV2.Core
{
    /// <summary>
    /// Stable scene routing ids.
    /// </summary>
    public static class KopV2ScreenIds
    {
        public const string MainMenu = "main_menu";
        public const string Intro = "intro";
        public const string Map = "map";
        public const string RegionDialogue = "region_dialogue";
        public const string LawRewrite = "law_rewrite";
        public const string Army = "army";
        public const string Battle = "battle";
        public const string BattleResult = "battle_result";
        public const string Defeat = "defeat";
        public const string Coronation = "coronation";
        public const string Chronicle = "chronicle";
        public const string Ending = "ending";
    }
}
